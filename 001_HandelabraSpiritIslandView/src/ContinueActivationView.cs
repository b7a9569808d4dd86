/*
 * Drives one shared continue button for continue activations. Activate labels and shows the
 * button, then attaches a click handler that either opens a confirmation panel or intends the
 * activation directly, and records that handler per activation in _callbacks. UpdateDisplay
 * re-attaches a recorded handler while its activation is usable and detaches it otherwise.
 * Deactivate and the click paths forget a handler for good through RemoveCallback. The button's
 * interactable flag comes from whether any recorded activation is usable, so several activations
 * can share the one button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;

namespace Handelabra.SpiritIsland.View
{
	public class ContinueActivationView : ActivationView
	{
		public ActivationButton ContinueButton;
		public GameObject ConfirmEndPanel;
		public Button ConfirmEndButton;
		public TextMeshProUGUI ConfirmEndLabel;

		/// <summary>
		/// Maps each continue activation to the exact delegate added to the button's onClick.
		/// RemoveListener only matches that same delegate instance, so it is kept here for later
		/// removal.
		/// </summary>
		[NonSerialized]
		private Dictionary<ContinueActivation, UnityAction> _callbacks = new Dictionary<ContinueActivation, UnityAction>();

		public override void Activate(Activation activation, bool allowProceed)
		{
			base.Activate(activation, allowProceed);

			var ca = activation as ContinueActivation;
			var button = ContinueButton;
			UpdateButtonLabel(ca, button);

			button.gameObject.SetActive(ca.CanBeUsedByView);

			// Keep the button clickable while any continue activation can be used.
			bool hasAnyContinueActivation = _callbacks.Keys.Any(a => a.CanBeUsedByView);
			// The current activation is only added to _callbacks at the end of Activate, so its
			// own usability has to be OR'd in here.
			bool shouldButtonBeInteractable = ca.CanBeUsedByView || hasAnyContinueActivation;
			button.Button.interactable = shouldButtonBeInteractable;

			UnityAction intendAction = () => {
				UnityEngine.Debug.Log("Continue button clicked for " + ca.ContinueReason);

				// We need to confirm certain continue actions.
				string warning = null;
				var gameController = ca.GameController;
				// Activations the game view reports as prevented don't count as usable, so they
				// never trigger a warning.
				var allUsableActivations = gameController.Activations.Where(a => a.CanBeUsedByView && !GameViewController.IsActivationPrevented(a));
				switch (ca.ContinueReason) {
				case ContinueReason.FinishedUsingPowers:
					if (allUsableActivations.Any(a => a is UsePowerActivation)) {
						warning = "Warning: You can use more Powers!";
					}
					break;
				case ContinueReason.FinishedPlayingPowerCards:
					// Leftover playable cards only trigger the warning in the spirit phase state;
					// in other states this reason ends without confirmation.
					if (gameController.StateController.StateType == StateType.SpiritPhase) {
						if (allUsableActivations.Any(a => a is PlayPowerCardActivation)) {
							warning = "Warning: You can play more Power cards!";
						}
					}
					break;
				}
				// Confirm with the player that they want to end the ability phase with usuable powers.
				if (warning != null) {
					ConfirmEndPanel.SetActive(true);
					ConfirmEndLabel.text = warning;

					// Clearing first means repeated clicks on the continue button leave only one
					// confirm handler, so a single confirm intends the activation once.
					ConfirmEndButton.onClick.RemoveAllListeners();
					ConfirmEndButton.onClick.AddListener(() => {
						RemoveCallback(ca, true);
						ConfirmEndButton.onClick.RemoveAllListeners();
						ConfirmEndPanel.SetActive(false);
						IntendActivation(activation, allowProceed);
						return;
					});
					// Nothing is intended yet; the activation stays pending until the confirm
					// button is clicked, and its continue handler stays attached.
					return;
				}
				// Else intend the activation directly.
				RemoveCallback(ca, true);
				IntendActivation(activation, allowProceed);
			};

			button.Button.onClick.AddListener(intendAction);
			_callbacks[ca] = intendAction;
		}

		public override bool Deactivate(Activation activation)
		{
			base.Deactivate(activation);

			var ca = activation as ContinueActivation;

			ContinueButton.gameObject.SetActive(false);

			RemoveCallback(ca, true);
			ContinueButton.SetInFront(false);
			return true;
		}

		public override void UpdateDisplay(Activation activation)
		{
			base.UpdateDisplay(activation);

			var ca = activation as ContinueActivation;
			var button = ContinueButton;

			// Keep the button clickable while any continue activation can be used.
			bool hasAnyContinueActivation = _callbacks.Keys.Any(a => a.CanBeUsedByView);
			// Unlike Activate, only recorded activations are checked here; ca itself counts only
			// while its handler is still in _callbacks.
			ContinueButton.Button.interactable = hasAnyContinueActivation;

			if (ca.CanBeUsedByView)
			{
				button.gameObject.SetActive(true);
				UpdateButtonLabel(ca, button);

				if (_callbacks.ContainsKey(ca)) {
                    var callback = _callbacks[ca];
                    // Removing before adding keeps a single copy of the listener when
                    // UpdateDisplay runs repeatedly while the activation is usable.
                    button.Button.onClick.RemoveListener(callback);
                    button.Button.onClick.AddListener(callback);
                }
			}
			else
			{
				// Disable the callback when this activation is no longer active.
				RemoveCallback(ca, false);
			}
		}

		/// <summary>
		/// With permanently false the listener is detached but the entry is kept, so UpdateDisplay
		/// can re-attach it once the activation is usable again. With true the entry is dropped and
		/// can't come back. Nothing happens for an activation that has no entry.
		/// </summary>
		void RemoveCallback(ContinueActivation ca, bool permanently)
		{
			if (_callbacks.ContainsKey(ca)) {
                var callback = _callbacks[ca];
                ContinueButton.Button.onClick.RemoveListener(callback);
				if (permanently) {
					_callbacks.Remove(ca);
				}
			}
		}

		private void UpdateButtonLabel(ContinueActivation ca, ActivationButton button)
		{
			string label;
			switch (ca.ContinueReason) {
				case ContinueReason.FinishedMovingPieces:
					label = "Finish Moving Pieces";
					break;
				case ContinueReason.FinishedPhase:
					label = "Finish Phase";
					break;
				case ContinueReason.FinishedPlayingPowerCards:
					label = "Finish Playing Cards";
					break;
				case ContinueReason.FinishedUsingPowers:
					label = "Finish Using Powers";
					break;
				default:
					label = "Skip";
					UnityEngine.Debug.LogWarning("Unhandled ContinueReason: " + ca.ContinueReason);
					// For a reason with no mapping, the label falls back to "Skip" and the editor
					// is paused.
					UnityEngine.Debug.Break();
					break;
			}
			button.Label.text = label;
		}

        public override void ShowTutorialEffect(Activation activation, bool show)
        {
			base.ShowTutorialEffect(activation, show);
            ContinueButton.ShowTutorialEffects(show);
        }
    }
}
