/*
 * Turns an adversary definition and an optional chosen level into setup changes for a game. The
 * levels are built from the definition's level definitions, and each one is pointed back at this
 * adversary. Every setup hook here runs the hooks of the first Level entries in list order, so a
 * chosen level includes all earlier ones. Town and city health adjustments are summed over those
 * same entries at construction and again after deserialization. A null Level applies no level at
 * all and gives difficulty 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Model.Definitions;

namespace Handelabra.SpiritIsland.Engine.Model
{
	[Serializable]
	public class Adversary : GameModifier
	{
		private List<AdversaryLevel> _adversaryLevels;
		/// <summary>
		/// These sums are not serialized. Deserialize recomputes them, and since they start out
		/// null again, the sums do not double.
		/// </summary>
		[NonSerialized]
		private int?                 _townMaxHealthAdjustment;
		[NonSerialized]
		private int?                 _cityMaxHealthAdjustment;

		public int? Level { get; private set; }

		public IEnumerable<AdversaryLevel> AdversaryLevels => _adversaryLevels;

		public AdversaryDefinition AdversaryDefinition => BaseDefinition as AdversaryDefinition;

		public override string
			Title =>
			AdversaryDefinition
			.Title;

		public           string    ShortTitle                    => AdversaryDefinition.ShortTitle;
		public           string    StageIIEscalationTitle        => AdversaryDefinition.StageIIEscalationTitle;
		public           string    StageIIEscalationBody         => AdversaryDefinition.StageIIEscalationBody;
		public override  int?      TownMaxHealthAdjustment       => _townMaxHealthAdjustment;
		public override  int?      CityMaxHealthAdjustment       => _cityMaxHealthAdjustment;

		public int Difficulty
		{
			get
			{

				if (Level.HasValue)
				{
					// Looks up the level whose LevelNumber equals Level, unlike the setup loops,
					// which go by position in the list.
					return AdversaryLevels.Where(a => a.LevelNumber == Level).First().Difficulty;
				}
				else
				{
					return 1;
				}

			}
		}


		public Adversary(AdversaryDefinition definition, int? level) : base(definition)
		{
			// The base constructor has already called the overridden SetDefinition, so
			// AdversaryLevels is filled before the sums below read it.
			Level = level;
			SetTownMaxHealthAdjustment();
			SetCityMaxHealthAdjustment();
		}

		protected override void Deserialize()
		{
			// Rebinds the definition from the cache by Identifier, which rebuilds the levels, then
			// recomputes the unserialized sums.
			SetDefinition(DefinitionCache.FindDefinitionByIdentifier<AdversaryDefinition>(Identifier));
			SetTownMaxHealthAdjustment();
			SetCityMaxHealthAdjustment();
		}

		public override void SetDefinition( BaseDefinition definition )
		{
			base.SetDefinition(definition);

			_adversaryLevels = SetChildDefinitions(AdversaryDefinition.AdversaryLevelDefinitions, _adversaryLevels);

			foreach(var adversaryLevel in _adversaryLevels)
			{
				adversaryLevel.SetOwnerAdversary(this);
			}
		}

		private void SetTownMaxHealthAdjustment()
		{
			if (Level.HasValue)
			{
				// The result stays null unless some applied level has a value. Example: Level 3
				// with level adjustments null, +1, +1 gives 2, while Level 1 gives null.
				for (int levelNumber = 0; levelNumber < Level; levelNumber++)
				{
					var adversaryLevel = AdversaryLevels.ElementAt(levelNumber);

					if (adversaryLevel.TownMaxHealthAdjustment.HasValue)
					{
						if (!TownMaxHealthAdjustment.HasValue)
						{
							_townMaxHealthAdjustment = 0;
						}

						_townMaxHealthAdjustment = _townMaxHealthAdjustment + adversaryLevel.TownMaxHealthAdjustment.Value;
					}
				}
			}
		}

		private void SetCityMaxHealthAdjustment()
		{
			if (Level.HasValue)
			{
				for (int levelNumber = 0; levelNumber < Level; levelNumber++)
				{
					var adversaryLevel = AdversaryLevels.ElementAt(levelNumber);

					if (adversaryLevel.CityMaxHealthAdjustment.HasValue)
					{
						if (!CityMaxHealthAdjustment.HasValue)
						{
							_cityMaxHealthAdjustment = 0;
						}

						_cityMaxHealthAdjustment = _cityMaxHealthAdjustment + adversaryLevel.CityMaxHealthAdjustment.Value;
					}
				}
			}
		}

		/// <summary>
		/// There is no base call, so only the applied levels' island changes run, not values on the
		/// adversary's own definition.
		/// </summary>
		public override void MakeSetupIslandAdjustments( Game game )
		{
			if (Level.HasValue)
			{
				for (int levelNumber = 0; levelNumber < Level; levelNumber++)
				{
					var adversaryLevel = AdversaryLevels.ElementAt(levelNumber);
					adversaryLevel.MakeSetupIslandAdjustments(game);
				}
			}
		}

		public override void MakeSetupInvaderDeckAdjustments( Game game )
		{
			if (Level.HasValue)
			{
				for (int levelNumber = 0; levelNumber < Level; levelNumber++)
				{
					var adversaryLevel = AdversaryLevels.ElementAt(levelNumber);
					adversaryLevel.MakeSetupInvaderDeckAdjustments(game);
				}
			}
		}

		public override void MakeSetupInvaderSlotsAdjustments( List<Location> invaderSlots )
		{
			if (Level.HasValue)
			{
				for (int levelNumber = 0; levelNumber < Level; levelNumber++)
				{
					var adversaryLevel = AdversaryLevels.ElementAt(levelNumber);
					adversaryLevel.MakeSetupInvaderSlotsAdjustments(invaderSlots);
				}
			}
		}

		public override void MakeSetupStateAdjustments( List<State> states )
		{
			if (Level.HasValue)
			{
				for (int levelNumber = 0; levelNumber < Level; levelNumber++)
				{
					var adversaryLevel = AdversaryLevels.ElementAt(levelNumber);
					adversaryLevel.MakeSetupStateAdjustments(states);
				}
			}
		}

		/// <summary>
		/// Each applied level adds its share through the same ref, so the increases accumulate.
		/// </summary>
		public override void MakeSetupFearPoolAdjustments( ref int fearRequiredForFearCard, int numberOfSpirits )
		{
			if (Level.HasValue)
			{
				for (int levelNumber = 0; levelNumber < Level; levelNumber++)
				{
					var adversaryLevel = AdversaryLevels.ElementAt(levelNumber);
					adversaryLevel.MakeSetupFearPoolAdjustments(ref fearRequiredForFearCard, numberOfSpirits);
				}
			}
		}

	}
}
