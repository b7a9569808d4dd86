/*
 * Resolves earned fear cards during the fear step, then moves to the ravage state. Cards are
 * resolved only when at least one fear card has been earned and either no scenario is present or
 * the scenario does not ask for special fear handling.
 */
using System.Linq;
using System.Collections;

namespace Handelabra.SpiritIsland.Engine.Controller
{

    public class FearStateController : StateController
    {
        public FearStateController(GameController gameController, Model.State state)
            : base(gameController, state)
        {
        }

        public override StateController GetNextStateController()
        {
            return FindStateController(StateType.Ravage);
        }

        public override IEnumerator RunState(bool fromSavedGame)
        {
            if (GameController.FearEarned.FearCardControllers.Any())
            {
                // When a scenario sets UseSpecialFearHandling, this state skips resolution
                // entirely and leaves earned fear cards untouched here.
                if (
                    GameController.ScenarioController == null ||
                    !GameController.ScenarioController.UseSpecialFearHandling)
                {
                    IEnumerator fearCoroutine = GameController.ResolveAllFearCards(this);

                    GameController.ExhaustCoroutine(fearCoroutine);
                    yield return GameController.StartCoroutine(fearCoroutine);
                }
            }
        }

        public override string ToFriendlyString()
        {
            return "Any Earned Fear Cards are flipped and resolved.";
        }
    }
}
