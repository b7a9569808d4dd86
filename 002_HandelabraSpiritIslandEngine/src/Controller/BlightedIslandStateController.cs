/*
 * Applies the blight card's effect during the blighted-island step, but only when the blight card
 * controller reports the card as flipped, then passes control to the fear state.
 */
using System.Collections;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class BlightedIslandStateController : StateController
    {
        public BlightedIslandStateController(GameController gameController, Model.State state)
            : base(gameController, state)
        {
        }

        public override StateController GetNextStateController()
        {
            return FindStateController(StateType.Fear);
        }

        public override IEnumerator RunState(bool fromSavedGame)
        {
            // An unflipped blight card means no work. RunState then ends without building an
            // action or starting any coroutine, and the game still moves on to fear.
            if (GameController.BlightCardController.IsFlipped)
            {
                var action = GameController.ResolveBlightCardEffect(this);
                IEnumerator actionCoroutine = GameController.DoAction(action, true, true);

                GameController.ExhaustCoroutine(actionCoroutine);
                yield return GameController.StartCoroutine(actionCoroutine);
            }
        }

        public override string ToFriendlyString()
        {
            return "Blight Card takes effect if flipped.";
        }
    }
}
