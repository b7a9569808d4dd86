/*
 * Performs setup before the invaders' starting action. Adversary setup runs first and scenario
 * setup second, each only if present. Then every spirit runs its own Setup, and finally each
 * spirit gets a card-plays adjustment. Each step runs as a nested coroutine that is yielded before
 * the next begins, so the steps never overlap.
 */
using System.Collections;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class PlayerSetupStateController : StateController
    {
        public PlayerSetupStateController(GameController gameController, Model.State state)
           : base(gameController, state)
        {
        }

        public override StateController GetNextStateController()
        {
            return FindStateController(StateType.InvadersStartingAction);
        }

        public override IEnumerator RunState(bool fromSavedGame)
        {
            if (GameController.AdversaryController != null)
            {
                IEnumerator adversarySetupCoroutine = GameController.AdversaryController.PerformAdditionalInvaderSetup();
                GameController.ExhaustCoroutine(adversarySetupCoroutine);
                yield return GameController.StartCoroutine(adversarySetupCoroutine);
            }

            if (GameController.ScenarioController != null)
            {
                IEnumerator scenarioSetupCoroutine = GameController.ScenarioController.PerformAdditionalInvaderSetup();
                GameController.ExhaustCoroutine(scenarioSetupCoroutine);
                yield return GameController.StartCoroutine(scenarioSetupCoroutine);
            }

            // Spirit setup has its own loop ahead of the card-play loop, so every spirit is fully
            // set up before the first adjustment.
            foreach (SpiritController spiritController in SpiritControllers)
            {
                IEnumerator spiritSetupCoroutine = spiritController.Setup();
                GameController.ExhaustCoroutine(spiritSetupCoroutine);
                yield return GameController.StartCoroutine(spiritSetupCoroutine);
            }

            foreach (SpiritController spiritController in SpiritControllers)
            {
                // The difference is the gap between the highest uncovered track number and
                // RemainingCardPlays. For example, a track value of 2 with 1 play remaining gives
                // +1, and equal values give 0.
                int difference = spiritController.GetHighestUncoveredNumberOnCardPlaysTrack() - spiritController.RemainingCardPlays;
                AdjustCardPlaysAction action = GameController.AdjustCardPlays(this, spiritController, difference);
                IEnumerator actionRoutine = GameController.DoAction(action, true, true);
                GameController.ExhaustCoroutine(actionRoutine);
                yield return GameController.StartCoroutine(actionRoutine);
            }
        }

        public override string ToFriendlyString()
        {
            return "Spirits choose their starting boards and place their initial Presence.";
        }
    }
}
