using System.Collections;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Controller.OceansHungryGrasp
{
    // Gather 1 explorer, or up to 2 if Land is ocean
    public class CallOfTheDeepsPowerController : PowerController
    {
        public CallOfTheDeepsPowerController(GameController gameController, BaseController powerOwner, Model.Power power)
            : base(gameController, powerOwner, power)
        {
        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            LandController targetLand = target as LandController;
            // minimum to gather
            int minimum = 1;
            // maximum to gather
            int maximum = 1;
            // conditionally add to max if target land is ocean
            if (targetLand.IsOcean)
            {
                // The minimum stays at 1 in both cases. An ocean land allows up to 2 explorers to
                // be gathered, and any other land exactly 1.
                maximum++;
            }
            // gather explorers
            IEnumerator switchCoroutine = GameController.ActivateGather(source, OwnerSpiritController, targetLand, (IslandPieceController ip) => ip.IsExplorer, minimum, maximum);
            GameController.ExhaustCoroutine(switchCoroutine);
            yield return GameController.StartCoroutine(switchCoroutine);
        }
    }
}
