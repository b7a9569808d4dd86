using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
    /// <summary>
    /// Highlights each offered land and passes the clicked land back to the engine.
    /// </summary>
    public class SelectLocationActivationView : ActivationView
    {
        public override void Activate(Activation activation, bool allowProceed)
        {
            base.Activate(activation, allowProceed);

            var sl = activation as SelectLocationActivation;
            var restricted = GetRestrictedChoice(activation);

            foreach (var location in sl.LocationChoices)
            {
                // With no restriction every offered land is shown; otherwise only the land whose
                // identifier matches the restricted choice.
                var showChoice = (restricted == null || location.Identifier == restricted);

                if (showChoice)
                {
                    var locationView = GameViewController.FindLocationView(location);
                    // A choice may have no view on screen; it is skipped rather than failing the
                    // whole activation.
                    if (locationView != null)
                    {
                        locationView.ActivateForSelectLocation(sl, this, (choice) =>
                        {
                            IntendActivation(activation, allowProceed, choice);
                        });
                    }
                }
            }
            // The camera is reset after the lands are activated, so the highlighted choices are
            // seen from the default view.
            StartCoroutine(IslandView.ResetCamera(false));
        }

        public override bool Deactivate(Activation activation)
        {
            var oldCanBeUsedByView = base.Deactivate(activation);

            var sl = activation as SelectLocationActivation;
            // Deactivates every offered land, not only those that passed the restriction, so
            // nothing stays highlighted.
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
            // When the engine can pick by itself, the skip button offers that instead of the base
            // text.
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
            // Every reason should map to its own hint; the default branch logs and pauses the
            // editor so a new reason gets noticed.
            switch (sl.SelectLocationReason)
            {
                case SelectLocationReason.AddExplorer: result = "Click a land to add an {Explorer} to it."; break;
                case SelectLocationReason.AddPresence: result = "Click a land to add {Presence} to it."; break;
                case SelectLocationReason.AddTown: result = "Click a land to add a {Town} to it."; break;
                case SelectLocationReason.Build: result = "Click a land to build in it."; break;
                case SelectLocationReason.Ravage: result = "Click a land to ravage in it."; break;
                case SelectLocationReason.Cascade: result = "Click a land to cascade {Blight} to that land."; break;
                // Amount may be null, so the number is left out of the hint rather than printed as
                // blank.
                case SelectLocationReason.DealDamage:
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
                case SelectLocationReason.GatherInto: result = "Click a land to gather into."; break;
                case SelectLocationReason.GatherIntoAndDealDamage: result = "Click a land to gather into and deal damage."; break;
                // Move and MoveSinglePiece name the pieces being moved, taken from the associated
                // pieces.
                case SelectLocationReason.Move:
                    {
                        var moveText = GetPieceText(sl.AssociatedPieces, useArticle: true);
                        result = "Click a land to move " + moveText + " to it.";
                    }
                    break;
                case SelectLocationReason.MoveSinglePiece:
                    {
                        var moveText = GetPieceText(sl.AssociatedPieces, useArticle: true);
                        result = "Click a legal position to move " + moveText + " to it.";
                    }
                    break;
                case SelectLocationReason.PerformPowerAction: result = "Click a land to perform the power action on it."; break;
                case SelectLocationReason.SelectAPowerDeck: result = "Click a power deck to gain cards from it."; break;
                case SelectLocationReason.PushFrom: result = "Click a land to push from."; break;
                case SelectLocationReason.PushFromOrGatherInto: result = "Click a land to push from or gather into."; break;
                case SelectLocationReason.RemoveBlight: result = "Click a land to remove {Blight} from it."; break;
                case SelectLocationReason.RemoveInvader: result = "Click a land to remove Invaders from it."; break;
                case SelectLocationReason.ReplaceInvader: result = "Click a land to replace Invaders in it."; break;
                case SelectLocationReason.SelectForEffect: result = "Click a land to select it for the effect."; break;
                case SelectLocationReason.SelectForDestroyPresenceAndPushPiecesFrom: result = "Click a land to destroy presence and push pieces from."; break;
                case SelectLocationReason.SelectForMoveIntoOrHaveSpiritDestroyPresence: result = "Click a land to move presence into."; break;
                case SelectLocationReason.SelectAsInner: result = "Click a land to select it as an Inner land."; break;

                default:
                    result = "Click a land to select it.";
                    Debug.LogWarning($"Unhandled SelectLocationReason: {sl.SelectLocationReason}");
                    Debug.Break();
                    break;
            }
            return result;
        }
    }
}
