/*
 * Has each player deal damage in a land with Dahan through
 * GameController.EachPlayerDealsDamageInLand. The land's Dahan are passed as the pieces and
 * FearAction as the rule type. The three terror levels differ only in the amount function: a flat
 * 1 at level 1, one per Dahan at level 2, and two per Dahan at level 3.
 */
using System.Collections;
using System.Collections.Generic;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller.FearCards
{
    public class DahanRaidFearCardController : FearCardController
    {
        public override bool UseSingleRuleAction => false;

        public DahanRaidFearCardController(GameController gameController, FearCard fearCard)
            : base(gameController, fearCard)
        {

        }

        public override IEnumerator TerrorLevel1Effect(BaseController source)
        {
            // The amount does not grow with the number of Dahan here: any chosen land gets exactly
            // 1.
            IEnumerator enumerator = GameController.EachPlayerDealsDamageInLand(source, (LandController l) => l.HasDahan, (LandController l) => 1, false, (LandController l) => l.Dahan, RuleActionType.FearAction);
            GameController.ExhaustCoroutine(enumerator);
            yield return GameController.StartCoroutine(enumerator);
            yield break;
        }

        public override IEnumerator TerrorLevel2Effect(BaseController source)
        {
            IEnumerator enumerator = GameController.EachPlayerDealsDamageInLand(source, (LandController l) => l.HasDahan, (LandController l) => l.NumberOfDahan, false, (LandController l) => l.Dahan, RuleActionType.FearAction);
            GameController.ExhaustCoroutine(enumerator);
            yield return GameController.StartCoroutine(enumerator);
            yield break;
        }

        public override IEnumerator TerrorLevel3Effect(BaseController source)
        {
            // Example: with 3 Dahan in the chosen land this yields 6, against 3 at level 2 and 1
            // at level 1.
            IEnumerator enumerator = GameController.EachPlayerDealsDamageInLand(source, (LandController l) => l.HasDahan, (LandController l) => l.NumberOfDahan * 2, false, (LandController l) => l.Dahan, RuleActionType.FearAction);
            GameController.ExhaustCoroutine(enumerator);
            yield return GameController.StartCoroutine(enumerator);
            yield break;
        }
    }
}
