/*
 * Describes one node of a presence track, either read from JSON or built directly with the
 * four-argument constructor. Nodes point to the nodes after them by identifier through
 * NextNodeIdentifiers, so a track is a graph keyed on those identifiers. Both JSON names are null,
 * as for LandDefinition.
 */
using Boomlagoon.JSON;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Model.Definitions
{
    public class PresenceTrackNodeDefinition : BaseDefinition
    {
        public override string JSONFilename => null;
        public override string JSONBaseObjectName => null;

        public TrackNodeType TrackNodeType { get; private set; }
        public int? Number { get; private set; }
        public IEnumerable<string> NextNodeIdentifiers { get; private set; }
        public IEnumerable<ElementType> ElementTypes { get; private set; }

        public PresenceTrackNodeDefinition() : base()
        {
        }

        /// <summary>
        /// Sets the same fields as LoadJSON except ElementTypes, which stays null for nodes built
        /// this way.
        /// </summary>
        public PresenceTrackNodeDefinition(string identifier, TrackNodeType presenceTrackNodeType, int? number, IEnumerable<string> nextNodeIdentifiers) : base()
        {
            this.Identifier = identifier;
            this.TrackNodeType = presenceTrackNodeType;
            this.Number = number;
            this.NextNodeIdentifiers = nextNodeIdentifiers;
        }

        public override void LoadJSON(JSONObject jsonObject)
        {
            this.Identifier = GetString(jsonObject, "identifier", false, false);
            this.TrackNodeType = GetEnum<TrackNodeType>(jsonObject, "trackNodeType", false, null).Value;
            // Number, next-node list and elements are optional reads. Only the identifier and node
            // type are required.
            this.Number = GetInteger(jsonObject, "number", true, null);
            NextNodeIdentifiers = GetArrayStr(jsonObject, "nextNodeIdentifiers", true);
            ElementTypes = GetArrayEnum<ElementType>(jsonObject, "elementTypes", true);
        }
    }
}
