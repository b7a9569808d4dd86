/*
 * After a status effect expires, logs it and asks the game view controller to hide that effect's
 * display, finishing after one frame.
 */
using System.Collections;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
    public class ExpireStatusEffectActionView : GameActionView
    {
        public override bool ImplementsDidPerformAction => true;

        public override IEnumerator DidPerformAction(Engine.Controller.GameAction action)
        {
            Engine.Controller.StatusEffectController statusEffectController = (action as Engine.Controller.ExpireStatusEffectAction).StatusEffectController;
            Debug.Log("Expire status effect: " + statusEffectController);
            GameViewController.HideStatusEffect(statusEffectController);
            yield return null;
        }
    }
}
