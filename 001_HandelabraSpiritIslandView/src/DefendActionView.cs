/*
 * After a defend action resolves, goes through each defended land that has a land view and
 * refreshes its defend indicator. It plays the defend effect only when that land's defense value
 * is above zero.
 */
using System.Collections;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
    public class DefendActionView : GameActionView
    {
        public override bool ImplementsDidPerformAction => true;

        public override IEnumerator DidPerformAction(Engine.Controller.GameAction action)
        {
            foreach (var location in (action as Engine.Controller.DefendAction).LandsToDefend)
            {
                LandView landView = GameViewController.FindLocationView(location) as LandView;
                if (landView != null)
                {
                    // A land whose defense is zero still gets its indicator refreshed, but without
                    // the effect.
                    if (location.DefenseValue > 0)
                    {
                        EffectsHelper.PlayEffect("Defend");
                    }
                    landView.UpdateDefendIndicator();
                }
            }
            yield return null;
        }
    }
}
