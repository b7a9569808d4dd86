/*
 * Creates a status effect that skips invader actions in the target land, with this power as its
 * source and null as the third argument. It is a single step, and the power finishes only when
 * that coroutine does.
 */
using System.Collections;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Controller.VitalStrengthOfTheEarth
{
    public class AYearOfPerfectStillnessPowerController : PowerController
    {
        public AYearOfPerfectStillnessPowerController(GameController gameController, BaseController powerOwner, Model.Power power)
            : base(gameController, powerOwner, power)
        {
        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            var targetLand = target as LandController;

            var skipInvaders = GameController.CreateSkipInvaderActionsStatusEffect(this, targetLand, null);
            GameController.ExhaustCoroutine(skipInvaders);
            yield return GameController.StartCoroutine(skipInvaders);
        }
    }
}
