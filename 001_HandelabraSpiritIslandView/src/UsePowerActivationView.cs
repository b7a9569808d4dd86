/*
 * Drives the board while the player picks a target for a power. Activate turns on the power's
 * view, each allowed land or spirit view, and the innate power view when no card owns the power,
 * all sharing one callback that plays sounds and submits the target; Deactivate turns them off.
 * Targets are filtered by the engine's CanPowerTargetBeChosen using the spirit's elements minus
 * those of element options the player chose to ignore, kept per activation in _ignoringOptions.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Model;
using Handelabra.SpiritIsland.Engine.Controller;

namespace Handelabra.SpiritIsland.View
{
	
	public class UsePowerActivationView : ActivationView
	{
		public override void Activate(Activation activation, Boolean allowProceed)
		{
			var usePower = activation as UsePowerActivation;

			// The as-casts here and in the other overrides assume the activation is a
			// UsePowerActivation; any other type gives a null reference.
			Debug.Log("UsePower: " + usePower.Identifier + " choices: " + (from c in usePower.PowerTargetChoices select c.Identifier).ToRecursiveString());

			if (usePower.PowerToUse.PowerElementOptions != null && usePower.PowerToUse.PowerElementOptions.Any())
			{
				// Entries exist only for powers with element options; ToggleIgnoringElementOption
				// and IsIgnoringElementOption index the dictionary directly and throw
				// KeyNotFoundException without one.
				_ignoringOptions [usePower] = new HashSet<PowerElementOption> ();
			}

			base.Activate(activation, allowProceed);

			var spiritPower = GameViewController.FindPowerView(usePower.PowerToUse);
			// Shared by the power view and each target view: it plays the spirit sound and the
			// fast or slow sound, then submits the target with the reduced elements, or null when
			// nothing is ignored.
			Action<PowerTargetController> spiritActivateCommand = target =>
			{
				// Play sound effect
				EffectsHelper.PlayEffect("Spirit-" + usePower.SpiritUsingPower.Identifier);

				if(usePower.PowerToUse.IsFastPower)
				{
					EffectsHelper.PlayEffect("Power-UseOnLand-Fast");
				}
				else
				{
					EffectsHelper.PlayEffect("Power-UseOnLand-Slow");
				}

				var elements = GetElementsInUse(usePower, true);
				IntendActivation(activation, allowProceed, target, elements);
			};
			if (spiritPower != null) spiritPower.ActivateForUsePower(usePower, this, spiritActivateCommand);

			// When a restricted choice is set, only the target whose identifier equals it is
			// activated.
			var restrictedChoice = GetRestrictedChoice(activation);

			foreach (var choice in usePower.PowerTargetChoices)
			{
				if (restrictedChoice != null && restrictedChoice != choice.Identifier)
				{
					continue;
				}

				// Targets are lands or spirits; a land whose view is not a LandView, and any other
				// target type, get no activation.
				var land = choice as LandController;
				if (land != null)
				{
					var landView = GameViewController.FindLocationView(land) as LandView;
					if (landView != null)
					{
						landView.ActivateForUsePower(usePower, spiritActivateCommand);
					}
				}
				else
				{
					var spirit = choice as SpiritController;
					if (spirit != null)
					{
						var spiritView = GameViewController.FindSpiritView(spirit);
						spiritView.ActivateForUsePower(usePower, spiritActivateCommand);
					}
				}
			}

			// No owning card means an innate power, whose view is found on the spirit panel and
			// activated with no callback.
			if (usePower.PowerToUse.OwnerPowerCardController == null)
			{
				var spiritView = GameViewController.FindSpiritView(usePower.SpiritUsingPower);
				var innatePowerView = spiritView.FindInnatePowerView(usePower.PowerToUse, false);
				innatePowerView.ActivateForUsePower(usePower, this, null);
			}
		}

		public override bool Deactivate(Activation activation)
		{
			var retval = base.Deactivate(activation);

			var usePower = activation as UsePowerActivation;
			if (usePower.PowerToUse.PowerElementOptions != null && usePower.PowerToUse.PowerElementOptions.Any())
			{
				_ignoringOptions.Remove(usePower);
			}

			var spiritPower = GameViewController.FindPowerView(usePower.PowerToUse);
			if (spiritPower != null) spiritPower.DeactivateForUsePower(usePower);

			// The restricted choice is not applied here, so every target choice is turned off,
			// including ones Activate skipped.
			foreach (var choice in usePower.PowerTargetChoices)
			{
				var land = choice as LandController;
				if (land != null)
				{
					var landView = GameViewController.FindLocationView(choice as LandController) as LandView;
					if (landView != null)
					{
						landView.DeactivateForUsePower(usePower);
					}
				}
				else
				{
					var spirit = choice as SpiritController;
					if (spirit != null)
					{
						GameViewController.FindSpiritView(spirit).DeactivateForUsePower(usePower);
					}
				}
			}

			if (usePower.PowerToUse.OwnerPowerCardController == null)
			{
				var spiritView = GameViewController.FindSpiritView(usePower.SpiritUsingPower);
				var innatePowerView = spiritView.FindInnatePowerView(usePower.PowerToUse, false);
				innatePowerView.DeactivateForUsePower(usePower);
			}

			return retval;
		}

		public override void UpdateDisplay(Activation activation)
		{
			base.UpdateDisplay(activation);

			var usePower = activation as UsePowerActivation;

			var spiritPower = GameViewController.FindPowerView(usePower.PowerToUse);
			if (spiritPower != null) spiritPower.UpdateDisplayForUsePower(usePower);
		}

		protected override IEnumerable<LocationController> GetPossibleDropLocations(Activation activation, BaseView draggedView)
		{
			var usePower = activation as UsePowerActivation;
			var restrictedChoice = GetRestrictedChoice(activation);
			// Keeps only location targets that the engine allows with the current elements and
			// that match any restricted choice.
			return from c in usePower.PowerTargetChoices
				where (c is LocationController) && usePower.CanPowerTargetBeChosen(c, GetElementsInUse(usePower)) && (restrictedChoice == null || c.Identifier == restrictedChoice)
				select c as LocationController;
		}

		protected override IEnumerable<SpiritController> GetPossibleDropSpirits(Activation activation)
		{
			var usePower = activation as UsePowerActivation;
			return from c in usePower.PowerTargetChoices
				where c is SpiritController && usePower.CanPowerTargetBeChosen(c, GetElementsInUse(usePower))
				select c as SpiritController;
		}

		public bool CanPowerTargetBeChosen(UsePowerActivation usePower, PowerTargetController target)
		{
			var restrictedChoice = GetRestrictedChoice(usePower);
			return usePower.CanPowerTargetBeChosen(target, GetElementsInUse(usePower)) && (restrictedChoice == null || target.Identifier == restrictedChoice);
		}

		protected override String GetHintText(Activation activation)
		{
			return "Click and drag a power to use it.";
		}

		/// <summary>
		/// For each active activation, the element options the player has chosen to ignore for this
		/// use of the power.
		/// </summary>
		private Dictionary<UsePowerActivation, HashSet<PowerElementOption>> _ignoringOptions = new Dictionary<UsePowerActivation, HashSet<PowerElementOption>>();
		public void ToggleIgnoringElementOption(UsePowerActivation usePower, PowerElementOption option, Boolean ignore)
		{
			Debug.Log("ToggleIgnoringElementOption: " + ignore);

			var ignoring = _ignoringOptions[usePower];

			// add the option
			if (ignore)
			{
				ignoring.Add(option);

				// also ignore any other options that can not be used because the elements are not being used
				var elementsInUse = GetElementsInUse(usePower);
				// elementsInUse already reflects the option just added. For example, with Fire 2
				// in use, another option costing Fire 3 is ignored too, since it can no longer be
				// met.
				foreach (var powerElementOption in usePower.PowerToUse.PowerElementOptions)
				{
					if(powerElementOption != option)
					{
						foreach (var elementCount in elementsInUse)
						{
							if(powerElementOption.GetCost(elementCount.Key) > elementCount.Value)
							{
								ignoring.Add(powerElementOption);
								break;
							}
						}
					}
				}
			}
			// remove the option
			else
			{
				ignoring.Remove(option);

				// also stop ignoring any other options whose costs are covered by this option
				var elementsInUse = GetElementsInUse(usePower);
				foreach (var powerElementOption in usePower.PowerToUse.PowerElementOptions)
				{
					if(powerElementOption != option)
					{
						// An option is covered when this option costs at least as much of every
						// element it needs. For example, un-ignoring an option costing Fire 3
						// Water 1 also un-ignores one costing Fire 2.
						var coveredByOption = powerElementOption.CostElements.All(pair => option.GetCost(pair.Key) >= pair.Value);

						if(coveredByOption)
						{
							ignoring.Remove(powerElementOption);
						}
					}
				}
			}
		}

		public Boolean IsIgnoringElementOption(UsePowerActivation usePower, PowerElementOption option)
		{
			// Throws KeyNotFoundException if the activation has no entry.
			return _ignoringOptions[usePower].Contains(option);
		}

		/// <summary>
		/// Copies the spirit's elements and, for each ignored option, lowers that option's
		/// highest-cost element to one below its cost so the option can't be met; ties are broken
		/// by element name. For example, Fire 4 Water 2 with an ignored option costing Fire 3 Water
		/// 2 gives Fire 2. Returns null when there is no entry, or when returnNullIfUsingAll is set
		/// and nothing is ignored.
		/// </summary>
		public Dictionary<ElementType, int> GetElementsInUse(UsePowerActivation usePower, Boolean returnNullIfUsingAll = false)
		{
			Dictionary<ElementType, int> elements = null;

			// if there are any options that are being ignored
			if (_ignoringOptions.ContainsKey (usePower))
			{
				var optionsBeingIgnored = _ignoringOptions[usePower];
				if (optionsBeingIgnored.Any() || !returnNullIfUsingAll)
				{
					elements = new Dictionary<ElementType, int>(usePower.SpiritUsingPower.Elements);

					// for each one, take off the biggest
					foreach (var elementOption in optionsBeingIgnored)
					{
						var highestCostElement = elementOption.CostElements
							.OrderByDescending(k => k.Value)
							.ThenBy(k => k.Key.ToString())
							.First();
						Debug.Log("HighestCostElement: " + highestCostElement.Key + ", value: " + highestCostElement.Value);
						if (elements[highestCostElement.Key] >= highestCostElement.Value)
						{
							elements[highestCostElement.Key] = highestCostElement.Value - 1;
						}
					}
				}
			}

			return elements;
		}
	}
}
