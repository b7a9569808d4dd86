/*
 * Gathers up to 3 Dahan into the target land and then pushes up to 3 Dahan out of it, with 0 as
 * the minimum for each, so the spirit may move none.
 */
using System.Collections;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Controller.PowerCards
{
    public class CallToMigratePowerController : PowerController
    {
        public CallToMigratePowerController(GameController gameController, BaseController powerOwner, Model.Power power) : base(gameController, powerOwner, power)
        {
        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            var coroutine = GameController.ActivateGather(source, OwnerSpiritController, target as LandController, (p) => p.IsDahan, 0, 3);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
            // The push starts only after the gather finishes, so Dahan just gathered are among the
            // pieces that can be pushed.
            coroutine = GameController.ActivatePush(source, OwnerSpiritController, target as LandController, (p) => p.IsDahan, 0, 3);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
        }
    }
}
