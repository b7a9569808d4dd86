namespace Handelabra.SpiritIsland.View
{
    /// <summary>
    /// Has no overrides, so the base class reports no will or did handling.
    /// </summary>
    public class FlipCardStackActionView : GameActionView
    {
    }
}
