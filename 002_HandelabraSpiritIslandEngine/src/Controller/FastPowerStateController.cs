/*
 * Drives the fast power step. It builds use-power activations, attaches journal entries to them,
 * and then activates them before the game moves to the blighted-island state. IsPowerState is
 * overridden to true for this state.
 */
using System.Collections.Generic;
using System.Linq;
using System.Collections;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class FastPowerStateController : StateController
    {
        public override bool IsPowerState => true;

        public FastPowerStateController(GameController gameController, Model.State state)
           : base(gameController, state)
        {
        }

        public override StateController GetNextStateController()
        {
            return FindStateController(StateType.BlightedIsland);
        }

        public override IEnumerator RunState(bool fromSavedGame)
        {
            // ToList materializes the activations once, so the list given journal entries is the
            // same list later activated.
            var activators = CreateUsePowerStateActivations(true).ToList();
            var journalConfiguration = ConfigureActivationsWithJournalEntries(activators);
            GameController.ExhaustCoroutine(journalConfiguration);
            yield return GameController.StartCoroutine(journalConfiguration);
            // Activate runs only after the journal configuration coroutine has been yielded.
            GameController.Activate(this, activators);
        }

        public override string ToFriendlyString()
        {
            return "Spirits resolve their Fast Powers.";
        }
    }
}
