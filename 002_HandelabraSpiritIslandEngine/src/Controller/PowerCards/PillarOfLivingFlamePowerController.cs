/*
 * Generates fear and then distributes damage in the target land, adding a blight afterward if it
 * is jungle or wetland. One fire count, read once, raises both amounts.
 */
using System.Collections;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Controller.PowerCards
{
    public class PillarOfLivingFlamePowerController : PowerController
    {
        public PillarOfLivingFlamePowerController(GameController gameController, BaseController powerOwner, Model.Power power) : base(gameController, powerOwner, power)
        {
        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            var targetLand = target as LandController;
            int fearAmount = 3;
            int fireCount = OwnerSpiritController.GetNumberOfElements(ElementType.Fire, elementsInUse);
            // With 4 or more fire, fear goes from 3 to 5.
            if (fireCount >= 4)
            {
                fearAmount += 2;
            }
            var coroutine = GameController.GenerateFear(source, fearAmount, targetLand);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);

            // Damage uses the same fireCount: 5 normally, 10 with 4 fire; for example fire 3 gives
            // 3 fear and 5 damage.
            int damageAmount = 5;
            if (fireCount >= 4)
            {
                damageAmount += 5;
            }

            coroutine = GameController.DistributeDamage(source, new[] { this }, damageAmount, targetLand);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
            // The blight comes last, after damage, and only for jungle or wetland; other terrain
            // gets none.
            if (targetLand.IsJungle || targetLand.IsWetland)
            {
                coroutine = GameController.AddBlight(source, targetLand);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
            }
        }
    }
}
