/*
 * Records one addition of blight to a land for the game journal. It keeps the source, the land,
 * the amount, whether the blight came from a cascade or a ravage, and how much blight the land had
 * before. WillCascade is derived from that earlier count rather than stored.
 */
using System;

namespace Handelabra.SpiritIsland.Engine.Model
{
    [Serializable]
    public class AddBlightJournalEntry : JournalEntry
    {
        public BaseModel Source { get; private set; }
        public Land LandDestination { get; private set; }
        public int AmountOfBlight { get; private set; }
        public bool IsFromCascade { get; private set; }
        public bool IsFromRavage { get; private set; }
        /// <summary>
        /// The land's blight before this addition.
        /// </summary>
        public int OriginalNumberOfBlight { get; private set; }

        /// <summary>
        /// Blight added to a land that already had blight cascades, as AddBlightAction decides.
        /// </summary>
        public bool WillCascade => OriginalNumberOfBlight > 0;

        public AddBlightJournalEntry(Game game, BaseModel source, Land landDestination, int amountOfBlight, bool isFromCascade, bool isFromRavage, int originalNumberOfBlight) : base(game)
        {
            Source = source;
            LandDestination = landDestination;
            AmountOfBlight = amountOfBlight;
            IsFromCascade = isFromCascade;
            IsFromRavage = isFromRavage;
            // For example, a land that had 1 blight and gets 1 more stores OriginalNumberOfBlight
            // = 1, so WillCascade is true. A land with no blight stores 0, so WillCascade is
            // false.
            OriginalNumberOfBlight = originalNumberOfBlight;
        }

        public override string ToString()
        {
            return $"[{GetType().Name}: Source={Source?.Identifier}, LandDestination={LandDestination?.Identifier}, AmountOfBlight={AmountOfBlight}, IsFromCascade={IsFromCascade}, WillCascade={WillCascade}]";
        }
    }
}
