/*
 * Generates fear in the target land, pushes explorers and towns out of it, and then adds a blight
 * there. The fear and push amounts depend on whether the land already has blight when the power
 * starts.
 */
using System.Collections;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Controller.PowerCards
{
    public class LandOfHauntsAndEmbersPowerController : PowerController
    {
        public LandOfHauntsAndEmbersPowerController(GameController gameController, BaseController powerOwner, Model.Power power) : base(gameController, powerOwner, power)
        {
        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            var targetLand = target as LandController;
            int fearAmount = 2;
            int pushAmount = 2;
            // Blight is checked before any step, so the blight added at the end does not raise
            // this use: no blight gives 2 fear and up to 2 pushes, existing blight gives 4 and 4.
            if (targetLand.HasBlight)
            {
                fearAmount += 2;
                pushAmount += 2;
            }
            var coroutine = GameController.GenerateFear(source, fearAmount, targetLand);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);

            coroutine = GameController.ActivatePush(source, OwnerSpiritController, targetLand, (IslandPieceController p) => p.IsExplorer || p.IsTown, null, pushAmount);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);

            // The blight is added after the push, whatever was pushed.
            coroutine = GameController.AddBlight(source, targetLand);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
        }
    }
}
