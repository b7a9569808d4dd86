/*
 * Checks the definition lookups through DefinitionCache. Every identifier listed in Constants must
 * resolve to a found definition without any warning or error being logged. An unknown identifier
 * must come back as not found and log an error naming it. Parsing a PowerDefinition from JSON that
 * lacks a required key must throw, with the key in the message. LogCapture only gathers messages
 * while its using block is open, so each lookup whose logging is checked runs inside that block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Boomlagoon.JSON;
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Model.Definitions;
using Xunit;

namespace Handelabra.SpiritIsland.Tests
{
    [Collection("Log")]
    public class DefinitionTests
    {
        /// <summary>
        /// Every identifier the engine names has its entry in the definition files, including the
        /// fear and invader cards that a setup draws only some of.
        /// </summary>
        [Fact]
        public void EveryNamedIdentifierHasADefinition()
        {
            // Each identifier is paired with the lookup for its definition type, so a single
            // assertion covers all types.
            var lookups = new List<Tuple<string, Func<string, BaseDefinition>>>();
            // Every identifier in the sequence shares the same lookup function.
            void Add(IEnumerable<string> identifiers, Func<string, BaseDefinition> find) => lookups.AddRange(identifiers.Select(i => Tuple.Create(i, find)));
            Add(Constants.AvailableSpiritIdentifiers, DefinitionCache.FindDefinitionByIdentifier<SpiritDefinition>);
            Add(Constants.AvailableAdversaryIdentifiers, DefinitionCache.FindDefinitionByIdentifier<AdversaryDefinition>);
            Add(Constants.AvailableScenarioIdentifiers, DefinitionCache.FindDefinitionByIdentifier<ScenarioDefinition>);
            // Minor and major power cards both resolve as PowerCardDefinition.
            Add(Constants.AvailableMinorPowerCardIdentifiers.Concat(Constants.AvailableMajorPowerCardIdentifiers), DefinitionCache.FindDefinitionByIdentifier<PowerCardDefinition>);
            Add(Constants.AvailableFearCardIdentifiers, DefinitionCache.FindDefinitionByIdentifier<FearCardDefinition>);
            Add(Constants.AvailableBlightCardIdentifiers, DefinitionCache.FindDefinitionByIdentifier<BlightCardDefinition>);
            Add(Constants.AvailableTerrorLevelCardIdentifiers, DefinitionCache.FindDefinitionByIdentifier<TerrorLevelCardDefinition>);
            Add(Constants.AvailableInvaderCardIdentifiers, DefinitionCache.FindDefinitionByIdentifier<InvaderCardDefinition>);

            using (LogCapture log = new LogCapture())
            {
                // The Select keeps only the identifiers that were not found, so a failure lists
                // them by name instead of reporting a bare false.
                Assert.Empty(lookups.Where(l => !l.Item2(l.Item1).WasDefinitionFound).Select(l => l.Item1));
                // A lookup that finds its definition but logs a warning still fails here.
                Assert.Empty(log.Messages);
            }
        }

        [Fact]
        public void UnknownIdentifierLogsAndIsNotFound()
        {
            using (LogCapture log = new LogCapture())
            {
                SpiritDefinition definition = DefinitionCache.FindDefinitionByIdentifier<SpiritDefinition>("NoSuchSpirit");

                Assert.False(definition.WasDefinitionFound);
                // The "ERROR:" prefix comes from LogCapture.OnError, so a warning alone would not
                // pass.
                Assert.Contains(log.Messages, m => m.StartsWith("ERROR:") && m.Contains("NoSuchSpirit"));
            }
        }

        /// <summary>
        /// Each kind of required value (string, enum, boolean) throws, naming the key, when the key
        /// is missing.
        /// </summary>
        [Theory]
        [InlineData("identifier", "{\"powerType\": \"Minor\", \"speed\": true, \"targetType\": \"AnyLand\"}")]
        [InlineData("powerType", "{\"identifier\": \"X\", \"speed\": true, \"targetType\": \"AnyLand\"}")]
        [InlineData("speed", "{\"identifier\": \"X\", \"powerType\": \"Minor\", \"targetType\": \"AnyLand\"}")]
        public void MissingRequiredKeyThrows(string key, string json)
        {
            // Assert.Throws requires exactly Exception, so a derived exception type fails the
            // test.
            Exception e = Assert.Throws<Exception>(() => new PowerDefinition(JSONObject.Parse(json)));
            // For the "speed" row this looks for "key speed".
            Assert.Contains("key " + key, e.Message);
        }
    }
}
