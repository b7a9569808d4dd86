/*
 * Each terror level lets every player remove one piece through EachPlayerRemovesIslandPieces, with
 * land tests on the Invader count. Level 1 allows an Explorer or Town from a land whose only
 * Invader it is. Level 2 widens this to lands with 2 or fewer Invaders. Level 3 allows any Invader
 * from such lands. UseSingleRuleAction is false at every level.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System.Collections;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Controller.FearCards
{
    public class IsolationFearCardController : FearCardController
    {
        public override bool UseSingleRuleAction { get { return false; } }
        public IsolationFearCardController(GameController gameController, FearCard fearCard)
            : base(gameController, fearCard)
        {
        }

        public override IEnumerator TerrorLevel1Effect(BaseController source)
        {
            // The land test counts every Invader, so a land whose single Invader is a City passes
            // it, but the City fails the Explorer/Town piece test.
            var coroutine = GameController.EachPlayerRemovesIslandPieces(source,
                (SpiritController s, IslandPieceController p) => p.IsExplorer || p.IsTown,
                1,
                landCriteria: (SpiritController s, LandController l) => l.NumberOfInvaders == 1,
                landCriteriaDescription: "lands with {Explorer}/{Town} as the only Invader",
                pieceCriteriaDescription: "{Explorer}/{Town}");
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
        }

        public override IEnumerator TerrorLevel2Effect(BaseController source)
        {
            // Example: a land with one Explorer and one City counts 2 Invaders, so it qualifies,
            // and only the Explorer can be taken.
            var coroutine = GameController.EachPlayerRemovesIslandPieces(source,
                (SpiritController s, IslandPieceController p) => p.IsExplorer || p.IsTown,
                1,
                landCriteria: (SpiritController s, LandController l) => l.NumberOfInvaders <= 2,
                landCriteriaDescription: "lands with {Explorer}/{Town} and 2 or fewer Invaders",
                pieceCriteriaDescription: "{Explorer}/{Town}");
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
        }

        public override IEnumerator TerrorLevel3Effect(BaseController source)
        {
            // Same land test as level 2, but the piece filter accepts any Invader, so a City in
            // such a land can now be removed.
            var coroutine = GameController.EachPlayerRemovesIslandPieces(source,
                (SpiritController s, IslandPieceController p) => p.IsInvader,
                1,
                landCriteria: (SpiritController s, LandController l) => l.NumberOfInvaders <= 2,
                landCriteriaDescription: "lands with 2 or fewer Invaders",
                pieceCriteriaDescription: "Invaders");
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
        }
    }
}
