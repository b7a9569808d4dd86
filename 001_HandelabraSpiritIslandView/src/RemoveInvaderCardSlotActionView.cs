/*
 * Turns a removed invader card slot into a HUD change by passing the action's slot to the HUD's
 * removal coroutine and waiting until it finishes.
 */
using System.Collections;
using UnityEngine;
using Handelabra.SpiritIsland.Engine.Controller;

namespace Handelabra.SpiritIsland.View
{
    public class RemoveInvaderCardSlotActionView : GameActionView
    {
        public override bool ImplementsDidPerformAction { get { return true; } }
        public override IEnumerator DidPerformAction(GameAction action)
        {
            RemoveInvaderCardSlotAction invaderCardSlotAction = action as RemoveInvaderCardSlotAction;

            yield return StartCoroutine(HUDView.RemoveInvaderCardSlot(invaderCardSlotAction.InvaderSlotBeingRemoved));
        }
    }
}
