/*
 * Ends a round by running the time-passes action through DoAction, then returns to the spirits'
 * turn. The next state is the spirit-phase state when one exists and the grow state otherwise.
 */
using System.Collections;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class TimePassesStateController : StateController
    {
        public TimePassesStateController(GameController gameController, Model.State state)
            : base(gameController, state)
        {
        }

        public override StateController GetNextStateController()
        {
            StateController spiritState = FindStateController(StateType.SpiritPhase);

            // A null result means no spirit-phase state was found, so grow is tried instead. If
            // that is also missing, null is returned.
            if (spiritState == null)
            {
                spiritState = FindStateController(StateType.Grow);
            }

            return spiritState;
        }

        public override IEnumerator RunState(bool fromSavedGame)
        {
            TimePassesAction action = GameController.TimePasses(this);
            IEnumerator actionCoroutine = GameController.DoAction(action, true, true);

            GameController.ExhaustCoroutine(actionCoroutine);
            yield return GameController.StartCoroutine(actionCoroutine);
        }

        public override string ToFriendlyString()
        {
            return "Power cards are discarded, elements go away, damage and defense are cleared.";
        }
    }
}
