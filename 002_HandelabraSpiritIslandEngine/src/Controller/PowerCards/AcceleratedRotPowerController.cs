/*
 * Generates 2 fear in the target land, distributes damage there, and with enough elements in use
 * adds damage and removes one blight. Each step is a coroutine passed through ExhaustCoroutine and
 * then yielded through StartCoroutine before the next step starts, so fear, damage and blight
 * removal happen in that order. The element counts are read once and reused for both threshold
 * checks.
 */
using System.Collections;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Controller.PowerCards
{
    public class AcceleratedRotPowerController : PowerController
    {
        public AcceleratedRotPowerController(GameController gameController, BaseController powerOwner, Model.Power power) : base(gameController, powerOwner, power)
        {
        }
        
        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            var targetLand = target as LandController;
            var coroutine = GameController.GenerateFear(source, 2, targetLand);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
            // Base damage is 4 and becomes 9 only with at least 3 sun, 2 water and 3 plant; for
            // example sun 3, water 2, plant 2 stays at 4 because plant falls short.
            int damageAmount = 4;
            int sunCount = OwnerSpiritController.GetNumberOfElements(ElementType.Sun, elementsInUse);
            int waterCount = OwnerSpiritController.GetNumberOfElements(ElementType.Water, elementsInUse);
            int plantCount = OwnerSpiritController.GetNumberOfElements(ElementType.Plant, elementsInUse);
            if (sunCount >= 3 && waterCount >= 2 && plantCount >= 3)
            {
                damageAmount += 5;
            }
            coroutine = GameController.DistributeDamage(source, new[] { this }, damageAmount, targetLand);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
            if (sunCount >= 3 && waterCount >= 2 && plantCount >= 3)
            {
                var action = GameController.RemoveBlight(source, target as LandController, 1);
                coroutine = GameController.DoAction(action);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
            }
        }
    }
}
