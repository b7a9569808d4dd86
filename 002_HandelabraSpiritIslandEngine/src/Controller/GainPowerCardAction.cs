/*
 * Gives a spirit a power card as a sequence of nested actions. The card moves into the spirit's
 * hand, the spirit becomes its owner, and a gained Major power may then make the spirit select and
 * forget a power. One journal entry is written at the end with the gained card, spirit, source
 * deck and any forgotten card. A null card skips the move, and with it the forget step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Handelabra;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class GainPowerCardAction : GameAction
    {
        public SpiritController SpiritGainingPowerCard { get; private set; }

        public PowerCardController PowerCardBeingGained { get; private set; }

        public PowerCardController PowerCardForgotten { get; private set; }

        public IEnumerable<PowerCardController> PowerCardsNotGained { get; private set; }

        public bool ForgetIfMajorPower { get; private set; }

        public LocationController PowerDeckToGainFrom { get; private set; }

        /// <summary>
        /// False when no deck was given, so a null deck never counts as the progression deck.
        /// </summary>
        public bool IsGainingFromPowerProgressionDeck { get { return PowerDeckToGainFrom != null && PowerDeckToGainFrom.IsProgressionDeck; }  }

        public GainPowerCardAction(GameController gameController, BaseController source, SpiritController spirit, PowerCardController powerCardToGain, LocationController powerDeckGainedFrom, IEnumerable<PowerCardController> powerCardsNotGained, bool forgetIfMajorPower = true) : base(gameController, source)
        {
            SpiritGainingPowerCard = spirit;

            ForgetIfMajorPower = forgetIfMajorPower;

            PowerCardBeingGained = powerCardToGain;

            PowerDeckToGainFrom = powerDeckGainedFrom;

            PowerCardsNotGained = powerCardsNotGained;
        }

        public override IEnumerator DoActionCoroutine()
        {
            GameAction moveAction = null;
            IEnumerator innerCoroutine = null;

            if(PowerCardBeingGained != null)
            {
                //check if this is a unique card
                String initialOwnerString = PowerCardBeingGained.PowerCard.Power.GetPropertyString("UniquePowerCardInitialOwner");
                // Only the first gain of a Unique card writes the property. It stores
                // OwnerSpiritController's identifier, read before SetOwnerSpirit below changes the
                // owner, so later gains keep the earliest value.
                if (PowerCardBeingGained.PowerType == PowerType.Unique && initialOwnerString == null)
                {
                    //if we're gaining a unique power and it has no initial owner, set that to indicate that it has an owner
                    PowerCardBeingGained.PowerCard.Power.SetPropertyString("UniquePowerCardInitialOwner", PowerCardBeingGained.OwnerSpiritController.Identifier);
                }

                moveAction = GameController.MoveCard(this, PowerCardBeingGained, SpiritGainingPowerCard.Hand, MoveCardReason.GainingPowerCard);
                innerCoroutine = GameController.DoAction(moveAction);
                GameController.ExhaustCoroutine(innerCoroutine);
                yield return GameController.StartCoroutine(innerCoroutine);

                //set the card to have the spirit as it's current owner
                PowerCardBeingGained.PowerCard.SetOwnerSpirit(SpiritGainingPowerCard.Spirit);
            }

            // ForgetIfMajorPower defaults to true; passing false lets a caller grant a Major power
            // without the forget step.
            if (ForgetIfMajorPower && PowerCardBeingGained != null && PowerCardBeingGained.IsMajorPowerCard)
            {
                // SelectAndForgetPower fills this list; if it stays empty, PowerCardForgotten
                // remains null and the journal records no forgotten card.
                List<ForgetPowerCardAction> storedResults = new List<ForgetPowerCardAction>();
                innerCoroutine = GameController.SelectAndForgetPower(this, SpiritGainingPowerCard, storedResults);
                GameController.ExhaustCoroutine(innerCoroutine);
                yield return GameController.StartCoroutine(innerCoroutine);
                if (storedResults.FirstOrDefault() != null)
                {
                    PowerCardForgotten = storedResults.FirstOrDefault().PowerCardBeingForgotten;
                }
            }

            // PowerCardBeingGained may be null here, as in the steps above.
            JournalIndex = Journal.RecordGainPowerCardJournalEntry(PowerCardBeingGained?.PowerCard, SpiritGainingPowerCard.Spirit, PowerDeckToGainFrom?.Location, PowerCardForgotten?.PowerCard);
        }

        public override string ToFriendlyString(bool past)
        {
            string tense = past ? "gained" : "gains";
            // Uses the null-conditional title, so with no card the name is left empty in the text.
            return $"{SpiritGainingPowerCard.Title} {tense} the {PowerCardBeingGained?.Title} power card!";
        }
    }
}
