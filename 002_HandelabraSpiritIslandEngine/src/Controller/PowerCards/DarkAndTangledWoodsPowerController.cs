/*
 * Generates 2 Fear tied to the target land and then, only on Mountain or Jungle land, defends it
 * by 3. Each step's coroutine is run and yielded before the next starts, so the fear always
 * resolves before the defend action.
 */
using System.Collections;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Controller.PowerCards
{
    public class DarkAndTangledWoodsPowerController : PowerController
    {
        public DarkAndTangledWoodsPowerController(GameController gameController, BaseController powerOwner, Model.Power power)
            : base(gameController, powerOwner, power)
        {
            
        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            var targetLand = target as LandController;
            var coroutine = GameController.GenerateFear(source, 2, targetLand);

            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);

            // Terrain is read after the fear step has finished, and any other terrain gets the
            // fear only.
            if (targetLand.IsMountain || targetLand.IsJungle)
            {
                var defend = GameController.DefendLand(source, targetLand, 3);
                coroutine = GameController.DoAction(defend);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
            }
        }

    }
}
