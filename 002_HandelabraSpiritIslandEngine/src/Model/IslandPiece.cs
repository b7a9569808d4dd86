/*
 * Invader or Dahan piece on the island, with health and damage tracking. It also serves as a
 * damage target and source, and its identifier comes from a game-assigned instance number. It
 * reports false for every target kind other than a piece.
 */
using Handelabra.SpiritIsland.Engine.Model.Definitions;

namespace Handelabra.SpiritIsland.Engine.Model
{
    [System.Serializable]
    public class IslandPiece : Piece, DamageTarget, DamageSource
    {
		public int MaxHealth { get; private set; }
		public int DamageTaken { get; private set; }
		/// <summary>
		/// MaxHealth already includes changes from ModifyMaxHealth; for example a City with 3 max
		/// health and 2 damage taken has 1 left.
		/// </summary>
		public int CurrentHealth => MaxHealth - DamageTaken;
		public IslandPieceType IslandPieceType { get; private set; }
        public int InstanceIdentifier { get; private set; }
		public int NormalMaxHealth
		{
			get
			{
				int normalMaxHealth = 0;
				// Fixed per type and independent of MaxHealth. Any type not listed here gives 0.
				switch (IslandPieceType)
				{
					case IslandPieceType.Dahan:
						normalMaxHealth = 2;
						break;
					case IslandPieceType.Explorer:
						normalMaxHealth = 1;
						break;
					case IslandPieceType.Town:
						normalMaxHealth = 2;
						break;
					case IslandPieceType.City:
						normalMaxHealth = 3;
						break;
				}
				return normalMaxHealth;
			}
		}

		public override string Title
		{
			get
			{
				return $"{IslandPieceType} {InstanceIdentifier}";
			}
		}
		public bool IsExplorer => IslandPieceType == IslandPieceType.Explorer;
		public bool IsTown => IslandPieceType == IslandPieceType.Town;
		public bool IsCity => IslandPieceType == IslandPieceType.City;
        public bool IsInvader => IsExplorer || IsTown || IsCity;
        public bool IsDahan => IslandPieceType == IslandPieceType.Dahan;
        /// <summary>
        /// The damage a piece deals equals its type's normal health, for example 3 for a City. It
        /// does not depend on its current or modified health.
        /// </summary>
        public int? DamageToDeal => NormalMaxHealth;

        /// <summary>
        /// This is simply to get damage stuff working without a lot of fuss. Until or unless the Invader
        /// Phase/Ravage functionality makes use of DamageModels, it is somewhat pointless.
        /// </summary>
        public DamageTarget DamageTargetModel => this as DamageTarget;
        public bool IsLand => false;
        public bool IsSpirit => false;
        public bool IsPower => false;
        public bool IsScenario => false;


		public IslandPiece(Game game, Location ownerLocation, IslandPieceType type, int maxHealth) : base(ownerLocation)
		{
			IslandPieceType = type;
			MaxHealth = maxHealth;
			// Must come before the Identifier line, which reads InstanceIdentifier; for example a
			// Town holding 4 gets "Town4".
			game.AssignInstanceIdentifier(this);
			Identifier = $"{type.ToString()}{InstanceIdentifier.ToString()}";
		}

        /// <summary>
        /// Stores the total damage as given; nothing here clamps it against MaxHealth.
        /// </summary>
        public void SetDamageTaken(int damageTaken)
        {
            DamageTaken = damageTaken;
        }

		public void ModifyMaxHealth(int healthModifier)
		{
			// Adds the modifier, so a negative value lowers MaxHealth; the result is not bounded.
			MaxHealth += healthModifier;
		}

        public void SetInstanceIdentifier(int instanceNumber)
        {
            InstanceIdentifier = instanceNumber;
        }
    }
}
