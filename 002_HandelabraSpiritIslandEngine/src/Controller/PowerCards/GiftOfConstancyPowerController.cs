/*
 * Gives a target spirit 2 energy, then registers a reflection status effect that answers
 * time-passes actions by letting that spirit, and the card's original owner if different, move one
 * power card from play back into hand. UsePower stores the owner's identifier in the controller's
 * properties before creating the effect, so the response can compare against it later. Each
 * reclaimed card is then struck from the time-passes action's discard list so it stays in hand.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Handelabra;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller.PowerCards
{
    public class GiftOfConstancyPowerController : PowerController
    {
        /// <summary>
        /// Holds only the spirit's identifier string in the controller's properties and resolves it
        /// through FindSpiritController on every read.
        /// </summary>
        private SpiritController OriginalOwnerSpiritController
        {
            get { return FindSpiritController(GetPropertyString(OriginalOwnerSpiritControllerKey)); }
            set { SetPropertyString(OriginalOwnerSpiritControllerKey, value.Identifier); }
        }
        private string OriginalOwnerSpiritControllerKey = "OriginalOwnerSpiritController";

        public GiftOfConstancyPowerController(GameController gameController, BaseController powerOwner, Power power) : base(gameController, powerOwner, power)
        {
        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            SpiritController targetSpirit = target as SpiritController;

            // Recorded before the reflection effect is created, because PerformReflectionResponse
            // reads it to decide whether a second reclaim is offered.
            OriginalOwnerSpiritController = OwnerSpiritController;

            GainEnergyAction gainEnergy = GameController.GainEnergy(source, targetSpirit, 2, false, false);
            IEnumerator routine = GameController.DoAction(gainEnergy, true, true, false);
            GameController.ExhaustCoroutine(routine);
            yield return GameController.StartCoroutine(routine);

            // Registered with Before timing so the response runs ahead of the time-passes action,
            // while the played power cards are still in the play area.
            routine = GameController.CreateReflectionStatusEffect(this, this, OwnerSpiritController, TriggerTiming.Before, targetSpirit, false);
            GameController.ExhaustCoroutine(routine);
            yield return GameController.StartCoroutine(routine);
        }

        public override bool CheckReflectionCriteria(BaseController source, ReflectionStatusEffectController sourceEffect, GameAction action, PowerTargetController originalTarget, bool useElements)
        {
            // Only time-passes actions fire the response; every other action is ignored.
            return action is TimePassesAction;
        }

        public override IEnumerator PerformReflectionResponse(BaseController source, ReflectionStatusEffectController sourceEffect, GameAction action, PowerTargetController originalTarget, bool useElements)
        {
            SpiritController targetSpirit = originalTarget as SpiritController;
            TimePassesAction timePasses = action as TimePassesAction;

            // The target spirit picks at most one power card from its own play area; the chosen
            // card goes to ReclaimInsteadOfDiscardResponse.
            IEnumerator routine = GameController.SelectCardsAndDoAction(source, targetSpirit.PlayArea.PowerCardControllers.ToList<CardController>(), delegate (BaseController bc, CardController cc)
            {

                return ReclaimInsteadOfDiscardResponse(bc, cc, targetSpirit, timePasses);

            }, SelectCardReason.ReclaimCard, null, 1, targetSpirit.ToEnumerable(), true, "power cards in discard");
            GameController.ExhaustCoroutine(routine);
            yield return GameController.StartCoroutine(routine);

            // When the power was used on its own owner, this is skipped, so that spirit gets one
            // reclaim rather than two.
            if (targetSpirit != OriginalOwnerSpiritController)
            {
                routine = GameController.SelectCardsAndDoAction(source, OriginalOwnerSpiritController.PlayArea.PowerCardControllers.ToList<CardController>(), delegate (BaseController bc, CardController cc)
                {

                    return ReclaimInsteadOfDiscardResponse(bc, cc, OriginalOwnerSpiritController, timePasses);

                }, SelectCardReason.ReclaimCard, null, 1, OriginalOwnerSpiritController.ToEnumerable(), true, "power cards in discard");
                GameController.ExhaustCoroutine(routine);
                yield return GameController.StartCoroutine(routine);
            }
        }

        private IEnumerator ReclaimInsteadOfDiscardResponse(BaseController source, CardController card, SpiritController targetSpirit, TimePassesAction timePasses)
        {
            // Moves the card into the spirit's hand as a reclaim.
            MoveCardAction moveAction = GameController.MoveCard(source, card, targetSpirit.Hand, MoveCardReason.ReclaimingPowerCard);
            IEnumerator routine = GameController.DoAction(moveAction, true, true, false);
            GameController.ExhaustCoroutine(routine);
            yield return GameController.StartCoroutine(routine);

            PowerCardController powerCardController = card as PowerCardController;
            // Removes the card from the pending discard set, so the time-passes action does not
            // also discard the card just reclaimed.
            timePasses.RemoveCardsFromDiscard(powerCardController.ToEnumerable());
        }

    }
}
