/*
 * Blight card controller that, once the island is blighted, builds one presence-selection
 * activation per spirit and runs them all through a single ActivateExclusive call. Each selection
 * destroys the chosen on-island presence as its own rule action of type BlightAction.
 */
using System.Collections;
using System.Collections.Generic;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class DownwardSpiralBlightCardController : BlightCardController
    {
        public override bool UseSingleRuleAction { get { return false; } }

        public DownwardSpiralBlightCardController(GameController gameController, BlightCard blight) : base(gameController, blight)
        {
        }

        // Each spirit destroys 1 of their presence on the island, choosing what to destroy.
        public override IEnumerator BlightedIslandEffect()
        {
            // There is one entry per spirit. The p => p.IsOnIsland filter keeps presence that is
            // off the island out of the choice, and the chosen piece goes to DestroyResponse.
            List<Activation> list = new List<Activation>();
            foreach (SpiritController sc in SpiritControllers)
            {
                list.Add(GameController.CreateSelectPresenceActivation(this, sc, SelectPieceReason.DestroyPresence,
                    a => GameController.PerformRuleAction(this, bc => DestroyResponse(bc, a), RuleActionType.BlightAction), p => p.IsOnIsland));
            }

            var coroutine = GameController.ActivateExclusive(this, list);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
        }

        private IEnumerator DestroyResponse(BaseController source, SelectPieceActivation a)
        {
            // Destroys exactly the piece picked in the activation, with the rule-action controller
            // passed in as the source.
            DestroyPiecesAction dpa = GameController.DestroyPiece(source, a.SelectedPiece);
            var coroutine = GameController.DoAction(dpa);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
        }
    }
}
