/*
 * Carries out the invader build step using whatever card sits on top of the build slot, then
 * passes control to the explore state. It returns true for DoesHaveExclusiveActivationsInRunState,
 * a flag it overrides from the base class.
 */
using System.Collections;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class BuildStateController : StateController
    {
        public override bool DoesHaveExclusiveActivationsInRunState => true;

        public BuildStateController(GameController gameController, Model.State state)
            : base(gameController, state)
        {
        }

        public override StateController GetNextStateController()
        {
            return FindStateController(StateType.Explore);
        }

        public override IEnumerator RunState(bool fromSavedGame)
        {
            // The as cast yields null rather than throwing when the top card is not an
            // InvaderCardController, and BuildInLands receives that null unchanged.
            InvaderCardController buildCardController = GameController.BuildSlot.TopCard as InvaderCardController;

            IEnumerator buildCoroutine = GameController.BuildInLands(this, buildCardController);
            GameController.ExhaustCoroutine(buildCoroutine);
            yield return GameController.StartCoroutine(buildCoroutine);
        }

        public override string ToFriendlyString()
        {
            return "Invaders build a town or city in any matching lands that already have Invaders.";
        }
    }
}
