/*
 * Whatever deals damage, with flags for its kind; adversaries receive it when asked for damage
 * adjustments.
 */
namespace Handelabra.SpiritIsland.Engine
{
    public interface DamageSource
    {
        int? DamageToDeal { get; }

        string Identifier { get; }

        string Title { get; }

        bool IsIslandPiece { get; }

        bool IsSpirit { get; }

        bool IsPower { get; }

        bool IsScenario { get; }
    }
}
