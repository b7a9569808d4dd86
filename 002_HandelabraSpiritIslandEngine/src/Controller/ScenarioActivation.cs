/*
 * Exposes the scenario's unique action as an optional activation with no decision makers. Whether
 * it is offered is asked of the scenario on each check. Using it records a journal entry, runs the
 * scenario's action to completion, and then deactivates only when the scenario asks for that.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System.Collections;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class ScenarioActivation : Activation
    {
        /// <summary>
        /// Read from the game controller on every access rather than stored, so it always reflects
        /// the scenario controller the game currently holds; GetWarningOutput relies on this being
        /// null when there is none.
        /// </summary>
        public ScenarioController Scenario => GameController.ScenarioController;

        public override string ActivationString => $"Scenario-{Scenario.Identifier}-";

        public override bool ShouldConfigureWithUseActivationJournalEntry => true;

        public override bool DoesAffectIsland => true;

        public ScenarioActivation(GameController gameController) : base(gameController, gameController.ScenarioController, null, false, isExclusive: false, isOptional: true, isGrowthIcon: false, skipToAutoResolve: false)
        {
        }

        protected override bool ShouldBeEnabledNow()
        {
            return Scenario.ShouldActivationBeEnabled(this);
        }

        protected override string GetWarningOutput()
        {
            if (Scenario == null)
            {
                return "Scenario is null";
            }
            return null;
        }

        public override IEnumerator DoActivation()
        {
            RecordUseActivationJournalEntry();

            ScenarioUniqueAction action = GameController.DoScenarioUniqueAction(SourceController);

            IEnumerator routine = GameController.DoAction(action);
            GameController.ExhaustCoroutine(routine);
            yield return GameController.StartCoroutine(routine);

            // Deactivation waits until the action has finished, and a scenario that allows
            // repeated use leaves this activation available.
            if (Scenario.ShouldDeactivateAfterUse)
            {
                DeactivateSelf();
            }
        }

        public override string ToString()
        {
            return GetType().Name + ": Scenario=" + Scenario.Identifier + "]";
        }

        public override string ToFriendlyString()
        {
            return $"[{Scenario.Title}] {Scenario.ScenarioUniqueActionDescription}";
        }

        public override bool ShouldSaveAfterActivation()
        {
            return true;
        }
    }
}
