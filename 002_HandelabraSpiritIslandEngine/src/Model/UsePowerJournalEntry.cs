/*
 * Records a spirit using a power and, when the use was repeated, the model that caused the repeat.
 * RepeatedBySource defaults to null, which marks a use that was not repeated.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System;

namespace Handelabra.SpiritIsland.Engine.Model
{
    [Serializable]
    public class UsePowerJournalEntry : JournalEntry
    {
        public Spirit SpiritThatUsedPower;
        public Power PowerUsed;
        public BaseModel RepeatedBySource;

        public UsePowerJournalEntry(Game game, Spirit spiritThatUsedPower, Power powerUsed, BaseModel repeatedBySource = null) : base(game)
        {
            SpiritThatUsedPower = spiritThatUsedPower;
            PowerUsed = powerUsed;
            RepeatedBySource = repeatedBySource;
        }
    }
}
