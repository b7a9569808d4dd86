/*
 * Represents one island board as a model that wraps an IslandBoardDefinition and owns one Land per
 * land definition, created in definition order. Title, short title, thematic ordering and allowed
 * adjacent sides all read through to the definition. After deserialization the definition is found
 * again by identifier and reapplied to the board and, by position, to each of its lands.
 */
namespace Handelabra.SpiritIsland.Engine
{
	using System.Collections.Generic;
	using System.Linq;

	using Handelabra.SpiritIsland.Engine.Model;
	using Handelabra.SpiritIsland.Engine.Model.Definitions;

	[System.Serializable]
	public class IslandBoard : BaseModel
	{
		private List<Land> _lands;

		public Island OwnerIsland { get; private set; }

		public IEnumerable<Land> Lands
		{
			get
			{
				return _lands;
			}
		}

		public int BoardNumber { get; private set; }
		public override string Title
		{
			get
			{
				return this.BoardDefinition.Title;
			}
		}
		public string ShortTitle
		{
			get
			{
				return this.BoardDefinition.ShortTitle;
			}
		}
		public bool IsThematic
		{
			get
			{
				// A board counts as thematic only when its definition carries a thematic ordering
				// number.
				return this.BoardDefinition.ThematicBoardOrdering.HasValue;
			}
		}
		public int? ThematicBoardOrdering
		{
			get
			{
				return this.BoardDefinition.ThematicBoardOrdering;
			}
		}
		public IEnumerable<string> AllowedAdjacentBoardSides
		{
			get
			{
				return this.BoardDefinition.AllowedAdjacentBoardSides;
			}
		}
		public IslandBoardDefinition BoardDefinition
		{
			get
			{
				return BaseDefinition as IslandBoardDefinition;
			}
		}
		public IslandBoard(IslandBoardDefinition boardDef, int boardNumber)
		{
			// This runs before _lands is assigned, so the null check in SetDefinition skips the
			// per-land loop; each Land applies its own definition in its constructor instead.
			this.SetDefinition(boardDef);

			var lands = new List<Land>();

			foreach (LandDefinition ld in boardDef.LandDefinitions)
			{
				Land land = new Land(this, ld);
				lands.Add(land);
			}

			_lands = lands;
			BoardNumber = boardNumber;
		}

		public void SetOwnerIsland(Island island)
		{
			OwnerIsland = island;
		}

		protected override void Deserialize()
		{
			this.SetDefinition(DefinitionCache.FindDefinitionByIdentifier<IslandBoardDefinition>(this.Identifier));
		}

		public override void SetDefinition(BaseDefinition definition)
		{
			base.SetDefinition(definition);

			if (this.Lands != null)
			{
				// Lands and land definitions are paired by index, so the definition must list
				// lands in the same order and have at least as many entries; land 0 gets
				// LandDefinitions[0], land 1 gets [1], and so on.
				for (int i=0; i<this.Lands.Count(); ++i)
				{
					Land land = this.Lands.ElementAt(i);
					LandDefinition landDef = this.BoardDefinition.LandDefinitions.ElementAt(i);
					land.SetDefinition(landDef);
				}
			}
		}
	}
}
