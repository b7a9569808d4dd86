/*
 * After a spirit gains elements, updates that spirit's element display with animation. If the full
 * card panel is active, its innate power views are refreshed immediately. The coroutine then waits
 * for the spirit's own innate power views to animate, and only then reports the action to the
 * social helper.
 */
using System.Collections;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
    public class GainElementsActionView : GameActionView
    {
        public override bool ImplementsDidPerformAction => true;

        public override IEnumerator DidPerformAction(Engine.Controller.GameAction action)
        {
            Engine.Controller.GainElementsAction gain = action as Engine.Controller.GainElementsAction;
            Engine.Controller.SpiritController spirit = gain.SpiritGainingElements;
            SpiritView spiritView = GameViewController.FindSpiritView(spirit);
            spiritView.UpdateElements(gain.ElementsToGain, true);
            if (GameViewController.FullCardPanel.isActiveAndEnabled)
            {
                GameViewController.FullCardPanel.UpdateSpiritInnatePowerViewsImmediate();
            }
            yield return StartCoroutine(spiritView.UpdateInnatePowerViewsAnimated());
            SISocialHelper.CheckGainElementsAction(gain);
        }
    }
}
