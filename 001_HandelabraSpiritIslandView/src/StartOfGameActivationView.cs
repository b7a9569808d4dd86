/*
 * Resolves the start-of-game activation without any player input. Activate runs the base setup,
 * then a coroutine waits one frame and submits the activation with no choice.
 */
using Handelabra.SpiritIsland.Engine.Controller;
using System.Collections;

namespace Handelabra.SpiritIsland.View
{
    public class StartOfGameActivationView : ActivationView
    {
        public override void Activate(Activation activation, bool allowProceed)
        {
            base.Activate(activation, allowProceed);

            StartCoroutine(Proceed(activation, allowProceed));
        }

        private IEnumerator Proceed(Activation activation, bool allowProceed)
        {
            yield return null;
            IntendActivation(activation, allowProceed);
        }
    }
}
