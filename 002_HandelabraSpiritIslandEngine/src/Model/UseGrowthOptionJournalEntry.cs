/*
 * Records a spirit choosing a growth option, identified by an optional group number and an
 * optional option index, plus the IsAlwaysGrowthOption flag. The nullable numbers let an entry
 * leave out either value. The setters are protected, so derived classes may change them after
 * construction.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System;

namespace Handelabra.SpiritIsland.Engine.Model
{
    [Serializable]

    public class UseGrowthOptionJournalEntry : JournalEntry
    {
        public Spirit SpirithWithGrowth { get; protected set; }
        public int? GrowthGroupNumber { get; protected set; }
        public int? GrowthOptionIndex { get; protected set; }

        public bool IsAlwaysGrowthOption { get; protected set; }

        public UseGrowthOptionJournalEntry(Game game, Spirit spiritWithGrowth, int? growthGroupNumber, int? growthOptionIndex, bool isAlwaysGrowthOption) : base(game)
        {
            this.SpirithWithGrowth = spiritWithGrowth;
            this.GrowthGroupNumber = growthGroupNumber;
            this.GrowthOptionIndex = growthOptionIndex;
            this.IsAlwaysGrowthOption = isAlwaysGrowthOption;
        }
    }
}
