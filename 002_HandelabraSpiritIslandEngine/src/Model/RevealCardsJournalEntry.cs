/*
 * Records cards revealed by a spirit from a location, and whether the reveal happened as part of
 * gaining a card. The cards are copied into a private list that is exposed only as IEnumerable;
 * the other values are public fields.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Model
{
    [Serializable]
    public class RevealCardsJournalEntry : JournalEntry
    {
        private List<Card> _revealedCards;
        public IEnumerable<Card> RevealedCards { get { return this._revealedCards; } }
        public Location LocationRevealedFrom;
        public Spirit SpiritRevealingCards;
        public bool FromGainCard;

        public RevealCardsJournalEntry(Game game, List<Card> revealedCards, Location locationRevealedFrom, Spirit spiritRevealingCards, bool fromGainCard) : base(game)
        {
            this._revealedCards = new List<Card>();
            // AddRange copies the element references into the new list, so later changes to the
            // caller's list do not alter the recorded cards.
            this._revealedCards.AddRange(revealedCards);
            this.LocationRevealedFrom = locationRevealedFrom;
            this.SpiritRevealingCards = spiritRevealingCards;
            this.FromGainCard = fromGainCard;
        }

        public override string ToString()
        {
            // The summary names the location and the spirit by Identifier and includes the flag,
            // but it leaves the revealed cards out.
            return string.Format("[{0}: {1}={2}, {3}={4}, {5}={6}]", this.GetType().Name, nameof(LocationRevealedFrom), this.LocationRevealedFrom.Identifier, nameof(SpiritRevealingCards), this.SpiritRevealingCards.Identifier, nameof(FromGainCard), this.FromGainCard);
        }
    }
}
