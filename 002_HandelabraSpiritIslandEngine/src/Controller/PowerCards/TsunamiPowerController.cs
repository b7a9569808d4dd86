/*
 * Applies a power to one land: 2 fear, 8 damage and destruction of Dahan there. With at least 3
 * Water and 2 Earth in use, it then applies a smaller version in the other coastal lands of the
 * same board. Each coastal land chosen through SelectLocationsAndDoAction goes through
 * PerformElementsActionsInLand, which runs 1 fear, 4 damage and a Dahan selection. All steps are
 * yielded in order, so every effect in the target land is handled before any coastal land is
 * chosen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller.PowerCards
{
    public class TsunamiPowerController : PowerController
    {
        public TsunamiPowerController(GameController gameController, BaseController powerOwner, Handelabra.SpiritIsland.Engine.Model.Power power) : base(gameController, powerOwner, power)
        {
        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            LandController targetLand = (LandController)target;
            var coroutine = GameController.GenerateFear(source, 2, targetLand);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);

            coroutine = GameController.DistributeDamage(source, this.ToEnumerable(), 8, targetLand);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);

            // Dahan are looked up after the 8 damage has been handled. The destroy selection
            // starts only when the land still has at least one.
            var dahanList = targetLand.Dahan;
            if (dahanList != null && targetLand.NumberOfDahan > 0)
            {
                // Pieces are matched against dahanList with Contains, and numberOfPieces 2 is
                // passed for this land.
                coroutine = GameController.SelectPiecesAndDoAction(source, p => dahanList.Contains(p), 
                    (bc, d) => GameController.DoAction(GameController.DestroyPiece(bc, d)), SelectPieceReason.DestroyPiece,
                    numberOfPieces: 2, criteriaDescription: "{Dahan}");
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
            }

            int water = OwnerSpiritController.GetNumberOfElements(ElementType.Water, elementsInUse);
            int earth = OwnerSpiritController.GetNumberOfElements(ElementType.Earth, elementsInUse);
            // Both thresholds are needed: 3 Water with 1 Earth gives no coastal effect.
            if (water >= 3 && earth >= 2)
            {
                IslandBoardController targetBoard = targetLand.OwnerBoard;
                // Candidates are lands on the target's board that are coastal for this power,
                // excluding the target itself, which already took the full effect.
                IEnumerable<LandController> coastalLands = FindLandControllers(l => l.OwnerBoard == targetBoard && l.IsCoastal(this) && l != targetLand);
                // Each selected land runs the helper below as its action, with the BaseController
                // the selection provides.
                coroutine = this.GameController.SelectLocationsAndDoAction(source, l => coastalLands.Contains(l),
                    (bc, l) => PerformElementsActionsInLand(bc, l), SelectLocationReason.PerformPower,
                    criteriaDescription: "coastal lands");
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
            }

            // e. in other coastal lands on the same board: generate 1 fear, 4 damage, destroy 1 Dahan.
        }

        /// <summary>
        /// Runs the bonus effect in one selected land: 1 fear, then 4 damage, then a Dahan
        /// selection with numberOfPieces 1. The location arrives as a LocationController and is
        /// cast to LandController.
        /// </summary>
        private IEnumerator PerformElementsActionsInLand(BaseController source, LocationController target)
        {
            LandController targetLand = (LandController)target;
            var coroutine = GameController.GenerateFear(source, 1, targetLand);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);

            coroutine = GameController.DistributeDamage(source, this.ToEnumerable(), 4, targetLand);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);

            // The Dahan are read after the 4 damage has been handled in this land.
            IEnumerable<IslandPieceController> dahanList = targetLand.Dahan;
            if (dahanList != null)
            {
                coroutine = GameController.SelectPiecesAndDoAction(source, p => dahanList.Contains(p),
                    (bc, d) => GameController.DoAction(GameController.DestroyPiece(bc, d)), SelectPieceReason.DestroyPiece,
                    numberOfPieces: 1, criteriaDescription: "{Dahan}");
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
            }
        }
    }
}
