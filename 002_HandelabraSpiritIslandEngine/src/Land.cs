/*
 * Models one land on an island board as a location that can take damage and be targeted by powers,
 * with a fixed maximum health of 2 and a list of defend effects. Land type, number, adjacency,
 * corner boards and starting piece counts all read through to its LandDefinition. Damage and
 * defense are changed from outside through SetDamageTaken, AddDefense and ClearDefense.
 */
namespace Handelabra.SpiritIsland.Engine
{
	using System.Collections.Generic;
	using Handelabra.SpiritIsland.Engine.Model;
	using Handelabra.SpiritIsland.Engine.Model.Definitions;

	[System.Serializable]
	public class Land : Location, DamageTarget, PowerTarget
	{
		private List<Defend> _defense;

		public IslandBoard OwnerBoard { get; private set; }

		public int MaxHealth
		{
			get { return 2; }
		}

		public int DamageTaken { get; private set; }

		public int CurrentHealth
		{
			// Nothing clamps this value: with a maximum of 2, damage of 1 leaves 1, and damage of
			// 3 gives -1.
			get { return this.MaxHealth - this.DamageTaken; }
		}

		public IEnumerable<Defend> Defense
		{
			get
			{
				return _defense;
			}
		}
		public LandDefinition LandDefinition
		{
			get
			{
				return BaseDefinition as LandDefinition;
			}
		}
		public LandType LandType
		{
			get
			{
				return this.LandDefinition.LandType;
			}
		}
		public int LandNumber
		{
			get
			{
				return this.LandDefinition.Number;
			}
		}
		public IEnumerable<int> AdjacentLandNumbers
		{
			get
			{
				return this.LandDefinition.AdjacentLands;
			}
		}
		public IEnumerable<string> CornerLandForBoards
		{
			get
			{
				return this.LandDefinition.CornerLandForBoards;
			}
		}
		public override string Title
		{
			get
			{
				// Ocean lands leave out the number: a Jungle land numbered 3 on an owner titled A
				// reads "Jungle A3", while an ocean reads "Ocean A".
				string title = $"{this.LandType.ToString()} {Owner.Title}{((this.LandType == LandType.Ocean) ? "" : LandNumber.ToString())}";
				return title;
			}
		}

		public int InitialDahan
		{
			get
			{
				return this.LandDefinition.InitialDahan;
			}
		}
		public int InitialExplorers
		{
			get
			{
				return this.LandDefinition.InitialExplorers;
			}
		}
		public int InitialTowns
		{
			get
			{
				return this.LandDefinition.InitialTowns;
			}
		}
		public int InitialCities
		{
			get
			{
				return this.LandDefinition.InitialCities;
			}
		}
		public int InitialBlight
		{
			get
			{
				return this.LandDefinition.InitialBlight;
			}
		}

		public DamageTarget DamageTargetModel
		{
			get
			{
				return this;
			}
		}

		public bool IsIslandPiece { get { return false; } }

		public bool IsLand
		{
			get
			{
				return true;
			}
		}

		public Land(IslandBoard owner, LandDefinition landDef)
			: base(owner, LocationType.Land, null, null)
		{
			OwnerBoard = owner;
			this.SetDefinition(landDef);
			// The land reuses its definition's identifier rather than getting one of its own.
			this.Identifier = landDef.Identifier;

			// Every land starts with no defense.
			_defense = new List<Defend>();
		}

		public void SetDamageTaken(int damageTaken)
		{
			// This overwrites the stored value rather than adding to it, so callers pass the
			// running total.
			this.DamageTaken = damageTaken;
		}

		public void AddDefense(Defend defend)
		{
			_defense.Add(defend);
		}

		public void ClearDefense()
		{
			_defense.Clear();
		}
	}
}
