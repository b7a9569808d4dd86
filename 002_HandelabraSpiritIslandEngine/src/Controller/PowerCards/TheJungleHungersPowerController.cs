/*
 * Destroys every explorer and town in a land. It then uses the owner's Moon and Plant counts to
 * choose between destroying all Dahan there and letting the owner pick one city to destroy. The
 * two element tests are exact opposites, so only one of the two follow-ups runs per use. The city
 * branch collects the choice in a results list and destroys a piece only when DidSelectPiece
 * reports a selection.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller.PowerCards
{
    public class TheJungleHungersPowerController : PowerController
    {
        public TheJungleHungersPowerController(GameController gameController, BaseController powerOwner, Handelabra.SpiritIsland.Engine.Model.Power power) : base(gameController, powerOwner, power)
        {
        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            LandController land = (LandController)target;

            // Union merges both groups into one DestroyPieces action and drops any piece that
            // appears twice.
            IEnumerable<IslandPieceController> invadersToDestroy = land.Explorers.Union(land.Towns);

            var destroyCoroutine = GameController.DestroyPieces(source, invadersToDestroy);
            var coroutine = GameController.DoAction(destroyCoroutine);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);

            // Elements are read only after the first destruction, which happens on every use
            // whatever the counts.
            int moon = OwnerSpiritController.GetNumberOfElements(ElementType.Moon, elementsInUse);
            int plant = OwnerSpiritController.GetNumberOfElements(ElementType.Plant, elementsInUse);

            // destroy dahan; e. instead destroy 1 city
            if (moon < 2 || plant < 3)
            {
                // Without both 2 Moon and 3 Plant, all Dahan in the land are destroyed. For
                // example, 1 Moon with 5 Plant still takes this branch.
                destroyCoroutine = GameController.DestroyPieces(source, land.Dahan);
                coroutine = GameController.DoAction(destroyCoroutine);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
            }

            // With both thresholds met, for example 2 Moon and 3 Plant, the Dahan are spared and
            // the owner chooses from the land's cities instead.
            if (moon >= 2 && plant >= 3)
            {
                var results = new List<SelectPieceActivation>();
                // Only the owning spirit is offered the choice. The chosen piece is written into
                // results rather than returned.
                coroutine = GameController.ActivateSelectPiece(source, this.OwnerSpiritController.ToEnumerable<SpiritController>(),
                    land.Cities, SelectPieceReason.DestroyPiece, results);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
                // If no piece was selected, no destroy action is started.
                if (DidSelectPiece(results))
                {
                    var pieceToDestroy = GetSelectedPiece(results);
                    destroyCoroutine = GameController.DestroyPiece(source, pieceToDestroy);
                    coroutine = GameController.DoAction(destroyCoroutine);
                    GameController.ExhaustCoroutine(coroutine);
                    yield return GameController.StartCoroutine(coroutine);
                }
            }

        }
    }
}
