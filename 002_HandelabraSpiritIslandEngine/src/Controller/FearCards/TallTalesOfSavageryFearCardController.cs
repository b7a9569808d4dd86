/*
 * Scares Invaders out of lands with Dahan, more strongly at each terror level. Levels 1 and 2 let
 * every player remove pieces through EachPlayerRemovesIslandPieces, with a land test that checks
 * only for Dahan. Level 3 is scripted in two passes. First, each land holding Dahan and Explorers
 * or Towns gets its own FearAction rule action, running Level3RemoveExplorerTown. Then each land
 * with at least 2 Dahan and a City gets one running Level3RemoveCity. UseSingleRuleAction is
 * false, and the two helpers do all per-land work for level 3.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller.FearCards
{
    public class TallTalesOfSavageryFearCardController : FearCardController
    {
        public override bool UseSingleRuleAction { get { return false; } }

        public TallTalesOfSavageryFearCardController(GameController gameController, FearCard fearCard)
            : base(gameController, fearCard)
        {
        }

        public override IEnumerator TerrorLevel1Effect(BaseController source)
        {
            // The land test checks only for Dahan; the Explorer filter on pieces leaves lands
            // without Explorers with nothing to remove.
            var coroutine = GameController.EachPlayerRemovesIslandPieces(source,
                (SpiritController s, IslandPieceController p) => p.IsExplorer,
                1,
                landCriteria: (SpiritController s, LandController l) => l.HasDahan,
                landCriteriaDescription: "lands with {Explorer} and {Dahan}",
                pieceCriteriaDescription: "{Explorer}");
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
        }

        public override IEnumerator TerrorLevel2Effect(BaseController source)
        {
            // The count argument is null and a per-type dictionary is passed instead: at most 2
            // Explorers and 1 Town. Example: a Dahan land with 3 Explorers and 2 Towns can lose 2
            // Explorers and 1 Town.
            var coroutine = GameController.EachPlayerRemovesIslandPieces(source,
                (SpiritController s, IslandPieceController p) => p.IsExplorer || p.IsTown,
                null, numbersOfTypesToRemove: new Dictionary<IslandPieceType, int>()
                {
                    { IslandPieceType.Explorer, 2 },
                    { IslandPieceType.Town, 1 }
                },
                landCriteria: (SpiritController s, LandController l) => l.HasDahan,
                landCriteriaDescription: "lands with {Explorer}/{Town} {Dahan}",
                pieceCriteriaDescription: "{Explorer}/{Town}");
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
        }

        public override IEnumerator TerrorLevel3Effect(BaseController source)
        {
            // for each land with Dahan and Explorers/Towns, remove an Explorer/Town from that land. Remove an extra Explorer if present
            var landControllers = FindLandControllers((LandController l) => l.HasDahan && (l.HasExplorers || l.HasTowns));
            // The query is deferred and re-run by foreach. Removals only touch the land being
            // handled, so other lands keep their eligibility.
            foreach (LandController land in landControllers)
            {
                // Since C# 5 a foreach variable is fresh on each iteration, so every lambda
                // captures its own land.
                IEnumerator storedResults = GameController.PerformRuleAction(source, bc => Level3RemoveExplorerTown(bc, land), RuleActionType.FearAction);
                GameController.ExhaustCoroutine(storedResults);
                yield return GameController.StartCoroutine(storedResults);
            }

            // for each land with 2 or more Dahan and Cities, remove a City from that land
            landControllers = FindLandControllers((LandController l) => l.NumberOfDahan >= 2 && l.HasCities);
            foreach (LandController land in landControllers)
            {
                // HasCities is checked again when the land is reached, so a land whose Cities are
                // already gone gets no rule action.
                if (land.NumberOfCities > 0)
                {
                    IEnumerator storedResults = GameController.PerformRuleAction(source, bc => Level3RemoveCity(bc, land), RuleActionType.FearAction);
                    GameController.ExhaustCoroutine(storedResults);
                    yield return GameController.StartCoroutine(storedResults);
                }
            }
        }

        private IEnumerator Level3RemoveExplorerTown(BaseController source, LandController land)
        {
            // SelectPiecesAndDoAction fills this list with the chosen piece. It may be read only
            // after that coroutine has been yielded.
            List<PieceController> storedResultsPieces = new List<PieceController>();
            IEnumerator storedResults = GameController.SelectPiecesAndDoAction(source,
                (PieceController pc) => pc.IsInLand(land) && (pc.IsExplorer || pc.IsTown),
                (BaseController bc, PieceController p) => GameController.DoAction(GameController.RemoveIslandPieces(bc, p.ToEnumerable()), true, true, false),
                SelectPieceReason.RemovePiece,
                numberOfPieces: 1,
                storedResultsPieces: storedResultsPieces,
                criteriaDescription: "{Explorer}/{Town}");
            GameController.ExhaustCoroutine(storedResults);
            yield return GameController.StartCoroutine(storedResults);

            // remove an extra Explorer if an Explorer was chosen
            PieceController selectedPiece = storedResultsPieces.FirstOrDefault();
            // HasExplorers is tested after the chosen Explorer is gone. Example: with 2 Explorers,
            // one is chosen and removed, then the other is taken; with 1 Explorer nothing more
            // happens. A Town choice or no choice gives no extra.
            if (selectedPiece != null && selectedPiece.IsExplorer && land.HasExplorers)
            {
                // Take(1) takes the first Explorer listed for the land, with no further prompt.
                storedResults = GameController.DoAction(GameController.RemoveIslandPieces(source, land.Explorers.Take(1)), true, true, false);
                GameController.ExhaustCoroutine(storedResults);
                yield return GameController.StartCoroutine(storedResults);
            }
        }

        /// <summary>
        /// Removes exactly one City from the land, asking the Spirits only when the choice matters.
        /// </summary>
        private IEnumerator Level3RemoveCity(BaseController source, LandController land)
        {
            // remove a City from the land. If there are multiple Cities and they are not all the same then let the source decide which one
            IslandPieceController city = null;
            // When there is one City, or all Cities are the same, the first is taken without a
            // prompt.
            if (land.NumberOfCities == 1 || GameController.AreAllPiecesTheSame(land.Cities))
            {
                city = land.Cities.First();
            }
            else
            {
                List<SelectPieceActivation> storedResultsActivation = new List<SelectPieceActivation>();
                // The Spirits choose among the land's Cities. The chosen piece is read from the
                // activation list once the coroutine has run.
                IEnumerator storedResults = GameController.ActivateSelectPiece(source, SpiritControllers,
                    land.Cities, SelectPieceReason.RemovePiece, storedResultsActivation, false);
                GameController.ExhaustCoroutine(storedResults);
                yield return GameController.StartCoroutine(storedResults);
                city = storedResultsActivation.First().SelectedPiece.ToIslandPiece();
            }

            // remove the City
            IEnumerator gameAction = GameController.DoAction(GameController.RemoveIslandPieces(source, city.ToEnumerable()), true, true, false);
            GameController.ExhaustCoroutine(gameAction);
            yield return GameController.StartCoroutine(gameAction);
        }
    }
}
