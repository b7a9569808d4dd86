/*
 * Generates one fear in the target land, then creates a status effect that cancels damage to Dahan
 * there, running the two coroutines one after the other.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System.Collections;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Controller.ShadowsFlickerLikeFlame
{
    public class ConcealingShadowsPowerController : PowerController
    {
        public ConcealingShadowsPowerController(GameController gameController, BaseController powerOwner, Power power) : base(gameController, powerOwner, power)
        { }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            // The target is cast with `as`, so a target that is not a land gives null here, and
            // that null is passed on to both calls.
            LandController targetLand = target as LandController;

            IEnumerator genFear = GameController.GenerateFear(source, 1, targetLand);
            GameController.ExhaustCoroutine(genFear);
            yield return GameController.StartCoroutine(genFear);

            // The piece-type list holds only Dahan, so only damage to Dahan is covered by the
            // effect created here.
            IEnumerator cancelDamage = GameController.CreateCancelDamageStatusEffect(this, IslandPieceType.Dahan.ToEnumerable(), targetLand, true);
            GameController.ExhaustCoroutine(cancelDamage);
            yield return GameController.StartCoroutine(cancelDamage);
        }
    }
}
