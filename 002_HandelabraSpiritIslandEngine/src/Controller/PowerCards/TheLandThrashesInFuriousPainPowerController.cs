/*
 * Deals damage to a land based on blight counts in it and its neighbours. With at least 3 Moon and
 * 3 Earth in use, it then sets up a repeat of this same power limited to the adjacent lands. The
 * repeat is created only while the power's RepeatList is empty.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller.PowerCards
{
    public class TheLandThrashesInFuriousPainPowerController : PowerController
    {
        public TheLandThrashesInFuriousPainPowerController(GameController gameController, BaseController powerOwner, Handelabra.SpiritIsland.Engine.Model.Power power) : base(gameController, powerOwner, power)
        {
           
        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            LandController targetLand = (LandController)target;

            // 2 damage per {Blight} in target land, +1 damage per {Blight} in adjacent lands
            int damageAmount = 2 * targetLand.NumberOfBlight;
            IEnumerable<LandController> adjacentLands = targetLand.GetAdjacentLands(this); // adjacent lands are found relative to this power
            // For example, 2 blight here and neighbours with 1, 0 and 2 blight give 4 + 3 = 7
            // damage. With no blight anywhere the amount is 0 and is still passed to
            // DistributeDamage.
            damageAmount += adjacentLands.Sum(l => l.NumberOfBlight);

            var coroutine = GameController.DistributeDamage(source, this.ToEnumerable(), damageAmount, targetLand);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);

            int moon = OwnerSpiritController.GetNumberOfElements(ElementType.Moon, elementsInUse);
            int earth = OwnerSpiritController.GetNumberOfElements(ElementType.Earth, elementsInUse);

            // e. repeat this power on the adjacent lands
            if (moon >= 3 && earth >= 3 && !Power.RepeatList.Any())
            {
                // The status effect names this same Power as specificPower. Its allowedTargets
                // reuse the adjacentLands sequence found before the damage step.
                coroutine = GameController.CreateRepeatPowerStatusEffect(this, this.OwnerSpiritController, 1,
                    specificPower: this.Power, allowedTargets: adjacentLands);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
            }
        }
    }
}
