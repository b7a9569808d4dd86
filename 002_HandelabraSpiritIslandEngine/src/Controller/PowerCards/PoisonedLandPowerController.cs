/*
 * Applies a power that generates fear and deals damage in one land, then adds blight and destroys
 * every Dahan there. The inherited SkipToAddBlight flag splits the run into two phases. It is set
 * before blight is added and cleared only after the Dahan are destroyed. A call that starts while
 * the flag is still set skips fear and damage and goes straight to the blight step.
 */
using System.Collections;
using System.Collections.Generic;

using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller.PowerCards
{
    public class PoisonedLandPowerController : PowerController
    {
        public PoisonedLandPowerController(GameController gameController, BaseController powerOwner, Handelabra.SpiritIsland.Engine.Model.Power power) : base(gameController, powerOwner, power)
        {
        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            //Generate 1 fear and 7 damage, e. more of both per blight. Add 1 blight. Destroy all dahan.
            LandController targetLand = (LandController)target;
            IEnumerator coroutine = null;
            if (!SkipToAddBlight)
            {
                int fearAmount = 1;
                int earth = OwnerSpiritController.GetNumberOfElements(ElementType.Earth, elementsInUse);
                int plant = OwnerSpiritController.GetNumberOfElements(ElementType.Plant, elementsInUse);
                int animal = OwnerSpiritController.GetNumberOfElements(ElementType.Animal, elementsInUse);
                // The bonus needs all three thresholds at once: at least 3 Earth, 2 Plant and 2
                // Animal.
                if (earth >= 3 && plant >= 2 && animal >= 2)
                {
                    // Blight is counted before this power adds any. With 2 blight and the elements
                    // met, fear is 1 + 2 + 1 = 4.
                    fearAmount += (targetLand.NumberOfBlight) + 1;
                }
                coroutine = GameController.GenerateFear(source, fearAmount, targetLand);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);

                int damageAmount = 7;
                if (earth >= 3 && plant >= 2 && animal >= 2)
                {
                    // This uses the same blight count as fear. With 2 blight, damage is 7 + (2 +
                    // 1) * 4 = 19; without the elements it stays 7.
                    damageAmount += (targetLand.NumberOfBlight + 1) * 4;
                }
                coroutine = GameController.DistributeDamage(source, this.ToEnumerable(), damageAmount, targetLand);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
            }

            // The flag is set before AddBlight starts, so re-entering UsePower from this point on
            // does not repeat the fear and damage above.
            SkipToAddBlight = true;
            coroutine = GameController.AddBlight(source, targetLand, false);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);

            // destroy all Dahan
            var destroyCoroutine = GameController.DestroyPieces(source, targetLand.Dahan);
            coroutine = GameController.DoAction(destroyCoroutine);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);

            // The flag is reset here, so the next use of the power starts again with fear and
            // damage.
            SkipToAddBlight = false;
        }
    }
}
