/*
 * Each terror level lets every player remove one piece through EachPlayerRemovesIslandPieces.
 * Level 1 allows an Explorer from an Inland land. Level 2 allows an Explorer or Town from an
 * Inland land. Level 3 allows an Explorer or Town from any land. UseSingleRuleAction is false
 * throughout.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System.Collections;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Controller.FearCards
{
    public class WaryOfTheInteriorFearCardController : FearCardController
    {
        public override bool UseSingleRuleAction { get { return false; } }
        public WaryOfTheInteriorFearCardController(GameController gameController, FearCard fearCard)
            : base(gameController, fearCard)
        {
        }

        public override IEnumerator TerrorLevel1Effect(BaseController source)
        {
            // IsInland is asked with the effect's source, not this controller. The lambda ignores
            // the Spirit argument, so every player gets the same set of lands.
            var coroutine = GameController.EachPlayerRemovesIslandPieces(source,
                (SpiritController s, IslandPieceController p) => p.IsExplorer,
                1,
                landCriteria: (SpiritController s, LandController l) => l.IsInland(source),
                landCriteriaDescription: "inland lands with {Explorer}",
                pieceCriteriaDescription: "{Explorer}");
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
        }

        public override IEnumerator TerrorLevel2Effect(BaseController source)
        {
            // Only the piece filter differs from level 1: Towns also qualify.
            var coroutine = GameController.EachPlayerRemovesIslandPieces(source,
                (SpiritController s, IslandPieceController p) => p.IsExplorer || p.IsTown,
                1,
                landCriteria: (SpiritController s, LandController l) => l.IsInland(source),
                landCriteriaDescription: "inland lands with {Explorer}/{Town}",
                pieceCriteriaDescription: "{Explorer}/{Town}");
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
        }

        public override IEnumerator TerrorLevel3Effect(BaseController source)
        {
            // No landCriteria is given, and only the description and this omission set it apart
            // from level 2.
            var coroutine = GameController.EachPlayerRemovesIslandPieces(source,
                (SpiritController s, IslandPieceController p) => p.IsExplorer || p.IsTown,
                1,
                landCriteriaDescription: "lands with {Explorer}/{Town}",
                pieceCriteriaDescription: "{Explorer}/{Town}");
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
        }
    }
}
