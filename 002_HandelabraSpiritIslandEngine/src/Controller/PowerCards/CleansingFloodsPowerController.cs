/*
 * Applies one power card effect to a target land: it deals damage, then removes 1 blight from that
 * land. Each step is built as a coroutine, passed to ExhaustCoroutine and yielded through
 * StartCoroutine before the next step is built, so the damage step is yielded before the blight
 * removal starts.
 */
using System.Collections;
using System.Collections.Generic;

using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller.PowerCards
{
    public class CleansingFloodsPowerController : PowerController
    {
        public CleansingFloodsPowerController(GameController gameController, BaseController powerOwner, Handelabra.SpiritIsland.Engine.Model.Power power) : base(gameController, powerOwner, power)
        {
        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            int damageAmount = 4;
            // The Water count comes from OwnerSpiritController using the elementsInUse dictionary
            // passed by the caller. With 3 Water the damage stays 4, and with 4 or more it becomes
            // 4 + 10 = 14.
            if (OwnerSpiritController.GetNumberOfElements(ElementType.Water, elementsInUse) >= 4)
            {
                damageAmount += 10;
            }
            var coroutine = GameController.DistributeDamage(source, this.ToEnumerable(), damageAmount, target as LandController);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);

            RemoveBlightAction removeBlight = GameController.RemoveBlight(source, target as LandController, 1);
            coroutine = GameController.DoAction(removeBlight);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
        }
    }
}
