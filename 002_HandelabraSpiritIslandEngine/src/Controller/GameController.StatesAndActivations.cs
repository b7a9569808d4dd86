/*
 * Runs the game's state machine and manages the activations (pending player choices) that the
 * controller tracks. EnterNextState picks the next StateController, applies it through a
 * change-state action and then runs it. RunCurrentState runs the state in one of three ways:
 * through a RunStateAction, deferred until start of game, or directly. The Create...StatusEffect
 * methods each build an effect through StatusEffectControllerFactory and apply it with an
 * AddStatusEffectAction. Activations live in _activations: Activate adds non-blocking ones,
 * ActivateExclusive replays journal entries, auto-resolves single choices or groups them, and
 * Deactivate and SetActivationsEnabled update them and notify listeners. Work queued before start
 * of game waits in _startOfGameCouroutines until RunStartOfGameCoroutines runs it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    /// <summary>
    /// The GameController runs the game (who knew)
    /// </summary>
    public partial class GameController
    {
        /// <summary>
        /// Runs every trigger registered for the given timing whose type and criteria match the
        /// action, in three passes: High priority first, then Standard, then Low. Within a pass,
        /// triggers run in the order they appear in Triggers. Each trigger's coroutine completes
        /// before the next trigger is checked.
        /// </summary>
        private IEnumerator NotifyTriggers(GameAction action, TriggerTiming timing)
        {
            // ToList takes a snapshot, so triggers registered while these routines run are not
            // considered for this action. The three priority queries below filter this fixed list.
            IEnumerable<ITrigger> triggersForTiming = Triggers.Where(t => t.TriggerTiming == timing).ToList();
            IEnumerable<ITrigger> proceedingTriggers = triggersForTiming.Where(t => t.TriggerPriority == TriggerPriority.High);
            foreach (ITrigger trigger in proceedingTriggers)
            {
                // Re-checking membership skips any trigger that an earlier trigger in this same
                // notification removed from Triggers after the snapshot was taken.
                if (Triggers.Contains(trigger) && trigger.DoesMatchTypeAndCriteria(action))
                {
                    IEnumerator triggerRoutine = trigger.RunTrigger(action);
                    ExhaustCoroutine(triggerRoutine);
                    yield return StartCoroutine(triggerRoutine);
                }
            }
            // Standard triggers run only after all matching High ones have finished.
            IEnumerable<ITrigger> standardTriggers = triggersForTiming.Where(t => t.TriggerPriority == TriggerPriority.Standard);
            foreach (ITrigger trigger in standardTriggers)
            {
                if (Triggers.Contains(trigger) && trigger.DoesMatchTypeAndCriteria(action))
                {
                    IEnumerator triggerRoutine = trigger.RunTrigger(action);
                    ExhaustCoroutine(triggerRoutine);
                    yield return StartCoroutine(triggerRoutine);
                }
            }
            // The Low pass runs last. Its routines are still awaited like the others, so the
            // notification ends only after they finish.
            IEnumerable<ITrigger> nonBlockingTriggers = triggersForTiming.Where(t => t.TriggerPriority == TriggerPriority.Low);
            foreach (ITrigger trigger in nonBlockingTriggers)
            {
                if (Triggers.Contains(trigger) && trigger.DoesMatchTypeAndCriteria(action))
                {
                    IEnumerator triggerRoutine = trigger.RunTrigger(action);
                    ExhaustCoroutine(triggerRoutine);
                    yield return StartCoroutine(triggerRoutine);
                }
            }
        }

        /// <summary>
        /// Advances the game by one state. The new state is applied through a ChangeStateAction and
        /// then run as a fresh entry, not a resumed one. Does nothing before the game has started.
        /// </summary>
        public IEnumerator EnterNextState()
        {
            if (!HasGameStarted)
            {
                // Don't call this until the game has started
                yield break;
            }

            // Leftover enabled, non-persistent activations only produce a warning. The state
            // change still goes ahead, and those activations are not removed here.
            if (Activations.Any(a => a.IsPersistent == false && a.IsEnabled))
            {
                Log.Warning("EnterNextState() was called while there were still Activations on-screen: " + Activations.ToCommaList(false));
            }

            StateController nextStateController = GetNextStateController();
            // Stays false from here until RunCurrentState finishes, so code running during the
            // state change can tell the new state has not run yet.
            DidRunCurrentState = false;

            // The change must complete before the state runs, because RunCurrentState reads
            // StateController and expects it to already be the new one.
            ChangeStateAction changeStateAction = ChangeState(null, nextStateController);
            IEnumerator changeStateRoutine = DoAction(changeStateAction);
            ExhaustCoroutine(changeStateRoutine);
            yield return StartCoroutine(changeStateRoutine);

            // continuingGame is false because the state is being entered now, not restored from a
            // save.
            IEnumerator runCurrentStateRoutine = RunCurrentState(continuingGame: false);
            ExhaustCoroutine(runCurrentStateRoutine);
            yield return StartCoroutine(runCurrentStateRoutine);
        }

        /// <summary>
        /// Runs the current state's logic. The StateController decides which path is used.
        /// continuingGame is passed through as fromSavedGame. With no current state, nothing runs,
        /// but DidRunCurrentState is still set to true.
        /// </summary>
        public IEnumerator RunCurrentState(bool continuingGame)
        {
            if (StateController != null)
            {
                IEnumerator runStateRoutine = null;
                if (StateController.ShouldRunStateViaAction)
                {
                    RunStateAction runStateAction = new RunStateAction(this, null, StateController, fromSavedGame: continuingGame);
                    // Running through an action sends the state's logic through DoAction, just
                    // like any other game action.
                    runStateRoutine = DoAction(runStateAction, true, true, false);
                }
                else if (StateController.DoesHaveExclusiveActivationsInRunState)
                {
                    // These states show exclusive activations while they run, and
                    // ActivateExclusive needs start of game completed. The run is therefore handed
                    // to AddOrExecuteStartOfGameCoroutine.
                    IEnumerator scheduledRunState = StateController.RunState(fromSavedGame: continuingGame);
                    // If start of game has not completed, this routine only queues
                    // scheduledRunState and returns, so DidRunCurrentState below becomes true
                    // before the state has actually run.
                    runStateRoutine = AddOrExecuteStartOfGameCoroutine(scheduledRunState);
                }
                else
                {
                    runStateRoutine = StateController.RunState(fromSavedGame: continuingGame);
                }

                ExhaustCoroutine(runStateRoutine);
                yield return StartCoroutine(runStateRoutine);
            }

            DidRunCurrentState = true;
        }

        /// <summary>
        /// Picks the next state in priority order. Game.OverrideNextState wins outright. With no
        /// current state, FirstStateController is used. Otherwise the current state's own successor
        /// is used unless AskForNextStateController returns a replacement. allowNull only
        /// suppresses the error log; a null result is still returned.
        /// </summary>
        public StateController GetNextStateController(bool allowNull = false)
        {
            StateController nextStateController = null;
			
            if (Game.OverrideNextState != null)
            {
                // The override skips AskForNextStateController as well as the current state's own
                // choice.
                nextStateController = FindStateController(Game.OverrideNextState);
            }
            else if (StateController == null)
            {
                nextStateController = FirstStateController;
            }
            else
            {
                nextStateController = StateController.GetNextStateController();
                // A non-null reply replaces the current state's choice, and a null reply keeps it,
                // so the ask step cannot turn a real successor into null.
                StateController overrideNextStateController = AskForNextStateController(nextStateController);
                if (overrideNextStateController != null)
                {
                    nextStateController = overrideNextStateController;
                }

                if (nextStateController == null && !allowNull)
                {
                    // An error is logged only in this branch. The override and first-state
                    // branches can also return null without logging.
                    Log.Error(string.Format("Next state is null! Current: {0}", StateController.State));
                }
            }

            return nextStateController;
        }

        /// <summary>
        /// Removes the entry keyed by the controller's State. Any other controller registered under
        /// the same State is removed with it.
        /// </summary>
        public void RemoveStateController(StateController stateController)
        {
            _stateControllers.Remove(stateController.State);
        }

        /// <summary>
        /// Every Create...StatusEffect method follows the same steps: build the controller with the
        /// factory, wrap it in an AddStatusEffectAction credited to source, and run that action to
        /// completion with DoAction. This one builds a repeat-power effect for one spirit. All the
        /// limits (uses, cost, power, targets) are passed through unchanged.
        /// </summary>
        public IEnumerator CreateRepeatPowerStatusEffect(BaseController source, SpiritController spiritToRepeatPower, int? numberOfUses = null, bool payCostToRepeat = false, int? maxPowerCost = null, Power specificPower = null, bool powerCardOnly = false, IEnumerable<PowerTargetController> allowedTargets = null, bool onlyAllowRepeats = false)
        {
            RepeatPowerStatusEffectController repeatPowerStatusEffect = StatusEffectControllerFactory.CreateRepeatPowerStatusEffectController(this, source, spiritToRepeatPower, numberOfUses, payCostToRepeat, maxPowerCost, specificPower, powerCardOnly, allowedTargets, onlyAllowRepeats);
            AddStatusEffectAction addStatusEffect = AddStatusEffect(source, repeatPowerStatusEffect);

            IEnumerator routine = DoAction(addStatusEffect);
            ExhaustCoroutine(routine);
            yield return StartCoroutine(routine);
        }

        /// <summary>
        /// Builds an effect that skips invader actions in one land. The optional uses and state
        /// types are passed to the factory unchanged.
        /// </summary>
        public IEnumerator CreateSkipInvaderActionsStatusEffect(BaseController source, LandController landToSkip, int? numberOfUses = null, IEnumerable<StateType> statesToSkip = null)
        {
            SkipInvaderActionsStatusEffectController skipInvaderActionStatusEffect = StatusEffectControllerFactory.CreateSkipInvaderActionsStatusEffectController(this, source, landToSkip, numberOfUses, statesToSkip);
            AddStatusEffectAction addStatusEffect = AddStatusEffect(source, skipInvaderActionStatusEffect);

            IEnumerator routine = DoAction(addStatusEffect);
            ExhaustCoroutine(routine);
            yield return StartCoroutine(routine);
        }

        /// <summary>
        /// Builds an effect tied to one presence track node; the factory receives only the source
        /// and that node.
        /// </summary>
        public IEnumerator CreateChooseElementsStatusEffect(BaseController source, PresenceTrackNodeController presenceTrackNodeController)
        {
            ChooseElementsStatusEffectController chooseElementsStatusEffect = StatusEffectControllerFactory.CreateChooseElementsStatusEffectController(this, source, presenceTrackNodeController);
            AddStatusEffectAction addStatusEffect = AddStatusEffect(source, chooseElementsStatusEffect);

            IEnumerator routine = DoAction(addStatusEffect);
            ExhaustCoroutine(routine);
            yield return StartCoroutine(routine);
        }

        /// <summary>
        /// Cancels Explore actions. Both filters are optional and are passed as named arguments, so
        /// the factory's other cancel options keep their defaults.
        /// </summary>
        public IEnumerator CreateCancelExploreStatusEffect(BaseController source, IEnumerable<TargetType> targetTypesCancelled = null, int? minimumNumberOfDahan = null)
        {
            CancelActionStatusEffectController cancelActionStatusEffect = StatusEffectControllerFactory.CreateCancelActionStatusEffectController(this, source, CancelActionType.Explore, targetTypes: targetTypesCancelled, minimumNumberOfDahan: minimumNumberOfDahan);
            AddStatusEffectAction addStatusEffect = AddStatusEffect(source, cancelActionStatusEffect);

            IEnumerator routine = DoAction(addStatusEffect);
            ExhaustCoroutine(routine);
            yield return StartCoroutine(routine);
        }

        /// <summary>
        /// Cancels Build actions. This is the same cancel-action controller as Explore, but typed
        /// as Build and filtered by piece types, target types, and the dahan-outnumber flag.
        /// </summary>
        public IEnumerator CreateCancelBuildStatusEffect(BaseController source, IEnumerable<IslandPieceType> buildTypesCancelled = null, IEnumerable<TargetType> targetTypesCancelled = null, bool dahanOutnumberTownsAndCities = false)
        {
            CancelActionStatusEffectController cancelActionStatusEffect = StatusEffectControllerFactory.CreateCancelActionStatusEffectController(this, source, CancelActionType.Build, islandPieceTypes: buildTypesCancelled, targetTypes: targetTypesCancelled, dahanOutnumberTownsAndCities: dahanOutnumberTownsAndCities);
            AddStatusEffectAction addStatusEffect = AddStatusEffect(source, cancelActionStatusEffect);

            IEnumerator routine = DoAction(addStatusEffect);
            ExhaustCoroutine(routine);
            yield return StartCoroutine(routine);
        }

        /// <summary>
        /// Cancels damage to the listed piece types. pieceTypes goes in as a positional argument,
        /// and the land and ravage filters go in as named arguments.
        /// </summary>
        public IEnumerator CreateCancelDamageStatusEffect(BaseController source, IEnumerable<IslandPieceType> pieceTypes, LandController targetLand = null, bool damageFromRavage = false)
        {
            CancelActionStatusEffectController cancelActionStatusEffect = StatusEffectControllerFactory.CreateCancelActionStatusEffectController(this, source, CancelActionType.DamageToPiece, pieceTypes, targetLand: targetLand, damageFromRavage: damageFromRavage);
            AddStatusEffectAction addStatusEffect = AddStatusEffect(source, cancelActionStatusEffect);

            IEnumerator routine = DoAction(addStatusEffect);
            ExhaustCoroutine(routine);
            yield return StartCoroutine(routine);
        }
        /// <summary>
        /// Cancels destruction of the listed piece types, optionally only in one land, using
        /// CancelActionType.DestroyPiece.
        /// </summary>
        public IEnumerator CreateCancelDestroyStatusEffect(BaseController source, IEnumerable<IslandPieceType> pieceTypes, LandController targetLand = null)
        {
            CancelActionStatusEffectController cancelActionStatusEffect = StatusEffectControllerFactory.CreateCancelActionStatusEffectController(this, source, CancelActionType.DestroyPiece, pieceTypes, targetLand: targetLand);
            AddStatusEffectAction addStatusEffect = AddStatusEffect(source, cancelActionStatusEffect);

            IEnumerator routine = DoAction(addStatusEffect);
            ExhaustCoroutine(routine);
            yield return StartCoroutine(routine);
        }
        /// <summary>
        /// Cancels blight being added to the given land. Only the action type and land are set; all
        /// other cancel options keep their defaults.
        /// </summary>
        public IEnumerator CreateCancelAddBlightStatusEffect(BaseController source, LandController targetLand)
        {
            CancelActionStatusEffectController cancelActionStatusEffect = StatusEffectControllerFactory.CreateCancelActionStatusEffectController(this, source, CancelActionType.AddBlight, targetLand: targetLand);
            AddStatusEffectAction addStatusEffect = AddStatusEffect(source, cancelActionStatusEffect);

            IEnumerator routine = DoAction(addStatusEffect);
            ExhaustCoroutine(routine);
            yield return StartCoroutine(routine);
        }

        /// <summary>
        /// Changes the power speed for one spirit, optionally for a limited number of uses.
        /// </summary>
        public IEnumerator CreateModifyPowerSpeedStatusEffect(BaseController source, SpiritController spirit, bool newPowerSpeed, int? numberOfUses = null)
        {
            ModifyPowerSpeedStatusEffectController modifyPowerSpeedEffect = StatusEffectControllerFactory.CreateModifyPowerSpeedStatusEffectController(this, source, spirit, newPowerSpeed, numberOfUses);
            AddStatusEffectAction addStatusEffect = AddStatusEffect(source, modifyPowerSpeedEffect);

            IEnumerator routine = DoAction(addStatusEffect);
            ExhaustCoroutine(routine);
            yield return StartCoroutine(routine);
        }

        /// <summary>
        /// Builds an effect linked to a specific power, its spirit and its target. beforeOrAfter is
        /// the TriggerTiming passed to the factory.
        /// </summary>
        public IEnumerator CreateReflectionStatusEffect(BaseController source, PowerController power, SpiritController spiritWithPower, TriggerTiming beforeOrAfter, PowerTargetController powerTarget, bool useElements = false)
        {
            ReflectionStatusEffectController reflectionStatusEffect = StatusEffectControllerFactory.CreateReflectionStatusEffectController(this, source, power, spiritWithPower, beforeOrAfter, powerTarget, useElements);
            AddStatusEffectAction addStatusEffect = AddStatusEffect(source, reflectionStatusEffect);

            IEnumerator routine = DoAction(addStatusEffect);
            ExhaustCoroutine(routine);
            yield return StartCoroutine(routine);
        }

        /// <summary>
        /// Builds the dahan simultaneous-damage effect. specificLand is optional and is passed to
        /// the factory as given.
        /// </summary>
        public IEnumerator CreateDahanSimultaneousDamageStatusEffect(BaseController source, LandController specificLand = null)
        {
            DahanSimultaneousDamageStatusEffectController dahanSimultaneousDamageEffect = StatusEffectControllerFactory.CreateDahanSimultaneousDamageStatusEffectController(this, source, specificLand);
            AddStatusEffectAction addStatusEffect = AddStatusEffect(source, dahanSimultaneousDamageEffect);

            IEnumerator routine = DoAction(addStatusEffect);
            ExhaustCoroutine(routine);
            yield return StartCoroutine(routine);
        }

        /// <summary>
        /// Builds an effect over several spirits. forPowerOnly is handed to the factory unchanged.
        /// </summary>
        public IEnumerator CreateSharePresenceStatusEffect(BaseController source, IEnumerable<SpiritController> spirits, bool forPowerOnly)
        {
            SharePresenceStatusEffectController sharePresenceEffect = StatusEffectControllerFactory.CreateSharePresenceStatusEffectController(this, source, spirits, forPowerOnly);
            AddStatusEffectAction addStatusEffect = AddStatusEffect(source, sharePresenceEffect);

            IEnumerator routine = DoAction(addStatusEffect);
            ExhaustCoroutine(routine);
            yield return StartCoroutine(routine);
        }
        /// <summary>
        /// Applies rangeModifier to the given spirits.
        /// </summary>
        public IEnumerator CreateModifyRangeStatusEffect(BaseController source, IEnumerable<SpiritController> spirits, int rangeModifier)
        {
            ModifyRangeStatusEffectController modifyRangeEffect = StatusEffectControllerFactory.CreateModifyRangeStatusEffectController(this, source, spirits, rangeModifier);
            AddStatusEffectAction addStatusEffect = AddStatusEffect(source, modifyRangeEffect);

            IEnumerator routine = DoAction(addStatusEffect);
            ExhaustCoroutine(routine);
            yield return StartCoroutine(routine);
        }
        /// <summary>
        /// Adjusts the health of one piece type by healthModifier in the given Land models (not
        /// LandControllers).
        /// </summary>
        public IEnumerator CreateAdjustHealthStatusEffect(BaseController source, int healthModifier, IslandPieceType pieceType, IEnumerable<Land> landsToAffect)
        {
            AdjustHealthStatusEffectController adjustHealthEffect = StatusEffectControllerFactory.CreateAdjustHealthStatusEffectController(this, source, healthModifier, pieceType, landsToAffect);
            AddStatusEffectAction addStatusEffect = AddStatusEffect(source, adjustHealthEffect);

            IEnumerator routine = DoAction(addStatusEffect);
            ExhaustCoroutine(routine);
            yield return StartCoroutine(routine);
        }

        /// <summary>
        /// Get the index of an Activation based on its type
        /// </summary>
        public int GetNextActivationNumber(Activation activation)
        {
            // Start-of-game activations always get 0 and do not advance the game's counter. Every
            // other activation takes the next number from Game.
            if (activation is StartOfGameActivation)
            {
                return 0;
            }

            return Game.GetNextActivationNumber();
        }

        /// <summary>
        /// Shows activations without blocking: each is tracked with isWaiting false, and then every
        /// activation listener is told. Nothing happens if the list is empty or if
        /// CanDoActionsAndActivations is false.
        /// </summary>
        public void Activate(BaseController source, IEnumerable<Activation> activations)
        {
            // Materialized so each listener receives the same concrete list.
            List<Activation> list = activations.ToList();
            
			if (activations.Any() && CanDoActionsAndActivations)
            {
                foreach (var a in activations)
                {
                    StartActivation(a, false);
                }
                
                if (OnActivationInvoker != null)
                {
                    // Each subscriber of the multicast delegate is called on its own, in
                    // subscription order, with the same list.
                    foreach (GameControllerActivationEvent d in OnActivationInvoker.GetInvocationList())
                    {
                        d(list);
                    }
                }
            }
        }

        /// <summary>
        /// Presents activations that block until the player resolves them. In order, it defers
        /// itself until start of game, replays journal entries when resuming a save, resolves a
        /// single mandatory activation without asking the view, and otherwise groups the
        /// activations, disables other on-screen ones and waits for every exclusive-activation
        /// listener.
        /// </summary>
        public IEnumerator ActivateExclusive(BaseController source, IEnumerable<Activation> activations, int? numberOfActivationsToUse = null, bool isOptional = false)
        {
            // Before start of game, the whole call is queued as a new ActivateExclusive coroutine.
            // It runs again with the same arguments once RunStartOfGameCoroutines has set
            // HasStartGameCompleted.
            if (!HasStartGameCompleted)
            {
                // You should ideally not be calling ActivateExclusive until the game has started, because
                // ActivationJournalEntries rely on knowing the GameController gamestate
                IEnumerator scheduleRoutine = AddOrExecuteStartOfGameCoroutine(ActivateExclusive(source, activations, numberOfActivationsToUse, isOptional));
                ExhaustCoroutine(scheduleRoutine);
                yield return StartCoroutine(scheduleRoutine);
                // Without this break, the activations would be processed now and again when the
                // queued copy runs.
                yield break;
            }

            // A working copy. Entries are removed from it as journal replay finishes them, while
            // the loop below walks the original sequence.
            List<Activation> activationList = activations.ToList();

            foreach (Activation activation in activations)
            {
                // Only while resuming mid-coroutine from a saved game. In that case, choices
                // already made are in the journal and are applied instead of asked again.
                if (IsContinuingMidCoroutine)
                {
                    UseActivationJournalEntry entry = FindUseActivationJournalEntryForConfiguration(activation, true);

                    if (entry != null)
                    {
                        Log.Debug("Journal entry found: " + entry);

                        // The activation decides from the entry whether it is already fully
                        // handled. If so, it is dropped and never shown.
                        if (activation.ShouldSkipIfUseActivationJournalEntryExists(entry))
                        {
                            Log.Debug("Skipping Activation with an existing journal entry: " + activation.ActivationString);
                            activationList.Remove(activation);
                        }
                        else if (activation.ShouldConfigureWithUseActivationJournalEntry)
                        {
                            Log.Debug("ActivateExclusive: Configuring Activation with an existing journal entry: " + activation.ActivationString + " " + entry.HasCompleted);
                            // The stored choice is applied and replayed. Recording is switched off
                            // so the journal does not get a duplicate entry, and AllowIfDisabled
                            // lets it proceed even if it is currently disabled.
                            activation.ConfigureWithUseActivationJournalEntry(entry);
                            activation.ShouldRecordUseActivationJournalEntry = false;
                            activation.AllowIfDisabled = true;
                            IEnumerator proceedRoutine = activation.Proceed();
                            ExhaustCoroutine(proceedRoutine);
                            yield return StartCoroutine(proceedRoutine);

                            // An activation still activated after replay needs more input, so it
                            // stays in the list to be presented normally.
                            if (!activation.IsActivated)
                            {
                                activationList.Remove(activation);
                            }
                        }
                    }
                }
            }

            // When actions and activations are blocked, nothing is presented, but any journal
            // replay above has already happened.
            if (CanDoActionsAndActivations)
            {
                bool autoResolvedActivation = false;
                var singleActivation = activationList.FirstOrDefault();
                // Resolving without the player is tried only when exactly one activation remains,
                // it is mandatory, and it does not need the view to supply information.
                if (activationList.Count() == 1 && !singleActivation.IsOptional && !singleActivation.DoesRequireViewToCallGiveInfo)
                {
                    if (singleActivation.CanAutoResolve)
                    {
                        if (singleActivation.ShouldAutoResolve())
                        {
                            // AutoResolve fills in the choice. Proceed then carries it out without
                            // involving the view.
                            singleActivation.AutoResolve();
                            // Need to refresh the enabled status as the auto-resolve may have made it ineligible since it was first calculated
                            singleActivation.EvaluateIsEnabled();
                            IEnumerator proceedRoutine = singleActivation.Proceed();
                            ExhaustCoroutine(proceedRoutine);
                            yield return StartCoroutine(proceedRoutine);
                            autoResolvedActivation = true;
                        } else if (singleActivation is ISelectionActivation && (singleActivation as ISelectionActivation).NumberOfChoices == 0)
                        {
                            // Logged only; nothing is shown for this activation.
                            Log.Debug(string.Format("{0} was called, but the {1} had no choices: {2}", nameof(ActivateExclusive), nameof(ISelectionActivation), singleActivation));
                            autoResolvedActivation = true;
                        }
                    }
                    else
                    {
                        // An activation that cannot auto-resolve, yet is single, mandatory and
                        // needs no view info, proceeds at once with journal recording switched
                        // off.
                        singleActivation.ShouldRecordUseActivationJournalEntry = false;
                        IEnumerator proceedRoutine = singleActivation.Proceed();
                        ExhaustCoroutine(proceedRoutine);
                        yield return StartCoroutine(proceedRoutine);
                        // If CanAutoResolve is true but ShouldAutoResolve is false and the
                        // activation is not an empty selection, the flag stays false and the
                        // activation falls through to the grouped path below.
                        autoResolvedActivation = true;
                    }
                }

                if (!autoResolvedActivation && activationList.Any())
                {
                    // The group ties the activations together, and numberOfActivationsToUse is
                    // passed to it as given.
                    ActivationGroup group = new ActivationGroup(this, source, numberOfActivationsToUse);

                    foreach (Activation activation in activationList)
                    {
                        group.AddActivationToGroup(activation);
                    }

                    // Every non-persistent activation already on screen is disabled, with the
                    // group as the source. This runs before StartActivation, so the new
                    // activations are not affected.
                    DisableActivations(group, a => !a.IsPersistent, ignoreUnsafeMode: true);
                    foreach (Activation a in activationList)
                    {
                        // isWaiting true marks these as blocking, unlike the false passed by
                        // Activate.
                        StartActivation(a, true);
                    }

                    if (OnExclusiveActivationInvoker != null)
                    {
                        // Exclusive listeners are coroutines, run one after another.
                        // ActivateExclusive finishes only after each has completed.
                        foreach (GameControllerExclusiveActivationEvent d in OnExclusiveActivationInvoker.GetInvocationList())
                        {
                            IEnumerator invokerRoutine = d(activationList, group);
                            ExhaustCoroutine(invokerRoutine);
                            yield return StartCoroutine(invokerRoutine);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Before start of game, e is only queued: this routine ends at once, and e runs later from
        /// RunStartOfGameCoroutines. After start of game, e runs now and is awaited.
        /// </summary>
        public IEnumerator AddOrExecuteStartOfGameCoroutine(IEnumerator e)
        {
            if (!HasStartGameCompleted)
            {
                _startOfGameCouroutines.Add(e);
            }
            else
            {
                ExhaustCoroutine(e);
                yield return StartCoroutine(e);
            }
        }

        /// <summary>
        /// Runs the queued coroutines in the order they were added and then clears the queue. Call
        /// it once.
        /// </summary>
        public IEnumerator RunStartOfGameCoroutines()
        {
            // Set before the loop so that queued coroutines calling ActivateExclusive or
            // AddOrExecuteStartOfGameCoroutine run their work directly. Otherwise they would
            // append to the list being enumerated here.
            HasStartGameCompleted = true;
            foreach (IEnumerator e in _startOfGameCouroutines)
            {
                ExhaustCoroutine(e);
                yield return StartCoroutine(e);
            }

            // From here on HasStartGameCompleted is true, so AddOrExecuteStartOfGameCoroutine
            // never touches the cleared list again.
            _startOfGameCouroutines = null;
            // Resuming ends once queued start-of-game work is done. After this, ActivateExclusive
            // no longer looks up journal entries.
            IsContinuingMidCoroutine = false;
        }

        /// <summary>
        /// True when any tracked activation has source anywhere in its recursive source chain, not
        /// only as its direct source.
        /// </summary>
        public bool HasActivations(BaseController source)
        {
            return Activations.Any(a => a.GetSourcesRecursive().Contains(source));
        }

        /// <summary>
        /// A null criteria matches every activation of type T. The result is true when
        /// FindActivation&lt;T&gt; finds a match.
        /// </summary>
        public bool IsActivated<T>(Func<T, bool> criteria = null) where T : Activation
        {
            if (criteria == null)
            {
                criteria = (a => true);
            }
            return FindActivation<T>(criteria) != null;
        }

        /// <summary>
        /// Enabled state is evaluated before the activation joins _activations. isWaiting
        /// distinguishes exclusive (true) from plain (false) activations.
        /// </summary>
        public void StartActivation(Activation activation, bool isWaiting)
        {
            activation.EvaluateIsEnabled();
            activation.SetIsWaiting(isWaiting);
            _activations.Add(activation);
        }

        /// <summary>
        /// Enables every tracked activation that matches criteria, or all of them when criteria is
        /// null. Listeners are notified of the ones whose state actually changed.
        /// </summary>
        public void EnableActivations(object source, Func<Activation, bool> criteria)
        {
            if (criteria == null)
            {
                criteria = (a => true);
            }
            IEnumerable<Activation> activationsToEvaluate = Activations.Where(criteria);
            SetActivationsEnabled(source, activationsToEvaluate, setEnabled: true, isSilent: false);
        }

        /// <summary>
        /// Filters the tracked activations by criteria (null means all) and disables the matches
        /// through the IEnumerable overload.
        /// </summary>
        public void DisableActivations(object source, Func<Activation, bool> criteria = null, bool ignoreUnsafeMode = false)
        {
            if (criteria == null)
            {
                criteria = (a => true);
            }

            IEnumerable<Activation> activationsToDisable = Activations.Where(a => criteria(a));
            DisableActivations(source, activationsToDisable);
        }

        /// <summary>
        /// Does the same filtering and disabling as the overload above, but without the
        /// ignoreUnsafeMode parameter.
        /// </summary>
        public void DisableActivations(object source, Func<Activation, bool> criteria = null)
        {
            if (criteria == null)
            {
                criteria = (a => true);
            }

            IEnumerable<Activation> activationsToDisable = Activations.Where(a => criteria(a));
            DisableActivations(source, activationsToDisable);
        }

        /// <summary>
        /// Always non-silent; only SetActivationsEnabled lets callers choose silence.
        /// </summary>
        public void DisableActivations(object source, IEnumerable<Activation> activations)
        {
            SetActivationsEnabled(source, activations, setEnabled: false, isSilent: false);
        }

        /// <summary>
        /// A null criteria deactivates every tracked activation.
        /// </summary>
        public void Deactivate(BaseController source, Func<Activation, bool> criteria)
        {
            if (criteria == null)
            {
                criteria = (a => true);
            }
            Deactivate(source, _activations.Where(criteria));
        }

        public void Deactivate(BaseController source, IEnumerable<Activation> activations)
        {
            // Keeps only activations still tracked, then materializes them. StartDeactivation
            // removes items from _activations, and a lazy filter would then come up empty in the
            // later loops.
            activations = activations.Where(a => _activations.Contains(a)).ToList();

            if (activations.Any())
            {
                // All removals happen first, so by the time per-activation hooks or listeners run,
                // none of the deactivated activations is still tracked.
                foreach (Activation a in activations)
                {
                    StartDeactivation(a);
                }

                foreach (Activation a in activations)
                {
                    a.OnBaseDeactivation();
                }

                // Listeners are notified once, with the whole deactivated set, after every
                // OnBaseDeactivation has run.
                if (OnDeactivationInvoker != null)
                {
                    foreach (GameControllerDeactivationEvent d in OnDeactivationInvoker.GetInvocationList())
                    {
                        d(activations);
                    }
                }

                // Groups are updated last, one call per deactivated member.
                foreach (Activation a in activations)
                {
                    if (a.ActivationGroup != null)
                    {
                        a.ActivationGroup.OnDeactivation(a);
                    }
                }
            }
        }

        /// <summary>
        /// Only untracks the activation. The hooks and notifications come from Deactivate.
        /// </summary>
        public void StartDeactivation(Activation activation)
        {
            _activations.Remove(activation);
        }

		/// <summary>
		/// Mark that we are waiting for a proceed action on this
		/// activation to complete
		/// </summary>
		public void AddProceedingActivation(Activation activation)
		{
			// Each call adds one entry, even if the activation is already in the list.
			_proceedingActivations.Add(activation);
		}

        /// <summary>
        /// Removing an activation that is not present does nothing.
        /// </summary>
        public void RemoveProceedingActivation(Activation activation)
		{
			if (_proceedingActivations.Contains(activation))
			{
				_proceedingActivations.Remove(activation);
			}			
		}

        /// <summary>
        /// Sets the enabled state of each activation and reports only real changes to listeners.
        /// The source passed to SetEnabled is the given object if it is a BaseController; otherwise
        /// it is the first activation's SourceController. isSilent is passed to each activation.
        /// </summary>
        public void SetActivationsEnabled(object source, IEnumerable<Activation> activations, bool setEnabled, bool isSilent)
        {
            List<Activation> activationsAffected = new List<Activation>();
            if (activations.Any())
            {
                BaseController sourceController = (source is BaseController) ? (BaseController)source : activations.First().SourceController;

                foreach (Activation a in activations)
                {
                    bool wasEnabled = a.IsEnabled;
                    a.SetEnabled(sourceController, setEnabled, isSilent);
                    // An activation counts as affected only if it started in the other state and
                    // actually switched. For example, disabling an enabled activation that ends up
                    // disabled is counted. One that was already disabled, or that stayed enabled,
                    // is not.
                    if (wasEnabled != setEnabled && wasEnabled != a.IsEnabled)
                    {
                        activationsAffected.Add(a);
                    }
                }
            }

            // Listeners are skipped entirely when nothing changed, including when the input was
            // empty.
            if (OnActivationsEnabledChangedInvoker != null && activationsAffected.Any())
            {
                foreach (GameControllerActivationsEnabledChangedEvent d in OnActivationsEnabledChangedInvoker.GetInvocationList())
                {
                    d(activationsAffected);
                }
            }
        }

        public Activation FindActivation(Func<Activation, bool> activationCriteria)
        {
            // Returns the first match in Activations order, or null if none.
            return Activations.Where(a => activationCriteria(a)).FirstOrDefault();
        }

        public IEnumerable<Activation> FindActivationsWhere(Func<Activation, bool> criteria = null)
        {
            if (criteria == null)
            {
                criteria = (a => true);
            }
            return Activations.Where(a => criteria(a));
        }
		
		/// <summary>
		/// Non-T activations are excluded before criteria runs, so criteria always receives a T.
		/// </summary>
		public IEnumerable<T> FindActivationsWhere<T>(Func<T, bool> criteria = null) where T : Activation
        {
            if (criteria == null)
            {
                criteria = (a => true);
            }
            return Activations.Where(a => a is T && criteria((T)a)).Cast<T>();
        }

        /// <summary>
        /// Offers a non-blocking continue prompt. Unless evenIfExists is set, nothing is added
        /// while any ContinueActivation is already tracked. storedResults gets the new activation
        /// before it is activated.
        /// </summary>
        public void ActivateContinue(BaseController source, bool evenIfExists, ContinueReason continueReason, List<ContinueActivation> storedResults = null, IEnumerable<SpiritController> decisionMakers = null)
        {
            if (evenIfExists || !IsActivated<ContinueActivation>())
            {
                ContinueActivation activation = new ContinueActivation(this, source, decisionMakers, continueReason);
                if (storedResults != null)
                {
                    storedResults.Add(activation);
                }
                Activate(source, new Activation[] { activation });
            }
        }

        /// <summary>
        /// Collects matching pieces in the lands adjacent to the target land. The minimum is
        /// lowered to the count found, so a required minimum of 3 with 2 pieces available becomes
        /// 2. The rest is handed to the multi-spirit overload.
        /// </summary>
        public IEnumerator ActivateGather(BaseController source, SpiritController spiritGathering, LandController landToGatherInto, Func<IslandPieceController, bool> pieceCriteria, int? minNumberToGather, int? maxNumberToGather, List<GatherPiecesActivation> storedResults = null)
        {
            IEnumerable<IslandPieceController> piecesInRange = landToGatherInto.GetAdjacentLands(source).SelectMany(l => l.IslandPieceControllersInPlay).Where(pieceCriteria);

            int rangePieceCount = piecesInRange.Count();

            // With minNumberToGather null the check does not apply, and the gather stays optional
            // downstream.
            if (minNumberToGather.HasValueGreaterThan(rangePieceCount))
            {
                minNumberToGather = rangePieceCount;
            }

            IEnumerator routine = ActivateGather(source, new SpiritController[] { spiritGathering }, landToGatherInto, piecesInRange, minNumberToGather, maxNumberToGather, storedResults);
            ExhaustCoroutine(routine);
            yield return StartCoroutine(routine);
        }

        /// <summary>
        /// Does nothing if no pieces can be gathered. Otherwise it creates one
        /// GatherPiecesActivation and presents it exclusively. It is optional only when
        /// minNumberToGather is null.
        /// </summary>
        public IEnumerator ActivateGather(BaseController source, IEnumerable<SpiritController> decisionMakers, LandController landToGatherInto, IEnumerable<PieceController> piecesThatCanBeGathered, int? minNumberToGather, int? maxNumberToGather, List<GatherPiecesActivation> storedResults = null)
        {
            if (piecesThatCanBeGathered.Any())
            {
                GatherPiecesActivation gather = CreateGatherPiecesActivation(source, decisionMakers, landToGatherInto, minNumberToGather, maxNumberToGather, null, piecesThatCanBeGathered.ToList());
                if (storedResults != null)
                {
                    storedResults.Add(gather);
                }
                IEnumerator routine = ActivateExclusive(source, new Activation[] { gather }, isOptional: !minNumberToGather.HasValue);
                ExhaustCoroutine(routine);
                yield return StartCoroutine(routine);
            }
        }

        /// <summary>
        /// Unlike gathering, the candidate pieces come from the land being pushed from, and the
        /// minimum is clamped in the overload below.
        /// </summary>
        public IEnumerator ActivatePush(BaseController source, SpiritController spiritPushing, LandController landToPushFrom, Func<IslandPieceController, bool> pieceCriteria, int? minNumberToPush = null, int? maxNumberToPush = null, List<PushPiecesActivation> storedResults = null, Func<LandController, bool> pushToLandCriteria = null)
        {
            IEnumerable<IslandPieceController> piecesInRange = landToPushFrom.IslandPieceControllersInPlay.Where(pieceCriteria);

            IEnumerator routine = ActivatePush(source, new SpiritController[] { spiritPushing }, landToPushFrom, piecesInRange, minNumberToPush, maxNumberToPush, storedResults, pushToLandCriteria);
            ExhaustCoroutine(routine);
            yield return StartCoroutine(routine);
        }

        /// <summary>
        /// No activation is created when nothing can be pushed. Otherwise the minimum is capped at
        /// the number of candidates, for example 2 required with 1 candidate becomes 1.
        /// </summary>
        public IEnumerator ActivatePush(BaseController source, IEnumerable<SpiritController> decisionMakers, LandController landToPushFrom, IEnumerable<PieceController> piecesThatCanBePushed, int? minNumberToPush = null, int? maxNumberToPush = null, List<PushPiecesActivation> storedResults = null, Func<LandController, bool> pushToLandCriteria = null)
        {
            if (piecesThatCanBePushed.Any())
            {
                int rangePieceCount = piecesThatCanBePushed.Count();

                if (minNumberToPush.HasValueGreaterThan(rangePieceCount))
                {
                    minNumberToPush = rangePieceCount;
                }

                // The candidate set becomes a membership predicate, so only these pieces can be
                // chosen for the push.
                PushPiecesActivation push = CreatePushPiecesActivation(source, decisionMakers, landToPushFrom, minNumberToPush, maxNumberToPush, p => piecesThatCanBePushed.Contains(p), pushToLandCriteria);
                if (storedResults != null)
                {
                    storedResults.Add(push);
                }

                // Optionality comes from the created activation itself, not from the arguments.
                IEnumerator routine = ActivateExclusive(source, new Activation[] { push }, isOptional: push.IsOptional);
                ExhaustCoroutine(routine);
                yield return StartCoroutine(routine);
            }
        }
        
        /// <summary>
        /// Always creates and presents the activation, even if cardChoices is empty. Unlike the
        /// gather and push helpers, there is no early check for available choices.
        /// </summary>
        public IEnumerator ActivateSelectCard(BaseController source, IEnumerable<SpiritController> decisionMakers, IEnumerable<CardController> cardChoices, SelectCardReason reason, List<SelectCardActivation> storedResults, bool isOptional = false, int? amount = null)
        {
            SelectCardActivation selectCardActivation = new SelectCardActivation(this, source, decisionMakers, cardChoices, reason, isOptional, amount);
            if (storedResults != null)
            {
                storedResults.Add(selectCardActivation);
            }

            IEnumerator routine = ActivateExclusive(source, new Activation[] { selectCardActivation }, isOptional: isOptional);
            ExhaustCoroutine(routine);
            yield return StartCoroutine(routine);
        }
    }
}
