/*
 * Has each player remove one Invader piece through GameController.EachPlayerRemovesIslandPieces as
 * a FearAction. Each terror level widens what may be removed or where. Level 1 takes an Explorer
 * from a coastal land, level 2 an Explorer or Town from a coastal land, and level 3 an Explorer or
 * Town from any land. The last two strings describe the land filter and the piece filter in force.
 */
using System.Collections;
using System.Collections.Generic;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller.FearCards
{
    public class EmigrationAcceleratesFearCardController : FearCardController
    {
        public override bool UseSingleRuleAction => false;

        public EmigrationAcceleratesFearCardController(GameController gameController, FearCard fearCard)
            : base(gameController, fearCard)
        {

        }

        public override IEnumerator TerrorLevel1Effect(BaseController source)
        {
            IEnumerator enumerator = GameController.EachPlayerRemovesIslandPieces(source, (SpiritController s, IslandPieceController p) => p.IsExplorer, 1, null, null, false, RuleActionType.FearAction, (SpiritController s, LandController l) => l.IsCoastal(this), false, "coastal lands with {Explorer}", "{Explorer}");
            GameController.ExhaustCoroutine(enumerator);
            yield return GameController.StartCoroutine(enumerator);
            yield break;
        }

        public override IEnumerator TerrorLevel2Effect(BaseController source)
        {
            // Compared with level 1, only the piece filter and its descriptions change; the
            // coastal land filter stays.
            IEnumerator enumerator = GameController.EachPlayerRemovesIslandPieces(source, (SpiritController s, IslandPieceController p) => p.IsExplorer || p.IsTown, 1, null, null, false, RuleActionType.FearAction, (SpiritController s, LandController l) => l.IsCoastal(this), false, "coastal lands with {Explorer}/{Town}", "{Explorer}/{Town}");
            GameController.ExhaustCoroutine(enumerator);
            yield return GameController.StartCoroutine(enumerator);
            yield break;
        }

        public override IEnumerator TerrorLevel3Effect(BaseController source)
        {
            // Passing null instead of a land filter drops the coastal restriction, and the
            // description string drops the word coastal to match.
            IEnumerator enumerator = GameController.EachPlayerRemovesIslandPieces(source, (SpiritController s, IslandPieceController p) => p.IsExplorer || p.IsTown, 1, null, null, false, RuleActionType.FearAction, null, false, "lands with {Explorer}/{Town}", "{Explorer}/{Town}");
            GameController.ExhaustCoroutine(enumerator);
            yield return GameController.StartCoroutine(enumerator);
            yield break;
        }
    }
}
