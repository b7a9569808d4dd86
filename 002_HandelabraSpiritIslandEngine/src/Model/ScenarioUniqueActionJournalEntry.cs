/*
 * Records a scenario-specific action, with the scenario it belongs to and the location where it
 * applies. Both are set once in the constructor and have private setters.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System;

namespace Handelabra.SpiritIsland.Engine.Model
{
    [Serializable]
    public class ScenarioUniqueActionJournalEntry : JournalEntry
    {
        public Scenario Scenario { get; private set; }
        public Location LocationForAction { get; private set; }

        public ScenarioUniqueActionJournalEntry(Game game, Scenario scenario, Location locationForAction) : base(game)
        {
            this.Scenario = scenario;
            this.LocationForAction = locationForAction;
        }
    }
}
