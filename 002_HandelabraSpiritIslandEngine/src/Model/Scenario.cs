/*
 * A game modifier for a scenario. It exposes the scenario definition's text and flags, owns a
 * location of its own, and keeps a changeable list of lands the scenario has claimed. Its setup
 * hooks come from GameModifier, driven by the scenario definition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Model.Definitions;

namespace Handelabra.SpiritIsland.Engine.Model
{
	[Serializable]
	public class Scenario : GameModifier
	{
		private List<Land> _scenarioLands;

		public IEnumerable<Land> ScenarioLands => _scenarioLands;

		/// <summary>
		/// Casts the same definition GameModifier holds, giving null if it is not a
		/// ScenarioDefinition.
		/// </summary>
		public ScenarioDefinition ScenarioDefinition => GameModifierDefinition as ScenarioDefinition;

		// These getters map to the data directly:
		public override string Title => ScenarioDefinition.Title;
		public int Difficulty => ScenarioDefinition.Difficulty;
		public string FlavorText => ScenarioDefinition.FlavorText;
		public IEnumerable<string> NotablyEasierBody => ScenarioDefinition.NotablyEasierBody;
		public IEnumerable<string> NotablyHarderBody => ScenarioDefinition.NotablyHarderBody;
		public IEnumerable<string> IntroductionBody => ScenarioDefinition.IntroductionBody;
		public IEnumerable<string> RulesChangesBody => ScenarioDefinition.RulesChangesBody;
		public IEnumerable<string> SetupChangesBody => ScenarioDefinition.SetupChangesBody;

		public string ScenarioUniqueActionDescription => ScenarioDefinition.ScenarioUniqueActionDescription;

		// This is a scenario's imaginary home location. A scenario can use other locations as its own
		// (discard  pile, deck, hand, with-spirit, atop-island-board, etc) but a scenario always has
		// its own unshared ScenarioLocation.
		public Location ScenarioLocation { get; private set; }

		public bool UseSpecialFearHandling => ScenarioDefinition.UseSpecialFearHandling;

		public IEnumerable<string> Victory => ScenarioDefinition.Victory;

		public Scenario( ScenarioDefinition definition ) : base(definition)
		{
			// The base constructor has already set the definition, so Title is available for the
			// location's name. The identifier gets a "Scenario" suffix.
			this.ScenarioLocation = new Location(this, LocationType.Scenario, this.Identifier + "Scenario", this.Title + "'s ScenarioLocation");
			_scenarioLands = new List<Land>();
		}

		protected override void Deserialize()
		{
			// Only the definition is restored here; the location and the land list are ordinary
			// serialized fields.
			SetDefinition(DefinitionCache.FindDefinitionByIdentifier<ScenarioDefinition>(Identifier));
		}

		/// <summary>
		/// Duplicates are allowed. Remove takes out one occurrence, while the list form below
		/// removes every occurrence of each given land.
		/// </summary>
		public void AddScenarioLand( Land landToAdd )
		{
			this._scenarioLands.Add(landToAdd);
		}

		public void RemoveScenarioLand( Land landToRemove )
		{
			this._scenarioLands.Remove(landToRemove);
		}

		public void AddScenarioLands( List<Land> landsToAdd )
		{
			this._scenarioLands.AddRange(landsToAdd);
		}

		public void RemoveScenarioLAnds( List<Land> landsToRemove )
		{
			this._scenarioLands.RemoveAll(l => landsToRemove.Contains(l));
		}
	}
}
