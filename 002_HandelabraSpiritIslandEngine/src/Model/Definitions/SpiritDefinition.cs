/*
 * Describes a spirit, loaded either by identifier from the "spirits" array of the embedded
 * SpiritList resource or from a given JSON object. LoadJSON reads the text fields, complexity,
 * growth choices, presence track, innate powers, special rules, card identifier lists and five
 * numeric ratings. Nested objects are handed to GrowthOptionDefinition,
 * PresenceTrackNodeDefinition, PowerDefinition and SpecialRuleDefinition. Required keys throw when
 * missing; optional text fields stay null.
 */
using Boomlagoon.JSON;
using Handelabra.SpiritIsland.Engine.Model;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Model.Definitions
{
    public class SpiritDefinition : BaseDefinition
    {
        public override string JSONFilename { get { return "SpiritList"; } }
        public override string JSONBaseObjectName { get { return "spirits"; } }

        public string Title { get; private set; }

        public string ShortTitle { get; private set; }

        public IEnumerable<string> Backstory { get; private set; }

        public string Setup { get; private set; }

        public IEnumerable<string> PlayStyle { get; private set; }

        public Complexity Complexity { get; private set; }

        public int ComplexityValue { get; private set; }

        public GrowthOptionDefinition AlwaysGrowthOptionDefinition { get; private set; }

        public int NumberOfGrowthGroupsToUse { get; private set; }

        public IEnumerable<IEnumerable<GrowthOptionDefinition>> GrowthOptionDefinitions { get; private set; }

        public IEnumerable<PresenceTrackNodeDefinition> PresenceTrackNodeDefinitions { get; private set; }

        public IEnumerable<PowerDefinition> InnatePowerDefinitions { get; private set; }

        public IEnumerable<SpecialRuleDefinition> SpecialRuleDefinitions { get; private set; }

        /// <summary>
        /// IDs of all unique power cards.
        /// </summary>
        public IEnumerable<string> UniquePowerCardIdentifiers { get; private set; }

        /// <summary>
        /// The IDs of power cards used during power progression.
        /// </summary>
        public IEnumerable<string> PowerProgressionIdentifiers { get; private set; }

        public string SpiritUniqueActionDescription { get; private set; }

        public int Offense { get; private set; }
        public int Control { get; private set; }
        public int Fear { get; private set; }
        public int Defense { get; private set; }
        public int Utility { get; private set; }

        public string ArtistName { get; private set; }

        public SpiritDefinition()
        { }

        /// <summary>
        /// Goes through BaseDefinition's lookup: the SpiritList resource is read and searched for a
        /// matching entry. If none matches, only Identifier is set and an error is logged.
        /// </summary>
        public SpiritDefinition(string identifier) : base(identifier)
        { }

        public override void LoadJSON(JSONObject jsonObject)
        {
            // Read as optional and overwrites the identifier set by the lookup; on that path the
            // entry was matched on this same key, so the value does not change.
            Identifier = GetString(jsonObject, "identifier");
            Title = GetString(jsonObject, "title");
            ShortTitle = GetString(jsonObject, "shortTitle");
            Backstory = GetArrayStr(jsonObject, "backstory");
            Setup = GetString(jsonObject, "setup");
            PlayStyle = GetArrayStr(jsonObject, "playStyle");
            Complexity = (Complexity)GetEnum<Complexity>(jsonObject, "complexity", false);

            // Optional: a missing key gives null; when present, its identifier is taken from the
            // nested object itself.
            AlwaysGrowthOptionDefinition = GetDefinition<GrowthOptionDefinition>(jsonObject, "alwaysGrowthOption", true);
            // Defaults to 1 when the key is absent.
            NumberOfGrowthGroupsToUse = (int)GetInteger(jsonObject, "numberOfGrowthGroupsToUse", true, 1);
            var growthOptions = new List<IEnumerable<GrowthOptionDefinition>>();
            // "growthOptions" is a required array of arrays, with each inner array forming one
            // group of growth options. A missing key throws inside GetArray before the loop
            // starts.
            foreach (var growthGroup in GetArray(jsonObject, "growthOptions", false))
            {
                // Deferred Select: each enumeration of a group builds new GrowthOptionDefinition
                // objects, using the constructor that needs no identifier.
                IEnumerable<GrowthOptionDefinition> group = growthGroup.Array.Select((a) => new GrowthOptionDefinition(a.Obj));
                growthOptions.Add(group);
            }
            GrowthOptionDefinitions = growthOptions;
            // The presence track, innate powers and special rules are required arrays, and they
            // are also deferred, so they are rebuilt on each enumeration.
            PresenceTrackNodeDefinitions = GetArrayDefinition<PresenceTrackNodeDefinition>(jsonObject, "presenceTrackNodes", false);
            InnatePowerDefinitions = GetArrayDefinition<PowerDefinition>(jsonObject, "innatePowers", false);
            SpecialRuleDefinitions = GetArrayDefinition<SpecialRuleDefinition>(jsonObject, "specialRules", false);
            UniquePowerCardIdentifiers = GetArrayStr(jsonObject, "uniquePowerCardIdentifiers", false);
            // Optional, unlike uniquePowerCardIdentifiers; a missing key gives null.
            PowerProgressionIdentifiers = GetArrayStr(jsonObject, "powerProgressionIdentifiers");
            SpiritUniqueActionDescription = GetString(jsonObject, "spiritUniqueActionDescription");

            // These ratings are required; the int? result is cast to int, which works because a
            // missing key has already thrown.
            ComplexityValue = (int)GetInteger(jsonObject, "complexityValue", false);
            Offense = (int)GetInteger(jsonObject, "offense", false);
            Control = (int)GetInteger(jsonObject, "control", false);
            Fear = (int)GetInteger(jsonObject, "fear", false);
            Defense = (int)GetInteger(jsonObject, "defense", false);
            Utility = (int)GetInteger(jsonObject, "utility", false);

            // Required: a missing "artistName" throws from GetString.
            ArtistName = GetString(jsonObject, "artistName", false);
        }
    }
}
