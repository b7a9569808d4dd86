/*
 * After a status effect is added, shows that effect through the game view controller and then
 * yields a single frame.
 */
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using System.Collections;

namespace Handelabra.SpiritIsland.View
{
    public class AddStatusEffectActionView : GameActionView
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
            AddStatusEffectAction addStatusAction = action as AddStatusEffectAction;
            // The effect shown is the controller carried on the action. No animation is started
            // here, so there is nothing to wait for.
            this.GameViewController.ShowStatusEffect(addStatusAction.StatusEffectController);    
            yield return null;
        }
    }
}
