/*
 * Frames ravage actions with camera moves: before the ravage the island camera zooms to the land
 * being ravaged, and after it the camera is reset.
 */
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using System.Collections;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
    public class RavageActionView : GameActionView
    {
        public override bool ImplementsWillPerformAction
        {
            get
            {
                return true;
            }
        }

        public override IEnumerator WillPerformAction(GameAction action)
        {
            RavageAction ravageAction = action as RavageAction;
            // This coroutine ends only when the zoom has finished.
            yield return StartCoroutine(IslandView.ZoomToLand(ravageAction.LandBeingRavaged));
        }

        public override bool ImplementsDidPerformAction
        {
            get
            {
                return true;
            }
        }
        public override IEnumerator DidPerformAction(GameAction action)
        {
            // Ends only once the camera reset has finished.
            yield return StartCoroutine(IslandView.ResetCamera());
        }
    }
}
