/*
 * Lets the owner spirit replace one invader piece in the target land with a Dahan. Candidate
 * pieces are collected first, the owner picks one through ActivateSelectPiece, and the choice
 * recorded in the choiceMade list decides whether ReplacePieces runs.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller.PowerCards
{
    public class CallOfTheDahanWaysPowerController : PowerController
    {
        public CallOfTheDahanWaysPowerController(GameController gameController, BaseController powerOwner, Model.Power power) : base(gameController, powerOwner, power)
        {
        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            var targetLand = target as LandController;
            List<PieceController> pieceControllers = new List<PieceController>();
            pieceControllers.AddRange(targetLand.Explorers);
            int moonCount = OwnerSpiritController.GetNumberOfElements(ElementType.Moon, elementsInUse);
            // Towns become eligible only with at least 2 moon in use; with fewer, explorers are
            // the only candidates.
            if (moonCount >= 2)
            {
                pieceControllers.AddRange(targetLand.Towns);
            }

            // With no explorers and no eligible towns, the power ends without asking the spirit
            // anything.
            if (pieceControllers.Any())
            {
                List<SelectPieceActivation> choiceMade = new List<SelectPieceActivation>();
                var coroutine = GameController.ActivateSelectPiece(source, OwnerSpiritController.ToArray(), pieceControllers, SelectPieceReason.ReplacePiece, choiceMade);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);

                // ActivateSelectPiece fills choiceMade; if no piece was selected, nothing is
                // replaced.
                if (DidSelectPiece(choiceMade))
                {
                    var piece = GetSelectedPiece(choiceMade);
                    var action = GameController.ReplacePieces(source, piece, IslandPieceType.Dahan);
                    coroutine = GameController.DoAction(action);
                    GameController.ExhaustCoroutine(coroutine);
                    yield return GameController.StartCoroutine(coroutine);
                }
            }
        }
    }
}
