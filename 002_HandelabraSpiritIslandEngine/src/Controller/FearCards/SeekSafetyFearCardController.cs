/*
 * Each terror level uses a different GameController per-player helper as a FearAction, and each is
 * tied to lands holding Towns or Cities. Level 1 pushes at most one Explorer toward a neighbour
 * with more Towns and Cities. Level 2 gathers at most one Explorer or Town into a land with Towns
 * or Cities. Level 3 removes Invaders from lands without a City, using a per-land value of 3.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller.FearCards
{
    public class SeekSafetyFearCardController : FearCardController
    {
        public override bool UseSingleRuleAction => false;

        public SeekSafetyFearCardController(GameController gameController, FearCard fearCard)
            : base(gameController, fearCard)
        {

        }

        public override IEnumerator TerrorLevel1Effect(BaseController source)
        {
            // The land filter requires some neighbour with more Towns and Cities than the land
            // itself, and the destination filter applies the same test to the target. Example: a
            // land with 1 Town may push to a neighbour with 1 Town and 1 City (2 > 1), but not to
            // one with just 1 Town.
            IEnumerator enumerator = GameController.EachPlayerPushesIslandPieces(source, (SpiritController s, IslandPieceController p) => p.IsExplorer, 0, 1, RuleActionType.FearAction, true, false, (SpiritController s, LandController l) => l.GetAdjacentLands(this).Where((LandController a) => a.NumberOfTownsAndCities > l.NumberOfTownsAndCities).Any(), (SpiritController s, LandController sourceLand, LandController dest) => dest.NumberOfTowns + dest.NumberOfCities > sourceLand.NumberOfTownsAndCities, "lands with {Explorer} adjacent to a land with more {Town}/{City}");
            GameController.ExhaustCoroutine(enumerator);
            yield return GameController.StartCoroutine(enumerator);
            yield break;
        }

        public override IEnumerator TerrorLevel2Effect(BaseController source)
        {
            // Explorers always pass the piece filter. A Town passes only when the land given to
            // the filter as l has a City. The land filter requires a Town or City in the chosen
            // land.
            IEnumerator enumerator = GameController.EachPlayerGathersIslandPieces(source, (SpiritController s, LandController l, IslandPieceController p) => p.IsExplorer || (p.IsTown && l.HasCities), 0, 1, RuleActionType.FearAction, true, false, (SpiritController s, LandController l) => l.HasTowns || l.HasCities, "lands with {Explorer} adjacent to a land with {Town}/{City} or with {Town} adjacent to a land with {City}");
            GameController.ExhaustCoroutine(enumerator);
            yield return GameController.StartCoroutine(enumerator);
            yield break;
        }

        public override IEnumerator TerrorLevel3Effect(BaseController source)
        {
            // Instead of a fixed count, the count is null and a per-land value of 3 is passed with
            // the following flag set to true; the piece description calls this Invaders with
            // enough health. The land filter rules out any land holding a City.
            IEnumerator enumerator = GameController.EachPlayerRemovesIslandPieces(source, (SpiritController s, IslandPieceController p) => p.IsInvader, null, (SpiritController s, LandController l) => 3, null, true, RuleActionType.FearAction, (SpiritController s, LandController l) => !l.HasCities, false, "lands with Invaders and without {City}", "Invaders with enough health");
            GameController.ExhaustCoroutine(enumerator);
            yield return GameController.StartCoroutine(enumerator);
            yield break;
        }
    }
}
