/*
 * Works on coastal Invader pieces at terror levels 2 and 3, and on building at level 1. Level 1
 * calls CreateCancelBuildStatusEffect with the Town and City piece types and a LandWithCity
 * target. Levels 2 and 3 have each player replace one coastal Town, or at level 3 a Town or City,
 * through EachPlayerReplacesIslandPieces. UseSingleRuleAction depends on
 * GameController.TerrorLevel.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Controller.FearCards
{
    public class TradeSuffersFearCardController : FearCardController
    {
        /// <summary>
        /// True from terror level 2 up, where the per-player replace helpers run; false at level 1
        /// or lower, where only the status effect is created.
        /// </summary>
        public override bool UseSingleRuleAction => this.GameController.TerrorLevel > 1;

        public TradeSuffersFearCardController(GameController gameController, FearCard fearCard)
            : base(gameController, fearCard)
        {

        }

        public override IEnumerator TerrorLevel1Effect(BaseController source)
        {
            // The status effect is created with this controller as its source rather than the
            // source parameter.
            IEnumerator enumerator = this.GameController.CreateCancelBuildStatusEffect(this, new IslandPieceType[] { IslandPieceType.Town, IslandPieceType.City }, new TargetType[] { TargetType.LandWithCity }, false);
            this.GameController.ExhaustCoroutine(enumerator);
            yield return this.GameController.StartCoroutine(enumerator);
            yield break;
        }

        public override IEnumerator TerrorLevel2Effect(BaseController source)
        {
            // Each Town becomes one Explorer: the type lambda always returns Explorer and the
            // count lambda returns 1.
            IEnumerator enumerator = this.GameController.EachPlayerReplacesIslandPieces(source, (SpiritController s, IslandPieceController p) => p.IsTown, 1, (IslandPieceController p) => IslandPieceType.Explorer, (IslandPieceController p) => 1, true, RuleActionType.FearAction, (SpiritController s, LandController l) => l.IsCoastal(this), "coastal lands with {Town}", "{Town}");
            this.GameController.ExhaustCoroutine(enumerator);
            yield return this.GameController.StartCoroutine(enumerator);
            yield break;
        }

        public override IEnumerator TerrorLevel3Effect(BaseController source)
        {
            // A City is replaced by a Town and anything else by an Explorer. Since the piece
            // filter admits only Towns and Cities, the else branch only ever sees Towns.
            Func<IslandPieceController, IslandPieceType> pieceTypeToReplaceWith = delegate (IslandPieceController p)
            {
                if (!p.IsCity)
                {
                    return IslandPieceType.Explorer;
                }
                return IslandPieceType.Town;
            };
            IEnumerator enumerator = this.GameController.EachPlayerReplacesIslandPieces(source, (SpiritController s, IslandPieceController p) => p.IsTown || p.IsCity, 1, pieceTypeToReplaceWith, (IslandPieceController p) => 1, true, RuleActionType.FearAction, (SpiritController s, LandController l) => l.IsCoastal(this), "coastal lands with {Town}/{City}", "{Town}/{City}");
            this.GameController.ExhaustCoroutine(enumerator);
            yield return this.GameController.StartCoroutine(enumerator);
            yield break;
        }
    }
}
