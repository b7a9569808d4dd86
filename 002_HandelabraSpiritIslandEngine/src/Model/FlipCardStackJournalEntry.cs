/*
 * Records for the game journal that the card stack at one location was flipped. It holds only that
 * location, set once in the constructor.
 */
using System;

namespace Handelabra.SpiritIsland.Engine.Model
{
    [Serializable]
    public class FlipCardStackJournalEntry : JournalEntry
    {
        public Location FlipLocation { get; private set; }

        public FlipCardStackJournalEntry(Game game, Location flipLocation) : base(game)
        {
            FlipLocation = flipLocation;
        }

        public override string ToString()
        {
            return $"[{GetType().Name}: FlipLocation={FlipLocation?.Identifier}]";
        }
    }
}
