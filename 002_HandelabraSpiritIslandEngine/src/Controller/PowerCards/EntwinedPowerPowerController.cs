/*
 * Resolves a spirit-targeted power shared between the owner spirit and the target spirit. When
 * they differ, a status effect makes them share presence; the target then picks a power deck and
 * gains a card, and the owner picks from the cards the target passed over. With at least 2 water
 * and 4 plant in use, both spirits gain 3 energy and, if distinct, each may give one power card
 * from hand to the other. Each step is yielded to completion before the next begins.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller.PowerCards
{
    public class EntwinedPowerPowerController : PowerController
    {
        public EntwinedPowerPowerController(GameController gameController, BaseController powerOwner, Model.Power power) : base(gameController, powerOwner, power)
        {
        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            var targetSpirit = target as SpiritController;
            var ownerSpirit = OwnerSpiritController;
            IEnumerator coroutine = null;
            var allSpirits = new[] { targetSpirit }.Union(new[] { ownerSpirit });
            // Union already drops a duplicate, so the count exceeds 1 only when the target is a
            // different spirit; targeting oneself skips the shared presence effect.
            if (allSpirits.Distinct().Count() > 1)
            {
                coroutine = GameController.CreateSharePresenceStatusEffect(this, allSpirits, true);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
            }

            var gainCardResults = new List<GainPowerCardAction>();
            // Cards not gained go to the discard; the owner can still pick from them below.
            var findCardsCoroutine = GameController.CreateSelectPowerDeckAndSelectPowerCardToGain(source, targetSpirit, storedResultsGainPower: gainCardResults);
            // The deck and card selection is wrapped in ActivateExclusive, and its
            // GainPowerCardAction result is stored in gainCardResults, which the next step reads.
            coroutine = GameController.ActivateExclusive(source, new[] { findCardsCoroutine });
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);

            // The first recorded gain supplies PowerCardsNotGained, the pool offered to the owner
            // spirit.
            var gainAction = gainCardResults.First();
            coroutine = GameController.RevealPowerCardsAndSelectOneToGain(this, null, ownerSpirit, powerCardsToSelectFrom: gainAction.PowerCardsNotGained.ToList());
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);

            int water = ownerSpirit.GetNumberOfElements(ElementType.Water, elementsInUse);
            int plant = ownerSpirit.GetNumberOfElements(ElementType.Plant, elementsInUse);
            // Both thresholds must hold: water 2 with plant 3 gives no energy and no card trade.
            if (water >= 2 && plant >= 4)
            {
                var gainEnergyAction = GameController.GainEnergy(source, ownerSpirit, 3);
                coroutine = GameController.DoAction(gainEnergyAction);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);

                gainEnergyAction = GameController.GainEnergy(source, targetSpirit, 3);
                coroutine = GameController.DoAction(gainEnergyAction);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);

                // When the owner targeted itself the card exchange is skipped, and that one spirit
                // has received both 3-energy gains.
                if (ownerSpirit != targetSpirit)
                {
                    var selectAndTransfer = GameController.SelectCardsAndDoAction(source, ownerSpirit.Hand.CardControllers.ToList(), (bc, cc) => GameController.GainPowerCard(bc, targetSpirit, cc.ToPowerCard(), null, powerDeckLocation: cc.OwnerLocationController), SelectCardReason.GiftPower, null, 1, new[] { ownerSpirit }, true, "power cards in hand");
                    GameController.ExhaustCoroutine(selectAndTransfer);
                    yield return GameController.StartCoroutine(selectAndTransfer);

                    // The target's hand list is built only after the owner's gift completes; in
                    // both transfers the gained card keeps its deck location through
                    // OwnerLocationController.
                    selectAndTransfer = GameController.SelectCardsAndDoAction(source, targetSpirit.Hand.CardControllers.ToList(), (bc, cc) => GameController.GainPowerCard(bc, OwnerSpiritController, cc.ToPowerCard(), null, powerDeckLocation: cc.OwnerLocationController), SelectCardReason.GiftPower, null, 1, new [] { targetSpirit }, true, "power cards in hand");
                    GameController.ExhaustCoroutine(selectAndTransfer);
                    yield return GameController.StartCoroutine(selectAndTransfer);
                }
            }
        }
    }
}
