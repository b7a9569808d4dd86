/*
 * Runs a power against a single land, which is cast directly to LandController: it generates 1
 * fear, deals damage, then destroys one Dahan. The fear step is yielded before damage is
 * distributed, and damage is yielded before a Dahan is picked, so the Dahan destroyed is the first
 * one found in the land after damage has been handled.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller.PowerCards
{
    public class DevouringAntsPowerController : PowerController
    {
        public DevouringAntsPowerController(GameController gameController, BaseController powerOwner, Handelabra.SpiritIsland.Engine.Model.Power power) : base(gameController, powerOwner, power)
        {
        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            LandController targetLand = (LandController)target;
            var coroutine = GameController.GenerateFear(source, 1, targetLand);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
            // Jungle and Sands lands take 2 damage, and every other land takes 1.
            int damageAmount = (targetLand.IsJungle || targetLand.IsSands) ? 2 : 1;
            coroutine = GameController.DistributeDamage(source, this.ToEnumerable(), damageAmount, targetLand);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);

            // destroy 1 Dahan
            IslandPieceController dahanToDestroy = targetLand.Dahan.FirstOrDefault();
            // The destroy action is built from the piece found above and run through DoAction like
            // the other steps.
            var destroyCoroutine = GameController.DestroyPiece(source, dahanToDestroy);
            coroutine = GameController.DoAction(destroyCoroutine);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
        }
    }
}
