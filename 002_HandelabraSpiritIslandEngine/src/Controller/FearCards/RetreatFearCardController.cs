/*
 * Sends every terror level through GameController.EachPlayerPushesIslandPieces as a FearAction.
 * The lands are limited to those where IsInland(source) is true, and the destination filter is
 * left null. Every level has a minimum of zero or none, so a player may push nothing from the
 * chosen land.
 */
using System.Collections;
using System.Collections.Generic;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller.FearCards
{
    /// <summary>
    /// Fear card where each player pushes Invaders from inland lands. Each level raises the piece
    /// types or the upper bound.
    /// </summary>
    public class RetreatFearCardController : FearCardController
    {
        /// <summary>
        /// Returns false at every terror level, unlike cards whose value depends on TerrorLevel.
        /// </summary>
        public override bool UseSingleRuleAction => false;

        public RetreatFearCardController(GameController gameController, FearCard fearCard)
            : base(gameController, fearCard)
        {

        }

        public override IEnumerator TerrorLevel1Effect(BaseController source)
        {
            // Bounds of 0 and 2 let a player push none, one or two Explorers. Because the
            // destination filter is null, no extra limit on the target land is passed here.
            IEnumerator enumerator = GameController.EachPlayerPushesIslandPieces(source, (SpiritController s, IslandPieceController p) => p.IsExplorer, 0, 2, RuleActionType.FearAction, true, false, (SpiritController s, LandController l) => l.IsInland(source), null, "inland lands with {Explorer}");
            GameController.ExhaustCoroutine(enumerator);
            yield return GameController.StartCoroutine(enumerator);
            yield break;
        }

        public override IEnumerator TerrorLevel2Effect(BaseController source)
        {
            // Level 2 adds Towns to the piece filter and raises the maximum to 3, still allowing
            // zero.
            IEnumerator enumerator = GameController.EachPlayerPushesIslandPieces(source, (SpiritController s, IslandPieceController p) => p.IsExplorer || p.IsTown, 0, 3, RuleActionType.FearAction, true, false, (SpiritController s, LandController l) => l.IsInland(source), null, "inland lands with {Explorer}/{Town}");
            GameController.ExhaustCoroutine(enumerator);
            yield return GameController.StartCoroutine(enumerator);
            yield break;
        }

        public override IEnumerator TerrorLevel3Effect(BaseController source)
        {
            // Level 3 passes null for both count bounds, so any number may be pushed.
            IEnumerator enumerator = GameController.EachPlayerPushesIslandPieces(source, (SpiritController s, IslandPieceController p) => p.IsExplorer || p.IsTown, null, null, RuleActionType.FearAction, true, false, (SpiritController s, LandController l) => l.IsInland(source), null, "inland lands with {Explorer}/{Town}");
            GameController.ExhaustCoroutine(enumerator);
            yield return GameController.StartCoroutine(enumerator);
            yield break;
        }
    }
}
