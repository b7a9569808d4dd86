/*
 * A blight piece that starts in the given location and takes a per-game number from Game, which
 * also forms its Identifier.
 */
using Handelabra.SpiritIsland.Engine.Model.Definitions;

namespace Handelabra.SpiritIsland.Engine.Model
{
    [System.Serializable]
    public class BlightPiece : Piece
    {
        public int InstanceIdentifier { get; private set; }

        public override string Title
        {
            get
            {
                return "Blight";
            }
        }

        public BlightPiece(Game game, Location ownerLocation)
            : base(ownerLocation)
        {
            // The next line reads InstanceIdentifier, so the game's assignment must come first; a
            // number of 3 gives "Blight3".
            game.AssignInstanceIdentifier(this);
            Identifier = $"Blight{InstanceIdentifier}";
        }

        public void SetInstanceIdentifier(int instanceNumber)
        {
            InstanceIdentifier = instanceNumber;
        }
    }
}
