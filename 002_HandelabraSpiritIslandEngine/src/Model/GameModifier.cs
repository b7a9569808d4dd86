/*
 * Base class for cards that change game setup, such as adversaries, their levels and scenarios.
 * Every property here reads its GameModifierDefinition, and the hooks skip nullable values that
 * are left null. Each virtual MakeSetup method applies one group of values: blight on the blight
 * card, pieces on each island board, the invader deck, the invader slot list, the matching state
 * list, and the fear needed per fear card. Subclasses may override the hooks; Adversary replaces
 * most of them with calls into its levels. The hooks change the game or the lists they are given
 * and return nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Model.Definitions;

namespace Handelabra.SpiritIsland.Engine.Model
{
	[Serializable]
	public abstract class GameModifier : Card
	{
		public GameModifierDefinition GameModifierDefinition => BaseDefinition as GameModifierDefinition;

		///////////////////////////////////////////////////////
		// Blight Card Adjustment Properties
		///////////////////////////////////////////////////////
		public int? BlightCardBlightPerPlayerAdjustment => GameModifierDefinition.BlightCardBlightPerPlayerAdjustment;

		///////////////////////////////////////////////////////
		// Island Adjustment Properties
		///////////////////////////////////////////////////////
		public int? AddTownToLandNumberOnEachBoard => GameModifierDefinition.AddTownToLandNumberOnEachBoard;
		public int? AddCityToLandNumberOnEachBoard => GameModifierDefinition.AddCityToLandNumberOnEachBoard;

		public int? AddBlightToLandNumberOnEachBoard => GameModifierDefinition.AddBlightToLandNumberOnEachBoard;

		///////////////////////////////////////////////////////
		// Invader Deck Adjustment Properties
		///////////////////////////////////////////////////////
		public IEnumerable<int> MoveInvaderCard              => GameModifierDefinition.MoveInvaderCard;
		public int?             RemoveInvaderCard            => GameModifierDefinition.RemoveInvaderCard;

		///////////////////////////////////////////////////////
		// Invader Slots Adjustment Properties
		///////////////////////////////////////////////////////
		public string AddInvaderSlotIdentifier => GameModifierDefinition.AddInvaderSlotIdentifier;
		public string AddInvaderSlotTitle => GameModifierDefinition.AddInvaderSlotTitle;
		public string AddInvaderSlotLeftOfPosition => GameModifierDefinition.AddInvaderSlotLeftOfPosition;

		///////////////////////////////////////////////////////
		// Town and City Health Adjustment Properties
		///////////////////////////////////////////////////////
		public virtual int? TownMaxHealthAdjustment => GameModifierDefinition.TownMaxHealthAdjustment;
		public virtual int? CityMaxHealthAdjustment => GameModifierDefinition.CityMaxHealthAdjustment;

		///////////////////////////////////////////////////////
		// Fear Pool Adjustment Properties
		///////////////////////////////////////////////////////
		public int? ExtraFearPerPlayer                        => GameModifierDefinition.ExtraFearPerPlayer;

		///////////////////////////////////////////////////////
		// State Adjustment Properties
		///////////////////////////////////////////////////////
		public IEnumerable<int> MoveBlightFromLandNumberToLandNumber => GameModifierDefinition.MoveBlightFromLandNumberToLandNumber;

		///////////////////////////////////////////////////////
		// Town-and-City-Damage adjustment properties
		///////////////////////////////////////////////////////
		public int? TownDamageAdjustment { get => GameModifierDefinition.TownDamageAdjustment; }
		public int? CityDamageAdjustment { get => GameModifierDefinition.CityDamageAdjustment; }

		/////////////////////////////////
		//Extra Rules Adjustment Properties
		/////////////////////////////////
		public bool RemoveAllTowns => GameModifierDefinition.RemoveAllTowns;

		public string AdditionalLossCondition => GameModifierDefinition.AdditionalLossCondition;
		public string AdditionalLossConditionTitle => GameModifierDefinition.AdditionalLossConditionTitle;



		///////////////////////////////
		//Constructors
		///////////////////////////////
		public GameModifier() : base(true)
		{ }
		/// <summary>
		/// Sets the definition during construction, so a subclass override of SetDefinition runs
		/// before the subclass constructor body.
		/// </summary>
		public GameModifier( GameModifierDefinition definition ) : base(true)
		{
			SetDefinition(definition);
		}

		public virtual void MakeSetupBlightCardAdjustments( Game game)
		{
			var blightCard = game.BlightCard;

			if (BlightCardBlightPerPlayerAdjustment.HasValue)
			{
				// Scales by spirit count. Example: 2 per player with 3 spirits adds 6 blight; a
				// zero or negative result adds none.
				var blightToAdd = (BlightCardBlightPerPlayerAdjustment.Value * game.NumberOfSpirits);
				if (blightToAdd > 0)
				{
					var blight = PieceFactory.CreateBlightPieces(game, blightToAdd);
					blightCard.BlightLocation.AddPieces(blight);
				}
			}
			
		}

		public virtual void MakeSetupIslandAdjustments( Game game )
		{
			Island island = game.Island;
			// The blight move further down sits inside this guard, so it only happens when at
			// least one of the three add values is also set.
			if ((AddTownToLandNumberOnEachBoard != null) || (AddCityToLandNumberOnEachBoard != null) || (AddBlightToLandNumberOnEachBoard != null))
			{
				foreach (var board in island.IslandBoards)
				{
					if (AddTownToLandNumberOnEachBoard != null)
					{
						var townToAdd = PieceFactory.CreateIslandPiece(IslandPieceType.Town, game);
						// Finds the board's land with the configured number. If no land has it, or
						// no piece was made, that board gets no town.
						var townDestination = board.Lands
												   .Where(l => l.LandNumber == AddTownToLandNumberOnEachBoard)
												   .FirstOrDefault();
						if ((townToAdd != null) && (townDestination != null))
						{
							townDestination.AddPiece(townToAdd);
						}
					}
					
					if (AddCityToLandNumberOnEachBoard != null)
					{
						var cityToAdd = PieceFactory.CreateIslandPiece(IslandPieceType.City, game);
						var cityDestination = board.Lands
							   .Where(l => l.LandNumber == AddCityToLandNumberOnEachBoard)
							   .FirstOrDefault();
						if ((cityToAdd != null) && (cityDestination != null))
						{
							cityDestination.AddPiece(cityToAdd);
						}
					}

					if (AddBlightToLandNumberOnEachBoard != null)
					{
						var blightToAdd = PieceFactory.CreateBlightPieces(game, 1).First();
						var blightDestination = board.Lands
							   .Where(l => l.LandNumber == AddBlightToLandNumberOnEachBoard)
							   .FirstOrDefault();
						if ((blightToAdd != null) && (blightDestination != null))
						{
							blightDestination.AddPiece(blightToAdd);
						}
					}

					if (MoveBlightFromLandNumberToLandNumber != null)
					{
						// Needs both a from and a to land number; fewer than two entries only logs
						// an error.
						if (MoveBlightFromLandNumberToLandNumber.Count() < 2)
						{
							if (MoveBlightFromLandNumberToLandNumber.Count() == 1)
							{
								Log.Error($"{Identifier} MoveBlightFromLandNumberToLandNumber has the \"from\" number but not the \"to\" number.");
							}
							else
							{
								Log.Error($"{Identifier} MoveBlightFromLandNumberToLandNumber does not provide land numbers!");
							}
						}
						else
						{
							// Uses the first and last entries, so any entries between them are
							// ignored. Example: [2, 5] hands land 2's Blight pieces to land 5 on
							// each board.
							int fromLandNumber = MoveBlightFromLandNumberToLandNumber.First();
							int toLandNumber = MoveBlightFromLandNumberToLandNumber.Last();
							var fromLand = board.Lands
								.Where(l => l.LandNumber == fromLandNumber)
								.FirstOrDefault();

							var blight = fromLand.Blight;

							var toLand = board.Lands
								.Where(l => l.LandNumber == toLandNumber)
								.FirstOrDefault();

							toLand.AddPieces(blight);
						}

					}

				}

			}
		}

		public virtual void MakeSetupInvaderDeckAdjustments( Game game )
		{
			var exploreSlot = game.ExploreSlot;
			var discardSlot = game.DiscardSlot;
			var island = game.Island;

			if (MoveInvaderCard != null)
			{
				var allInvaderCards = exploreSlot.InvaderCards;
				// Element 0 is the stage of the card to move, and element 1 is the stage of the
				// target card. The first card of each stage is used, and First throws if a stage
				// is absent.
				var stageToMove = MoveInvaderCard.ElementAt(0);
				var movedStageCard = allInvaderCards.Where(i => i.Stage == stageToMove).First();
				var stageDestination = MoveInvaderCard.ElementAt(1);
				var targetStageCard = allInvaderCards.Where(i => i.Stage == stageDestination).First();

				// The index is taken before the removal. Example: the first target card at
				// position 3 gives 2, one before the target as counted before the mover is
				// removed.
				int? moveMovedCardToIndex = allInvaderCards.IndexOf(targetStageCard) - 1;

				exploreSlot.RemoveCard(movedStageCard);
				exploreSlot.AddCard(movedStageCard, false, moveMovedCardToIndex);
			}

			if (RemoveInvaderCard != null)
			{
				var allInvaderCards = exploreSlot.InvaderCards;
				// Removes only the first card of the given stage.
				var cardToRemove = allInvaderCards.Where(i => i.Stage == RemoveInvaderCard.Value).First();
				exploreSlot.RemoveCard(cardToRemove);
			}
		}

		public virtual void MakeSetupInvaderSlotsAdjustments( List<Location> invaderSlots )
		{
			// All three slot values must be set, and a null list skips the whole step.
			if ((invaderSlots != null) && (AddInvaderSlotIdentifier != null) && (AddInvaderSlotTitle != null) && (AddInvaderSlotLeftOfPosition != null))
			{
				bool foundMatchingIdentifier = false;
				// Walks a copy, because new slots are inserted into invaderSlots during the loop.
				var toEnumerate = invaderSlots.ToList<Location>();
				foreach (var location in toEnumerate)
				{
					// Slot identifiers carry a "Slot" suffix, so a position value X matches the
					// slot named XSlot. The new slot is inserted directly after each match and
					// named with the same suffix.
					if (location.Identifier == AddInvaderSlotLeftOfPosition + "Slot")
					{
						foundMatchingIdentifier = true;
						int indexToInsertNewItem = invaderSlots.IndexOf(location) + 1;
						var newSlot = new Location(this, LocationType.AdversaryInvaderSlot, AddInvaderSlotIdentifier + "Slot", AddInvaderSlotTitle);
						invaderSlots.Insert(indexToInsertNewItem, newSlot);
					}
				}

				// If nothing matches, the list is left unchanged and only an error is logged.
				if (! foundMatchingIdentifier)
				{
					Log.Error("AdversaryLevel.MakeSetupInvaderSlotsAdjustments could not find existing slot with identifier " + AddInvaderSlotLeftOfPosition + " to insert the new slot.");
				}
			}
		}

		public virtual void MakeSetupStateAdjustments( List<State> states )
		{
			// Uses the same three slot values as the slot step, so the state list gains a matching
			// entry. States match the bare identifier with no suffix, and the new state is created
			// with "Adversaries" as its third argument. Unlike the slot step, states is not
			// checked for null.
			if ((AddInvaderSlotLeftOfPosition != null) && (AddInvaderSlotIdentifier != null) && (AddInvaderSlotTitle != null))
			{
				bool foundMatchingIdentifier = false;
				// Walks a copy again, since inserts happen mid-loop; each matching state gets its
				// own new state right after it.
				var toEnumerate = states.ToList<State>();
				foreach (var state in toEnumerate)
				{
					if (state.Identifier == AddInvaderSlotLeftOfPosition)
					{
						foundMatchingIdentifier = true;
						int indexToInsertNewItem = states.IndexOf(state) + 1;
						var newState = StateFactory.CreateState(AddInvaderSlotIdentifier, AddInvaderSlotTitle, "Adversaries");
						states.Insert(indexToInsertNewItem, newState);
					}
				}
				if (! foundMatchingIdentifier)
				{
					Log.Error("AdversaryLevel.MakeSetupInvaderSlotsAdjustments could not find existing State with identifier " + AddInvaderSlotLeftOfPosition + " to insert the new slot.");
				}
			}
		}

		public virtual void MakeSetupFearPoolAdjustments( ref int fearRequiredForFearCard, int numberOfPlayers )
		{
			if (ExtraFearPerPlayer != null)
			{
				// Example: 4 fear per card plus 1 extra per player with 3 players becomes 7.
				fearRequiredForFearCard = fearRequiredForFearCard + (ExtraFearPerPlayer.Value * numberOfPlayers);
			}
		}

	}
}
