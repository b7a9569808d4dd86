/*
 * Deals damage equal to the Dahan count in a land and may let the owner push Dahan out. It then
 * defends both the target land and any land a Dahan was pushed into. A snapshot of the Dahan is
 * taken before anything moves. The final loop uses it to find pushed Dahan by comparing each one's
 * OwnerLandController with the target.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller.PowerCards
{
    public class TheTreesAndStonesSpeakOfWarPowerController : PowerController
    {
        public TheTreesAndStonesSpeakOfWarPowerController(GameController gameController, BaseController powerOwner, Handelabra.SpiritIsland.Engine.Model.Power power) : base(gameController, powerOwner, power)
        {
        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            LandController targetLand = (LandController)target;
            List<IslandPieceController> dahanInLand = targetLand.Dahan.ToList(); // need full list of Dahan for defend targets (so the enumerable isn't reevaluated)
            // The count is read before any push, so 3 Dahan give 3 damage even if some are pushed
            // afterwards.
            int damageAmount = targetLand.NumberOfDahan;

            var coroutine = GameController.DistributeDamage(source, this.ToEnumerable(), damageAmount, targetLand);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);

            int sun = OwnerSpiritController.GetNumberOfElements(ElementType.Sun, elementsInUse);
            int earth = OwnerSpiritController.GetNumberOfElements(ElementType.Earth, elementsInUse);
            int plant = OwnerSpiritController.GetNumberOfElements(ElementType.Plant, elementsInUse);

            // With at least 2 Sun, 2 Earth and 2 Plant, the owner may push Dahan. The push's last
            // two arguments are 0 and 2.
            if (sun >= 2 && earth >= 2 && plant >= 2)
            {
                coroutine = GameController.ActivatePush(source, OwnerSpiritController, targetLand,
                    ip => ip.IsDahan, 0, 2);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
            }

            // NumberOfDahan is read after the push. With 3 Dahan and 1 pushed, the target land
            // gets defend 4. If all were pushed, HasDahan is false and no defend runs here.
            if (targetLand.HasDahan)
            {

                DefendAction defendAction = GameController.DefendLand(source, targetLand, 2 * targetLand.NumberOfDahan);
                coroutine = GameController.DoAction(defendAction);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
            }

            // A snapshot Dahan now owned by another land was moved by the push. The land it ended
            // up in gets defend 2.
            IEnumerable<IslandPieceController> dahanInAdjacentLands = dahanInLand.Where(d => d.OwnerLandController != targetLand);
            foreach (IslandPieceController dahan in dahanInAdjacentLands)
            {
                // One defend action runs per moved Dahan. Two Dahan pushed into the same land give
                // that land two separate defend 2 actions.
                DefendAction defendAction = GameController.DefendLand(source, dahan.OwnerLandController, 2);
                coroutine = GameController.DoAction(defendAction);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
            }
        }
    }
}
