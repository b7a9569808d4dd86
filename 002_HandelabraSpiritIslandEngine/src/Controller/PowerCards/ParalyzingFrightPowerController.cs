/*
 * Generates fear in the target land and then attaches a status effect that makes invaders skip
 * their actions there. The fear amount depends on the owner's air and earth in use.
 */
using System.Collections;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Controller.PowerCards
{
    public class ParalyzingFrightPowerController : PowerController
    {
        public ParalyzingFrightPowerController(GameController gameController, BaseController powerOwner, Model.Power power) : base(gameController, powerOwner, power)
        {
        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            var targetLand = target as LandController;
            int fearAmount = 4;
            int airCount = OwnerSpiritController.GetNumberOfElements(ElementType.Air, elementsInUse);
            int earthCount = OwnerSpiritController.GetNumberOfElements(ElementType.Earth, elementsInUse);
            // Both thresholds are needed: air 2 with earth 3 doubles fear from 4 to 8, while air 1
            // with earth 5 leaves it at 4.
            if (airCount >= 2 && earthCount >= 3)
            {
                fearAmount += 4;
            }

            var coroutine = GameController.GenerateFear(source, fearAmount, targetLand);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);

            // The status effect is created after the fear, with this controller as its source.
            coroutine = GameController.CreateSkipInvaderActionsStatusEffect(this, targetLand);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
        }
    }
}
