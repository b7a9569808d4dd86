/*
 * Handles the view around time passing, in two paired steps. Before the action, each power view in
 * every spirit's play area is set to ignore layout. After the action, defend indicators are
 * refreshed for the lands clearing defense and damage displays for the pieces clearing damage. The
 * power views then rejoin layout, so layout is suspended only across the action itself.
 */
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using System.Collections;

namespace Handelabra.SpiritIsland.View
{
    public class TimePassesActionView : GameActionView
    {
        public override bool ImplementsWillPerformAction { get { return true; } }
        public override IEnumerator WillPerformAction(GameAction action)
        {
            // Move power cards to their spirit's discard piles
            foreach (SpiritController spiritController in action.GameController.SpiritControllers)
            {
                PowerView[] powerViews = GameViewController.FindSpiritView(spiritController).PlayAreaView.GetComponentsInChildren<PowerView>();
                foreach(PowerView powerView in powerViews)
                {
                    powerView.IgnoreLayout(true);
                }
            }

            yield return null;
        }


        public override bool ImplementsDidPerformAction { get { return true; } }
        public override IEnumerator DidPerformAction(GameAction action)
        {
            TimePassesAction timePassesAction = action as TimePassesAction;

            // Remove Disease (draw defense)
            foreach (LandController landController in timePassesAction.LandClearingDefense)
            {
                // Only the lands listed by the action as clearing defense are refreshed.
                IslandView.FindLandView(landController).UpdateDefendIndicator();
            }

            // Remove Damage
            foreach (DamageTargetController damageTargetController in timePassesAction.DamageTargetsClearingDamage)
            {
                // Damage targets that are not island pieces, and pieces with no view, get no
                // display refresh.
                IslandPieceController islandPieceController = damageTargetController as IslandPieceController;
                if(islandPieceController != null)
                {
                    PieceView pieceView = IslandView.FindPieceView(islandPieceController);
                    if(pieceView != null)
                    {
                        pieceView.ShowDamage(true);
                    }
                }
            }

            // Move power cards to their spirit's discard piles
            foreach (SpiritController spiritController in action.GameController.SpiritControllers)
            {
                // The play area is searched again here, so layout is restored on whichever power
                // views are present after the action.
                PowerView[] powerViews = GameViewController.FindSpiritView(spiritController).PlayAreaView.GetComponentsInChildren<PowerView>();
                foreach (PowerView powerView in powerViews)
                {
                    powerView.IgnoreLayout(false);
                }
            }

            yield return null;
        }
    }
}
