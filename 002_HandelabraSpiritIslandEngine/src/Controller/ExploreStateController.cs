/*
 * Runs the invader explore step through the game controller's Explore routine, then moves to the
 * advance-invader-cards state, so exploring always precedes the card shift.
 * ShouldRunStateViaAction is overridden to true here, a setting the base class reads.
 */
using System.Collections;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class ExploreStateController : StateController
    {
        public override bool ShouldRunStateViaAction => true;

        public ExploreStateController(GameController gameController, Model.State state)
            : base(gameController, state)
        {
        }

        public override StateController GetNextStateController()
        {
            return FindStateController(StateType.AdvanceInvaderCards);
        }

        public override IEnumerator RunState(bool fromSavedGame)
        {
            IEnumerator exploreCoroutine = GameController.Explore(this);

            GameController.ExhaustCoroutine(exploreCoroutine);
            yield return GameController.StartCoroutine(exploreCoroutine);
        }

        public override string ToFriendlyString()
        {
            return "Explorers are placed in matching lands with Invaders, adjacent to lands with Invaders, or adjacent to the ocean.";
        }
    }
}
