/*
 * Has each player remove one Invader through EachPlayerRemovesIslandPieces. Each terror level sets
 * both the allowed pieces and the lands they may come from. Level 1 takes an Explorer or Town from
 * a land holding any spirit's Sacred Site. Level 2 takes the same pieces from any land with
 * Presence. Level 3 also allows a City, but only where that City's land holds a Sacred Site.
 */
using System.Collections;
using System.Collections.Generic;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller.FearCards
{
    public class FearOfTheUnseenFearCardController : FearCardController
    {
        public override bool UseSingleRuleAction => false;

        public FearOfTheUnseenFearCardController(GameController gameController, FearCard fearCard)
            : base(gameController, fearCard)
        {

        }

        public override IEnumerator TerrorLevel1Effect(BaseController source)
        {
            IEnumerator enumerator = GameController.EachPlayerRemovesIslandPieces(source, (SpiritController s, IslandPieceController p) => p.IsExplorer || p.IsTown, 1, null, null, false, RuleActionType.FearAction, (SpiritController s, LandController l) => GameController.DoesLandContainSacredSiteOfAnySpirit(l, false), false, "lands with {SacredSite} and {Explorer}/{Town}", "{Explorer}/{Town}");
            GameController.ExhaustCoroutine(enumerator);
            yield return GameController.StartCoroutine(enumerator);
            yield break;
        }

        public override IEnumerator TerrorLevel2Effect(BaseController source)
        {
            // The filter ignores the selecting spirit s, so the test depends only on the land's
            // NumberOfPresence.
            IEnumerator enumerator = GameController.EachPlayerRemovesIslandPieces(source, (SpiritController s, IslandPieceController p) => p.IsExplorer || p.IsTown, 1, null, null, false, RuleActionType.FearAction, (SpiritController s, LandController l) => l.NumberOfPresence > 0, false, "lands with {Presence} and {Explorer}/{Town}", "{Explorer}/{Town}");
            GameController.ExhaustCoroutine(enumerator);
            yield return GameController.StartCoroutine(enumerator);
            yield break;
        }

        public override IEnumerator TerrorLevel3Effect(BaseController source)
        {
            // The Sacred Site test reads the piece's OwnerLandController. In a land with Presence
            // but no Sacred Site, only Explorers and Towns qualify; a City needs both Presence
            // (from the land filter) and a Sacred Site. The piece description widens to Invaders
            // to cover Cities.
            IEnumerator enumerator = GameController.EachPlayerRemovesIslandPieces(source, (SpiritController s, IslandPieceController p) => (p.IsCity && GameController.DoesLandContainSacredSiteOfAnySpirit(p.OwnerLandController, false)) || p.IsTown || p.IsExplorer, 1, null, null, false, RuleActionType.FearAction, (SpiritController s, LandController l) => l.NumberOfPresence > 0, false, "lands with {Presence} and {Explorer}/{Town} or {SacredSite} and {City}", "Invaders");
            GameController.ExhaustCoroutine(enumerator);
            yield return GameController.StartCoroutine(enumerator);
            yield break;
        }
    }
}
