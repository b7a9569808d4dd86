/*
 * Resolves a power against one land. It deals 2 damage there through DistributeDamage, with this
 * controller as the only damage source, and then pushes an Explorer out of that land through
 * ActivatePush. The damage step is yielded to completion before the push begins, so the push sees
 * the pieces left after the damage.
 */
using System.Collections;
using System.Collections.Generic;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller.PowerCards
{
    public class RouseTheTreesAndStonesPowerController : PowerController
    {
        public RouseTheTreesAndStonesPowerController(GameController gameController, BaseController powerOwner, Power power)
            : base(gameController, powerOwner, power)
        {

        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            // Precondition: the target is a LandController, since the as-cast yields null for any
            // other target.
            var targetLand = target as LandController;
            var coroutine = this.GameController.DistributeDamage(source, this.ToEnumerable<DamageSource>(), 2, targetLand);
            this.GameController.ExhaustCoroutine(coroutine);
            yield return this.GameController.StartCoroutine(coroutine);

            // Both count arguments are 1, and the predicate limits the push to Explorers.
            coroutine = this.GameController.ActivatePush(source, this.OwnerSpiritController, targetLand, p => p.IsExplorer, 1, 1);
            this.GameController.ExhaustCoroutine(coroutine);
            yield return this.GameController.StartCoroutine(coroutine);
        }
    }
}
