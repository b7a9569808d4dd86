/*
 * Declares the run state action view without overriding any GameActionView behaviour.
 */
namespace Handelabra.SpiritIsland.View
{
    public class RunStateActionView : GameActionView
    {
    }
}
