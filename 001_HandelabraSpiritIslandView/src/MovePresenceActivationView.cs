/*
 * Lets the player drag presence in one of two modes per activation, kept in
 * _movingPresenceOnBoard. In one mode the presence has no owner land yet; in the other it already
 * sits on a land. _allowProceed keeps the flag given to Activate, so UpdateDisplay can rebuild the
 * intend callback without it. Activate and UpdateDisplay hand an intend callback and restriction
 * values to both the island view and the spirit view. AllowMovingPresence and AllowDestinationLand
 * are public checks against the current mode and restrictions. ToggleMovingPresenceOnBoard flips
 * the mode and redraws, and Deactivate clears both views and both dictionary entries.
 */
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
    public class MovePresenceActivationView : ActivationView
    {
        [NonSerialized]
        private Dictionary<MovePresenceActivation, bool> _movingPresenceOnBoard = new Dictionary<MovePresenceActivation, bool>();

        [NonSerialized]
        private Dictionary<MovePresenceActivation, bool> _allowProceed = new Dictionary<MovePresenceActivation, bool>();

        public override void Activate(Activation activation, bool allowProceed)
        {
            var move = activation as MovePresenceActivation;
            // Starts in the mode where only presence without an owner land can be dragged.
            _movingPresenceOnBoard[move] = false;
            // Stored because UpdateDisplay doesn't receive allowProceed.
            _allowProceed[move] = allowProceed;

			base.Activate(activation, allowProceed);

			Debug.Log($"MovePresenceActivationView.Activate, presence: ({move.PresenceChoices.Select(p => p.OwnerLocationController.Identifier).ToRecursiveString(", ")}), destinations: {move.DestinationChoices.Select(c => c.Identifier).ToRecursiveString(", ")}", this);

            Action<PresenceController, LocationController> callback = (presence, location) => {
                IntendActivation(activation, allowProceed, presence, location);
            };

			// The island view gets the restricted destination, while the spirit view gets the
			// restricted presence choice.
			IslandView.ActivateForMovePresence(move, this, GetRestrictedDestination(move), callback);
			GameViewController.FindSpiritView(move.SpiritMovingPresence).ActivateForMovePresence(move, this, GetRestrictedChoice(move), callback);
		}

        public override bool Deactivate(Activation activation)
        {
            bool result = base.Deactivate(activation);

			var move = activation as MovePresenceActivation;

			IslandView.DeactivateForMovePresence(move);
			GameViewController.FindSpiritView(move.SpiritMovingPresence).DeactivateForMovePresence(move);

			_movingPresenceOnBoard.Remove(move);
			_allowProceed.Remove(move);
			return result;
        }

        public override void UpdateDisplay(Activation activation)
        {
			base.UpdateDisplay(activation);

            var move = activation as MovePresenceActivation;
            // Indexing throws unless Activate has run for this activation and Deactivate hasn't
            // yet.
            var allowProceed = _allowProceed[move];

			Debug.Log($"MovePresenceActivationView.UpdateDisplay, presence: ({move.PresenceChoices.Select(p => p.OwnerLocationController.Identifier).ToRecursiveString(", ")}), destinations: {move.DestinationChoices.Select(c => c.Identifier).ToRecursiveString(", ")}", this);

			Action<PresenceController, LocationController> intend = (presence, location) => {
				IntendActivation(activation, allowProceed, presence, location);
			};

			IslandView.UpdateDisplayForMovePresence(move, this, GetRestrictedChoice(move), GetRestrictedDestination(move), intend);
			GameViewController.FindSpiritView(move.SpiritMovingPresence).UpdateDisplayForMovePresence(move, this, GetRestrictedChoice(move), intend);
        }

        protected override IEnumerable<LocationController> GetPossibleDropLocations(Activation activation, BaseView draggedView)
        {
			var move = activation as MovePresenceActivation;
			var possibleDestinations = move.DestinationChoices;
			string restrictedDestination = GetRestrictedDestination(move);
			// A restricted destination narrows the choices to the land with that Identifier; null
			// leaves all destination choices open.
			if (restrictedDestination is not null)
            {
				possibleDestinations = possibleDestinations.Where(c => c.Identifier == restrictedDestination);
			}
			return possibleDestinations;
		}

        protected override string GetHintText(Activation activation)
        {
            var move = activation as MovePresenceActivation;
            string extra;
			if (_movingPresenceOnBoard[move])
			{
				extra = "{Presence} from a land to reposition it.";
			}
			else
			{
				extra = "{Presence} to a land to add it.";
			}
			return "Click and drag " + extra;
		}
        public bool AllowMovingPresence(MovePresenceActivation activation, PresenceController presence)
        {
			// The presence is allowed only when its being on a land matches the mode. For example,
			// in on-board mode (true) a presence with an owner land passes, and one without a land
			// fails.
			bool allow = (presence.OwnerLandController != null) == _movingPresenceOnBoard[activation];
			if (allow)
			{
                string restrictedPresence = GetRestrictedChoice(activation);
                if (restrictedPresence != null && presence.Identifier != restrictedPresence)
                {
					allow = false;
                }
			}
			return allow;
		}

        public bool AllowDestinationLand(MovePresenceActivation activation, LandController land)
        {
			// Passing null for the dragged view is fine, since this class's
			// GetPossibleDropLocations doesn't read it.
			return GetPossibleDropLocations(activation, null).Contains(land);
		}

        public bool ToggleMovingPresenceOnBoard(MovePresenceActivation activation)
        {
			var moveBoard = !_movingPresenceOnBoard[activation];
			_movingPresenceOnBoard[activation] = moveBoard;

			// Redraws both views with the new mode, then returns that mode.
			UpdateDisplay(activation);

			return moveBoard;
		}
    }
}
