/*
 * Adds nothing to GameActionView, so completing setup uses only the base behaviour.
 */
namespace Handelabra.SpiritIsland.View
{
    public class CompleteSetupActionView : GameActionView
    {
    }
}
