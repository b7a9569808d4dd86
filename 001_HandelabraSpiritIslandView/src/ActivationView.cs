using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using System.Linq;
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.View
{

	/// <summary>
	/// Base for the views that turn an Activation into on-screen state: hint, dimming, source-card
	/// focus, skip button and drag highlights. Subclasses override the virtual hooks.
	/// </summary>
	public class ActivationView : MonoBehaviour
	{
		public DimmingPanel DimmingPanel;

		public ActivationButton SkipButton;

		[System.NonSerialized]
		public GameViewController GameViewController;

		/// <summary>
		/// Value is the allowProceed flag to reuse when the activation is activated again.
		/// </summary>
		[System.NonSerialized]
		protected Dictionary<Activation, bool> UnhandledActivations = new Dictionary<Activation, bool>();

		public IslandView IslandView => GameViewController.IslandView;

		public HUDView HUDView => GameViewController.HUDView;

		public virtual void Activate(Activation activation, bool allowProceed)
		{
			UpdateHint(activation);
			UpdateDimmingPanel(activation);

			if (SkipButton != null) {
				UpdateSkipButton(activation);

				// The listener removes itself before acting so one click records one intent, even
				// if Activate ran again for the same button.
				SkipButton.Button.onClick.RemoveAllListeners();
				SkipButton.Button.onClick.AddListener(
					() =>
					{
						SkipButton.Button.onClick.RemoveAllListeners();
						IntendActivation(activation, allowProceed);
					}
				);
			}
		}

		/// <summary>
		/// Deactivate this View. Do not remove the activation event yet.
		/// </summary>
		/// <param name="activation"></param>
		/// <returns> True if we may proceed with removing the event, false if we cannot yet. </returns>
		public virtual bool Deactivate(Activation activation)
		{
			GameViewController.HintPanel.RemoveHint(activation);
			// Passing false forces the panel to hide regardless of the activation's own state.
			UpdateDimmingPanel(activation, false);

			if (SkipButton != null) {
				UpdateSkipButton(activation);

				// remove any listeners for the button
				SkipButton.Button.onClick.RemoveAllListeners();
			}

			// proceed to remove the event since we are not waiting for an opportunity
			// to re-activate it 
			return true;
		}

		public virtual void UpdateDisplay(Activation activation)
		{
			UpdateHint(activation);
			UpdateDimmingPanel(activation);
		}

		protected string GetRestrictedChoice(Activation activation)
		{
			// Outside the tutorial these helpers return null, which callers must treat as no
			// restriction.
			string restricted = null;

			if (GameViewController.IsTutorialEnabled)
			{
				restricted = GameViewController.TutorialManager.GetRestrictedChoice(activation);
			}

			return restricted;
		}

		protected IEnumerable<string> GetRestrictedChoiceList(Activation activation)
		{
			IEnumerable<string> restricted = null;

			if (GameViewController.IsTutorialEnabled)
			{
				restricted = GameViewController.TutorialManager.GetRestrictedChoiceList(activation);
			}

			return restricted;
		}

		protected string GetRestrictedDestination(Activation activation)
		{
			string restricted = null;

			if (GameViewController.IsTutorialEnabled)
			{
				restricted = GameViewController.TutorialManager.GetRestrictedDestination(activation);
			}

			return restricted;
		}

		/// <summary>
		/// Records an Activation that was not finished yet so that it
		/// can be activated again later.
		/// </summary>
		/// <param name="activation"></param>
		protected void RecordUnhandledActivation(Activation activation, bool allowProceed)
		{
			// First record wins; a later call with a different allowProceed does not overwrite it.
			if (!UnhandledActivations.ContainsKey(activation))
			{
				UnhandledActivations[activation] = allowProceed;
			}
		}

		/// <summary>
		/// you can call this after you've finished using an
		/// unhandled activation
		/// </summary>
		/// <param name="activation"></param>
		protected bool ClearUnhandledActivation(Activation activation)
		{
			bool found = false;

			if (UnhandledActivations.ContainsKey(activation))
			{
				UnhandledActivations.Remove(activation);
				found = true;
			}

			return found;
		}

		/// <summary>
		/// Activate must not add to or remove from UnhandledActivations while this loop runs, or
		/// the enumeration throws.
		/// </summary>
		public void ReactivateUnhandledActivations()
		{
			foreach (var kvp in UnhandledActivations)
			{
				Activate(kvp.Key, kvp.Value);
			}
		}

		protected void IntendActivation(Activation activation, bool allowProceed, params object[] info)
		{
			Debug.Log(string.Format("IntendActivation: {0} allowProceed: {1}"
				, activation
				, allowProceed));
			// The choice is only queued with the IntentManager here; the activation is not
			// resolved yet.
			GameViewController.IntentManager.AddIntent(activation, allowProceed, info);
		}

		/// <summary>
		/// Return the collection of Cards, Spirits, and Locations that would
		/// be acceptable locations to drop a View of the selected card as part of this Activation.
		/// </summary>
		/// <param name="activation"></param>
		/// <param name="draggedView"></param>
		/// <returns></returns>
		protected virtual IEnumerable<LocationController> GetPossibleDropLocations(Activation activation, BaseView draggedView)
		{
			return null;
		}

		/// <summary>
		/// Return the Spirits that are acceptable drop targets
		/// </summary>
		/// <param name="activation"></param>
		/// <returns></returns>
		protected virtual IEnumerable<SpiritController> GetPossibleDropSpirits(Activation activation)
		{
			return null;
		}

		/// <summary>
		/// Valid targets are highlighted only if they also accept this view; the rest are
		/// explicitly set to not highlighted.
		/// </summary>
		public virtual void BeginDrag(Activation activation, BaseView draggedView)
		{
			var locations = GetPossibleDropLocations(activation, draggedView);
			if (locations != null)
			{
				foreach(var loc in locations) {
					var locationView = GameViewController.FindLocationView(loc);
					if (locationView != null) {
						bool highlight = locationView.AcceptsDroppedView(draggedView, activation);
						locationView.SetHighlighted(highlight, LocationView.CanDropHighlightIndex);
					}
				}
			}

			var spirits = GetPossibleDropSpirits(activation);
			if (spirits != null)
			{
				foreach(var spirit in spirits) {
					var spiritViews = GameViewController.FindSpiritViews(spirit);
					foreach(var spiritView in spiritViews) {
						bool highlight = spiritView.AcceptsDroppedView(draggedView, activation);
						spiritView.SetHighlighted(highlight, SpiritView.CanDropHighlightIndex);
					}
				}
			}
		}

		/// <summary>
		/// Must see the same locations and spirits as BeginDrag so every highlight it set gets
		/// cleared.
		/// </summary>
		public virtual void EndDrag(Activation activation, BaseView draggedView)
		{
			var locations = GetPossibleDropLocations(activation, draggedView);
			if (locations != null)
			{
				foreach(var loc in locations) {
					var locationView = GameViewController.FindLocationView(loc);
					if (locationView != null) {
						locationView.SetHighlighted(false);
					}
				}
			}

			var spirits = GetPossibleDropSpirits(activation);
			if (spirits != null)
			{
				foreach(var spirit in spirits) {
					var spiritViews = GameViewController.FindSpiritViews(spirit);
					foreach(var spiritView in spiritViews) {
						spiritView.SetHighlighted(false);
					}
				}
			}
		}

		protected virtual string GetHintText(Activation activation)
		{
			return null;
		}

		protected void UpdateHint(Activation activation)
		{
			string hintText = null;

			// Activations the view cannot act on get no hint, so any hint they had is removed
			// below.
			if (activation.CanBeUsedByView)
			{
				hintText = GetHintText(activation);
			}

			if (!string.IsNullOrEmpty(hintText))
			{
				// we insert the sender card's title as a Bolded Prefix
				if (activation.SourceController is ScenarioController)
				{
					// E.g. a scenario titled "X" with hint "Pick a land" becomes "<b>X:</b> Pick a
					// land".
					hintText = "<b>" + (activation.SourceController as ScenarioController).Title + ":</b> " + hintText;
				}
				else if (activation.SourceController is AdversaryController)
				{
					hintText = "<b>" + (activation.SourceController as AdversaryController).ShortTitle + ":</b> " + hintText;
				}

				GameViewController.HintPanel.AddOrUpdateHint(activation, hintText);
			}
			else
			{
				GameViewController.HintPanel.RemoveHint(activation);
			}
		}

		protected virtual string GetSkipButtonText(Activation activation)
		{
			return "Skip";
		}

		protected void UpdateSkipButton(Activation activation)
		{
			if (SkipButton != null)
			{
				SkipButton.gameObject.SetActive(ShouldShowSkipButton(activation));
				SkipButton.Label.text = GetSkipButtonText(activation);
			}
		}

		protected virtual bool ShouldShowSkipButton(Activation activation)
		{
			return activation.CanBeUsedByView && activation.IsOptional;
		}

		public virtual void UpdateDimmingPanel(Activation activation, bool? shouldShow = null)
		{
			if (DimmingPanel != null)
			{
				// figure out if this Activation can/wants to take focus
				bool show = shouldShow ?? activation.CanBeUsedByView;
				show = show && UseDimmingPanel(activation);

				// show/hide the panel
				if (show)
				{
					DimmingPanel.Show(true);
				}
				else
				{
					DimmingPanel.Hide(true);
				}

				// find the source card and do what we must to bring it in front
				CardView sourceCard = FindSourceCardView(activation);
				if (sourceCard != null)
				{
					// The source card is moved in front or back in step with the panel so it stays
					// visible above the dimming.
					sourceCard.SetInFront(show);
				}
			}

		}

		protected CardView FindSourceCardView(Activation activation) {
			CardView cardView = null;
			// get a view for the card that sent the activation
			CardController cardController = activation.SourceCardController;
			if (cardController != null)
			{
				cardView = GameViewController.FindCardView(cardController, true);
			}
			
			return cardView;
		}

		protected virtual bool UseDimmingPanel(Activation activation)
		{
			return true;
		}

		/// <summary>
		/// Some Activation Views are able to help the tutorial filter
		/// what the player can and cannot click on. This will be called
		/// by the Tutorial Manager whenever it issues (or unissues) a 
		/// restricted item command. 
		/// </summary>
		/// <param name="activation"></param>
		/// <param name="show"></param>
		public virtual void ShowTutorialEffect(Activation activation, bool show)
		{
		}

		/// <summary>
		/// useThe takes priority over useA. Mixed piece kinds, or island pieces of several types,
		/// fall back to "piece".
		/// </summary>
		protected string GetPieceText(IEnumerable<PieceController> pieces, bool useThe = false, bool useA = true)
		{
			string article = "";
			if (useThe)
			{
				article = "the ";
			}
			else if (useA)
			{
				article = "a ";
			}

			string type = "piece";
			if (pieces.Any())
			{
				if (pieces.All(p => p is PresenceController))
				{
					type = "{Presence}";
				}
				else if (pieces.All(p => p is IslandPieceController))
				{
					var pieceTypes = pieces.Cast<IslandPieceController>().Select(p => p.IslandPieceType).Distinct();

					if (pieceTypes.Count() == 1)
					{
						var pieceType = pieceTypes.First();
						type = string.Format("{{{0}}}", pieceType);

						// "an" only appears when useA is false, so the default "a {Explorer}" is
						// kept as is.
						if (pieceType == IslandPieceType.Explorer && !useA)
						{
							article = "an ";
						}
					}
				}
				else if (pieces.All(p => p is BlightPieceController))
				{
					type = "{Blight}";
				}
			}

			return article + type;
		}
	}
}
