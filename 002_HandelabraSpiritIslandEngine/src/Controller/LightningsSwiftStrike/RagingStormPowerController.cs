/*
 * Deals 1 damage in the target land, and the filter limits that damage to invader pieces.
 */
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Controller.LightningsSwiftStrike
{
    public class RagingStormPowerController : PowerController
    {
        public RagingStormPowerController(GameController gameController, BaseController powerOwner, Model.Power power)
            : base(gameController, powerOwner, power) { }

        public override System.Collections.IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            var targetLand = target as LandController;

            // DealDamage only builds the action. The damage takes effect once DoAction's coroutine
            // is exhausted and started below.
            var damage = GameController.DealDamage(source, this, targetLand, 1, (ip) => ip.IsInvader);
            var coroutine = GameController.DoAction(damage);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);

        }
    }
}
