namespace Handelabra.SpiritIsland.Engine.Model
{
    using Handelabra.SpiritIsland.Engine.Model.Definitions;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    [Serializable]
    public class Game : BaseModel
    {
        /// <summary>
        /// The current version of this game model. If you alter the model in a way that breaks backwards compatibility with older models, increment this number.
        /// </summary>
        public static int CurrentModelVersion = 1;

        //the random number generator - either one we were given, or one seeded for us
        public Random RNG { get; private set; }

        //provide a reference to the inital random number generator, in case we want to see what order things were going to look like before reducing difficulty
        public Random InitialRNG { get; private set; }

        //the seed used to create the random number generator
        public int? RandomSeed { get; private set; }

        //a zero-based counter for turns - 0 for first turn, and increases for every turn (does not reset for individual spirits)
        public int TurnIndex { get; private set; }

        //counter for states - increases every time a new state is made
        public int StateIndex { get; private set; }

        /// <summary>
        /// The island used in this game.
        /// </summary>
        public Island Island { get; private set; }

        /// <summary>
        /// All of the spirits in this game of Spirit Island.
        /// </summary>
        public IEnumerable<Spirit> Spirits { get { return _spirits; } }
        private List<Spirit> _spirits;

        /// <summary>
        /// Blight Card 
        /// </summary>
        public BlightCard BlightCard { get; private set; }

        /// <summary>
        /// All of the states that can be progressed through on a spirit's turn.
        /// </summary>
        public IEnumerable<State> States { get { return _states; } }
        private List<State> _states;

        /// <summary>
        /// The current state.
        /// </summary>
        public State State { get; private set; }

        /// <summary>
        /// Where the major power cards are stored.
        /// </summary>
        public Location MajorPowerDeck { get; private set; }

        /// <summary>
        /// Where the major power cards are discarded.
        /// </summary>
        public Location MajorPowerDiscard { get; private set; }

        /// <summary>
        /// Where the minor power cards are stored.
        /// </summary>
        public Location MinorPowerDeck { get; private set; }

        /// <summary>
        /// Where the discarded minor power cards are discarded.
        /// </summary>
        public Location MinorPowerDiscard { get; private set; }

        /// <summary>
        /// How much Fear has been generated in the game
        /// </summary>
        public int FearGenerated { get; set; }

        /// <summary>
        /// How much fear is required to draw a Fear Card and advance Terror Level
        /// </summary>
        public int FearRequiredForFearCard { get; private set; }

        /// <summary>
        /// Deck of fear cards to be earned by Spirits during the game
        /// </summary>
        public Location FearDeck { get; private set; }

        /// <summary>
        /// Fear Cards that have been earned
        /// </summary>
        public Location FearEarned { get; private set; }

        /// <summary>
        /// Fear Card Discard pile for used Fear Cards
        /// </summary>
        public Location FearDiscard { get; private set; }

        /// <summary>
        /// The Invader Card Slots - Explore, Build, Ravage, Discard
        /// </summary>
        public IEnumerable<Location> InvaderCardSlots { get { return _invaderCardSlots; } }
        private List<Location> _invaderCardSlots;

        /// <summary>
        /// The Explore Card Slot
        /// </summary>
        public Location ExploreSlot { get; private set; }

        /// <summary>
        /// The Build Card Slot
        /// </summary>
        public Location BuildSlot { get; private set; }

        /// <summary>
        /// The Rvage Card Slot
        /// </summary>
        public Location RavageSlot { get; private set; }

        /// <summary>
        /// The Invader Discard Card Location.
        /// </summary>
        public Location DiscardSlot { get; private set; }

        /// <summary>
        /// Where pieces are removed from the game - like the Toxic Blight Card
        /// </summary>
        public Location OutOfGame { get; private set; }

        /// <summary>
        /// All of the pieces in this game model.
        /// </summary>
        public IEnumerable<Piece> Pieces { get { return _pieces; } }
        private List<Piece> _pieces;

        /// <summary>
        /// Holds a list of all of the game modfiers included in the game.
        /// </summary>
        [NonSerialized]
        private List<GameModifier> _gameModifiers;

        public IEnumerable<GameModifier> GameModifiers
        {
            get
            {
                // The list is not serialized, so it is rebuilt lazily after loading. It is then
                // cached and does not see any later change to Scenario or Adversary.
                if (_gameModifiers == null)
                {
                    _gameModifiers = new List<GameModifier>();

                    if (Scenario != null)
                    {
                        _gameModifiers.Add(Scenario);
                    }
                    if (Adversary != null)
                    {
                        _gameModifiers.Add(Adversary);
                    }
                }

                return _gameModifiers;
            }
        } 

        /// <summary>
        /// Number of spirits in this game.
        /// </summary>
        public int NumberOfSpirits => Spirits.Count();

        /// <summary>
        /// The Terror Level Card for the game
        /// </summary>
        public TerrorLevelCard TerrorLevelCard { get; private set; }

        /// <summary>
        /// The Terror Level for the game
        /// </summary>
        public int TerrorLevel => TerrorLevelCard.TerrorLevel;

        /// <summary>
        /// Saved model version to allow backwards compatibility for saved games.
        /// </summary>
        public int SavedModelVersion { get; private set; }

        /// <summary>
        /// Override the game model to go to a specific state on the next state progression.
        /// </summary>
        public State OverrideNextState { get; private set; }

        /// <summary>
        /// The status effects of this game.
        /// </summary>
        public IEnumerable<StatusEffect> StatusEffects { get { return _statusEffects; } }
        private List<StatusEffect> _statusEffects;

        /// <summary>
        /// The results of the game when the game is over.
        /// </summary>
        public EndingResult? EndingResult { get; private set; }

        /// <summary>
        /// The journal records significant events in the game, such as spirit activation, power card usage, invader card resolution, etc.
        /// </summary>
        public Journal Journal { get; private set; }

        /// <summary>
        /// The adversary for a game. If <see cref="Adversary"/> is null, then no adversary will be engaged during this game.
        /// </summary>
        public Adversary Adversary { get; private set; }

        /// <summary>
        /// The scenario for a game. If the <see cref="Scenario"/> is null, then no scenario will be engaged during this game.
        /// </summary>
        public Scenario Scenario { get; private set; }

        private List<PracticeModeType> _practiceModeTypes;

        /// <summary>
        /// Gets the practice mode types (if any) present in this game.
        /// </summary>
        public IEnumerable<PracticeModeType> PracticeModeTypes { get { return _practiceModeTypes; } }

        /// <summary>
        /// Whether any practice mode is reducing the difficulty of this game.
        /// </summary>
        public bool UsingReducedDifficulty => PracticeModeTypes.Any();

        /// <summary>
        /// Gets the board layout (if requested.)
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> BoardLayout { get; private set; }

        /// <summary>
        /// A piece of data sent by the view to be saved with the game. This is mostly useful when you want to have per-game information somewhere the view can access it, such as the number of times a player is allowed to reset.
        /// </summary>
        public string ViewData { get; set; }

        /// <summary>
        /// String representing the stacktrace for this game history
        /// </summary>
        public static string GetStackTrace()
        {
            System.Diagnostics.StackTrace trace = new System.Diagnostics.StackTrace();
            return trace.ToString();
        }

        /// <summary>
        /// The title of this object. Always "Game".
        /// </summary>
        public override string Title { get { return "Game"; } }

        /// <summary>
        /// Creates and sets up a new game.
        /// </summary>
        public Game(IEnumerable<string> boardIdentifiers, IEnumerable<KeyValuePair<string, string>> boardLayout, IEnumerable<string> spiritIdentifiers, string blightCardIdentifier = null, IEnumerable<string> spiritsUsingPowerProgression = null, string adversaryIdentifier = null, int? adversaryLevel = null, string scenarioIdentifier = null, IEnumerable<string> includeInvaderCardIdentifiers = null, IEnumerable<string> includeFearCardIdentifiers = null, int? randomSeed = null, IEnumerable<PracticeModeType> practiceModes = null, Random randomizer = null, IEnumerable<string> allowedMinorPowerCardIdentifiers = null, IEnumerable<string> allowedMajorPowerCardIdentifiers = null)
        {
            SavedModelVersion = CurrentModelVersion;
            SavedAchievementSupportVersion = 1;
            BoardLayout = boardLayout;

            if (randomizer != null)
            {
                // When a randomizer is supplied, the seed must also be given, because InitialRNG
                // is built from randomSeed.Value and a null seed throws here. RandomSeed stays
                // null in this branch.
                InitialRNG = new Random(randomSeed.Value);
                RNG = randomizer;
            }
            else
            {
                if (!randomSeed.HasValue)
                {
                    // With no seed given, one is taken from the clock and truncated to int, then
                    // stored in RandomSeed so the same game can be rebuilt from it.
                    randomSeed = (int)DateTime.Now.ToFileTimeUtc();
                }
                RandomSeed = randomSeed;
                RNG = new Random(randomSeed.Value);
                // InitialRNG starts from the same seed as RNG but is never drawn from by setup, so
                // it shows the draw order as it was before any practice mode changed the game.
                InitialRNG = new Random(randomSeed.Value);
            }

            _pieces = new List<Piece>();
            _statusEffects = new List<StatusEffect>();

            int boardCount = boardIdentifiers.Count();
            int spiritCount = spiritIdentifiers.Count();
            // A mismatch between boards and spirits is only logged. Extra boards stay unused, and
            // spirits left without a board get no starting board.
            if (boardCount < spiritCount)
            {
                Log.Warning("View provided fewer board identifiers than spirits. [boardIdentifiers=" + boardIdentifiers.ToCommaList(false, false, null, null) + ", spiritIdentifiers=" + spiritIdentifiers.ToCommaList(false, false, null, null) + "]");
            }
            else if (boardCount > spiritCount)
            {
                Log.Warning("View provided more board identifiers than spirits. [boardIdentifiers=" + boardIdentifiers.ToCommaList(false, false, null, null) + ", spiritIdentifiers=" + spiritIdentifiers.ToCommaList(false, false, null, null) + "]");
            }

            _practiceModeTypes = new List<PracticeModeType>();
            if (practiceModes != null && practiceModes.Any())
            {
                _practiceModeTypes.AddRange(practiceModes);
                // The NoBlightCard practice mode only forces the card named "Blight" when the
                // caller did not name a blight card. An explicit identifier is kept.
                if (string.IsNullOrEmpty(blightCardIdentifier) && practiceModes.Contains(PracticeModeType.NoBlightCard))
                {
                    blightCardIdentifier = "Blight";
                }
            }

            // The counters are reset before any piece is created, so numbering starts at 1 for
            // each kind in a new game. Blight numbering is not reset here.
            ResetInstanceIdentifierCounts();
            // The scenario is made before the adversary and the island. The later call after the
            // fear values only runs when no Scenario exists yet, so the fear deck and
            // GameModifiers see the same Scenario object that blight setup used.
            CreateScenario(scenarioIdentifier);
            CreateAdversary(adversaryIdentifier, adversaryLevel);
            // The island must exist before spirits are created, because each spirit takes its
            // starting board from Island.IslandBoards.
            CreateIsland(boardIdentifiers, boardLayout);
            CreateSpirits(spiritIdentifiers, spiritsUsingPowerProgression);
            // Blight needs NumberOfSpirits, so it must follow CreateSpirits. It also uses the
            // first Scenario object for its setup adjustments.
            CreateBlightCard(blightCardIdentifier);
            // Fear values depend on the spirit count and the adversary, so this step must come
            // after both are created.
            CreateFearValues();
            if (Scenario == null)
            {
                CreateScenario(scenarioIdentifier);
            }
            CreateFearDeck(includeFearCardIdentifiers);
            // Locations are created after the fear deck but before the invader deck and the power
            // decks, because those steps add cards to ExploreSlot and to the power deck locations.
            CreateLocations();
            CreateInvaderDeck(includeInvaderCardIdentifiers);
            // Power decks come after the spirits, so that the progression cards can go into each
            // spirit's own deck and be left out of the shared decks.
            CreatePowerCards(spiritsUsingPowerProgression, allowedMinorPowerCardIdentifiers, allowedMajorPowerCardIdentifiers);
            // States are built last so that the adversary's state adjustments see the finished
            // setup.
            CreateStates();
            Journal = new Journal(this);
        }

        private void CreateFearValues()
        {
            FearGenerated = 0;
            // The base fear pool is 4 per spirit, so 3 spirits need 12 fear for each fear card.
            // The adversary may then change it through the ref parameter.
            int fearRequired = 4 * NumberOfSpirits;
            if (Adversary != null)
            {
                Adversary.MakeSetupFearPoolAdjustments(ref fearRequired, NumberOfSpirits);
            }
            FearRequiredForFearCard = fearRequired;
        }

        private void CreateLocations()
        {
            FearEarned = new Location(this, LocationType.FearEarned, "FearEarned", "Fear Earned");
            FearDiscard = new Location(this, LocationType.Discard, "FearDiscard", "Fear Discard");
            MajorPowerDeck = new Location(this, LocationType.MajorPowerDeck, "MajorPower", "Major Power Deck");
            MajorPowerDiscard = new Location(this, LocationType.MajorPowerDiscard, "MajorPower", "Major Power Discard");
            MinorPowerDeck = new Location(this, LocationType.MinorPowerDeck, "MinorPower", "Minor Power Deck");
            MinorPowerDiscard = new Location(this, LocationType.MinorPowerDiscard, "MinorPower", "Minor Power Discard");
            CreateInvaderSlots();
            OutOfGame = new Location(this, LocationType.OutOfGame, "OutOfGame", "Out of Game");
        }

        private void CreateInvaderSlots()
        {
            ExploreSlot = new Location(this, LocationType.Explore, "ExploreSlot", "Explore");
            BuildSlot = new Location(this, LocationType.Build, "BuildSlot", "Build");
            RavageSlot = new Location(this, LocationType.Ravage, "RavageSlot", "Ravage");
            DiscardSlot = new Location(this, LocationType.Discard, "DiscardSlot", "Discard Invader Card");

            _invaderCardSlots = new List<Location>();
            _invaderCardSlots.Add(ExploreSlot);
            _invaderCardSlots.Add(BuildSlot);
            _invaderCardSlots.Add(RavageSlot);
            _invaderCardSlots.Add(DiscardSlot);

            if (Adversary != null)
            {
                // The adversary receives the live slot list and may add, remove or reorder slots
                // after the four defaults are in place.
                Adversary.MakeSetupInvaderSlotsAdjustments(_invaderCardSlots);
            }
        }

        private void CreateInvaderDeck(IEnumerable<string> includeInvaderCards = null)
        {
            // The stage sizes are 3, 4 and 5 cards. All three draws use the same RNG, so their
            // order affects later random draws.
            IEnumerable<InvaderCard> stageOneCards = PieceFactory.CreateRandomInvaderCards(RNG, 1, 3, includeInvaderCards);
            IEnumerable<InvaderCard> stageTwoCards = PieceFactory.CreateRandomInvaderCards(RNG, 2, 4, includeInvaderCards);
            IEnumerable<InvaderCard> stageThreeCards = PieceFactory.CreateRandomInvaderCards(RNG, 3, 5, includeInvaderCards);

            //the explore slot holds the invader deck, with stage one on top
            ExploreSlot.AddCards(stageThreeCards, false, null);
            // Cards are added bottom first, so stage three is added before stage two and stage one
            // ends up on top. The adversary adjusts the deck only after the whole stack is built.
            ExploreSlot.AddCards(stageTwoCards, false, null);
            ExploreSlot.AddCards(stageOneCards, false, null);

            if (Adversary != null)
            {
                Adversary.MakeSetupInvaderDeckAdjustments(this);
            }
        }

        private void CreateBlightCard(string blightCardIdentifier)
        {
            BlightCard = PieceFactory.CreateBlightCard(RNG, blightCardIdentifier);
            // One blight piece is created per spirit for each HealthyIslandNumberPerPlayer. For
            // example, a value of 2 with 3 spirits gives 6 pieces. The pieces are registered in
            // _pieces only after the scenario has adjusted the card.
            IEnumerable<BlightPiece> blightPieces = PieceFactory.CreateBlightPieces(this, BlightCard.HealthyIslandNumberPerPlayer * NumberOfSpirits);
            BlightCard.BlightLocation.AddPieces(blightPieces);

            if (Scenario != null)
            {
                Scenario.MakeSetupBlightCardAdjustments(this);
            }

            // Only the blight still on the card after the scenario's adjustments is added to
            // _pieces.
            _pieces.AddRange(BlightCard.BlightLocation.Blight);
        }

        private void CreateStates()
        {
            _states = StateFactory.CreateStates().ToList();
            if (Adversary != null)
            {
                Adversary.MakeSetupStateAdjustments(_states);
            }
        }

        private void CreateSpirits(IEnumerable<string> spiritIdentifiers, IEnumerable<string> spiritsUsingPowerProgression = null)
        {
            _spirits = SpiritFactory.CreateSpirits(spiritIdentifiers, spiritsUsingPowerProgression).ToList();
            // Boards are handed out in island order, one per spirit, and each board is removed
            // once it is used, so no two spirits share a board.
            List<IslandBoard> availableBoards = Island.IslandBoards.ToList();

            foreach (Spirit spirit in _spirits)
            {
                foreach (string cardIdentifier in spirit.UniquePowerCardIdentifiers)
                {
                    PowerCard card = PieceFactory.CreatePowerCard(cardIdentifier, spirit);
                    if (card != null)
                    {
                        spirit.Hand.AddCard(card, false, null);
                    }
                    else
                    {
                        Log.Error("Could not create " + spirit.Identifier + "'s unique card " + cardIdentifier + ". Perhaps it doesn't exist yet?");
                    }
                }

                //fill every presence track node except the starting ones
                foreach (PresenceTrackNode node in spirit.PresenceTrackNodes.Where(n => !n.IsStartingNode))
                {
                    // Each non-starting node takes the first presence still out of game. If a
                    // spirit has fewer presence pieces than nodes, First throws.
                    Presence presence = spirit.OutOfGame.Presence.First();
                    node.AddPiece(presence);
                }

                IslandBoard board = availableBoards.FirstOrDefault();
                if (board != null)
                {
                    spirit.SetStartingIslandBoard(board);
                    availableBoards.Remove(board);
                }
                else
                {
                    Log.Error("Unable to select a starting board for " + spirit.Identifier + " as there are none left.");
                }
            }
        }

        private void CreateFearDeck(IEnumerable<string> includeFearCardIdentifiers)
        {
            int numberOfFearCards = 9;
            if (Adversary != null && Adversary.Level.HasValue)
            {
                // AdversaryLevels is indexed from zero while the level is 1-based, so a level of 0
                // or a level beyond the list throws.
                AdversaryLevel level = Adversary.AdversaryLevels.ElementAt(Adversary.Level.Value - 1);
                numberOfFearCards = level.StageIFearCards + level.StageIIFearCards + level.StageIIIFearCards;
            }

            // Special fear handling replaces both the caller's card list and the count with every
            // available fear card.
            if (Scenario != null && Scenario.UseSpecialFearHandling)
            {
                includeFearCardIdentifiers = Constants.AvailableFearCardIdentifiers;
                numberOfFearCards = includeFearCardIdentifiers.Count();
            }

            List<FearCard> fearCards = PieceFactory.CreateRandomFearCards(RNG, numberOfFearCards, includeFearCardIdentifiers).ToList();
            List<TerrorLevelCard> terrorLevelCards = PieceFactory.CreateTerrorLevelCards().ToList();
            TerrorLevelCard = terrorLevelCards.Where(c => c.Identifier == "TerrorLevelI").First();

            FearDeck = new Location(this, LocationType.Deck, Constants.FearDeckIdentifier, Constants.FearDeckTitle);

            if (Scenario != null && Scenario.UseSpecialFearHandling)
            {
                terrorLevelCards.Remove(TerrorLevelCard);
                // With special fear handling, the remaining terror cards go to the scenario
                // location and all fear cards form an unordered stack in the deck.
                Scenario.ScenarioLocation.AddCards(terrorLevelCards, false, null);
            }
            else
            {
                //the deck is built from the bottom up: victory, stage III, level III, stage II, level II, stage I
                int stageIIICount = 3;
                if (Adversary != null && Adversary.Level.HasValue)
                {
                    stageIIICount = Adversary.AdversaryLevels.ElementAt(Adversary.Level.Value - 1).StageIIIFearCards;
                }

                TerrorLevelCard victoryCard = terrorLevelCards.Where(c => c.Identifier == "TerrorVictory").First();
                FearDeck.AddCard(victoryCard, false, null);

                IEnumerable<FearCard> nextStack = fearCards.Take(stageIIICount);
                FearDeck.AddCards(nextStack, false, null);
                // Take is lazy, so nextStack must be consumed by AddCards and by the RemoveAll
                // filter before fearCards changes again. RemoveAll removes the stage cards so they
                // are not dealt twice.
                fearCards.RemoveAll(f => nextStack.Contains(f));

                TerrorLevelCard levelThreeCard = terrorLevelCards.Where(c => c.Identifier == "TerrorLevelIII").First();
                FearDeck.AddCard(levelThreeCard, false, null);

                int stageIICount = 3;
                if (Adversary != null && Adversary.Level.HasValue)
                {
                    stageIICount = Adversary.AdversaryLevels.ElementAt(Adversary.Level.Value - 1).StageIIFearCards;
                }

                nextStack = fearCards.Take(stageIICount);
                FearDeck.AddCards(nextStack, false, null);
                fearCards.RemoveAll(f => nextStack.Contains(f));

                TerrorLevelCard levelTwoCard = terrorLevelCards.Where(c => c.Identifier == "TerrorLevelII").First();
                FearDeck.AddCard(levelTwoCard, false, null);
            }

            FearDeck.AddCards(fearCards, false, null);
        }

        private void CreatePowerCards(IEnumerable<string> spiritsUsingPowerProgression, IEnumerable<string> allowedMinorPowerCardIdentifiers, IEnumerable<string> allowedMajorPowerCardIdentifiers)
        {
            List<Card> usedProgressionCards = new List<Card>();

            if (spiritsUsingPowerProgression != null)
            {
                foreach (string spiritIdentifier in spiritsUsingPowerProgression)
                {
                    // Identifiers with no matching spirit are skipped without a message.
                    Spirit spirit = Spirits.Where(s => s.Identifier == spiritIdentifier).FirstOrDefault();
                    if (spirit != null)
                    {
                        IEnumerable<PowerCard> progressionCards = PieceFactory.CreatePowerCards(spirit.PowerProgressionIdentifiers, null, null, null);
                        usedProgressionCards.AddRange(progressionCards);
                        spirit.PowerProgressionDeck.AddCards(progressionCards, false, null);
                    }
                }
            }

            CreateMajorPowerDeck(usedProgressionCards, allowedMajorPowerCardIdentifiers);
            CreateMinorPowerDeck(usedProgressionCards, allowedMinorPowerCardIdentifiers);
        }

        private void CreateMajorPowerDeck(IEnumerable<Card> usedProgressionCards, IEnumerable<string> allowedIdentifiers)
        {
            if (allowedIdentifiers == null)
            {
                allowedIdentifiers = Constants.AvailableMajorPowerCardIdentifiers;
            }

            // Cards already used in progression decks are left out of the shared deck, so no card
            // is in both places.
            IEnumerable<PowerCard> cards = PieceFactory.CreatePowerCards(allowedIdentifiers, null, usedProgressionCards.Select(c => c.Identifier), null);
            MajorPowerDeck.AddCards(cards, false, null);
            MajorPowerDeck.ShuffleCards(RNG);
        }

        private void CreateMinorPowerDeck(IEnumerable<Card> usedProgressionCards, IEnumerable<string> allowedIdentifiers)
        {
            if (allowedIdentifiers == null)
            {
                allowedIdentifiers = Constants.AvailableMinorPowerCardIdentifiers;
            }

            IEnumerable<PowerCard> cards = PieceFactory.CreatePowerCards(allowedIdentifiers, null, usedProgressionCards.Select(c => c.Identifier), null);
            MinorPowerDeck.AddCards(cards, false, null);
            MinorPowerDeck.ShuffleCards(RNG);
        }

        private void CreateIsland(IEnumerable<string> boardIdentifiers, IEnumerable<KeyValuePair<string, string>> boardLayout)
        {
            Island = IslandBoardFactory.CreateIsland(boardIdentifiers, boardLayout);

            foreach (Land land in Island.IslandBoards.SelectMany(b => b.Lands))
            {
                IEnumerable<IslandPiece> dahan = PieceFactory.CreateIslandPieces(IslandPieceType.Dahan, land.InitialDahan, this);
                IEnumerable<IslandPiece> explorers = PieceFactory.CreateIslandPieces(IslandPieceType.Explorer, land.InitialExplorers, this);
                IEnumerable<IslandPiece> towns = PieceFactory.CreateIslandPieces(IslandPieceType.Town, land.InitialTowns, this);
                IEnumerable<IslandPiece> cities = PieceFactory.CreateIslandPieces(IslandPieceType.City, land.InitialCities, this);
                IEnumerable<BlightPiece> blight = PieceFactory.CreateBlightPieces(this, land.InitialBlight);

                // Concat is lazy, so landPieces is enumerated once for AddPieces and again for
                // AddRange. Both calls see the same piece objects only if the factory results are
                // materialized lists.
                IEnumerable<Piece> landPieces = dahan.Concat(explorers).Concat(towns).Concat(cities).Cast<Piece>().Concat(blight);
                land.AddPieces(landPieces);
                _pieces.AddRange(landPieces);
            }

            if (Adversary != null)
            {
                // The adversary adjusts the island after the printed starting pieces have been
                // placed.
                Adversary.MakeSetupIslandAdjustments(this);
            }
        }

        private void CreateAdversary(string adversaryIdentifier, int? adversaryLevel)
        {
            if (string.IsNullOrEmpty(adversaryIdentifier))
            {
                return;
            }

            if (!Constants.AvailableAdversaryIdentifiers.Contains(adversaryIdentifier))
            {
                Log.Warning("Unknown adversary identifier: " + adversaryIdentifier + " - ignoring.");
                return;
            }

            AdversaryDefinition definition = new AdversaryDefinition(adversaryIdentifier);
            // A definition with a null Title counts as unusable, and the adversary is left null.
            if (definition.Title != null)
            {
                Adversary = new Adversary(definition, adversaryLevel);
            }
            else
            {
                Log.Warning("Adversary has no title: " + adversaryIdentifier + " - ignoring.");
            }
        }

        private void CreateScenario(string scenarioIdentifier)
        {
            if (string.IsNullOrEmpty(scenarioIdentifier))
            {
                return;
            }

            if (!Constants.AvailableScenarioIdentifiers.Contains(scenarioIdentifier))
            {
                Log.Warning("Unknown scenario identifier: " + scenarioIdentifier + " - ignoring.");
                return;
            }

            ScenarioDefinition definition = new ScenarioDefinition(scenarioIdentifier);
            // A definition with a null Identifier means the lookup failed, and the scenario is
            // left null.
            if (definition.Identifier != null)
            {
                Scenario = new Scenario(definition);
            }
            else
            {
                Log.Error("Game.CreateScenario called with scenarioIdentifier " + scenarioIdentifier + ", which could not be found.");
            }
        }

        /// <summary>
        /// Sets a new terror level card.
        /// </summary>
        /// <param name="card">The new terror level card.</param>
        public void SetTerrorLevelCard(TerrorLevelCard card)
        {
            TerrorLevelCard = card;
        }

        /// <summary>
        /// Sets the game to the specified state.
        /// </summary>
        /// <param name="state">The new state of the game.</param>
        public void SetState(State state)
        {
            State = state;
        }

        /// <summary>
        /// Overrides the game to progress to the specified state.
        /// </summary>
        /// <param name="state">The state to progress to next.</param>
        public void SetOverrideNextState(State state)
        {
            OverrideNextState = state;
        }

        /// <summary>
        /// Increases the turn index by one. Used for tracking the number of turns completed.
        /// </summary>
        public void IncreaseTurnIndex()
        {
            TurnIndex++;
        }

        /// <summary>
        /// Increases the state index by one. Used for tracking the number of states completed.
        /// </summary>
        public void IncreaseStateIndex()
        {
            StateIndex++;
        }

        /// <summary>
        /// Adds the piece to the model. While not commonly used, this can be useful for adding pieces that have nowhere to go during play (e.g. if there are no cards in a deck that can be shuffled back in), or for pieces that cannot be placed in a card, such as an invader.
        /// </summary>
        /// <param name="piece">The piece to add.</param>
        public void AddPiece(Piece piece)
        {
            _pieces.Add(piece);
        }

        /// <summary>
        /// Add a new status effect to the game.
        /// </summary>
        /// <param name="effect">Status effect to be added to the game.</param>
        public void AddStatusEffect(StatusEffect effect)
        {
            _statusEffects.Add(effect);
        }

        /// <summary>
        /// Remove a specific status effect from the game.
        /// </summary>
        /// <param name="effect">Status effect to be removed from the game.</param>
        public void RemoveStatusEffect(StatusEffect effect)
        {
            _statusEffects.Remove(effect);
        }

        /// <summary>
        /// Removes an existing state from the game.
        /// </summary>
        /// <param name="state">The state to remove.</param>
        public void RemoveState(State state)
        {
            _states.Remove(state);
        }
        
        public void SetGameOverEndingResult(EndingResult ending)
        {
            EndingResult = ending;
        }

        public void RemoveInvaderCardSlot(Location location)
        {
            // A location that is not a slot is only logged, and the slots are left as they were.
            if (_invaderCardSlots.Contains(location))
            {
                _invaderCardSlots.Remove(location);
            }
            else
            {
                Log.Warning("RemoveInvaderCardSlot was called, but " + location?.Title + " is not an invader slot in the game.");
            }
        }

        private int NextActivationNumber { get; set; }

        public int ExplorerInstanceIdentifierCount { get; private set; }
        public int TownInstanceIdentifierCount { get; private set; }
        public int CityInstanceIdentifierCount { get; private set; }
        public int DahanInstanceIdentifierCount { get; private set; }
        public int BlightInstanceIdentifierCount { get; private set; }

        public int SavedAchievementSupportVersion { get; private set; }

        /// <summary>
        /// Returns the next activation number and advances the counter.
        /// </summary>
        public int GetNextActivationNumber()
        {
            // This is a post-increment, so the first call after a reset returns 1.
            return NextActivationNumber++;
        }

        /// <summary>
        /// Gives an island piece or blight piece the next instance identifier for its kind.
        /// </summary>
        /// <param name="piece">The piece to number.</param>
        public void AssignInstanceIdentifier(Piece piece)
        {
            // Each kind has its own counter, and the number is pre-incremented, so the first
            // explorer gets 1. Pieces of any other type are left unnumbered.
            IslandPiece islandPiece = piece as IslandPiece;
            if (islandPiece != null)
            {
                switch (islandPiece.IslandPieceType)
                {
                    case IslandPieceType.Explorer:
                        islandPiece.SetInstanceIdentifier(++ExplorerInstanceIdentifierCount);
                        break;
                    case IslandPieceType.Town:
                        islandPiece.SetInstanceIdentifier(++TownInstanceIdentifierCount);
                        break;
                    case IslandPieceType.City:
                        islandPiece.SetInstanceIdentifier(++CityInstanceIdentifierCount);
                        break;
                    case IslandPieceType.Dahan:
                        islandPiece.SetInstanceIdentifier(++DahanInstanceIdentifierCount);
                        break;
                }
            }
            else
            {
                BlightPiece blightPiece = piece as BlightPiece;
                if (blightPiece != null)
                {
                    blightPiece.SetInstanceIdentifier(++BlightInstanceIdentifierCount);
                }
            }
        }

        /// <summary>
        /// Resets the instance identifier counters and the activation number.
        /// </summary>
        public void ResetInstanceIdentifierCounts()
        {
            CityInstanceIdentifierCount = 0;
            TownInstanceIdentifierCount = 0;
            ExplorerInstanceIdentifierCount = 0;
            DahanInstanceIdentifierCount = 0;
            NextActivationNumber = 1;
        }
    }
}
