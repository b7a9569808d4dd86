/*
 * Describes one node of a presence track: an outline string, the rewards it grants as growth
 * options, extra deck names and its grid position. LoadJSON requires identifier, outline, rewards,
 * column and row, and throws when any of them is missing.
 */
using Boomlagoon.JSON;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Model.Definitions
{
    public class PresenceTrackNodeDefinition : BaseDefinition, ISlotableDefinition
    {
        public override string JSONFilename { get { return null; } }
        public override string JSONBaseObjectName { get { return null; } }
        public string Outline { get; private set; }
        public IEnumerable<GrowthOptionDefinition> RewardDefinitions { get; private set; }
        public IEnumerable<string> AdditionalAvailableDecks { get; private set; }
        /// <summary>
        /// Column and Row can be set publicly, unlike the other properties, and stay 0 when the
        /// value constructor is used.
        /// </summary>
        public int Column { get; set; }
        public int Row { get; set; }

        public PresenceTrackNodeDefinition()
        { }
        public PresenceTrackNodeDefinition(string outline, IEnumerable<GrowthOptionDefinition> rewardDefinitions, IEnumerable<string> availableDecks)
        {
            Outline = outline;
            RewardDefinitions = rewardDefinitions;
            AdditionalAvailableDecks = availableDecks;
        }

        public override void LoadJSON(JSONObject jsonObject)
        {
            // Read again as required here, so a node without "identifier" throws, even though
            // CreateDefinition already read it as optional.
            this.Identifier = GetString(jsonObject, "identifier", false);
            Outline = GetString(jsonObject, "outline", false);
            // Deferred: enumerating RewardDefinitions twice creates two separate sets of growth
            // option objects.
            RewardDefinitions = GetArrayDefinition<GrowthOptionDefinition>(jsonObject, "rewards", false);
            // Optional; a missing "availableDecks" leaves AdditionalAvailableDecks null.
            AdditionalAvailableDecks = GetArrayStr(jsonObject, "availableDecks");
            Column = (int)GetInteger(jsonObject, "column", false);
            Row = (int)GetInteger(jsonObject, "row", false);
        }
    }
}
