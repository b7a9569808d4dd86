/*
 * Records the single land that was ravaged. The land is set once in the constructor and has a
 * private setter.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System;

namespace Handelabra.SpiritIsland.Engine.Model
{
    [Serializable]
    public class RavageLandJournalEntry : JournalEntry
    {
        public Land LandRavaged { get; private set; }

        public RavageLandJournalEntry(Game game, Land land) : base(game)
        {
            this.LandRavaged = land;
        }
    }
}
