/*
 * After a scenario-specific action, finds the land view for the action's location and shows the
 * scenario's effect there. Locations that are not lands only get the log line.
 */
using Handelabra.SpiritIsland.Engine.Controller;
using System.Collections;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
    public class ScenarioUniqueActionView : GameActionView
    {
        public override bool ImplementsDidPerformAction { get { return true; } }
        public override IEnumerator DidPerformAction(GameAction action)
        {
            Debug.Log("ScenarioUniqueActionView.DidPerformAction: " + action);

            LocationController locationController = (action as ScenarioUniqueAction).LocationForAction;
            // An is check is also false for a null location, so a missing location skips the land
            // lookup entirely.
            if (locationController is LandController)
            {
                LandView landView = IslandView.FindLandView(locationController as LandController);
                landView.ShowScenarioEffect(action.GameController.ScenarioController);
            }
            
            yield return null;
        }
    }
}
