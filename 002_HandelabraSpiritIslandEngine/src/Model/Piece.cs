using System;

namespace Handelabra.SpiritIsland.Engine.Model
{
    /// <summary>
    /// Base of every piece: island pieces, blight and presence. A piece lies in at most one
    /// location; Location.AddPiece and RemovePiece keep OwnerLocation up to date.
    /// </summary>
    [Serializable]
    public abstract class Piece : BaseModel
    {
        public Location OwnerLocation { get; private set; }

        public bool IsIslandPiece => this is IslandPiece;

        public bool IsBlight => this is BlightPiece;

        /// <summary>
        /// Only records the location; the caller adds the piece to that location's pieces.
        /// </summary>
        public Piece(Location ownerLocation)
        {
            OwnerLocation = ownerLocation;
        }

        public void SetOwnerLocation(Location location)
        {
            OwnerLocation = location;
        }
    }
}
