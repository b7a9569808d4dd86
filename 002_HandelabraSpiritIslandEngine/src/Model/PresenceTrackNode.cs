using Handelabra.SpiritIsland.Engine.Model.Definitions;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Handelabra.SpiritIsland.Engine.Model
{
    /// <summary>
    /// A node on a spirit's presence track. Its type, number and elements all come from the
    /// definition, so SetDefinition must run before any of them are read.
    /// </summary>
    [Serializable]
	public class PresenceTrackNode: Location
    {
		public Spirit OwnerSpirit { get; private set; }
		/// <summary>
		/// This stays null until PointToNextNodes runs with a definition that lists next
		/// identifiers.
		/// </summary>
		public IEnumerable<PresenceTrackNode> NextNodes { get { return _nextNodes; } }
		public bool IsStartingNode { get; private set; }

		private List<PresenceTrackNode> _nextNodes;
		public PresenceTrackNodeDefinition PresenceTrackNodeDefinition => BaseDefinition as PresenceTrackNodeDefinition;

		public override string Title {
            get
            {
                return $"{OwnerSpirit.Title} {TrackNodeType} {Number}";
            }
        }

        public TrackNodeType TrackNodeType => PresenceTrackNodeDefinition.TrackNodeType;
        public int? Number => PresenceTrackNodeDefinition.Number;
        public IEnumerable<ElementType> ElementTypes => PresenceTrackNodeDefinition.ElementTypes;

		public PresenceTrackNode(Spirit spirit, PresenceTrackNodeDefinition definition, bool isStartingNode) : base(spirit, LocationType.PresenceTrackNode, definition.Identifier)
		{
			OwnerSpirit = spirit;
			SetDefinition(definition);

			IsStartingNode = isStartingNode;
		}

		/// <summary>
		/// Feed in the list of all PTNs in the track. This will look through the identifiers it has as targets for "NextNodes"
		/// and load the appropriate PTNs into the NextNodes property. This allows the list to be defined completely in the
		/// definition for the track, and use the identifiers to point back to these objects.
		/// </summary>
		public void PointToNextNodes(IEnumerable<PresenceTrackNode> possibleNodes)
		{
			if (PresenceTrackNodeDefinition.NextNodeIdentifiers != null)
			{
				_nextNodes = new List<PresenceTrackNode>();

				foreach (string nodeIdentifier in PresenceTrackNodeDefinition.NextNodeIdentifiers)
				{
					PresenceTrackNode nextNode = possibleNodes.Where(n => n.Identifier == nodeIdentifier).FirstOrDefault();
					if (nextNode != null && !_nextNodes.Contains(nextNode))
					{
						_nextNodes.Add(nextNode);
					}
				}
			}
		}
	}
}
