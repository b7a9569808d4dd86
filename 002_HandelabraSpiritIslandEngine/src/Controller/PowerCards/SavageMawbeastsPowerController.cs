/*
 * Works out damage from two independent conditions and deals it to the target land in one
 * DistributeDamage call. A Jungle or Wetland target first generates 1 fear there and adds 1
 * damage, and 3 or more Animal elements in use add another. For example, a Wetland with 3 Animal
 * gives 1 fear and 2 damage, while a land that is neither Jungle nor Wetland with 2 Animal gives
 * no fear and no damage.
 */
using System.Collections;
using System.Collections.Generic;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller.PowerCards
{
    public class SavageMawbeastsPowerController : PowerController
    {
        public SavageMawbeastsPowerController(GameController gameController, BaseController powerOwner, Power power)
            : base(gameController, powerOwner, power)
        {

        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            var targetLand = target as LandController;
            int damageAmount = 0;
            var coroutine = default(IEnumerator);

            if (targetLand.IsJungle || targetLand.IsWetland)
            {
                // The fear is generated before the damage is totalled, so it resolves ahead of any
                // damage.
                coroutine = this.GameController.GenerateFear(source, 1, targetLand);
                this.GameController.ExhaustCoroutine(coroutine);
                yield return this.GameController.StartCoroutine(coroutine);

                damageAmount += 1;
            }

            if (this.OwnerSpiritController.GetNumberOfElements(ElementType.Animal, elementsInUse) >= 3)
            {
                damageAmount += 1;
            }

            // When neither condition holds, this check skips the call, so DistributeDamage is
            // never called with 0.
            if (damageAmount > 0)
            {
                coroutine = this.GameController.DistributeDamage(source, this.ToEnumerable<DamageSource>(), damageAmount, targetLand);
                this.GameController.ExhaustCoroutine(coroutine);
                yield return this.GameController.StartCoroutine(coroutine);
            }
        }
    }
}
