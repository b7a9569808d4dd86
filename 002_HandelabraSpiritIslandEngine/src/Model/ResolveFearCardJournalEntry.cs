/*
 * Records which fear card was resolved and the terror level it was resolved at. TerrorLevel is
 * stored as given with no range check, and both values are fixed after construction.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System;

namespace Handelabra.SpiritIsland.Engine.Model
{
    [Serializable]
    public class ResolveFearCardJournalEntry : JournalEntry
    {
        public FearCard FearCardResolved { get; private set; }
        public int TerrorLevel { get; private set; }

        public ResolveFearCardJournalEntry(Game game, FearCard fearCardResolved, int terrorLevel) : base(game)
        {
            this.FearCardResolved = fearCardResolved;
            this.TerrorLevel = terrorLevel;
        }
    }
}
