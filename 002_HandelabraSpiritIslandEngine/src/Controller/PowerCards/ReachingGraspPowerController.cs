/*
 * Applies a status effect to the target spirit that modifies its range by 2, with this power
 * controller as the effect's source.
 */
using System.Collections;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Controller.PowerCards
{
    public class ReachingGraspPowerController : PowerController
    {
        public ReachingGraspPowerController(GameController gameController, BaseController powerOwner, Model.Power power) : base(gameController, powerOwner, power)
        {
        }


        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            var targetSpirit = target as SpiritController;
            // Only the target spirit is in the array, so the owner's range changes only when it
            // targets itself.
            var coroutine = GameController.CreateModifyRangeStatusEffect(this, new[] { targetSpirit }, 2);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
        }
    }
}
