/*
 * Marker entry for game setup. It has no fields of its own and only passes game to the base
 * constructor.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System;

namespace Handelabra.SpiritIsland.Engine.Model
{
    [Serializable]
    public class GameSetupJournalEntry : JournalEntry
    {
        public GameSetupJournalEntry(Game game) : base(game)
        {
        }
    }
}
