using Handelabra.SpiritIsland.Engine.Model;
namespace Handelabra.SpiritIsland.Engine.Controller
{
	public class PresenceController: PieceController
	{
		public Presence Presence{ get{ return Piece as Presence; } }
		public SpiritController OwnerSpiritController { get { return FindSpiritController(Presence.OwnerSpirit); } }
		public int InstanceIdentifier { get { return Presence.InstanceIdentifier; } }

		///<summary>Overridden so that it is not in play if it's on the board but not on an island</summary>
		public override bool IsInPlay
		{
			get
			{
				// A presence track space also counts, so presence still on a track stays in play,
				// and that is what marks the space covered.
				return base.IsInPlay && (OwnerLocationController.IsPresenceTrackNode || IsOnIsland);
			}
		}

		public PresenceController(GameController gameController, Presence presence) : base(gameController, presence) {}
	}
}
