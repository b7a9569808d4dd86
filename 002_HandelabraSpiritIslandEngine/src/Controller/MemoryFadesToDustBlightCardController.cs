/*
 * Blight card controller that, once the island is blighted, has each chosen spirit pick between
 * forgetting a power and destroying one of its presence on the island.
 */
using System.Collections;
using System.Collections.Generic;
using Handelabra.SpiritIsland.Engine.Model;
using static Handelabra.SpiritIsland.Engine.Constants;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class MemoryFadesToDustBlightCardController : BlightCardController
    {
        public MemoryFadesToDustBlightCardController(GameController gameController, BlightCard blight) : base(gameController, blight)
        {
        }

        // Each spirit forgets 1 of their powers or destroys 1 of their presence
        // on the island, choosing for their own.
        public override IEnumerator BlightedIslandEffect()
        {
            // The predicate accepts every spirit. NumberOfSpirits sets how many are selected, and
            // ForgetOrDestroyForSpirit runs once for each selected spirit.
            var forgetDestroy = GameController.SelectSpiritsAndDoAction(this, sc => true, 
                ForgetOrDestroyForSpirit, SelectSpiritReason.ForgetPowerOrDestroyPresence, numberOfSpirits: NumberOfSpirits);
            GameController.ExhaustCoroutine(forgetDestroy);
            yield return GameController.StartCoroutine(forgetDestroy);
        }

        private IEnumerator ForgetOrDestroyForSpirit(BaseController source, SpiritController spirit)
        {
            // Both options are built before anything happens, and only the one the spirit picks
            // runs its delegate.
            Effect forget = new Effect(GameController, $"Forget a Power", () => GameController.SelectAndForgetPower(source, spirit));

            // The IsOnIsland filter keeps presence that is not on the island out of the choice.
            Effect destroy = new Effect(GameController, $"Destroy 1 Presence",
                    () => GameController.SelectAndDestroyPresence(source, spirit, pc => pc.IsOnIsland, false,
                        SelectPieceReason.DestroyPresence));

            var coroutine = GameController.ActivateSelectEffect(source, spirit, new[] { forget, destroy });
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
        }
    }
}
