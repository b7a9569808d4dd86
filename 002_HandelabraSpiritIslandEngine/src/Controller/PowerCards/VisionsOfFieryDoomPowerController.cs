/*
 * Generates fear in the target land and then pushes one Explorer or Town from that land. The fear
 * is 1, or 2 when the owner has at least 2 Fire in use. For example, 1 Fire gives 1 fear and 2
 * Fire gives 2. The push runs in either case, after the fear step has completed.
 */
using System.Collections;
using System.Collections.Generic;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller.PowerCards
{
    public class VisionsOfFieryDoomPowerController : PowerController
    {
        public VisionsOfFieryDoomPowerController(GameController gameController, BaseController powerOwner, Power power)
            : base(gameController, powerOwner, power)
        {

        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            var targetLand = target as LandController;
            int number = 1;

            if (this.OwnerSpiritController.GetNumberOfElements(ElementType.Fire, elementsInUse) >= 2)
            {
                number++;
            }

            var coroutine = this.GameController.GenerateFear(source, number, targetLand);
            this.GameController.ExhaustCoroutine(coroutine);
            yield return this.GameController.StartCoroutine(coroutine);

            // The predicate admits Explorers and Towns alike, and both count arguments are 1.
            coroutine = this.GameController.ActivatePush(source, this.OwnerSpiritController, targetLand, p => p.IsExplorer || p.IsTown, 1, 1);
            this.GameController.ExhaustCoroutine(coroutine);
            yield return this.GameController.StartCoroutine(coroutine);
        }
    }
}
