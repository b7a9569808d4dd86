/*
 * Gives the target spirit 3 energy and then, when Power.RepeatList is empty, grants that spirit a
 * status effect to repeat powers. The number of repeat uses depends on the owner's sun, fire and
 * air in use.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller.PowerCards
{
    public class PowerstormPowerController : PowerController
    {
        public PowerstormPowerController(GameController gameController, BaseController powerOwner, Model.Power power) : base(gameController, powerOwner, power)
        {
        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            var targetSpirit = target as SpiritController;
            var gainEnergyAction = GameController.GainEnergy(source, targetSpirit, 3);
            var coroutine = GameController.DoAction(gainEnergyAction);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);

            int repeatPowerAmount = 1;
            int sunCount = OwnerSpiritController.GetNumberOfElements(ElementType.Sun, elementsInUse);
            int fireCount = OwnerSpiritController.GetNumberOfElements(ElementType.Fire, elementsInUse);
            int airCount = OwnerSpiritController.GetNumberOfElements(ElementType.Air, elementsInUse);
            // Uses start at 1 and become 3 with at least 2 sun, 2 fire and 3 air; sun 2, fire 2,
            // air 2 still gives 1.
            if (sunCount >= 2 && fireCount >= 2 && airCount >= 3)
            {
                repeatPowerAmount += 2;
            }

            // When RepeatList has any entry, the energy is still gained but no repeat effect is
            // created.
            if (!Power.RepeatList.Any())
            {
                coroutine = GameController.CreateRepeatPowerStatusEffect(this, targetSpirit, numberOfUses: repeatPowerAmount);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
            }
        }
    }
}
