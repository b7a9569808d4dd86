/*
 * Treats adding island pieces as a move: it passes a piece-to-destination map to the base move
 * action with both flags off, and only changes how the pieces are exposed and described.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class AddIslandPiecesAction : MovePiecesAction
    {
        public IEnumerable<IslandPieceController> IslandPiecesBeingAdded
        {
            get
            {
                // The cast throws if any moved piece is not an IslandPieceController.
                return PiecesBeingMoved.Cast<IslandPieceController>();
            }
        }

        public AddIslandPiecesAction(GameController gameController, BaseController source, Dictionary<PieceController, LocationController> pieceDestinations)
            : base(gameController, source, pieceDestinations, false, false)
        {
        }

        public override string ToFriendlyString(bool past)
        {
            var adds = new List<string>();
            foreach (var piece in PiecesBeingMoved)
            {
                var destination = GetPieceDestination(piece);
                adds.Add($"{piece.Title} is added to {destination.Title}");
            }

            // Builds one "is added to" phrase per piece and joins them with ToCommaList inside
            // square brackets.
            return $"[{adds.ToCommaList()}]";
        }
    }
}
