/*
 * Lets the player choose a spirit. Activate enables the view of every offered spirit with a
 * callback that submits that spirit through IntendActivation. Deactivate disables the same views
 * and returns the base result. The hint depends on the selection reason: paying energy and
 * forgetting a power or destroying presence have their own wording, and every other reason gets a
 * generic sentence.
 */
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
    public class SelectSpiritActivationView : ActivationView
    {
        public override void Activate(Activation activation, bool allowProceed)
        {
            base.Activate(activation, allowProceed);

            var ss = activation as SelectSpiritActivation;

            Debug.Log("Select spirit reason: " + ss.SelectSpiritReason);
            foreach (var spirit in ss.SpiritChoices)
            {
                // Each callback captures its own loop spirit, so clicking a spirit's view submits
                // that spirit.
                GameViewController.FindSpiritView(spirit).ActivateForSelectSpirit(ss, () =>
                {
                    IntendActivation(activation, allowProceed, spirit);
                });
            }
        }

        public override bool Deactivate(Activation activation)
        {
            var oldCanBeUsedByView = base.Deactivate(activation);

            var ss = activation as SelectSpiritActivation;
            foreach (var spirit in ss.SpiritChoices)
            {
                GameViewController.FindSpiritView(spirit).DeactivateForSelectSpirit(ss);
            }
            return oldCanBeUsedByView;
        }

        protected override string GetHintText(Activation activation)
        {
            var ss = activation as SelectSpiritActivation;
            var result = "Click a spirit to select them.";
            switch (ss.SelectSpiritReason)
            {
                case SelectSpiritReason.PayEnergy: result = "Click a spirit to spend their energy."; break;
                case SelectSpiritReason.ForgetPowerOrDestroyPresence: result = "Click a spirit to have them forget a power or destroy {Presence}."; break;
            }
            return result;
        }
    }
}
