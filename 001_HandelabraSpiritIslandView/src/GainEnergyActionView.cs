/*
 * After a spirit gains energy, plays the energy effect and starts the animated updates of the
 * spirit's energy and energy-per-turn displays without waiting on them. It then reports the action
 * to the social helper and ends after one frame.
 */
using System.Collections;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
    public class GainEnergyActionView : GameActionView
    {
        public override bool ImplementsDidPerformAction => true;

        public override IEnumerator DidPerformAction(Engine.Controller.GameAction action)
        {
            Engine.Controller.GainEnergyAction gain = action as Engine.Controller.GainEnergyAction;
            EffectsHelper.PlayEffect("Energy-Gain");
            SpiritView spiritView = GameViewController.FindSpiritView(gain.SpiritGainingEnergy);
            spiritView.UpdateEnergy(gain, null, true);
            spiritView.UpdateEnergyPerTurn(null, animated: true);
            SISocialHelper.CheckGainEnergyAction(gain);
            yield return null;
        }
    }
}
