/*
 * Anything a power can target, plus a controller view exposing its target and the same identity.
 */
namespace Handelabra.SpiritIsland.Engine
{
    public interface PowerTarget
    {
        string Identifier { get; }
        string Title { get; }
    }
    
    public interface PowerTargetController
    {
        PowerTarget PowerTarget { get; }
        string Identifier { get; }
        string Title { get; }
    }
}
