/*
 * Wraps a Spirit model in a controller, and the constructor eagerly builds the child controllers:
 * growth groups, presence track nodes, innate powers and card locations. Most properties forward
 * straight to the model. UsableGrowthGroupControllers reads this state's journal entries to decide
 * which growth groups can still be chosen. Element counts come from the model's totals and from
 * the uncovered element nodes on the presence tracks, and the power checks compare those counts
 * with each option's element costs. Concrete subclasses supply Setup and may override the
 * presence-placement rules and the unique action.
 */
namespace Handelabra.SpiritIsland.Engine.Controller
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using Handelabra.SpiritIsland.Engine.Model;

	/// <summary>
	/// Abstract, so each concrete spirit must implement Setup. As a PowerTargetController it
	/// exposes the wrapped Spirit as its PowerTarget.
	/// </summary>
	public abstract class SpiritController : BaseController, DamageSource, PowerTargetController
	{
		public override BaseModel BaseModel => Spirit;

		public Spirit Spirit { get; private set; }

		public PowerTarget PowerTarget => Spirit;
		public string ShortTitle => Spirit.ShortTitle;

		public int Energy => Spirit.Energy;
		public int RemainingCardPlays => Spirit.RemainingCardPlays;
		/// <summary>
		/// Stays null when the model has no always growth option. Otherwise it is built as group
		/// number 0, so it never collides with the numbered groups, which start at 1.
		/// </summary>
		public GrowthGroupController AlwaysGrowthGroupController { get; private set; }
		private List<GrowthGroupController> _growthGroupControllers;
		private List<PresenceTrackNodeController> _presenceTrackEnergy;
		private List<PresenceTrackNodeController> _presenceTrackCardPlays;

		public List<PowerController> InnatePowerControllers;

		public abstract IEnumerator Setup();

		public IEnumerable<GrowthGroupController> GrowthGroupControllers => _growthGroupControllers;
		/// <summary>
		/// Builds a fresh list on each access with the always group first, followed by the numbered
		/// groups in model order. GetGrowthGroupControllerByIndex depends on this ordering.
		/// </summary>
		public IEnumerable<GrowthGroupController> AllGrowthGroupControllers
		{
			get
			{
				List<GrowthGroupController> list = new List<GrowthGroupController>();
				if (AlwaysGrowthGroupController != null)
				{
					list.Add(AlwaysGrowthGroupController);
				}
				list.AddRange(GrowthGroupControllers);
				return list;
			}
		}
		/// <summary>
		/// Worked example: with NumberOfGrowthGroupsToUse at 2 and only group 2 chosen this state,
		/// groups 1 and 3 are returned. After a second pick the count reaches 2, so only the always
		/// group can remain, and only if it is still unused.
		/// </summary>
		public IEnumerable<GrowthGroupController> UsableGrowthGroupControllers
		{
			get
			{
				List<GrowthGroupController> controllers = new List<GrowthGroupController>();
				// Add the spirit's always GrowthGroupController if present and not yet used this state
				IEnumerable<UseGrowthOptionJournalEntry> usedAlwaysGrowthOptions =
					Journal.FindJournalEntriesThisState<UseGrowthOptionJournalEntry>(je => je.SpirithWithGrowth == Spirit && je.IsAlwaysGrowthOption);
				if (AlwaysGrowthGroupController != null && !usedAlwaysGrowthOptions.Any())
				{
					controllers.Add(AlwaysGrowthGroupController);
				}

				// Get the already picked growth groups
				IEnumerable<int?> chosenGroups =
					Journal
					.FindJournalEntriesThisState<UseGrowthOptionJournalEntry>(je => je.SpirithWithGrowth == Spirit && !je.IsAlwaysGrowthOption && je.GrowthGroupNumber.HasValue)
					.Select(je => je.GrowthGroupNumber)
					.Distinct();

				// If allowed to pick another growth group, add all options not already used
				if (chosenGroups.Count() < NumberOfGrowthGroupsToUse)
				{
					// Journal entries without a group number were filtered out above, so they
					// never block a numbered group.
					controllers.AddRange(_growthGroupControllers.Where(gg => !chosenGroups.Contains(gg.GroupNumber)));
				}
				
				return controllers;
			}
		}
		/// <summary>
		/// Union already drops duplicates, so a node listed on both tracks appears only once.
		/// </summary>
		public IEnumerable<PresenceTrackNodeController> PresenceTrackNodeControllers => _presenceTrackEnergy.Union(_presenceTrackCardPlays).Distinct();
		public IEnumerable<PresenceTrackNodeController> PresenceTrackEnergy => _presenceTrackEnergy;
		public IEnumerable<PresenceTrackNodeController> PresenceTrackCardPlays => _presenceTrackCardPlays;
		
		public IslandBoardController StartingIslandBoardController => FindIslandBoardController(Spirit.StartingIslandBoard);

		/// <summary>
		/// Found again through the lookup helper on every access, so the result follows the model's
		/// current Presence collection.
		/// </summary>
		public IEnumerable<PresenceController> PresenceControllers => FindPresenceControllers(Spirit.Presence);
		public IEnumerable<PresenceController> PresenceOnIsland => PresenceControllers.Where(p => p.IsOnIsland);

		public LocationController PlayArea { get; private set; }
		public LocationController Deck { get; private set; }
		public LocationController Discard { get; private set; }
		public LocationController Hand { get; private set; }
		public LocationController PowerProgressionDeck { get; private set; }
		public LocationController OutOfGame { get; private set; }
		public LocationController RevealLocation { get; private set; }

		public IEnumerable<string> Backstory => Spirit.Backstory;
		public string SetupBody => Spirit.Setup;
		public IEnumerable<string> PlayStyle => Spirit.PlayStyle;
		public Complexity Complexity => Spirit.Complexity;
		public int ComplexityValue => Spirit.ComplexityValue;
		public IEnumerable<SpecialRule> SpecialRules => Spirit.SpecialRules;
		public bool IsCurrentlyUsingPowerProgression => Spirit.IsCurrentlyUsingPowerProgression;
		public bool SpiritUsesPowerProgression => Spirit.SpiritUsesPowerProgression;
		public int? DamageToDeal => Spirit.DamageToDeal;
		public Dictionary<ElementType, int> Elements => Spirit.Elements;
		/// <summary>
		/// Counts every element on each uncovered Element-type node of both tracks, and a node that
		/// lists two elements adds one to each. For example, uncovered nodes [Fire] and [Fire,
		/// Water] give Fire 2 and Water 1. Elements that appear on no node are left out of the
		/// dictionary rather than set to 0.
		/// </summary>
		public Dictionary<ElementType, int> PresenceElements
		{
			get
			{
				var uncoveredElementNodes = GetAllUncoveredNodesOnTracks(t => t.TrackNodeType == TrackNodeType.Element && t.ElementTypes != null && t.ElementTypes.Any());

				Dictionary<ElementType, int> elements = new Dictionary<ElementType, int>();
				foreach (var node in uncoveredElementNodes)
				{
					foreach (var element in node.ElementTypes)
					{
						if(!elements.ContainsKey(element))
						{
							elements.Add(element, 0);
						}
						elements[element]++;
					}
				}

				return elements;
			}
		}
		public int TotalNumberOfElements => Elements.Values.Sum();
		public int TotalNumberOfPresenceElements => PresenceElements.Values.Sum();
		/// <summary>
		/// Worked example: a model total of 5 elements with 2 coming from presence nodes gives 3.
		/// </summary>
		public int TotalNumberOfNonPresenceElements => TotalNumberOfElements - TotalNumberOfPresenceElements;		
		public bool IsSpirit => Spirit.IsSpirit;
		public bool IsIslandPiece => Spirit.IsIslandPiece;
		public bool IsPower => Spirit.IsPower;
		public bool IsScenario => Spirit.IsScenario;
		public int Offense => Spirit.Offense;
		public int Control => Spirit.Control;
		public int Fear => Spirit.Fear;
		public int Defense => Spirit.Defense;
		public int Utility => Spirit.Utility;
		public string SpiritUniqueActionDescription => Spirit.SpiritUniqueActionDescription;
		public SpiritPhaseStatus? SpiritPhaseStatus => Spirit.SpiritPhaseStatus;
		public int NumberOfGrowthGroupsToUse => Spirit.NumberOfGrowthGroupsToUse;
		public string ArtistName => Spirit.ArtistName;

		/// <summary>
		/// Builds every child controller once, from the model's state at construction time. Each
		/// list is allocated before the loops that fill it.
		/// </summary>
		public SpiritController(GameController gameController, Spirit spirit) : base(gameController)
		{
			Spirit = spirit;
			_growthGroupControllers = new List<GrowthGroupController>();
			_presenceTrackEnergy = new List<PresenceTrackNodeController>();
			_presenceTrackCardPlays = new List<PresenceTrackNodeController>();
			InnatePowerControllers = new List<PowerController>();

			// Create GrowthGroupController for always option if present
			if (Spirit.AlwaysSpiritGrowthOption != null)
			{
				GrowthOptionController alwaysOptionController = new GrowthOptionController(gameController, Spirit.AlwaysSpiritGrowthOption);
				// Wraps the single always option in a one-option group numbered 0, owned by this
				// controller.
				AlwaysGrowthGroupController = new GrowthGroupController(gameController, alwaysOptionController.ToEnumerable(), this, 0);
			}

			// Create growth group controllers with its contained option controllers
			var groupNumber = 1;
			foreach (var group in Spirit.GrowthOptions)
			{
				var growthOptionControllers = new List<GrowthOptionController>();
				foreach (var option in group)
				{
					GrowthOptionController goc = new GrowthOptionController(gameController, option);

					growthOptionControllers.Add(goc);
				}
				_growthGroupControllers.Add(new GrowthGroupController(GameController, growthOptionControllers, this, groupNumber));
				groupNumber++;
			}

			// Create the PresenceTrackNodeControllers from the PresenceTrackNodes in the Model's PresenceTrack
			foreach (PresenceTrackNode node in Spirit.PresenceTrackEnergy)
			{
				PresenceTrackNodeController pcEnergy = new PresenceTrackNodeController(gameController, node);
				_presenceTrackEnergy.Add(pcEnergy);
			}
			
			foreach (PresenceTrackNode node in Spirit.PresenceTrackCardPlays)
			{
				PresenceTrackNodeController pcCardPlays = new PresenceTrackNodeController(gameController, node);
				_presenceTrackCardPlays.Add(pcCardPlays);
			}
			
			// Make controllers for innate powers
			foreach (Power innatePower in Spirit.InnatePowers)
			{
				PowerController powerController = PowerControllerFactory.CreatePowerController(gameController, this, innatePower);
				InnatePowerControllers.Add(powerController);
			}

			// Gives each of the spirit's card zones its own controller, made by the factory from
			// the matching model location.
			PlayArea = LocationControllerFactory.CreateLocationController(gameController, Spirit.PlayArea);
			Deck = LocationControllerFactory.CreateLocationController(gameController, Spirit.Deck);
			Discard = LocationControllerFactory.CreateLocationController(gameController, Spirit.Discard);
			Hand = LocationControllerFactory.CreateLocationController(gameController, Spirit.Hand);
			PowerProgressionDeck = LocationControllerFactory.CreateLocationController(gameController, Spirit.PowerProgressionDeck);
			OutOfGame = LocationControllerFactory.CreateLocationController(gameController, Spirit.OutOfGame);
			RevealLocation = LocationControllerFactory.CreateLocationController(gameController, Spirit.RevealLocation);
		}

		/// <summary>
		/// If elementsInUse is given but lacks the element, the lookup falls back to the model's
		/// count instead of returning 0. For example, passing {Fire: 1} and asking for Water
		/// returns Spirit.ElementsWater.
		/// </summary>
		public int GetNumberOfElements(ElementType elementType, Dictionary<ElementType, int> elementsInUse = null)
		{
			// If a list of elements is specified, return using that
			if (elementsInUse != null)
			{
				if (elementsInUse.ContainsKey(elementType))
				{
					return elementsInUse[elementType];
				}
			}

			switch (elementType)
			{
				case ElementType.Sun:
					return Spirit.ElementsSun;
				case ElementType.Moon:
					return Spirit.ElementsMoon;
				case ElementType.Fire:
					return Spirit.ElementsFire;
				case ElementType.Air:
					return Spirit.ElementsAir;
				case ElementType.Water:
					return Spirit.ElementsWater;
				case ElementType.Earth:
					return Spirit.ElementsEarth;
				case ElementType.Plant:
					return Spirit.ElementsPlant;
				case ElementType.Animal:
					return Spirit.ElementsAnimal;
				default:
					// An unrecognised element counts as 0, so any positive cost for it fails the
					// checks below.
					Log.Warning("Attempted to get an Element value that doesn't exist");
					return 0;
			}
		}

		/// <summary>
		/// Virtual so a subclass can offer other presence. By default it offers only the leftmost
		/// presence on the energy track and on the card plays track.
		/// </summary>
		public virtual IEnumerable<PresenceController> GetAddablePresence(MovePresenceActivation mp)
		{
			// Presence can only be moved to energy or card plays tracks by default
			// This behaviour is changed with e.g. Bringer of Dreams and Nightmares
			return GetLeftmostPresenceOnPresenceTracks();
		}

		public IEnumerable<PresenceController> GetLeftmostPresenceOnPresenceTracks()
		{
			List<PresenceController> leftmostPresenceControllers = new List<PresenceController>();
			var leftmostPresenceOnEnergyTrack = GetLeftmostPresenceOnEnergyPresenceTrack();
			var leftmostPresenceOnCardPlaysTrack = GetLeftmostPresenceOnCardPlaysPresenceTrack();

			if (leftmostPresenceOnEnergyTrack != null)
			{
				leftmostPresenceControllers.Add(leftmostPresenceOnEnergyTrack);
			}
			if (leftmostPresenceOnCardPlaysTrack != null)
			{
				leftmostPresenceControllers.Add(leftmostPresenceOnCardPlaysTrack);
			}
			return leftmostPresenceControllers;
		}

		/// <summary>
		/// Walks the nodes in track order and returns the first in-play presence on the first node
		/// that has any, or null if the track holds none.
		/// </summary>
		public PresenceController GetLeftmostPresenceOnEnergyPresenceTrack()
		{
			return
				PresenceTrackEnergy
				.Where(n => n.PresenceControllersInPlay.Any())
				.SelectMany(n => n.PresenceControllersInPlay)
				.FirstOrDefault();
		}

		public PresenceController GetLeftmostPresenceOnCardPlaysPresenceTrack()
		{
			return
				PresenceTrackCardPlays
				.Where(n => n.PresenceControllersInPlay.Any())
				.SelectMany(n => n.PresenceControllersInPlay)
				.FirstOrDefault();
		}

		/// <summary>
		/// Max throws InvalidOperationException when no uncovered energy-per-turn node exists.
		/// Number.Value throws when a matching node has no number.
		/// </summary>
		public int GetHighestUncoveredNumberOnEnergyTrack()
		{
			return PresenceTrackEnergy.Where(n => n.IsEnergyPerTurn && n.IsUncovered).Select(n => n.Number.Value).Max();
		}

		/// <summary>
		/// Shares the throwing cases of the energy version, this time for uncovered
		/// card-plays-per-turn nodes.
		/// </summary>
		public int GetHighestUncoveredNumberOnCardPlaysTrack()
		{
			return PresenceTrackCardPlays.Where(n => n.IsCardPlaysPerTurn && n.IsUncovered).Select(n => n.Number.Value).Max();
		}

		/// <summary>
		/// Card plays nodes come first, then energy nodes, and a node on both tracks appears once.
		/// The criteria filter runs only on uncovered nodes.
		/// </summary>
		public IEnumerable<PresenceTrackNodeController> GetAllUncoveredNodesOnTracks(Func<PresenceTrackNodeController, bool> criteria)
		{
			return PresenceTrackCardPlays.Union(PresenceTrackEnergy).Where(n => n.IsUncovered).Where(criteria);
		}

		/// <summary>
		/// Any single option that can be paid is enough. A power with no element options returns
		/// false.
		/// </summary>
		public bool DoesHaveEnoughElementsToUsePower(PowerController power)
		{
			foreach (PowerElementOption option in power.PowerElementOptions)
			{
				if (DoesHaveEnoughElementsToUsePowerElementOption(option))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Every element type must meet its cost for the option to count. Counts come only from the
		/// model, because no elementsInUse dictionary is passed on.
		/// </summary>
		public bool DoesHaveEnoughElementsToUsePowerElementOption(PowerElementOption option)
		{
			foreach (ElementType elementType in Constants.AllElementTypes)
			{
				int elementCost = option.GetCost(elementType);
				if (GetNumberOfElements(elementType) < elementCost)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Wraps this controller in a one-element array for calls that expect an array of damage
		/// sources.
		/// </summary>
		public DamageSource[] ToDamageSourceArray()
		{
			return new DamageSource[1] { this };
		}

		/// <summary>
		/// Wraps this controller in a one-element array for calls that expect an array of spirit
		/// controllers.
		/// </summary>
		public SpiritController[] ToArray()
		{
			return new SpiritController[1] { this };
		}

		public string ToElementsString()
		{
			// Formats each entry as "Key: Value" and joins the entries with ToCommaList, in
			// dictionary enumeration order.
			return Elements.Select(e => string.Format("{0}: {1}", e.Key, e.Value)).ToCommaList();
		}

		/// <summary>
		/// An ocean land is allowed only when the source is a UsePowerAction. Any non-ocean land is
		/// allowed whatever the source. Subclasses may override this rule.
		/// </summary>
		public virtual bool CanMovePresenceToLand(BaseController source, LandController land)
		{
			if (land.IsOcean && source is UsePowerAction)
			{
				return true;
			}

			return !land.IsOcean;
		}

		/// <summary>
		/// The default does nothing and yields once, so callers can still iterate it as a
		/// coroutine.
		/// </summary>
		public virtual IEnumerator PerformSpiritUniqueAction(BaseController source, IEnumerable<PieceController> piecesToAffect)
		{
			yield return null;
		}

		/// <summary>
		/// The index lines up with growth group numbers whether or not an always group exists. With
		/// an always group, index 0 is that group and index 1 is group 1. Without one, index 2
		/// becomes 1 and picks group 2. Index 0 with no always group becomes -1, and ElementAt
		/// throws ArgumentOutOfRangeException.
		/// </summary>
		public GrowthGroupController GetGrowthGroupControllerByIndex(int index)
		{
			if (AlwaysGrowthGroupController == null)
			{
				index--;
			}
			return AllGrowthGroupControllers.ElementAt(index);
		}
	}
}
