/*
 * Runs the Slow Power step. It builds the use-power activations with a false flag, and lets the
 * journal entries for this state configure them before handing them to the game controller.
 * TimePasses follows.
 */
using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.Engine.Model;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class SlowPowerStateController : StateController
    {
        public SlowPowerStateController(GameController gameController, Engine.Model.State state) : base(gameController, state)
        {
        }

        public override bool IsPowerState => true;
        public override StateController GetNextStateController()
        {
            return this.FindStateController(StateType.TimePasses);
        }

        public override IEnumerator RunState(bool fromSavedGame)
        {
            List<Activation> activations = this.CreateUsePowerStateActivations(false).ToList();
            // Configuration must finish before Activate is called, so the activations are handed
            // over already set up from the journal.
            IEnumerator routine = this.ConfigureActivationsWithJournalEntries(activations);
            this.GameController.ExhaustCoroutine(routine);
            yield return this.GameController.StartCoroutine(routine);

            // The single yield return null after Activate ends this routine; it does not wait here
            // for the activations to resolve.
            this.GameController.Activate(this, activations);
            yield return null;
        }

        public override string ToFriendlyString()
        {
            return "Spirits resolve their Slow Powers.";
        }

    }

}
