namespace Handelabra.SpiritIsland.View
{
    /// <summary>
    /// How the island is drawn. Stored as its int under the "Use3DBoard" preference and used as
    /// the index of the options toggles, so the order must not change.
    /// </summary>
    public enum BoardStyle
    {
        Classic3D = 0,
        Textured3D = 1,
        Fantasy2D = 2
    }
}
