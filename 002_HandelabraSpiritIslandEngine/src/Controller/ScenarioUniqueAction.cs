/*
 * Runs the current scenario's unique action at an optional location as a rule action, then records
 * it in the journal. The scenario is not stored but read from the game controller on each access.
 * The scenario also decides whether the game is saved before and after the action.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System.Collections;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class ScenarioUniqueAction : GameAction
    {
        /// <summary>
        /// Read on every access, so it always refers to whatever scenario the controller holds at
        /// that moment.
        /// </summary>
        public ScenarioController Scenario
        {
            get
            {
                return GameController.ScenarioController;
            }
        }

        public override bool ShouldUseCoroutines
        {
            get
            {
                return true;
            }
        }

        public override bool IsRuleAction
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// May be null; the journal call then records a null location.
        /// </summary>
        public LocationController LocationForAction { get; private set; }

        public ScenarioUniqueAction(GameController gameController, BaseController source, LocationController locationForAction)
            : base(gameController, source)
        {
            LocationForAction = locationForAction;
        }

        public override IEnumerator DoActionCoroutine()
        {
            var coroutine = Scenario.PerformScenarioUniqueAction(LocationForAction);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);

            // Recorded only after the scenario's coroutine has completed.
            JournalIndex = Journal.RecordScenarioUniqueActionJournalEntry(Scenario.Scenario, LocationForAction?.Location);
        }

        public override string ToString()
        {
            return $"[{GetType().Name}: Source={SourceModel}";
        }

        public override string ToFriendlyString(bool past)
        {
            return $"{Scenario.ScenarioUniqueActionDescription}.";
        }

        public override bool ShouldSaveBeforeAction()
        {
            return Scenario.ShouldSaveBeforeUniqueAction;
        }

        public override bool ShouldSaveAfterAction()
        {
            return Scenario.ShouldSaveAfterUniqueAction;
        }

        public override RuleActionType? GetRuleActionType()
        {
            // Always ScenarioAction, whatever the location.
            return RuleActionType.ScenarioAction;
        }
    }
}
