/*
 * Records a spirit playing a power card, or taking one back when WasCardUnplayed is true, so one
 * entry type covers both directions. The flag defaults to false, so callers that omit it record a
 * normal play.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System;

namespace Handelabra.SpiritIsland.Engine.Model
{
    [Serializable]
    public class PlayPowerCardJournalEntry : JournalEntry
    {
        public Spirit SpiritPlayingCard;
        public PowerCard PowerCardPlayed;
        public bool WasCardUnplayed;

        public PlayPowerCardJournalEntry(Game game, Spirit spiritPlayingCard, PowerCard powerCardPlayed, bool wasCardUnplayed = false) : base(game)
        {
            this.SpiritPlayingCard = spiritPlayingCard;
            this.PowerCardPlayed = powerCardPlayed;
            this.WasCardUnplayed = wasCardUnplayed;
        }
    }
}
