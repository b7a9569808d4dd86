/*
 * Defines what can be damaged: a model view with health and damage taken, and a controller view
 * that also keeps a separate pretend damage tally and exposes its model through DamageTargetModel.
 */
namespace Handelabra.SpiritIsland.Engine
{
    public interface DamageTarget
    {
        int MaxHealth { get; }
        int DamageTaken { get; }
        int CurrentHealth { get; }

        void SetDamageTaken(int damageTaken);

        string Title { get; }

        string Identifier { get; }

        bool IsIslandPiece { get; }

        bool IsLand { get; }
    }
    
    public interface DamageTargetController
    {
        int MaxHealth { get; }
        int DamageTaken { get; }
        int CurrentHealth { get; }

        // for effects that cause damage to be dealt without actually dealing any
        int PretendDamageTaken { get; }

        int CurrentPretendHealth { get; }

        /// <summary>
        /// The flag chooses whether the pretend tally or the real damage taken drives the health
        /// this returns.
        /// </summary>
        int GetCurrentHealth(bool usePretendHealth);

        void SetDamageTaken(int damageTaken);

        string Title { get; }

        string Identifier { get; }

        bool IsIslandPiece { get; }

        bool IsLand { get; }

        DamageTarget DamageTargetModel { get; }
    }
}
