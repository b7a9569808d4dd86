/*
 * Reads the owning spirit's sun, earth and plant counts, with elementsInUse passed along, and uses
 * them to choose a strength for a repeat-power status effect on the target spirit. Below 1 sun, 2
 * earth and 2 plant, nothing happens. Otherwise the amount is 6, 3 or 1 depending on higher
 * thresholds. The effect is created only when this power's RepeatList is empty.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller.VitalStrengthOfTheEarth
{
    public class GiftOfStrengthPowerController : PowerController
    {
        public GiftOfStrengthPowerController(GameController gameController, BaseController owner, Model.Power power): base(gameController, owner, power)
        {

        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            var numberOfSuns = OwnerSpiritController.GetNumberOfElements(ElementType.Sun, elementsInUse);
            var numberOfEarths = OwnerSpiritController.GetNumberOfElements(ElementType.Earth, elementsInUse);
            var numberOfPlants = OwnerSpiritController.GetNumberOfElements(ElementType.Plant, elementsInUse);

            if (numberOfSuns >= 1 && numberOfEarths >= 2 && numberOfPlants >= 2)
            {
                var powerAmount = 1;

                // The tiers are checked highest first. For example, 2 sun, 4 earth and 3 plant
                // gives 6. 2 sun, 4 earth and 2 plant misses on plant but meets the next tier,
                // giving 3. 1 sun, 5 earth and 3 plant stays at 1.
                if (numberOfSuns >= 2 && numberOfEarths >= 4 && numberOfPlants >= 3)
                {
                    powerAmount = 6;
                }
                else if(numberOfSuns >= 2 && numberOfEarths >= 3)
                {
                    powerAmount = 3;
                }

                var spiritTarget = target as SpiritController;

                //only allow one of these cards in play at a time
                if (!Power.RepeatList.Any())
                {
                    var coroutine = GameController.CreateRepeatPowerStatusEffect(this, spiritTarget, 1, false, powerAmount);
                    GameController.ExhaustCoroutine(coroutine);
                    yield return GameController.StartCoroutine(coroutine);
                }
            }
        }
    }
}
