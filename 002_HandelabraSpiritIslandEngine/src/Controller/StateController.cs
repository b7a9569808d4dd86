using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    /// <summary>
    /// Base controller for a game state:
    /// - EnterState is called when the state is entered
    /// - RunState runs the state
    /// - LeaveState is called when the state is left
    /// - GetNextStateController gives the controller of the state that follows
    /// </summary>
    public abstract class StateController : BaseController
    {
        public abstract IEnumerator RunState(bool fromSavedGame);

        public abstract StateController GetNextStateController();

        public abstract string ToFriendlyString();

        public State State { get; protected set; }

        /// <summary>
        /// Reads through State, so it throws if State is null.
        /// </summary>
        public PhaseType PhaseType
        {
            get { return this.State.PhaseType; }
        }

        public StateType StateType
        {
            get { return this.State.StateType; }
        }

        public override BaseModel BaseModel
        {
            get
            {
                return State;
            }
        }

        /// <summary>
        /// Both default to false; a subclass has to override them to have EnterState or LeaveState
        /// called.
        /// </summary>
        public virtual bool ShouldCallEnterState { get { return false; } }
        public virtual bool ShouldCallLeaveState { get { return false; } }

        public bool IsExplore { get { return StateType == StateType.Explore; } }
        public bool IsBuild { get { return StateType == StateType.Build; } }
        public bool IsRavage { get { return StateType == StateType.Ravage; } }
        public bool IsInvadersStartingActions { get { return StateType == StateType.InvadersStartingAction; } }
        /// <summary>
        /// Covers the starting action and the three invader steps; any other StateType is not an
        /// invader state.
        /// </summary>
        public bool IsInvaderState { get { return IsInvadersStartingActions || IsRavage || IsBuild || IsExplore; } }

        /// <summary>
        /// Whether this state is run via an action.
        /// </summary>
        public virtual bool ShouldRunStateViaAction { get { return false; } }

        public virtual bool IsPowerState { get { return false; } }

        public virtual bool DoesHaveExclusiveActivationsInRunState { get { return false; } }

        public StateController(GameController gameController, State state)
            : base(gameController)
        {
            State = state;
        }

        /// <summary>
        /// Called when this state has been entered.
        /// </summary>
        /// <returns></returns>
        public virtual System.Collections.IEnumerator EnterState()
        {
            yield return null;
        }

        /// <summary>
        /// Called when this state will be exited.
        /// </summary>
        /// <returns></returns>
        public virtual System.Collections.IEnumerator LeaveState()
        {
            yield return null;
        }

        public override string ToString()
        {
            // Return data as a formatted string
            return string.Format("[{0}: State={1}",
                this.GetType().Name,
                State);
        }

        public string ToShortString()
        {
            // Return data as a formatted string
            var stateId = this.State?.Identifier ?? "null";
            return $"{stateId}/{StateType}";
        }

        /// <summary>
        /// Gets whether this state is at the specified state type
        /// </summary>
        /// <param name="stateType">The state type.</param>
        /// <returns>
        ///   <c>true</c> if [is state type] [the specified state type]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsStateType(StateType stateType)
        {
            return this.StateType == stateType;
        }

        public bool IsState(Model.State state)
        {
            // Matches by reference, so an equal but separate State object does not count.
            return object.ReferenceEquals(this.State, state);
        }

        public bool IsState(StateType type)
        {
            return this.StateType == type;
        }

        /// <summary>
        /// Whether the next state may be entered.
        /// </summary>
        /// <returns></returns>
        public virtual bool IsAllowedToEnterNextState()
        {
            return true;
        }

        /// <summary>
        /// Spirits in this state can use their power.  This method returns the activations
        /// for each power a spirit can use.
        /// </summary>
        /// <returns></returns>
        protected IEnumerable<Activation> CreateUsePowerStateActivations(bool speed)
        {
            List<Activation> sb = new List<Activation>();

            foreach (var spirit in SpiritControllers)
            {
                // Innate powers of the given speed qualify only when the spirit has the elements
                // for them and either has not used them this turn or may repeat them.
                var powerControllers = spirit.InnatePowerControllers.Where(p => p.Speed == speed
                     && p.DoesSpiritHavePowerElements()
                     && spirit.DoesHaveEnoughElementsToUsePower(p)
                     && (!GameController.HasPowerBeenUsedThisTurn(p, spirit) || p.CanBeRepeatedThisTurn));
                
                sb.AddRange(GameController.CreateUsePowerActivations(this, powerControllers));

                // Power cards in the play area are filtered by speed and by the same
                // used-this-turn rule; no element check is made for them.
                var powerCardControllers = spirit.PlayArea.PowerCardControllers.Where(p => p.Speed == speed
                    && (!GameController.HasPowerBeenUsedThisTurn(p.PowerController, spirit) || p.PowerController.CanBeRepeatedThisTurn));
                foreach (var powerCardController in powerCardControllers)
                {
                    // Set only for a card already used this turn whose repeat effects all require
                    // paying the cost again.
                    bool payPowerCardIfAllRepeat = false;
                    if (GameController.HasPowerBeenUsedThisTurn(powerCardController.PowerController, spirit))
                    {
                        // All() returns true on an empty RepeatList, so a used card with no repeat
                        // effects is also marked to pay.
                        if (powerCardController.PowerController.Power.RepeatList.All(r => r is RepeatPowerStatusEffect && (r as RepeatPowerStatusEffect).PayCostToRepeat))
                            payPowerCardIfAllRepeat = true;
                    }

                    sb.Add(GameController.CreateUsePowerActivation(this, powerCardController, payPowerCardIfAllRepeat));
                }
            }
            // The scenario may add one activation of its own for this state; a null
            // ScenarioController adds none.
            if (GameController.ScenarioController != null && GameController.ScenarioController.ShouldCreateActivationForState(this))
            {
                var scenarioActivation = GameController.CreateScenarioActivation();
                sb.Add(scenarioActivation);
            }

            // The finish activation is added only when there is something else to choose; with no
            // usable power or scenario activation the list stays empty.
            if (sb.Count() > 0)
                sb.Add(GameController.CreateContinueActivation(this, ContinueReason.FinishedUsingPowers));

            return sb;
        }

        /// <summary>
        /// When continuing mid coroutine, we may be resuming an activation that has a journal entry.
        /// We need to finish configuring the restored activation prior to creating a presenter.
        /// Activations that do not get activated are removed from the list.
        /// </summary>
        /// <param name="activations"></param>
        /// <returns></returns>
        protected IEnumerator ConfigureActivationsWithJournalEntries(List<Activation> activations)
        {
            // Iterates over a copy because matching activations may be removed from the list
            // inside the loop; removing from the list being enumerated would throw.
            foreach (Activation activation in activations.ToList())
            {
                // Only a game resumed mid coroutine has journal entries to replay, so the list is
                // left unchanged in every other case.
                if (GameController.IsContinuingMidCoroutine)
                {
                    if (activation.ShouldConfigureWithUseActivationJournalEntry)
                    {
                        // A null result means no saved entry matched; such an activation stays in
                        // the list as it is.
                        var uaje = GameController.FindUseActivationJournalEntryForConfiguration(activation, false);
                        if (uaje != null)
                        {
                            Log.Debug("ConfigureActivationsWithJournalEntries: Configuring activation with an existing journal entry: " + activation.ActivationString);
                            activation.ConfigureWithUseActivationJournalEntry(uaje);
                            // Prevent it from recording to journal.
                            activation.ShouldRecordUseActivationJournalEntry = false;
                            // The replayed choice is allowed to run even if the activation is now
                            // disabled.
                            activation.AllowIfDisabled = true;

                            var proceedCoroutine = activation.Proceed();
                            var wrappedCoroutine = GameController.AddOrExecuteStartOfGameCoroutine(proceedCoroutine);
                            // The wrapped coroutine is exhausted before it is yielded, so the
                            // restored activation has run by the time IsActivated is checked.
                            GameController.ExhaustCoroutine(wrappedCoroutine);
                            yield return GameController.StartCoroutine(wrappedCoroutine);

                            // If our coroutine didn't activate what we were going to configure,
                            // remove it.
                            if (!activation.IsActivated)
                            {
                                activations.Remove(activation);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true if state is play or pay power, or the spirit phase with the spirit playing or paying powers.
        /// </summary>
        /// <param name="spirit"></param>
        /// <returns></returns>
        public bool IsPlayPowerStateForSpirit(SpiritController spirit)
        {
            // In the spirit phase this holds only while this spirit's own status is PlayPayPower,
            // so one spirit can be playing powers while another is not.
            return this.IsCurrentState(StateType.PlayPayPower)
                || (this.IsCurrentState(StateType.SpiritPhase) && spirit.SpiritPhaseStatus == SpiritPhaseStatus.PlayPayPower);
        }
    }
}
