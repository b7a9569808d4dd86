/*
 * Records in the game journal that blight was removed from a land, with the source model, the land
 * and the amount, all set once by the constructor.
 */
using System;

namespace Handelabra.SpiritIsland.Engine.Model
{
    [Serializable]
    public class RemoveBlightJournalEntry : JournalEntry
    {
        public BaseModel Source { get; private set; }
        public Land LandRemovingBlight { get; private set; }
        public int AmountOfBlight { get; private set; }

        public RemoveBlightJournalEntry(Game game, BaseModel source, Land landRemovingBlight, int amountOfBlight) : base(game)
        {
            Source = source;
            LandRemovingBlight = landRemovingBlight;
            AmountOfBlight = amountOfBlight;
        }

        public override string ToString()
        {
            // A null source or land prints as an empty identifier instead of throwing.
            return $"[{GetType().Name}: Source={Source?.Identifier}, LandRemovingBlight={LandRemovingBlight?.Identifier}, AmountOfBlight={AmountOfBlight}]";
        }
    }
}
