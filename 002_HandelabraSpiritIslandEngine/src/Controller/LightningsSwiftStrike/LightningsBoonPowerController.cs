/*
 * Targets a spirit and creates a status effect on it that changes power speed, passing true and 2
 * to CreateModifyPowerSpeedStatusEffect. This controller is passed as the effect's source, and the
 * effect runs to completion before the power ends.
 */
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Controller.LightningsSwiftStrike
{
    public class LightningsBoonPowerController : PowerController 
	{
        public LightningsBoonPowerController(GameController gameController, BaseController powerOwner, Model.Power power)
            : base(gameController, powerOwner,power) { }

        public override System.Collections.IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            var targetSpirit = target as SpiritController;

            var coroutine = GameController.CreateModifyPowerSpeedStatusEffect(this, targetSpirit, true, 2);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
        }
    }
}
