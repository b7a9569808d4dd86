/*
 * Runs the step that advances the invader cards: it gets one advance action from the game
 * controller, runs it through DoAction, and then hands control to the slow power state.
 */
using System.Collections;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class AdvanceInvaderCardsStateController : StateController
    {
        public AdvanceInvaderCardsStateController(GameController gameController, Model.State state)
           : base(gameController, state)
        {
        }

        public override StateController GetNextStateController()
        {
            return FindStateController(StateType.SlowPower);
        }

        public override IEnumerator RunState(bool fromSavedGame)
        {
            var action = GameController.AdvanceInvaderCards(this);
            IEnumerator actionCoroutine = GameController.DoAction(action, true, true);

            // Like the other states here, it exhausts the coroutine before starting and yielding
            // it, so this state resumes only after the advance action is done.
            GameController.ExhaustCoroutine(actionCoroutine);
            yield return GameController.StartCoroutine(actionCoroutine);
        }

        public override string ToFriendlyString()
        {
            return "Explore Card goes to Build Slot, Build Card goes to Ravage Slot, Ravage Card goes to Discard Slot.";
        }
    }
}
