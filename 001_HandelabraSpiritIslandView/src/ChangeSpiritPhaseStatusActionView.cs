/*
 * Overrides both the before and after hooks with coroutines that only wait one frame, so this view
 * adds no animation.
 */
using System.Collections;
using Handelabra.SpiritIsland.Engine.Controller;

namespace Handelabra.SpiritIsland.View
{
    public class ChangeSpiritPhaseStatusActionView : GameActionView
    {
        public override IEnumerator WillPerformAction(GameAction action)
        {
            yield return null;
        }

        public override IEnumerator DidPerformAction(GameAction action)
        {
            yield return null;
        }
    }
}
