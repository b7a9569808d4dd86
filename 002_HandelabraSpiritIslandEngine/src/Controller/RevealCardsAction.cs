/*
 * Records a spirit revealing cards as a card move followed by a journal entry. The constructor
 * fixes the one location the cards come from. DoAction moves the cards through the base class,
 * then journals the cards, that location, the spirit and whether a GainPowerCardAction started the
 * reveal. FindMatchingMidCoroutineJournalEntries looks an entry up by those same three keys. A
 * reveal from a deck asks for a save before the action and for saves to be cleared first.
 */
using System;
using Handelabra.SpiritIsland.Engine.Model;
using Handelabra;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class RevealCardsAction : MoveCardsAction
    {
        public SpiritController SpiritRevealingCards { get; private set; }

        public LocationController LocationBeforeBeingRevealed { get; private set; }

        public IEnumerable<CardController> CardsBeingRevealed { get { return this.CardsBeingMoved; } }

        /// <summary>
        /// True only when the action that started this reveal is a GainPowerCardAction. DoAction
        /// stores this flag in the journal entry, and the journal lookup matches on it.
        /// </summary>
        public bool IsFromGainPowerCardAction { get { return this.SourceGameAction is GainPowerCardAction; } }

        /// <summary>
        /// When the reveal comes from gaining a power card, the spirit gaining that card is
        /// reported in place of whatever the base class would return.
        /// </summary>
        public override SpiritController SourceSpiritController
        {
            get
            {
                if (this.SourceGainPowerCardAction != null)
                {
                    return this.SourceGainPowerCardAction.SpiritGainingPowerCard;
                }
                return base.SourceSpiritController;
            }
        }

        public RevealCardsAction(GameController gameController, BaseController source, SpiritController spirit, IEnumerable<CardController> cards, Dictionary<CardController, LocationController> revealDestinations)
            : base(gameController, source, cards, revealDestinations)
        {
            this.SpiritRevealingCards = spirit;
            // With no cards, LocationBeforeBeingRevealed is left null.
            if(cards.Any())
            {
                // Every card must have the same owner location; cards from two or more locations
                // make the constructor throw.
                if(cards.Select(c=>c.OwnerLocationController).Distinct().Count() == 1)
                {
                    this.LocationBeforeBeingRevealed = cards.First().OwnerLocationController;
                }
                else
                {
                    throw new NotImplementedException("No support for cards coming from multiple locations yet.");
                }
            }
        }

        public override void DoAction()
        {
            base.DoAction();

            // Runs only after the base move has finished, and the returned index is kept in
            // JournalIndex.
            this.JournalIndex = this.Journal.RecordRevealCardsJournalEntry(this.CardsBeingRevealed.Select(cc => cc.Card).ToList(), this.LocationBeforeBeingRevealed.Location, this.SpiritRevealingCards.Spirit, IsFromGainPowerCardAction);
        }

        public override string ToFriendlyString(bool pastTense = true)
        {
            return this.SpiritRevealingCards.Title + " reveals " + (from c in this.CardsBeingMoved select c.Title).ToCommaList() + " from " + this.LocationBeforeBeingRevealed.Title + ".";
        }

        /// <summary>
        /// Clears saves in exactly the cases where a save is requested, so the two answers always
        /// agree.
        /// </summary>
        public override bool ShouldClearSavesBeforeAction()
        {
            return this.ShouldSaveBeforeAction();
        }

        public override bool ShouldSaveBeforeAction()
        {
            // A reveal from a deck forces a save; any other location, or a null one, falls back to
            // the base rule.
            if(this.LocationBeforeBeingRevealed != null && this.LocationBeforeBeingRevealed.IsDeck)
            {
                return true;
            }
            return base.ShouldSaveBeforeAction();
        }

        public override JournalEntry FindMatchingMidCoroutineJournalEntries()
        {
            // Filters on the same flag, spirit and location that DoAction records, and returns the
            // first such entry or null when there is none.
            return Journal.FindMidCoroutineJournalEntries<RevealCardsJournalEntry>
                (e => e.FromGainCard == IsFromGainPowerCardAction
                && e.SpiritRevealingCards == SpiritRevealingCards.Spirit
                && e.LocationRevealedFrom == LocationBeforeBeingRevealed.Location)
                .FirstOrDefault();
        }
    }
}
