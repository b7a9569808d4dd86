/*
 * Turns a location-choice activation into clickable locations on the island, plus a hint sentence.
 * Activate enables the view of every offered location, or only the one whose identifier matches
 * the restricted choice. Each view's callback submits the clicked location through
 * IntendActivation. Deactivate and UpdateDisplay walk every offered location, not just the
 * restricted one, and skip any location that has no view. GetHintText picks a sentence from the
 * selection reason. GetSkipButtonText relabels the skip button when skipping hands the choice to
 * automatic resolution.
 */
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
    public class SelectLocationActivationView : ActivationView
    {
        public override void Activate(Activation activation, bool allowProceed)
        {
            base.Activate(activation, allowProceed);

            var sl = activation as SelectLocationActivation;
            var restricted = GetRestrictedChoice(activation);

            foreach (var location in sl.LocationChoices)
            {
                // A null restriction shows every location; otherwise only the location whose
                // identifier equals it is enabled. For example, with choices A, B and C and
                // restriction B, only B becomes clickable.
                var showChoice = (restricted == null || location.Identifier == restricted);

                if (showChoice)
                {
                    var locationView = GameViewController.FindLocationView(location);
                    // A location with no view is passed over, so it stays among the activation's
                    // choices but cannot be clicked.
                    if (locationView != null)
                    {
                        locationView.ActivateForSelectLocation(sl, this, (choice) =>
                        {
                            IntendActivation(activation, allowProceed, choice);
                        });
                    }
                }
            }
            // The camera reset runs as a coroutine started on this component, after all offered
            // locations have been enabled.
            StartCoroutine(IslandView.ResetCamera(false));
        }

        public override bool Deactivate(Activation activation)
        {
            var oldCanBeUsedByView = base.Deactivate(activation);

            var sl = activation as SelectLocationActivation;
            // Every offered location is deactivated here, including any that the restriction left
            // inactive during Activate.
            foreach (var location in sl.LocationChoices)
            {
                var locationView = GameViewController.FindLocationView(location);
                if (locationView != null)
                {
                    locationView.DeactivateForSelectLocation(sl);
                }
            }
            return oldCanBeUsedByView;
        }

        public override void UpdateDisplay(Activation activation)
        {
            base.UpdateDisplay(activation);

            var sl = activation as SelectLocationActivation;
            // After the base update, each offered location that has a view refreshes its own
            // display for this activation.
            foreach (var location in sl.LocationChoices)
            {
                var locationView = GameViewController.FindLocationView(location);
                if (locationView != null)
                {
                    locationView.UpdateDisplayForSelectLocation(sl);
                }
            }
        }

        protected override string GetSkipButtonText(Activation activation)
        {
            // When a skip resolves the choice automatically, the button reads "Choose For Me";
            // otherwise the base label is kept.
            if (activation.SkipToAutoResolve)
            {
                return "Choose For Me";
            }
            return base.GetSkipButtonText(activation);
        }

        protected override string GetHintText(Activation activation)
        {
            var sl = activation as SelectLocationActivation;

            string result;
            // Each reason maps to one fixed sentence. Braced words such as {Explorer} are returned
            // exactly as written.
            switch (sl.SelectLocationReason)
            {
                case SelectLocationReason.AddingExplorer: result = "Click a land to add an {Explorer} to it."; break;
                case SelectLocationReason.AddingPresence: result = "Click a land to add {Presence} to it."; break;
                case SelectLocationReason.AddingTown: result = "Click a land to add a {Town} to it."; break;
                case SelectLocationReason.BuildingInLand: result = "Click a land to build in it."; break;
                case SelectLocationReason.RavageLand: result = "Click a land to ravage in it."; break;
                case SelectLocationReason.CascadingBlight: result = "Click a land to cascade {Blight} to that land."; break;
                case SelectLocationReason.DealDamage:
                    // Amount is nullable. With a value of 2 the hint reads "Click a land to deal 2
                    // damage."; without a value the number is left out.
                    if (sl.Amount != null)
                    {
                        result = $"Click a land to deal {sl.Amount} damage.";
                    }
                    else
                    {
                        result = "Click a land to deal damage.";
                    }
                    break;
                case SelectLocationReason.Defend:
                    if (sl.Amount != null)
                    {
                        result = $"Click a land to Defend {sl.Amount}.";
                    }
                    else
                    {
                        result = "Click a land to Defend.";
                    }
                    break;
                case SelectLocationReason.Gather: result = "Click a land to gather into."; break;
                case SelectLocationReason.GatherAndDamage: result = "Click a land to gather into and deal damage."; break;
                // MovePieceToLand and MovePieceToLegalPosition name the pieces being moved, taken
                // from the associated pieces.
                case SelectLocationReason.MovePieceToLand:
                    {
                        var moveText = GetPieceText(sl.AssociatedPieces, useA: true);
                        result = "Click a land to move " + moveText + " to it.";
                    }
                    break;
                case SelectLocationReason.MovePieceToLegalPosition:
                    {
                        var moveText = GetPieceText(sl.AssociatedPieces, useA: true);
                        result = "Click a legal position to move " + moveText + " to it.";
                    }
                    break;
                case SelectLocationReason.PerformPower: result = "Click a land to perform the power action on it."; break;
                // Not every choice here is a land: this reason's hint asks for a power deck
                // instead.
                case SelectLocationReason.PowerDeckToDrawFrom: result = "Click a power deck to gain cards from it."; break;
                case SelectLocationReason.Push: result = "Click a land to push from."; break;
                case SelectLocationReason.PushOrGather: result = "Click a land to push from or gather into."; break;
                case SelectLocationReason.RemoveBlight: result = "Click a land to remove {Blight} from it."; break;
                case SelectLocationReason.RemovingInvaders: result = "Click a land to remove Invaders from it."; break;
                case SelectLocationReason.ReplacingInvaders: result = "Click a land to replace Invaders in it."; break;
                case SelectLocationReason.SelectEffect: result = "Click a land to select it for the effect."; break;
                case SelectLocationReason.DestroyPresenceAndPush: result = "Click a land to destroy presence and push pieces from."; break;
                case SelectLocationReason.MovePresence: result = "Click a land to move presence into."; break;
                case SelectLocationReason.InnerLand: result = "Click a land to select it as an Inner land."; break;

                default:
                    // An unrecognised reason still gets a generic sentence, after a warning is
                    // logged and Debug.Break pauses play in the Unity editor.
                    result = "Click a land to select it.";
                    Debug.LogWarning($"Unhandled SelectLocationReason: {sl.SelectLocationReason}");
                    Debug.Break();
                    break;
            }
            return result;
        }
    }
}
