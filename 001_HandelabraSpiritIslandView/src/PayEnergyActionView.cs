/*
 * Refreshes the paying spirit's energy display after energy has been paid, then waits a single
 * frame.
 */
using Handelabra.SpiritIsland.Engine.Controller;
using System.Collections;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
    public class PayEnergyActionView : GameActionView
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
            PayEnergyAction payAction = action as PayEnergyAction;

            SpiritView spiritView = this.GameViewController.FindSpiritView(payAction.SpiritPayingEnergy);

            spiritView.UpdateEnergy(null, payAction, true);
            yield return null;
        }
    }
}
