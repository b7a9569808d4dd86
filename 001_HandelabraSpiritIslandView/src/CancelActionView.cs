/*
 * When an action is cancelled, resets the island camera and waits until that reset coroutine has
 * finished.
 */
using System.Collections;
using Handelabra.SpiritIsland.Engine.Controller;

namespace Handelabra.SpiritIsland.View
{
    public class CancelActionView : GameActionView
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
            yield return StartCoroutine(IslandView.ResetCamera());
        }
    }
}
