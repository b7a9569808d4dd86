/*
 * Deals damage to a land, summed from two independent conditions, and generates 1 fear when the
 * owning spirit has presence there. The damage ranges from 0 to 2. When it ends at 0, no damage
 * step is started at all.
 */
using System.Collections;
using System.Collections.Generic;

using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller.PowerCards
{
    public class PullBeneathTheHungryEarthPowerController : PowerController
    {
        public PullBeneathTheHungryEarthPowerController(GameController gameController, BaseController powerOwner, Handelabra.SpiritIsland.Engine.Model.Power power) : base(gameController, powerOwner, power)
        {
        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            LandController targetLand = (LandController)target;
            int damageAmount = 0;
            // Presence of the owner in the land gives the fear and 1 damage. The fear is yielded
            // before the land type is checked.
            if (targetLand.PresenceOfSpirit(OwnerSpiritController, false, true) > 0)
            {
                var coroutine = GameController.GenerateFear(source, 1, targetLand);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
                damageAmount++;
            }
            // Sands or Wetland adds one more. A Wetland with presence gets 2 damage, a Sands land
            // without presence gets 1, and any other type without presence gets 0, so nothing
            // happens.
            if (targetLand.LandType == LandType.Sands || targetLand.LandType == LandType.Wetland)
            {
                damageAmount++;
            }
            if (damageAmount > 0)
            {
                var coroutine = GameController.DistributeDamage(source, this.ToEnumerable(), damageAmount, target as LandController);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
            }
        }
    }
}
