/*
 * Every Coastal land Defends 3, 6 or 9 by terror level, built by GetDefendAction. Levels 2 and 3
 * then add a status effect that cancels Builds in Coastal lands: level 2 limits it to the City
 * type, and level 3 passes no type list. The Defend always runs to completion before the status
 * effect is created. UseSingleRuleAction is not overridden here.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System.Collections;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Controller.FearCards
{
    public class OverseasTradeSeemsSaferFearCardController : FearCardController
    {
        public OverseasTradeSeemsSaferFearCardController(GameController gameController, FearCard fearCard)
            : base(gameController, fearCard)
        {
        }

        public override IEnumerator TerrorLevel1Effect(BaseController source)
        {
            // GetDefendAction returns an unexecuted action, so DoAction must run it.
            IEnumerator storedResults = GameController.DoAction(GetDefendAction(source, 3), true, true, false);
            GameController.ExhaustCoroutine(storedResults);
            yield return GameController.StartCoroutine(storedResults);
        }

        public override IEnumerator TerrorLevel2Effect(BaseController source)
        {
            IEnumerator storedResults = GameController.DoAction(GetDefendAction(source, 6), true, true, false);
            GameController.ExhaustCoroutine(storedResults);
            yield return GameController.StartCoroutine(storedResults);

            // Coastal lands cannot Build Cities
            storedResults = GameController.CreateCancelBuildStatusEffect(this, new IslandPieceType[] { IslandPieceType.City }, new TargetType[] { TargetType.Coastal }, false);
            GameController.ExhaustCoroutine(storedResults);
            yield return GameController.StartCoroutine(storedResults);
        }

        public override IEnumerator TerrorLevel3Effect(BaseController source)
        {
            IEnumerator storedResults = GameController.DoAction(GetDefendAction(source, 9), true, true, false);
            GameController.ExhaustCoroutine(storedResults);
            yield return GameController.StartCoroutine(storedResults);

            // Where level 2 passed an array holding only City, this passes null for the piece
            // types. Only the Coastal target restriction is given.
            storedResults = GameController.CreateCancelBuildStatusEffect(this, null, new TargetType[] { TargetType.Coastal }, false);
            GameController.ExhaustCoroutine(storedResults);
            yield return GameController.StartCoroutine(storedResults);
        }

        /// <summary>
        /// Coastal lands are found again on each call, with this controller passed to IsCoastal.
        /// Example: level 3 makes every land found Defend 9.
        /// </summary>
        private DefendAction GetDefendAction(BaseController source, int amount)
        {
            // each Coastal land Defends the given amount
            IEnumerable<LandController> landControllers = FindLandControllers(l => l.IsCoastal(this));
            return GameController.DefendLands(source, landControllers, amount);
        }
    }
}
