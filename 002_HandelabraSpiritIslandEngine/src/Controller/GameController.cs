/*
 * Builds and indexes one controller for each piece of the game model, exposes them through
 * properties, starts or resumes play, and creates game actions. The constructor builds controllers
 * in a fixed order, and that order matters. Card and piece controllers are found by walking
 * LocationControllers, whose cached map needs the island, deck, invader-slot, spirit, blight-card
 * and scenario controllers to exist already. StartGame runs as a coroutine through the
 * host-supplied StartCoroutine and ExhaustCoroutine delegates. It either enters the first state or
 * reruns the saved current state, finishing any blight cascade that was left halfway. The action
 * factories return null when there is nothing to do, so callers must check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller
{
	public partial class GameController
    {
		#region Private Fields

		//actions
		private List<GameAction> _unresolvedGameActions;
		//activation
		private List<Activation> _activations;
		/// <summary>
		/// Activations that are still resolving; while this list has any entry,
		/// IsReadyToEnterNextState is false.
		/// </summary>
		private List<Activation> _proceedingActivations;
		//player input
		private Dictionary<AskType, List<BaseController>> _askList;
		//Status Effect Controllers
		private Dictionary<StatusEffect, StatusEffectController> _statusEffectControllers;
		//StateControllers
		private Dictionary<State, StateController> _stateControllers;
		//LocationControllers
		private Dictionary<Location, LocationController> _locationControllers;
		/// <summary>
		/// Kept in the order of Game.InvaderCardSlots, because AdvanceInvaderCards moves each
		/// slot's top card to the slot at the next index.
		/// </summary>
		private List<LocationController> _invaderCardSlots;
		//Spirit Controllers
		private Dictionary<Spirit, SpiritController> _spiritControllers;
		//Power Controllers
		private Dictionary<Power, PowerController> _powerControllers;
		//Fear card controllers
		private List<FearCardController> _fearCardControllers;
		//Island Controllers
		private Dictionary<IslandBoard, IslandBoardController> _islandBoardControllers;
		//PieceControllers
		private Dictionary<Piece, PieceController> _pieceControllers;
		//CardControllers
		private Dictionary<Card, CardController> _cardControllers = new Dictionary<Card, CardController>();

		#endregion Private Fields

		#region Events

		/// <summary>
		/// Will/Did pairs are raised around each performed action; each pair has a should-notify
		/// delegate beside the handler.
		/// </summary>
		public GameControllerShouldNotifyActionEvent OnShouldNotifyWillPerformActionInvoker;
		public GameControllerActionEvent OnWillPerformActionInvoker;
		public GameControllerShouldNotifyActionEvent OnShouldNotifyDidPerformActionInvoker;
		public GameControllerActionEvent OnDidPerformActionInvoker;
		public GameControllerSuggestSaveEvent OnSuggestSaveInvoker;
		public GameControllerClearSaveEvent OnClearSaveInvoker;
		public GameControllerActivationEvent OnActivationInvoker;
		public GameControllerExclusiveActivationEvent OnExclusiveActivationInvoker;
		public GameControllerDeactivationEvent OnDeactivationInvoker;
		public GameControllerActivationsEnabledChangedEvent OnActivationsEnabledChangedInvoker;
		/// <summary>
		/// The host must assign both coroutine delegates before StartGame or
		/// CheckForResumingMidCascade run, since both are invoked without a null check.
		/// </summary>
		public GameControllerCoroutineRunner StartCoroutine;
		public GameControllerCoroutineExhauster ExhaustCoroutine;

		#endregion Events

		#region Constructors

		/// <summary>
		/// The order of the Create calls matters. CreateCardControllers and CreatePieceControllers
		/// enumerate LocationControllers, whose first read caches locations from the island,
		/// location, spirit, blight-card and scenario controllers, so all of those must be built
		/// before it.
		/// </summary>
		public GameController(Game game)
        {
			Game = game;

			_activations = new List<Activation>();
			_proceedingActivations = new List<Activation>();

			//set up the list of game actions
			_unresolvedGameActions = new List<GameAction>();

			//set up the list of triggers
			Triggers = new List<ITrigger>();

			//build _askList, one key for each ask type
			_askList = new Dictionary<AskType, List<BaseController>>();
			// Start-of-game coroutines, handed through AddOrExecuteStartOfGameCoroutine when a
			// game resumes.
			_startOfGameCouroutines = new List<IEnumerator>();
			// On by default, so SuggestSaveNow forwards every suggestion rather than only the
			// first one in each state.
			AllowIntraStateSaving = true;

			// Every AskType value gets its own empty list up front, so a lookup by any ask type
			// finds a list.
			foreach (AskType askType in Enum.GetValues(typeof(AskType)))
				_askList.Add(askType, new List<BaseController>());

			// Scenario and adversary go first; they register in _cardControllers, which is created
			// at its declaration, so it exists before CreateCardControllers adds location cards.
			CreateScenarioController();
			CreateAdversaryController();
			CreateStateControllers();
			CreateIslandController();
			CreateLocationControllers();
			CreateSpiritControllers();
			CreateCardControllers();
			CreatePieceControllers();
			CreateStatusEffectControllers();
		}

		private void CreateStateControllers()
		{
			// Dictionary.Add below throws if two state controllers report the same State.
			IEnumerable<StateController> stateControllers = StateControllerFactory.CreateStateControllers(this, Game.States);

			_stateControllers = new Dictionary<State, StateController>();
			foreach(StateController stateController in stateControllers)
			{
				_stateControllers.Add(stateController.State, stateController);
			}
		}

		private void CreateIslandController()
		{
			// Must come before CreateLocationControllers' consumers, since LocationControllers
			// reads the island's land controllers.
			IslandController = IslandControllerFactory.CreateIslandController(this, Game.Island);
		}

		private void CreateBlightCardController()
		{
			BlightCardController = CardControllerFactory.CreateCardController(this, Game.BlightCard) as BlightCardController;
		}

		/// <summary>
		/// Creates the fixed decks and discards, then one controller per invader card slot.
		/// </summary>
		private void CreateLocationControllers()
		{
			MajorPowerDeck = LocationControllerFactory.CreateLocationController(this, Game.MajorPowerDeck);
			MajorPowerDiscard = LocationControllerFactory.CreateLocationController(this, Game.MajorPowerDiscard);
			MinorPowerDeck = LocationControllerFactory.CreateLocationController(this, Game.MinorPowerDeck);
			MinorPowerDiscard = LocationControllerFactory.CreateLocationController(this, Game.MinorPowerDiscard);
			FearDeck = LocationControllerFactory.CreateLocationController(this, Game.FearDeck);
			FearEarned = LocationControllerFactory.CreateLocationController(this, Game.FearEarned);
			FearDiscard = LocationControllerFactory.CreateLocationController(this, Game.FearDiscard);

			_invaderCardSlots = new List<LocationController>();
			foreach (Location location in Game.InvaderCardSlots)
			{
				LocationController controller = LocationControllerFactory.CreateLocationController(this, location);
				_invaderCardSlots.Add(controller);
				// Each slot is also stored in a named property by type. If two slots share a type,
				// the later one wins the property; slots of other types appear only in the list.
				if (controller.LocationType == LocationType.Explore)
				{
					ExploreSlot = controller;
				}
				else if (controller.LocationType == LocationType.Build)
				{
					BuildSlot = controller;
				}
				else if (controller.LocationType == LocationType.Ravage)
				{
					RavageSlot = controller;
				}
				else if (controller.LocationType == LocationType.Discard)
				{
					DiscardSlot = controller;
				}
			}

			// OutOfGame is created last but is still in place before LocationControllers is first
			// read.
			OutOfGame = LocationControllerFactory.CreateLocationController(this, Game.OutOfGame);
		}

		/// <summary>
		/// Only pieces sitting in some location at construction get controllers here; blight
		/// created later is registered through CreateBlightPieceControllers. A piece found in two
		/// locations would make Add throw.
		/// </summary>
		private void CreatePieceControllers()
		{
			_pieceControllers = new Dictionary<Piece, PieceController>();
			foreach(LocationController locationController in LocationControllers)
			{
				foreach(Piece piece in locationController.Location.Pieces)
				{
					PieceController pieceController = PieceControllerFactory.CreatePieceController(this, piece);
					_pieceControllers.Add(piece, pieceController);
				}
			}
		}

		private void CreateSpiritControllers()
		{
			// A null controller is logged and skipped, so it is absent from SpiritControllers and
			// NumberOfSpirits.
			IEnumerable<SpiritController> spiritControllers = SpiritControllerFactory.CreateSpiritControllers(this, Game.Spirits);
			_spiritControllers = new Dictionary<Spirit, SpiritController>();
			foreach (SpiritController spiritController in spiritControllers)
			{
				if (spiritController != null)
				{
					_spiritControllers.Add(spiritController.Spirit, spiritController);
				}
				else
				{
					Log.Error("CreateSpiritControllers had a null Spirit!");
				}
			}
		}

		private void CreateCardControllers()
		{
			// The blight card uses the indexer, not Add, so it overwrites rather than throws if
			// already present. Setting BlightCardController here is also what lets the first read
			// of LocationControllers below include the blight location.
			BlightCardController = CardControllerFactory.CreateCardController(this, Game.BlightCard) as BlightCardController;
			_cardControllers[Game.BlightCard] = BlightCardController;

			foreach (LocationController locationController in LocationControllers)
			{
				foreach (Card card in locationController.Location.Cards)
				{
					CardController cardController = CardControllerFactory.CreateCardController(this, card);
					// Add throws on a card that is already registered, such as one also held by
					// the scenario or adversary entry.
					_cardControllers.Add(card, cardController);
				}
			}

			// The terror level card gets a controller here only when it wasn't found in any
			// location above.
			if (!_cardControllers.ContainsKey(Game.TerrorLevelCard))
			{
				TerrorLevelCardController terrorLevelCardController = CardControllerFactory.CreateCardController(this, Game.TerrorLevelCard) as TerrorLevelCardController;
				_cardControllers.Add(Game.TerrorLevelCard, terrorLevelCardController);
			}
		}

		private void CreateStatusEffectControllers()
		{
			_statusEffectControllers = new Dictionary<StatusEffect, StatusEffectController>();
			foreach(StatusEffect statusEffect in Game.StatusEffects)
			{
				// Add throws if Game.StatusEffects holds the same effect twice.
				StatusEffectController statusEffectController = StatusEffectControllerFactory.CreateStatusEffectController(this, statusEffect);
				_statusEffectControllers.Add(statusEffect, statusEffectController);
			}
		}

		/// <summary>
		/// Creates new blight pieces through PieceFactory and registers each new controller in
		/// _pieceControllers, so PieceControllers and DamageTargets see them. Returns only the
		/// newly made controllers.
		/// </summary>
		public IEnumerable<PieceController> CreateBlightPieceControllers(int amount)
		{
			List<PieceController> blightPiceControllers = new List<PieceController>();
			IEnumerable<BlightPiece> blightPieces = PieceFactory.CreateBlightPieces(Game, amount);
			foreach (BlightPiece blightPiece in blightPieces)
			{
				BlightPieceController blightPieceController = PieceControllerFactory.CreateBlightPieceController(this, blightPiece);
				_pieceControllers.Add(blightPiece, blightPieceController);
				blightPiceControllers.Add(blightPieceController);
			}
			return blightPiceControllers;
		}

		public void CreateScenarioController()
		{
			if (Game.Scenario != null)
			{
				// The indexer is used, so calling this again replaces the earlier scenario entry
				// instead of throwing.
				ScenarioController = GameModifierControllerFactory.CreateScenarioController(this, Game.Scenario);
				_cardControllers[Game.Scenario] = ScenarioController;
			}
		}

		public void CreateAdversaryController()
		{
			if (Game.Adversary != null)
			{
				// As with the scenario, a repeat call replaces the adversary entry; nothing
				// happens when Game.Adversary is null.
				AdversaryController = GameModifierControllerFactory.CreateAdversaryController(this, Game.Adversary);
				_cardControllers[Game.Adversary] = AdversaryController;
			}
		}

		#endregion Constructors

		#region Key controller and model properties

		public Game Game { get; private set; }

        public int TurnIndex
        {
            get
            {
                return Game.TurnIndex;
            }
        }

        public int StateIndex
        {
            get
            {
                return Game.StateIndex;
            }
        }

		public bool HasGameStarted { get; private set; }

        /// <summary>
        /// The game counts as over as soon as Game.EndingResult has a value;
        /// CanDoActionsAndActivations is simply the negation.
        /// </summary>
        public bool IsGameOver
        {
            get
            {
				return EndingResult != null;
            }
        }

        #endregion

        #region Action, Activation and Input properties

        public IEnumerable<GameAction> UnresolvedGameActions
        {
            get
            {
                return _unresolvedGameActions;
            }
        }

        public bool CanDoActionsAndActivations
        {
            get
            {
				return !IsGameOver;
            }
        }

        #endregion

        #region Status Effects

        public IEnumerable<StatusEffectController> StatusEffectControllers
		{
			get
			{
				return _statusEffectControllers.Values;
			}
		}

		/// <summary>
		/// Add throws if a controller for the same StatusEffect is already registered; Remove below
		/// silently ignores one that isn't.
		/// </summary>
		public void AddStatusEffectController(StatusEffectController statusEffectController)
		{
			_statusEffectControllers.Add(statusEffectController.StatusEffect, statusEffectController);
		}

		public void RemoveStatusEffectController(StatusEffectController statusEffectController)
		{
			_statusEffectControllers.Remove(statusEffectController.StatusEffect);
		}

		#endregion

		/// <summary>
		/// Builds a new list on each read: island pieces first, then the lands. Callers shouldn't
		/// rely on keeping it current.
		/// </summary>
		public IEnumerable<DamageTargetController> DamageTargets
		{
			get
			{
				List<DamageTargetController> dtc = new List<DamageTargetController>();
				dtc.AddRange( IslandPieceControllers );
				dtc.AddRange( this.IslandController.LandControllers );
				return dtc;
			}
		}

		#region Game Status

		public int TerrorLevel
        {
            get
            {
                return Game.TerrorLevel;
            }
        }

        public int FearGenerated
        {
            get
            {
                return Game.FearGenerated;
            }
		}

		public EndingResult? EndingResult
        {
            get
            {
				return Game.EndingResult;
            }
        }

		public Journal Journal
		{
			get
			{
				return Game.Journal;
			}
		}

		#endregion

		#region Game Modifier Properties

		public AdversaryController AdversaryController { get; private set; }

		public ScenarioController ScenarioController { get; private set; }

		#endregion Game Modifier Properties

		#region Debug Flags

		public bool DebugDoNotAllowGameOver { get; set; }

		#endregion

		#region Difficulty/Options

		public bool IsSoloMode
		{
			get
			{
				// Counts registered spirit controllers, so a spirit skipped as null during
				// construction doesn't count toward solo mode.
				return NumberOfSpirits == 1;
			}
		}

		public IEnumerable<PracticeModeType> PracticeModeTypes
		{
			get
			{
				return Game.PracticeModeTypes;
			}
		}

		public bool UsingReducedDifficulty
		{
			get
			{
				return Game.UsingReducedDifficulty;
			}
		}

		#endregion

		#region Startup

		public bool HasSetupCompleted
		{
			get
			{
				// Setup counts as done once any GameSetupJournalEntry exists; each read scans the
				// journal.
				return Journal.FindJournalEntries<GameSetupJournalEntry>(je => true).Any();
			}
		}

		public bool IsContinuingMidCoroutine { get; private set; }

		public bool HasStartGameCompleted {	get; private set; }

		private List<IEnumerator> _startOfGameCouroutines { get; set; }

		/// <summary>
		/// Only the first call does startup work, which HasGameStarted guards; every call,
		/// including later ones, ends by activating a StartOfGameActivation. A new game with no
		/// current state controller enters the next state. A loaded game runs StartGame on status
		/// effects that ask for it, then finishes a pending cascade, then reruns the current state.
		/// </summary>
		public IEnumerator StartGame(bool continuingGame, bool forceRebuildAdjacencyMatrix = false)
		{
			if (!HasGameStarted)
			{
				HasStartGameCompleted = false;
				// Marks that the load landed inside a power state, so the rerun state can tell it
				// is resuming mid-coroutine.
				if (continuingGame && StateController != null && StateController.IsPowerState)
				{
					IsContinuingMidCoroutine = true;
				}

				if (forceRebuildAdjacencyMatrix)
				{
					// Rebuilds the island adjacency only on request, passing null for both
					// arguments.
					IslandController.Island.BuildAdjacencyMatrix(null, null);
				}

				// A loaded game counts as already saved this state. With AllowIntraStateSaving
				// off, this makes SuggestSaveNow skip the save it would otherwise repeat.
				HasSavedThisState = continuingGame;
				HasGameStarted = true;

				IEnumerator coroutine = null;
				// No controller for Game.State means there is no current state to resume, so play
				// begins with EnterNextState.
				if (StateController == null)
				{
					coroutine = EnterNextState();
					ExhaustCoroutine(coroutine);
					yield return StartCoroutine(coroutine);
				}
				else
				{
					foreach (StatusEffectController statusEffectController in StatusEffectControllers.Where(s => s.PerformStartGame))
					{
						coroutine = statusEffectController.StartGame();
						ExhaustCoroutine(coroutine);
						yield return StartCoroutine(coroutine);
					}

					coroutine = AddOrExecuteStartOfGameCoroutine(CheckForResumingMidCascade());
					ExhaustCoroutine(coroutine);
					yield return StartCoroutine(coroutine);

					coroutine = AddOrExecuteStartOfGameCoroutine(RunCurrentState(continuingGame));
					ExhaustCoroutine(coroutine);
					yield return StartCoroutine(coroutine);

					// Run after the resumed state so activations reflect the restored situation;
					// null is passed as the triggering source.
					CheckForActivationEnabledChanges(null);
				}
			}

			Activate(null, new StartOfGameActivation(this, (BaseController)null, null, false, false, true, false, false).ToEnumerable<Activation>());
		}

		/// <summary>
		/// Counts this state's blight journal entries. If more were marked WillCascade than
		/// IsFromCascade, a cascade was recorded but never carried out. For example, 2 will-cascade
		/// and 1 from-cascade entries mean one cascade is owed, so it resumes from the land of the
		/// last will-cascade entry, with its recorded source when there is one. Only one cascade is
		/// rerun, however large the gap.
		/// </summary>
		private IEnumerator CheckForResumingMidCascade()
		{
			IEnumerable<AddBlightJournalEntry> addBlightEntries = Journal.FindJournalEntriesThisState<AddBlightJournalEntry>(abje => true);
			IEnumerable<AddBlightJournalEntry> willCascadeEntries = addBlightEntries.Where(abje => abje.WillCascade);
			IEnumerable<AddBlightJournalEntry> fromCascadeEntries = addBlightEntries.Where(abje => abje.IsFromCascade);

			if (willCascadeEntries.Count() > fromCascadeEntries.Count())
			{
				AddBlightJournalEntry lastCascadeEntry = willCascadeEntries.Last();
				LandController landController = FindLandController(lastCascadeEntry.LandDestination);
				BaseController source = null;
				if (lastCascadeEntry.Source != null)
				{
					source = FindBaseController(lastCascadeEntry.Source);
				}

				IEnumerator coroutine = CascadeBlight(source, landController);
				ExhaustCoroutine(coroutine);
				yield return StartCoroutine(coroutine);
			}
		}

		#endregion Startup

		#region Quicksave

		//By default, Quicksaving should happen after every player decision, and the number of undos should be unlimited.
		//Test scripts might set AllowIntraStateSaving = false, and then any Suggest calls during the turn would be ignored.
		//This will stand in for the game engine correctly calling SuggestSaveNow at the start of a player turn step.
		public bool AllowIntraStateSaving { get; set; }

		//HasSavedThisState will always be true if Game loaded a save file from intrastate save, false otherwise
		//And will always be false if the client does not allow intrastate saves
		public bool HasSavedThisState { get; set; } 

		//Call this method to save at the beginning of a player ability step
		//It will usually get ignored if we are in the middle of a State
		public void SuggestSaveNow()
		{
			// Fires when intra-state saving is allowed. Otherwise it fires only for the first
			// suggestion in the state. Each subscriber is invoked in turn from the invocation
			// list, and the flag is then set even if there were no subscribers.
			if (AllowIntraStateSaving || !HasSavedThisState)
			{
				if (OnSuggestSaveInvoker != null)
				{
					foreach (Delegate d in OnSuggestSaveInvoker.GetInvocationList())
					{
						GameControllerSuggestSaveEvent evt = (GameControllerSuggestSaveEvent)d;
						evt();
					}
				}
				HasSavedThisState = true;
			}
		}

		//Call this method at the State transition before SavingEachState is activated
		//We don't need to clear states if the user has already opted out of UndoSaving
		public void SuggestClearSaves()
		{
			// Skipped under the UnlimitedUndo practice mode, so earlier saves stay available to
			// undo.
			if (OnClearSaveInvoker != null && !PracticeModeTypes.Contains(PracticeModeType.UnlimitedUndo))
			{
				foreach (Delegate d in OnClearSaveInvoker.GetInvocationList())
				{
					GameControllerClearSaveEvent evt = (GameControllerClearSaveEvent)d;
					evt();
				}
			}
		}

		#endregion Quicksave

		#region State Properties

		public StateController StateController
		{
			get
			{
				// Looked up again on every read from Game.State, so it follows state changes
				// without caching.
				return FindStateController(Game.State);
			}
        }

        public Dictionary<State, StateController> StateControllers
        {
            get
            {
                return _stateControllers;
            }
        }

        public StateController FirstStateController
        {
            get
            {
                // The PlayerSetup state is treated as the first state.
                return FindStateController(StateType.PlayerSetup);
            }
        }

        public bool IsReadyToEnterNextState
        {
            get
            {
                // Every condition must hold. Non-persistent activations that are enabled or ready
                // to proceed block the move; persistent ones never do. A current state controller
                // may veto; with none, the state check passes.
                bool gameNotOver = !IsGameOver;
                bool actionsResolved = !_unresolvedGameActions.Any();
                bool noOptionalStateActivationsPossible = !Activations.Any(a => (a.IsEnabled || a.IsReadyToProceed()) && !a.IsPersistent);
                bool notCurrentlyResolvingActivations = !_proceedingActivations.Any();
                bool stateAllowsNextState = StateController != null ? StateController.IsAllowedToEnterNextState() : true;

                bool isReadyToEnter = gameNotOver && DidRunCurrentState && actionsResolved && noOptionalStateActivationsPossible && notCurrentlyResolvingActivations &&stateAllowsNextState;
                    
                return isReadyToEnter;
            }
        }

        public bool DidRunCurrentState { get; private set; }

        #endregion

        #region Location Properties

        /// <summary>
        /// Built once on first read and never rebuilt, so later changes to slots, spirits or the
        /// scenario aren't reflected. Add throws on any location that appears twice, for example a
        /// land also used as a named deck.
        /// </summary>
        public IEnumerable<LocationController> LocationControllers
		{
			get
			{
				if (_locationControllers == null)
				{
					_locationControllers = new Dictionary<Location, LocationController>();
					foreach(LandController landController in IslandController.LandControllers)
					{
						_locationControllers.Add(landController.Land, landController);
					}

					_locationControllers.Add(MajorPowerDeck.Location, MajorPowerDeck);
					_locationControllers.Add(MajorPowerDiscard.Location, MajorPowerDiscard);
					_locationControllers.Add(MinorPowerDeck.Location, MinorPowerDeck);
					_locationControllers.Add(MinorPowerDiscard.Location, MinorPowerDiscard);

					_locationControllers.Add(FearDeck.Location, FearDeck);
					_locationControllers.Add(FearEarned.Location, FearEarned);
					_locationControllers.Add(FearDiscard.Location, FearDiscard);

					foreach(LocationController invaderCardSlot in InvaderCardSlots)
					{
						_locationControllers.Add(invaderCardSlot.Location, invaderCardSlot);
					}

					foreach (SpiritController spiritController in SpiritControllers)
					{
						// Each spirit contributes its play area, deck, discard, hand, progression
						// deck, out-of-game pile, reveal location and every presence-track node.
						_locationControllers.Add(spiritController.Spirit.PlayArea, spiritController.PlayArea);
						_locationControllers.Add(spiritController.Spirit.Deck, spiritController.Deck);
						_locationControllers.Add(spiritController.Spirit.Discard, spiritController.Discard);
						_locationControllers.Add(spiritController.Spirit.Hand, spiritController.Hand);
						_locationControllers.Add(spiritController.Spirit.PowerProgressionDeck, spiritController.PowerProgressionDeck);
						_locationControllers.Add(spiritController.Spirit.OutOfGame, spiritController.OutOfGame);
						_locationControllers.Add(spiritController.Spirit.RevealLocation, spiritController.RevealLocation);
						foreach (PresenceTrackNodeController presenceTrackNodeController in spiritController.PresenceTrackNodeControllers)
						{
							_locationControllers.Add(presenceTrackNodeController.PresenceTrackNode, presenceTrackNodeController);
						}
					}

					_locationControllers.Add(BlightCardController.BlightCard.BlightLocation, BlightCardController.BlightLocation);

					_locationControllers.Add(OutOfGame.Location, OutOfGame);

					if (ScenarioController != null)
					{
						_locationControllers.Add(ScenarioController.ScenarioLocation.Location, ScenarioController.ScenarioLocation);
					}
				}

				return _locationControllers.Values;
			}
		}

        public LocationController MajorPowerDeck { get; private set; }

        public LocationController MajorPowerDiscard { get; private set; }

        public LocationController MinorPowerDeck { get; private set; }

        public LocationController MinorPowerDiscard { get; private set; }

        public LocationController FearDeck { get; private set; }

        public LocationController FearEarned { get; private set; }

        public LocationController FearDiscard { get; private set; }

        public List<LocationController> InvaderCardSlots
        {
            get
            {
                return _invaderCardSlots;
            }
        }

        public LocationController ExploreSlot { get; private set; }

        public LocationController BuildSlot { get; private set; }

        public LocationController RavageSlot { get; private set; }

        public LocationController DiscardSlot { get; private set; }

        public LocationController OutOfGame { get; private set; }

        #endregion

        #region Action, Activation and Input related Collections

        public IEnumerable<Activation> Activations
		{
			get
			{
				return _activations;
			}
		}

        #endregion Action, Activation and Input related Collections

        #region Spirit Properties

        public IEnumerable<SpiritController> SpiritControllers
        {
            get
            {
                return _spiritControllers.Values;
            }
        }

        #endregion

        #region Power Properties

        /// <summary>
        /// Cached on first read from power cards among the card controllers plus every spirit's
        /// innate powers. Add throws if two entries share a Power; powers added later are not
        /// picked up.
        /// </summary>
        public IEnumerable<PowerController> PowerControllers
		{
			get
			{
				if (_powerControllers == null)
				{
					_powerControllers = new Dictionary<Power, PowerController>();
					foreach (PowerController powerController in CardControllers.Where(cc => cc.IsPowerCard).Select(cc => cc.ToPowerCard().PowerController).Cast<PowerController>())
					{
						_powerControllers.Add(powerController.Power, powerController);
					}
					foreach (PowerController powerController in SpiritControllers.SelectMany(s => s.InnatePowerControllers))
					{
						_powerControllers.Add(powerController.Power, powerController);
					}
				}

				return _powerControllers.Values;
			}
		}

		#endregion

		#region Fear Card Properties

		/// <summary>
		/// A snapshot on first read of the fear deck, earned pile and discard, in that order. Cards
		/// moving between them afterward don't change the list, but cards arriving from elsewhere
		/// are missed.
		/// </summary>
		public IEnumerable<FearCardController> FearCardControllers
		{
			get
			{
				if (_fearCardControllers == null)
				{
					_fearCardControllers = new List<FearCardController>();
					_fearCardControllers.AddRange(FearDeck.FearCardControllers);
					_fearCardControllers.AddRange(FearEarned.FearCardControllers);
					_fearCardControllers.AddRange(FearDiscard.FearCardControllers);
				}

				return _fearCardControllers;
			}
		}

		#endregion

		#region Player Count Properties

		public int NumberOfSpirits
		{
			get
			{
				return SpiritControllers.Count();
			}
		}

		#endregion

		#region Island Controller Properties

		public IslandController IslandController { get; private set; }

		public Dictionary<IslandBoard, IslandBoardController> IslandBoardControllers
		{
			get
			{
				// Cached on first read from the island controller, keyed by board.
				if (_islandBoardControllers == null)
				{
					_islandBoardControllers = new Dictionary<IslandBoard, IslandBoardController>();

					foreach (IslandBoardController c in IslandController.IslandBoardControllers)
					{
						_islandBoardControllers.Add(c.IslandBoard, c);
					}
				}
				return _islandBoardControllers;
			}
		}

		#endregion

		#region Piece Controller Properties

		public IEnumerable<PieceController> PieceControllers
		{
			get
			{
				return _pieceControllers.Values;
			}
		}

		public IEnumerable<IslandPieceController> IslandPieceControllers
		{
			get
			{
				// Filters on IsIslandPiece before casting, so the cast should only meet island
				// pieces.
				return PieceControllers.Where(p => p.IsIslandPiece).Cast<IslandPieceController>();
			}
		}

		#endregion

		#region Card Controller Properties

		public IEnumerable<CardController> CardControllers
		{
			get
			{
				return _cardControllers.Values;
			}
		}

		public BlightCardController BlightCardController { get; private set; }

		public TerrorLevelCardController TerrorLevelCardController
		{
			get
			{
				// Looked up by the model card on each read; the as-cast yields null if the
				// registered controller is another type.
				return FindCardController(Game.TerrorLevelCard) as TerrorLevelCardController;
			}
		}
		#endregion

		#region Triggers Properties

		public List<ITrigger> Triggers { get; private set; }

		#endregion

		#region Game Actions

		public ResolveBlightCardEffectAction ResolveBlightCardEffect(BaseController source)
		{
			return new ResolveBlightCardEffectAction(this, source, BlightCardController);
		}

		public GameOverAction GameOver(BaseController source, EndingResult endingResult)
		{
			// With the debug flag set this returns null instead of an action, so callers must
			// handle null.
			if (!DebugDoNotAllowGameOver)
			{
				return new GameOverAction(this, source, endingResult);
			}
			return null;
		}

		public RemoveBlightAction RemoveBlight(BaseController source, LandController landToRemoveBlightFrom, int amountOfBlightToRemove = 1)
		{
			// Take caps at what is present; asking to remove 3 blight from a land holding 1 yields
			// a single piece.
			IEnumerable<BlightPieceController> blightToRemove = landToRemoveBlightFrom.BlightPieceControllersInPlay.Take(amountOfBlightToRemove);
			return new RemoveBlightAction(this, source, landToRemoveBlightFrom, blightToRemove);
		}

		public RemoveInvaderCardSlotAction RemoveInvaderCardSlot(BaseController source, LocationController invaderSlotToRemove)
		{
			return new RemoveInvaderCardSlotAction(this, source, invaderSlotToRemove);
		}

		public ResolveFearCardAction ResolveFearCard(BaseController source, FearCardController fearCard)
		{
			return new ResolveFearCardAction(this, source, fearCard);
		}

		public FlipCardStackAction FlipStack(BaseController source, LocationController stackToFlip)
		{
			return new FlipCardStackAction(this, source, stackToFlip);
		}

		public TimePassesAction TimePasses(BaseController source)
		{
			return new TimePassesAction(this, source);
		}

		/// <summary>
		/// Visits slots 0 to Count-2, moving each top card to the next slot; the last slot's card
		/// is never moved. With four slots, indices 0, 1 and 2 are checked. Empty slots are
		/// skipped.
		/// </summary>
		public AdvanceInvaderCardsAction AdvanceInvaderCards(BaseController source)
		{
			List<InvaderCardController> cardsToAdvance = new List<InvaderCardController>();
			Dictionary<CardController, LocationController> destinations = new Dictionary<CardController, LocationController>();
			for (int slotIndex = 0; slotIndex < InvaderCardSlots.Count() - 1; slotIndex++)
			{
				CardController topCard = InvaderCardSlots.ElementAt(slotIndex).TopCard;
				if (topCard != null)
				{
					InvaderCardController invaderCard = topCard.ToInvaderCard();
					cardsToAdvance.Add(invaderCard);
					LocationController nextSlot = InvaderCardSlots.ElementAt(slotIndex + 1);
					destinations.Add(invaderCard, nextSlot);
				}
			}
			// After the reverse, the list starts with the card from the highest slot index, for
			// example index 2 before 1 before 0.
			cardsToAdvance.Reverse();
			return new AdvanceInvaderCardsAction(this, source, cardsToAdvance, destinations);
		}

		public PlayPowerCardAction PlayPowerCard(BaseController source, SpiritController spirit, PowerCardController powerCard)
		{
			return new PlayPowerCardAction(this, source, spirit, powerCard);
		}

		public UnplayPowerCardAction UnplayPowerCard(BaseController source, SpiritController spirit, PowerCardController powerCard)
		{
			return new UnplayPowerCardAction(this, source, spirit, powerCard);
		}

		public RevealCardsAction RevealCards(BaseController source, SpiritController spirit, IEnumerable<CardController> cards)
		{
			Dictionary<CardController, LocationController> destinations = new Dictionary<CardController, LocationController>();
			foreach (CardController card in cards)
			{
				// Compared by reference. Cards already at the spirit's reveal location get no
				// destination, but the full card list still goes to the action.
				if ((object)card.OwnerLocationController != (object)spirit.RevealLocation)
				{
					destinations.Add(card, spirit.RevealLocation);
				}
			}

			// Returns null when every card is already revealed, so callers must handle null.
			if (destinations.Keys.Any())
			{
				return new RevealCardsAction(this, source, spirit, cards, destinations);
			}
			return null;
		}

		public GainEnergyAction GainEnergy(BaseController source, SpiritController spiritToGainEnergy, int amountOfEnergy, bool isGrowthIcon = false, bool isFromPresenceTrack = false)
		{
			// Zero or negative energy yields null instead of an action.
			if (amountOfEnergy > 0)
			{
				return new GainEnergyAction(this, source, spiritToGainEnergy, amountOfEnergy, isFromPresenceTrack);
			}
			return null;
		}

		public PayEnergyAction PayEnergy(BaseController source, SpiritController spirit, int amountOfEnergy)
		{
			// Zero or negative amounts yield null, so no payment action is created.
			if (amountOfEnergy > 0)
			{
				return new PayEnergyAction(this, source, spirit, amountOfEnergy);
			}
			return null;
		}

		public AdjustCardPlaysAction AdjustCardPlays(BaseController source, SpiritController spiritMakingAdjustment, int adjustment, bool isGrowthIcon = false)
		{
			// Negative adjustments are allowed and produce an action; only zero yields null.
			if (adjustment != 0)
			{
				return new AdjustCardPlaysAction(this, source, spiritMakingAdjustment, adjustment);
			}
			return null;
		}

		public GainElementsAction GainElements(BaseController source, SpiritController spirit, IEnumerable<ElementType> elementTypes)
		{
			// A null or empty element list yields null.
			if (elementTypes != null && elementTypes.Any())
			{
				return new GainElementsAction(this, source, spirit, elementTypes);
			}
			return null;
		}

		public LoseElementsAction LoseElements(BaseController source, SpiritController spirit, IEnumerable<ElementType> elementTypes)
		{
			if (elementTypes != null && elementTypes.Any())
			{
				return new LoseElementsAction(this, source, spirit, elementTypes);
			}
			return null;
		}

		/// <summary>
		/// Expands counts into a flat list; for example {Fire: 2, Water: 1} gives Fire, Fire,
		/// Water. Zero or negative counts add nothing, and if nothing is added the result is null.
		/// </summary>
		public LoseElementsAction LoseElements(BaseController source, SpiritController spirit, Dictionary<ElementType, int> elements)
		{
			List<ElementType> elementTypes = new List<ElementType>();
			foreach (KeyValuePair<ElementType, int> element in elements)
			{
				for (int i = 0; i < element.Value; i++)
				{
					elementTypes.Add(element.Key);
				}
			}

			if (elementTypes.Any())
			{
				return new LoseElementsAction(this, source, spirit, elementTypes);
			}
			return null;
		}

		#endregion Game Actions
	}
}
