/*
 * An empty PieceView subtype; every behavior comes from PieceView.
 */
using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.View
{
    public class ExplorerView : PieceView
    {
    }
}
