/*
 * Records a spirit paying energy: which spirit paid, how much, and the model that caused the cost.
 * All values are fixed at construction, and Amount is stored as given with no range check.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System;

namespace Handelabra.SpiritIsland.Engine.Model
{
    [Serializable]
    public class PayEnergyJournalEntry : JournalEntry
    {
        public BaseModel Source { get; private set; }
        public int Amount { get; private set; }
        public Spirit Spirit { get; private set; }

        public PayEnergyJournalEntry(Game game, BaseModel source, Spirit spirit, int amount) : base(game)
        {
            this.Source = source;
            this.Spirit = spirit;
            this.Amount = amount;
        }
    }
}
