/*
 * Switches the game to a new state, running the old state's leave hook and the new state's enter
 * hook around the switch. The from-state is read from GameController when the action is
 * constructed, not when it runs. SetToStateController can change the destination before the action
 * runs. A null destination logs an error and leaves the game's state untouched.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System.Collections;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class ChangeStateAction : GameAction
    {
        public StateController FromStateController { get; private set; }

        public StateController ToStateController { get; private set; }

        public ChangeStateAction(GameController gameController, BaseController source, StateController toStateController)
            : base(gameController, source)
        {
            FromStateController = this.GameController.StateController;
            ToStateController = toStateController;
        }

        public override IEnumerator DoActionCoroutine()
        {
            var fromState = FromStateController?.State;
            var toState = ToStateController?.State;

            if (ToStateController != null)
            {
                IEnumerator coroutine = null;

                // Leave runs before the switch, so the old state is still current while it leaves;
                // it is skipped when there was no prior state or its flag says not to call it.
                if (FromStateController != null && FromStateController.ShouldCallLeaveState)
                {
                    coroutine = FromStateController.LeaveState();
                    GameController.ExhaustCoroutine(coroutine);
                    yield return GameController.StartCoroutine(coroutine);
                }

                // After the new state is set, any pending override of the next state is cleared so
                // it does not carry past this change, and the state index advances by one.
                Game.SetState(ToStateController.State);
                Game.SetOverrideNextState(null);
                Game.IncreaseStateIndex();

                // Enter runs only after the switch, so the new state is already current during its
                // own entry.
                if (ToStateController.ShouldCallEnterState)
                {
                    coroutine = ToStateController.EnterState();
                    GameController.ExhaustCoroutine(coroutine);
                    yield return GameController.StartCoroutine(coroutine);
                }

                // Cleared after entry finishes; ShouldSaveAfterAction returns true, so a save is
                // requested after this action.
                GameController.HasSavedThisState = false;
            }
            else
            {
                Log.Error("SetCurrentState called with a null state!");
            }
        }

        public override string ToString()
        {
            var fromState = FromStateController?.ToShortString() ?? "null";
            var toState = ToStateController?.ToShortString() ?? "null";
            return $"[{this.GetType().Name}: From={fromState}, To={toState}, Enter={IsContinuingGame}]";
        }

        public override string ToFriendlyString(bool past)
        {
            // The "from" phrase is left out when there was no prior state.
            string from = FromStateController != null ? $"from the {FromStateController.StateType} state " : "";
            string went = past ? "Went" : "Going";
            return $"{went} {from}to the {ToStateController.StateType} state.{System.Environment.NewLine}{ToStateController.ToFriendlyString()}";
        }

        public override bool ShouldSaveAfterAction()
        {
            return true;
        }

        /// <summary>
        /// Only the destination changes; FromStateController keeps the state captured at
        /// construction.
        /// </summary>
        public void SetToStateController(StateController stateController)
        {
            this.ToStateController = stateController;
        }
    }
}
