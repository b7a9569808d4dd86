/*
 * Restricts when a blight piece counts as in play, beyond the base piece check.
 */
using Handelabra.SpiritIsland.Engine.Model;
namespace Handelabra.SpiritIsland.Engine.Controller
{
	public class BlightPieceController: PieceController
	{
		public BlightPieceController(GameController gameController, BlightPiece blightPiece) : base(gameController, blightPiece) {}

		public override bool IsInPlay
		{
			get
			{
				// Any other location makes the piece out of play even when the base check passes.
				return base.IsInPlay && (OwnerLocationController == GameController.BlightCardController.BlightLocation || IsOnIsland);
			}
		}
	}
}
