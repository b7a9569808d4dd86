/*
 * Lets the player pick elements for a spirit by clicking them on that spirit's view, tracking the
 * picks per activation until enough are chosen. Activate starts a fresh selection list, registers
 * a click callback on the spirit view, and sends the list as the intent once its count reaches the
 * required number; Deactivate releases the spirit view and drops the list. IsElementSelectable and
 * GetSelectedElements read the same per-activation lists, so they reflect picks only while the
 * activation is active. The skip button and dimming panel appear only when the activation is
 * exclusive.
 */
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;

namespace Handelabra.SpiritIsland.View
{

	public class ChooseElementsActivationView : ActivationView
	{
		[System.NonSerialized]
		private Dictionary<ChooseElementsActivation, List<ElementType>> _selectedElements = new Dictionary<ChooseElementsActivation, List<ElementType>>();

		public override void Activate(Activation activation, bool allowProceed)
		{
            ChooseElementsActivation choose = activation as ChooseElementsActivation;
            List<ElementType> selected = new List<ElementType>();
            // Reactivating replaces any earlier list, so picks made before a deactivation or
            // reactivation are discarded.
            _selectedElements[choose] = selected;

            base.Activate(activation, allowProceed);

			GameViewController.FindSpiritView(choose.SpiritToGain)
				.ActivateForChooseElements(this, choose, delegate (ElementType element)
					{
						EffectsHelper.PlayEffect(string.Format("{0}-{1}", "ChooseElement", element));
						// A click is accepted when repeats are allowed or the element is new; the
						// return value tells the spirit view whether the click counted. Example:
						// needing 2 without repeats, clicking A then A adds only the first A, and
						// A then B reaches 2 and sends the intent.
						if (choose.AllowRepeatElements || !selected.Contains(element))
						{
							selected.Add(element);
							// Equality rather than >= means the intent is sent once at the exact
							// count; further accepted clicks push the count past it and send
							// nothing more.
							if (selected.Count == choose.NumberOfElementsToChoose)
							{
								IntendActivation(choose, allowProceed, selected);
							}
							
							return true;
						}

						return false;
					}
				);

			// Brings the skip button above the dimming panel only in the same case that the panel
			// itself is shown for this activation.
			SkipButton.SetInFront(activation.IsExclusive && activation.CanBeUsedByView);
		}

        public override bool Deactivate(Activation activation)
        {
			bool released = base.Deactivate(activation);

			ChooseElementsActivation choose = activation as ChooseElementsActivation;

			GameViewController.FindSpiritView(choose.SpiritToGain).DeactivateForChooseElements(choose);

            // Once the list is gone, IsElementSelectable falls back to the allowed and repeat
            // rules alone, and GetSelectedElements returns null for this activation.
            _selectedElements.Remove(choose);

			SkipButton.SetInFront(false, 1, false);

			return released;
        }

		public override void UpdateDisplay(Activation activation)
		{
			base.UpdateDisplay(activation);

			ChooseElementsActivation choose = activation as ChooseElementsActivation;

			GameViewController.FindSpiritView(choose.SpiritToGain)
				.UpdateDisplayForChooseElements(this, choose);
			
			SkipButton.SetInFront(activation.IsExclusive && activation.CanBeUsedByView);
		}

		protected override string GetHintText(Activation activation)
		{
			return "Click an element to gain it.";
		}

		protected override bool ShouldShowSkipButton(Activation activation)
		{
			return base.ShouldShowSkipButton(activation) && activation.IsExclusive;
		}

		protected override string GetSkipButtonText(Activation activation)
		{
			return "Not Now";
		}

		protected override bool UseDimmingPanel(Activation activation)
		{
			return activation.IsExclusive;
		}

		public bool IsElementSelectable(ChooseElementsActivation activation, ElementType element)
		{
			bool result = false;
			if (activation.AllowedElements.Contains(element))
			{
				// With repeats allowed, any allowed element is selectable; otherwise it is
				// selectable only while a list exists and lacks it, so an activation with no list
				// reports false.
				result = activation.AllowRepeatElements;
				if (!result && _selectedElements.ContainsKey(activation))
				{
					result = !_selectedElements[activation].Contains(element);
				}
			}

			return result;
		}

		public IEnumerable<ElementType> GetSelectedElements(ChooseElementsActivation activation)
		{
			List<ElementType> selected = null;
			// TryGetValue leaves selected null when there is no entry, so callers get null rather
			// than an empty sequence.
			_selectedElements.TryGetValue(activation, out selected);

			return selected;
		}
	}
}
