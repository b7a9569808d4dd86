/*
 * Discard pile location with no behaviour beyond the shared location view.
 */
namespace Handelabra.SpiritIsland.View
{
    public class DiscardView : LocationView
    {
    }
}
