/*
 * Subclass of PieceView with no members of its own.
 */
namespace Handelabra.SpiritIsland.View
{
	public class DahanView : PieceView
    {
    }
}
