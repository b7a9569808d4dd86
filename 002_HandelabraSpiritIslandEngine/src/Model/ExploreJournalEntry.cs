/*
 * Records which land was explored and the invader card in the explore slot at that time. Both are
 * set only in the constructor, because their setters are private.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System;

namespace Handelabra.SpiritIsland.Engine.Model
{
    [Serializable]
    public class ExploreJournalEntry : JournalEntry
    {
        public Land LandExplored { get; private set; }
        public InvaderCard ExploreSlotInvaderCard { get; private set; }

        public ExploreJournalEntry(Game game, Land landExplored, InvaderCard exploreSlotInvaderCard) : base(game)
        {
            this.LandExplored = landExplored;
            this.ExploreSlotInvaderCard = exploreSlotInvaderCard;
        }
    }
}
