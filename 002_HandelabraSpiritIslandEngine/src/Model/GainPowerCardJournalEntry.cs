/*
 * Records a spirit gaining a power card: the card, the spirit, the location it came from, and a
 * card forgotten in the same step. All four are public mutable fields copied straight from the
 * constructor arguments, with no null checks.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System;

namespace Handelabra.SpiritIsland.Engine.Model
{
    [Serializable]
    public class GainPowerCardJournalEntry : JournalEntry
    {
        public PowerCard PowerCardGained;
        public Spirit SpiritGainingCard;
        public Location LocationGainedFrom;
        public PowerCard PowerCardForgotten;

        public GainPowerCardJournalEntry(Game game, PowerCard powerCardGained, Spirit spiritGainingCard, Location locationGainedFrom, PowerCard powerCardForgotten) : base(game)
        {
            this.PowerCardGained = powerCardGained;
            this.SpiritGainingCard = spiritGainingCard;
            this.LocationGainedFrom = locationGainedFrom;
            this.PowerCardForgotten = powerCardForgotten;
        }
    }
}
