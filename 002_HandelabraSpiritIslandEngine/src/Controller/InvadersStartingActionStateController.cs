/*
 * Runs the invaders' opening state. Unless a practice mode skips it, the game does an Explore and
 * then moves the explore slot's top card to the build slot. Setup is then completed unless
 * start-of-game growth practice is on. GetNextStateController picks what follows: Grow while that
 * growth practice mode is on and setup has not completed, otherwise the spirit phase. Each step is
 * yielded before the next starts, so they run strictly in order.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System.Collections;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class InvadersStartingActionStateController : StateController
    {
        public override bool ShouldRunStateViaAction
        {
            get
            {
                return true;
            }
        }

        public InvadersStartingActionStateController(GameController gameController, State state)
            : base(gameController, state)
        {
            
        }

        public override StateController GetNextStateController()
        {
            // Both conditions must hold to go to Grow. Once setup has completed, play moves to the
            // spirit phase even with the growth practice mode on.
            if(IsPracticeModeInUse(PracticeModeType.StartOfGameGrowth) && !base.GameController.HasSetupCompleted)
            {
                return FindStateController(StateType.Grow);
            }

            return FindStateController(StateType.SpiritPhase);
        }

        public override IEnumerator RunState(bool fromSavedGame)
        {
            // With SkipInitialInvaderActions on, neither the Explore nor the card advance happens,
            // and the explore slot is left untouched.
            if (!IsPracticeModeInUse(PracticeModeType.SkipInitialInvaderActions))
            {
                var explore = base.GameController.Explore(this);
                base.GameController.ExhaustCoroutine(explore);
                yield return base.GameController.StartCoroutine(explore);

                // TopCard is read only after the Explore coroutine has finished, so the card moved
                // is whichever is on top of the explore slot at that moment.
                var moveTopToBuild = base.GameController.MoveCard(this, base.GameController.ExploreSlot.TopCard, base.GameController.BuildSlot, MoveCardReason.AdvancingInvaderCards);
                explore = base.GameController.DoAction(moveTopToBuild);
                base.GameController.ExhaustCoroutine(explore);
                yield return base.GameController.StartCoroutine(explore);
            }

            // This check does not depend on the skip mode above, so setup can be completed even
            // when the initial invader actions were skipped.
            if (!IsPracticeModeInUse(PracticeModeType.StartOfGameGrowth))
            {
                var completeSetupAction = base.GameController.CompleteSetup(this);
                var completeSetup = base.GameController.DoAction(completeSetupAction);
                base.GameController.ExhaustCoroutine(completeSetup);
                yield return base.GameController.StartCoroutine(completeSetup);
            }
        }

        public override string ToFriendlyString()
        {
            return "Invaders do an initial Explore action.";
        }
    }
}
