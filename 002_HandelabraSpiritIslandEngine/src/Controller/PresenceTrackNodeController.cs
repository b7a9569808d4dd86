/*
 * Wraps one spirit's presence track node as a location. It passes through the node model's number,
 * type, elements and next nodes. Whether the node is covered is worked out from the presence
 * pieces in play there.
 */
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Model;
namespace Handelabra.SpiritIsland.Engine.Controller
{
	public class PresenceTrackNodeController: LocationController
	{
		public override BaseModel BaseModel { get{ return PresenceTrackNode; } }

		public PresenceTrackNode PresenceTrackNode { get { return Location as PresenceTrackNode; } }
		/// <summary>
		/// Nullable, so a node can have no number at all.
		/// </summary>
		public int? Number { get { return PresenceTrackNode.Number; } }
		public SpiritController OwnerSpiritController { get { return FindSpiritController(PresenceTrackNode.OwnerSpirit); } }
		/// <summary>
		/// Takes the first presence in play on this node, or null when there is none. IsCovered and
		/// IsUncovered both depend on this.
		/// </summary>
		public PresenceController PresenceController { get { return PresenceControllersInPlay.FirstOrDefault(); } }
		public IEnumerable<PresenceTrackNode> NextNodes { get{ return PresenceTrackNode.NextNodes; } }
		public TrackNodeType TrackNodeType { get{ return PresenceTrackNode.TrackNodeType; } }
		public bool IsCovered { get{ return PresenceController != null; } }
		public bool IsUncovered { get{ return !IsCovered; } }
		public bool IsEnergyPerTurn { get{ return TrackNodeType == TrackNodeType.EnergyPerTurn; } }
		public bool IsCardPlaysPerTurn { get{ return TrackNodeType == TrackNodeType.CardPlaysPerTurn; } }
		public IEnumerable<ElementType> ElementTypes { get{ return PresenceTrackNode.ElementTypes; } }

		public PresenceTrackNodeController(GameController gameController, PresenceTrackNode node) : base(gameController, node) {}
	}
}
