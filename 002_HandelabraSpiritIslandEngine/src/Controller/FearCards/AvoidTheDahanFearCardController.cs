/*
 * Supplies the three terror-level effects of one fear card. Each effect asks the GameController to
 * create a status effect that cancels an Invader action in lands targeted as LandWithDahan. Every
 * level builds the coroutine, passes it to ExhaustCoroutine and then yields StartCoroutine on it,
 * so the status effect is created before the level method returns.
 */
using System.Collections;
using System.Collections.Generic;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller.FearCards
{
    public class AvoidTheDahanFearCardController : FearCardController
    {
        public AvoidTheDahanFearCardController(GameController gameController, FearCard fearCard)
            : base(gameController, fearCard) 
        {

        }

        // Terror Level I - Lands with Dahan don't Explore
        public override IEnumerator TerrorLevel1Effect(BaseController source)
        {
            var coroutine = this.GameController.CreateCancelExploreStatusEffect(this, new TargetType[] { TargetType.LandWithDahan }, 2);
            this.GameController.ExhaustCoroutine(coroutine);
            yield return this.GameController.StartCoroutine(coroutine);
        }

        // Terror Level II - Lands with Dahan don't Build
        public override IEnumerator TerrorLevel2Effect(BaseController source)
        {
            // Levels II and III make the same CreateCancelBuildStatusEffect call and differ only
            // in the last boolean: true here and false at level III. The null argument is passed
            // through as given.
            var coroutine = this.GameController.CreateCancelBuildStatusEffect(this, null, new TargetType[] { TargetType.LandWithDahan }, true);
            this.GameController.ExhaustCoroutine(coroutine);
            yield return this.GameController.StartCoroutine(coroutine);
        }

        // Terror Level III - Lands with Dahan don't Build
        public override IEnumerator TerrorLevel3Effect(BaseController source)
        {
            var coroutine = this.GameController.CreateCancelBuildStatusEffect(this, null, new TargetType[] { TargetType.LandWithDahan }, false);
            this.GameController.ExhaustCoroutine(coroutine);
            yield return this.GameController.StartCoroutine(coroutine);
        }
    }
}
