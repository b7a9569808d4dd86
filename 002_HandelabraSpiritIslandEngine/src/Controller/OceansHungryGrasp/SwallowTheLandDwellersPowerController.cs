/*
 * Drowns pieces in the target land in three rounds: explorers, then towns, then Dahan. Each round
 * offers a selection among that piece type in the land and hands each chosen piece to the unique
 * action of the spirit found by its string key. Each round's coroutine runs to completion before
 * the next round selects, so later rounds see the land after the earlier drownings.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller.OceansHungryGrasp
{
    public class SwallowTheLandDwellersPowerController : PowerController 
	{
        public SwallowTheLandDwellersPowerController(GameController gameController, BaseController owner, Model.Power power) 
            : base(gameController, owner, power) { }

        public override System.Collections.IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            var targetLand = target as LandController;
            // The spirit that performs the drowning is looked up by this key, not taken from
            // OwnerSpiritController.
            var ocean = FindSpiritController("OceansHungryGrasp");

            #region Drown Explorer
            // piecesToDrown is captured as a variable by each filter lambda and reassigned before
            // each later round. This works only because each round finishes before the
            // reassignment, so each filter sees its own piece set.
            IEnumerable<IslandPieceController> piecesToDrown = targetLand.Explorers;
            // No count is passed, so the number of pieces is left to SelectPiecesAndDoAction's
            // defaults.
            var coroutine =
                    GameController.SelectPiecesAndDoAction(source,
                    (pc) => piecesToDrown.Contains(pc),
                    (bc, pc) =>
                            GameController.DoAction(
                                GameController.DoSpiritUniqueAction(bc, ocean, GenericObjectExtensions.ToEnumerable<PieceController>(pc))),
                    SelectPieceReason.DrownPiece,
                    criteriaDescription: "{Explorer}"
            );
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
            #endregion

            #region Drown Town
            // Towns are read when this round starts, after the explorer round has resolved.
            piecesToDrown = targetLand.Towns;
            coroutine =
                    GameController.SelectPiecesAndDoAction(source,
                    (pc) => piecesToDrown.Contains(pc),
                    (bc, pc) =>
                            GameController.DoAction(
                                GameController.DoSpiritUniqueAction(bc, ocean, GenericObjectExtensions.ToEnumerable<PieceController>(pc))),
                    SelectPieceReason.DrownPiece,
                    criteriaDescription: "{Town}"
            );
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
            #endregion

            #region Drown Dahan
            // Dahan are read only after both earlier rounds have resolved.
            piecesToDrown = targetLand.Dahan;
            coroutine =
                    GameController.SelectPiecesAndDoAction(source,
                    (pc) => piecesToDrown.Contains(pc),
                    (bc, pc) =>
                            GameController.DoAction(
                                GameController.DoSpiritUniqueAction(bc, ocean, GenericObjectExtensions.ToEnumerable<PieceController>(pc))),
                    SelectPieceReason.DrownPiece,
                    criteriaDescription: "{Dahan}"
            );
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
            #endregion
        }
    }
}
