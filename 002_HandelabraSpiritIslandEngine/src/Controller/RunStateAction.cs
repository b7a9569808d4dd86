/*
 * Runs one game state as a nested coroutine and passes along whether the run comes from a saved
 * game.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System.Collections;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class RunStateAction : GameAction
    {
        public StateController StateBeingRun { get; private set; }
        public bool FromSavedGame { get; private set; }

        public RunStateAction(GameController gameController, BaseController source, StateController state, bool fromSavedGame)
            : base(gameController, source)
        {
            StateBeingRun = state;
            FromSavedGame = fromSavedGame;
        }

        public override IEnumerator DoActionCoroutine()
        {
            var coroutine = StateBeingRun.RunState(FromSavedGame);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
        }

        public override string ToFriendlyString(bool pastTense = true)
        {
            // Uses the runtime type of the state controller, so each subclass shows its own name.
            return $"Run state {StateBeingRun.GetType().Name}.";
        }
    }
}
