/*
 * After a spirit's number of card plays is adjusted, finds that spirit's view and refreshes its
 * card-play display, then yields one frame.
 */
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using System.Collections;

namespace Handelabra.SpiritIsland.View
{
    public class AdjustCardPlaysActionView : GameActionView
    {
        public override bool ImplementsDidPerformAction
        {
            get
            {
                return true;
            }
        }

        public override IEnumerator DidPerformAction(GameAction action)
        {
            AdjustCardPlaysAction adjustCardPlaysAction = action as AdjustCardPlaysAction;
            // The spirit view is looked up from SpiritAdjustingCardPlays on the action, and the
            // action itself is handed to UpdateCardPlays.
            this.GameViewController.FindSpiritView(adjustCardPlaysAction.SpiritAdjustingCardPlays).UpdateCardPlays(null, adjustCardPlaysAction, true);
            yield return null;
        }
    }
}
