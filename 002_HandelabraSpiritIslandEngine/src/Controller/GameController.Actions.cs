/*
 * Builds the engine's game actions for the controller: most methods only construct a GameAction
 * and return it, leaving the caller to run it through DoAction. A few are coroutines that run
 * their actions in sequence themselves, always by creating an enumerator, passing it to
 * ExhaustCoroutine, then yielding StartCoroutine on it. Gaining a power card passes through these
 * in order: choose a deck, reveal the top cards, select one through an activation, then gain it
 * and discard the rest. Several factories return null when given nothing to act on, so callers
 * must check the result before running it.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public partial class GameController
    {
        #region Main Actions

        /// <summary>
        /// Creates fresh pieces immediately, numberOfPiecesPerLand for each destination, and maps
        /// each new piece to its land. For example, two destinations with three per land give six
        /// new pieces. Repeated destinations are allowed because the new pieces are the dictionary
        /// keys. A count of zero or less yields an empty map.
        /// </summary>
        public AddIslandPiecesAction AddIslandPieces(BaseController source, IslandPieceType islandPieceType, IEnumerable<LocationController> destinations, int numberOfPiecesPerLand = 1)
        {
            Dictionary<PieceController, LocationController> islandPiecesToDestinations = new Dictionary<PieceController, LocationController>();
            foreach (var destination in destinations)
            {
                for (int i = 0; i < numberOfPiecesPerLand; i++)
                {
                    var islandPieceController = CreateIslandPiece(islandPieceType);
                    islandPiecesToDestinations.Add(islandPieceController, destination);
                }
            }

            return new AddIslandPiecesAction(this, source, islandPiecesToDestinations);
        }

        /// <summary>
        /// The blight piece found here is only an availability check and is not passed to the
        /// action. When the blight card holds no pieces, CheckForNoMoreBlight runs first and the
        /// card is checked again. If it is still empty, no blight is added and nothing reports it.
        /// </summary>
        public IEnumerator AddBlight(BaseController source, LandController destination, bool isFromCascade = false)
        {
            var blightPiece = BlightCardController.BlightLocation.BlightPieceControllersInPlay.FirstOrDefault();
            if (blightPiece == null)
            {
                var checkEnumerator = CheckForNoMoreBlight(source);
                ExhaustCoroutine(checkEnumerator);
                yield return StartCoroutine(checkEnumerator);

                blightPiece = BlightCardController.BlightLocation.BlightPieceControllersInPlay.FirstOrDefault();
            }

            if (blightPiece != null)
            {
                // The action gets the destination and cascade flag; which blight piece moves is
                // left to AddBlightAction.
                AddBlightAction action = new AddBlightAction(this, source, destination, isFromCascade);
                var enumerator = DoAction(action);
                ExhaustCoroutine(enumerator);
                yield return StartCoroutine(enumerator);
            }
        }

        public FlipCardAction FlipCard(BaseController source, CardController card)
        {
            return new FlipCardAction(this, source, card);
        }

        public ExploreAction ExploreLand(BaseController source, LandController landToExplore, LandController sourceLand = null, InvaderCardController exploreSlotInvaderCard = null)
        {
            return new ExploreAction(this, source, landToExplore, sourceLand, exploreSlotInvaderCard);
        }

        public BuildAction BuildLand(BaseController source, LandController landToBuild)
        {
            return new BuildAction(this, source, landToBuild);
        }

        public RavageAction RavageLand(BaseController source, LandController land)
        {
            return new RavageAction(this, source, land);
        }

        /// <summary>
        /// Returns null for an empty presence collection, so callers must skip running it in that
        /// case.
        /// </summary>
        public MovePresenceAction MovePresence(BaseController source, IEnumerable<PresenceController> presence, LocationController location, bool isGrowthIcon = false)
        {
            if (presence.Any())
            {
                return new MovePresenceAction(this, source, presence, location);
            }
            return null;
        }

        /// <summary>
        /// Groups the presence by destination and returns one action per distinct destination. For
        /// example, {p1→A, p2→B, p3→A} gives two actions: p1 and p3 to A, and p2 to B. An empty
        /// dictionary gives an empty list.
        /// </summary>
        public IEnumerable<MovePresenceAction> MovePresence(BaseController source, Dictionary<PresenceController, LocationController> presenceDestinations, bool isGrowthIcon = false)
        {
            List<MovePresenceAction> movePresenceActions = new List<MovePresenceAction>();
            foreach (var destination in presenceDestinations.Values.Distinct())
            {
                // Selects every key whose value equals this destination, so each presence appears
                // in exactly one action.
                var presenceInGivenDestination = presenceDestinations.Where(p => p.Value == destination).Select(p => p.Key);
                movePresenceActions.Add(new MovePresenceAction(this, source, presenceInGivenDestination, destination));
            }
            return movePresenceActions;
        }

        public MovePieceAction MovePiece(BaseController source, PieceController piece, LocationController destination)
        {
            return new MovePieceAction(this, source, piece, destination);
        }

        public MovePiecesAction MovePieces(BaseController source, IEnumerable<PieceController> pieces, LocationController destination, bool isGather = false, bool isPush = false)
        {
            return new MovePiecesAction(this, source, pieces, destination, isGather, isPush);
        }

        public MovePiecesAction MovePieces(BaseController source, Dictionary<PieceController, LocationController> piecesToDestinations, bool isGather = false, bool isPush = false)
        {
            return new MovePiecesAction(this, source, piecesToDestinations, isGather, isPush);
        }

        public MoveCardAction MoveCard(BaseController source, CardController card, LocationController destination, MoveCardReason reason)
        {
            return new MoveCardAction(this, source, card, destination, reason);
        }

        public SetTerrorLevelCardAction SetTerrorLevelCard(BaseController source, TerrorLevelCardController terrorLevelCard)
        {
            return new SetTerrorLevelCardAction(this, source, terrorLevelCard);
        }

        /// <summary>
        /// Wraps the single source with ToEnumerable so both overloads build the same multi-source
        /// action.
        /// </summary>
        public DealDamageAction DealDamage(BaseController source, IEnumerable<DamageSource> damageSources, Dictionary<DamageTargetController, int> damageDistribution, bool setDamageInstead = false)
        {
            return new DealDamageAction(this, source.ToEnumerable(), damageSources, damageDistribution, setDamageInstead);
        }

        public DealDamageAction DealDamage(IEnumerable<BaseController> sources, IEnumerable<DamageSource> damageSources, Dictionary<DamageTargetController, int> damageDistribution, bool setDamageInstead = false)
        {
            return new DealDamageAction(this, sources, damageSources, damageDistribution, setDamageInstead);
        }

        public RemoveIslandPiecesAction RemoveIslandPieces(BaseController source, IEnumerable<PieceController> piecesToRemove)
        {
            return new RemoveIslandPiecesAction(this, source, piecesToRemove);
        }

        /// <summary>
        /// Always uses setDamageInstead false; use the multi-source overload to set damage instead.
        /// </summary>
        public DealDamageAction DealDamage(BaseController source, PowerController powerDamageSource, LandController targetLand, int damageAmount, Func<IslandPieceController, bool> targetCriteria)
        {
            return DealDamage(source.ToEnumerable(), powerDamageSource, targetLand, damageAmount, targetCriteria, false);
        }

        /// <summary>
        /// Gives the full damageAmount to each piece in the land that passes targetCriteria; the
        /// amount is not split among them. For example, three matching pieces and damageAmount 2
        /// give three entries of 2 each. No matching piece gives an empty distribution, and the
        /// action is still returned.
        /// </summary>
        public DealDamageAction DealDamage(IEnumerable<BaseController> sources, PowerController powerDamageSource, LandController targetLand, int damageAmount, Func<IslandPieceController, bool> targetCriteria, bool setDamageInstead = false)
        {
            DamageSource[] damageSources = new DamageSource[] { powerDamageSource };
            var pieces = targetLand.IslandPieceControllersInPlay.Where(targetCriteria);
            Dictionary<DamageTargetController, int> damageDistribution = new Dictionary<DamageTargetController, int>();
            foreach (var piece in pieces)
            {
                damageDistribution.Add(piece, damageAmount);
            }

            return new DealDamageAction(this, sources, damageSources, damageDistribution, setDamageInstead);
        }

        /// <summary>
        /// Returns null for a null piece; otherwise delegates through the collection overloads.
        /// </summary>
        public DestroyPiecesAction DestroyPiece(BaseController source, PieceController pieceToDestroy)
        {
            if (pieceToDestroy != null)
            {
                return DestroyPieces(source, new PieceController[] { pieceToDestroy });
            }
            return null;
        }

        public DestroyPiecesAction DestroyPieces(BaseController source, IEnumerable<PieceController> piecesToDestroy)
        {
            return DestroyPieces(source.ToEnumerable(), piecesToDestroy);
        }

        /// <summary>
        /// Every DestroyPieces overload ends here, and each returns null when there is nothing to
        /// destroy.
        /// </summary>
        public DestroyPiecesAction DestroyPieces(IEnumerable<BaseController> sources, IEnumerable<PieceController> piecesToDestroy)
        {
            if (piecesToDestroy.Any())
            {
                return new DestroyPiecesAction(this, sources, piecesToDestroy);
            }
            return null;
        }

        /// <summary>
        /// Searches all pieces in play via FindPieceControllersInPlay, so the result can span
        /// several lands, or be null if none match.
        /// </summary>
        public DestroyPiecesAction DestroyPieces(BaseController source, Func<PieceController, bool> criteria)
        {
            var pieces = FindPieceControllersInPlay(criteria);
            return DestroyPieces(source, pieces);
        }

        /// <summary>
        /// Creates numberOfReplacements new pieces of the given type before building the action;
        /// zero gives an empty replacement list.
        /// </summary>
        public ReplacePieceAction ReplacePieces(BaseController source, PieceController pieceToReplace, IslandPieceType islandPieceType, int numberOfReplacements = 1)
        {
            List<PieceController> replacementPieces = new List<PieceController>();
            for (int i = 0; i < numberOfReplacements; i++)
            {
                var islandPieceController = CreateIslandPiece(islandPieceType);
                replacementPieces.Add(islandPieceController);
            }

            return new ReplacePieceAction(this, source, pieceToReplace, replacementPieces);
        }

        public ReplacePieceAction ReplacePieces(BaseController source, PieceController pieceToReplace, IEnumerable<PieceController> replacementPieces)
        {
            return new ReplacePieceAction(this, source, pieceToReplace, replacementPieces);
        }

        /// <summary>
        /// Returns null once setup has completed, so setup can be completed only while
        /// HasSetupCompleted is false.
        /// </summary>
        public CompleteSetupAction CompleteSetup(BaseController source)
        {
            if (!HasSetupCompleted)
            {
                return new CompleteSetupAction(this, source);
            }
            return null;
        }

        #endregion

        #region Power Card Actions

        /// <summary>
        /// Offers a deck only when its deck plus discard holds any cards, because the reveal step
        /// reshuffles the discard in when the deck runs low. Only the draw decks are offered, never
        /// the discards. Returns null when both decks and discards are empty. The chosen deck's
        /// reveal runs with the activation as source and its first decision maker as the spirit.
        /// </summary>
        public Activation CreateSelectPowerDeckAndSelectPowerCardToGain(BaseController source, SpiritController spirit, bool isSelectCardsExclusive = true, bool isGrowthIcon = false, bool forgetIfMajor = true, List<GainPowerCardAction> storedResultsGainPower = null, List<Func<Activation, IEnumerator>> selectCardResponses = null)
        {
            List<LocationController> possibleDecks = new List<LocationController>();
            if (MajorPowerDeck.NumberOfCards + MajorPowerDiscard.NumberOfCards > 0)
            {
                possibleDecks.Add(MajorPowerDeck);
            }
            if (MinorPowerDeck.NumberOfCards + MinorPowerDiscard.NumberOfCards > 0)
            {
                possibleDecks.Add(MinorPowerDeck);
            }

            if (possibleDecks.Any())
            {
                return CreateSelectLocationActivation(source, spirit.ToEnumerable(), possibleDecks, SelectLocationReason.PowerDeckToDrawFrom, a => RevealPowerCardsAndSelectOneToGain(a, a.SelectedLocation, a.DecisionMakers.First(), null, isSelectCardsExclusive, forgetIfMajor, isGrowthIcon, storedResultsGainPower, selectCardResponses));
            }

            return null;
        }

        /// <summary>
        /// Takes its choices either from the top four cards of powerDeck or, when powerDeck is
        /// null, from powerCardsToSelectFrom. It reveals them, then hands off to
        /// SelectPowerCardToGain. When both inputs are null it does nothing.
        /// </summary>
        public IEnumerator RevealPowerCardsAndSelectOneToGain(BaseController source, LocationController powerDeck, SpiritController spirit,
            List<PowerCardController> powerCardsToSelectFrom = null, bool isExclusive = true, bool forgetIfMajor = true, bool isGrowthIcon = false, 
            List<GainPowerCardAction> storedResultsGainPower = null , List<Func<Activation, IEnumerator>> selectCardResponses = null)
        {
            GameAction action = null;
            IEnumerator coroutine = null;

            if (powerDeck != null)
            {
                // With fewer than four cards left, the whole matching discard moves into the deck
                // and the deck is shuffled with Game.RNG. For example, two cards in the deck and
                // ten in the discard give twelve shuffled cards. The shuffle comes after the move,
                // so the cards already in the deck are mixed in too.
                if (powerDeck.NumberOfCards < 4)
                {
                    LocationController deckDiscard;
                    // Any deck other than MajorPowerDeck is paired with the minor discard.
                    if (powerDeck == MajorPowerDeck)
                    {
                        deckDiscard = MajorPowerDiscard;
                    }
                    else
                    {
                        deckDiscard = MinorPowerDiscard;
                    }

                    if (deckDiscard.NumberOfCards > 0)
                    {
                        action = MoveCards(source, deckDiscard.CardControllers, powerDeck);
                        coroutine = DoAction(action);
                        ExhaustCoroutine(coroutine);
                        yield return StartCoroutine(coroutine);
                        powerDeck.Location.ShuffleCards(Game.RNG);
                    }
                    else
                    {
                        // With an empty discard only a debug line is logged, and the reveal goes
                        // on with whatever cards remain.
                        Log.Debug(deckDiscard.Title + " has no cards left to reshuffle into the " + powerDeck.Title + ".");
                    }
                }
                
                // Overwrites any passed-in list whenever a deck is given, so the parameter list
                // matters only when powerDeck is null.
                powerCardsToSelectFrom = powerDeck.GetTopCards(4).Cast<PowerCardController>().ToList();
            }

            if (powerCardsToSelectFrom != null)
            {
                // The cards are revealed before the selection is offered, and the selection uses
                // the same list.
                action = RevealCards(source, spirit, powerCardsToSelectFrom);
                coroutine = DoAction(action);
                ExhaustCoroutine(coroutine);
                yield return StartCoroutine(coroutine);

                coroutine = SelectPowerCardToGain(source, spirit, powerCardsToSelectFrom, powerDeck, isExclusive, forgetIfMajor, isGrowthIcon, storedResultsGainPower, selectCardResponses);
                ExhaustCoroutine(coroutine);
                yield return StartCoroutine(coroutine);
            }
        }

        public SelectCardActivation CreateSelectPowerCardToGainActivation(BaseController source, SpiritController spirit,
            IEnumerable<CardController> cards, LocationController powerDeckLocation, bool forgetIfMajor, bool isGrowthIcon, 
            List<GainPowerCardAction> storedResultsGainPower, List<Func<Activation, IEnumerator>> selectCardResponses = null)
        {
            // Exactly one card is chosen. On selection, GainPowerCard receives the chosen card and
            // all the other offered cards as the unselected set, which it then discards.
            var activation = CreateSelectCardActivation(source, spirit.ToEnumerable(), cards, SelectCardReason.GainPower, 1, a => GainPowerCard(a, spirit, a.SelectedCard as PowerCardController, a.UnselectedCards.Cast<PowerCardController>().ToList(), powerDeckLocation, forgetIfMajor, isGrowthIcon, storedResultsGainPower));

            // Any extra responses run as responses to the same selection activation.
            if (selectCardResponses != null)
            {
                foreach (var func in selectCardResponses)
                {
                    activation.AddResponse(func);
                }
            }

            return activation;
        }

        public IEnumerator SelectPowerCardToGain(BaseController source, SpiritController spirit, IEnumerable<CardController> cards, LocationController powerDeckLocation, bool isExclusive = true, bool forgetIfMajor = true, bool isGrowthIcon = false, List<GainPowerCardAction> storedResultsGainPower = null, List<Func<Activation, IEnumerator>> selectCardResponses = null)
        {
            var activation = CreateSelectPowerCardToGainActivation(source, spirit, cards, powerDeckLocation, forgetIfMajor, isGrowthIcon, storedResultsGainPower, selectCardResponses);

            // In exclusive mode the coroutine waits on ActivateExclusive until the choice is
            // resolved. Otherwise it first disables every other activation decided only by this
            // spirit, then activates without waiting. GainPowerCard later re-enables that spirit's
            // activations.
            if (isExclusive)
            {
                var enumerator = ActivateExclusive(source, activation.ToEnumerable());
                ExhaustCoroutine(enumerator);
                yield return StartCoroutine(enumerator);
            }
            else
            {
                // The predicate skips the new activation itself so it stays usable while the
                // spirit's other choices are on hold.
                DisableActivations(activation, (Activation a) => a != activation && a.DecisionMakers.All(a2 => a2 == spirit));
                Activate(source, activation.ToEnumerable());
            }

        }

        /// <summary>
        /// Runs the gain first, then moves any unselected cards to a discard. When source is not
        /// null it re-enables every activation decided only by this spirit, matching the disable
        /// done in non-exclusive selection.
        /// </summary>
        public IEnumerator GainPowerCard(BaseController source, SpiritController spirit, PowerCardController powerCardToGain, IEnumerable<PowerCardController> unselectedPowerCards, LocationController powerDeckLocation, bool forgetIfMajor = true, bool isGrowthIcon = false, List<GainPowerCardAction> storedResultsGainPower = null)
        {
            if (source != null)
            {
                EnableActivations(source, (Activation a) => a.DecisionMakers.All(s => s == spirit));
            }

            GameAction action = null;
            IEnumerator coroutine = null;

            action = new GainPowerCardAction(this, source, spirit, powerCardToGain, powerDeckLocation, unselectedPowerCards, forgetIfMajor);
            // The action is added to the caller's list, when one is given, before it runs.
            storedResultsGainPower?.Add(action as GainPowerCardAction);
            coroutine = DoAction(action);
            ExhaustCoroutine(coroutine);
            yield return StartCoroutine(coroutine);

            // The discard is chosen from the first unselected card alone: minor if it is a minor
            // power, major otherwise. All the unselected cards go to that one discard, so they are
            // expected to come from the same deck.
            if (unselectedPowerCards != null && unselectedPowerCards.Any())
            {
                LocationController deckDiscard;
                if (unselectedPowerCards.First().IsMinorPowerCard)
                {
                    deckDiscard = MinorPowerDiscard;
                }
                else
                {
                    deckDiscard = MajorPowerDiscard;
                }

                action = MoveCards(source,  unselectedPowerCards , deckDiscard);
                coroutine = DoAction(action);
                ExhaustCoroutine(coroutine);
                yield return StartCoroutine(coroutine);
            }
        }

        public ForgetPowerCardAction ForgetPowerCard(BaseController source, PowerCardController powerCard)
        {
            return new ForgetPowerCardAction(this, source, powerCard);
        }

        #endregion Power Card Actions

        #region Card Actions

        /// <summary>
        /// An explicit destinations map takes priority and is used as given. Otherwise each card
        /// maps to singleDestination. With neither, the map is empty and the cards are still passed
        /// to the action. A card repeated in cards would make Dictionary.Add throw when a single
        /// destination is used.
        /// </summary>
        public MoveCardsAction MoveCards(BaseController source, IEnumerable<CardController> cards, LocationController singleDestination = null, Dictionary<CardController, LocationController> destinations = null)
        {
            if (destinations == null)
            {
                destinations = new Dictionary<CardController, LocationController>();
                if (singleDestination != null)
                {
                    foreach (var card in cards)
                    {
                        destinations.Add(card, singleDestination);
                    }
                }
            }
            return new MoveCardsAction(this, source, cards, destinations);
        }

        /// <summary>
        /// Routes each card to a discard by kind. An owned power card goes to its owner spirit's
        /// discard, an unowned major to MajorPowerDiscard, any other unowned power to
        /// MinorPowerDiscard, and a fear card to FearDiscard. Other card types get no destination
        /// entry but still stay in the cards passed to the action.
        /// </summary>
        public DiscardCardsAction DiscardCards(BaseController source, IEnumerable<CardController> cards)
        {
            Dictionary<CardController, LocationController> destinations = new Dictionary<CardController, LocationController>();
            foreach (var card in cards)
            {
                if (card is PowerCardController)
                {
                    PowerCardController powerCard = card as PowerCardController;
                    if (powerCard.OwnerSpiritController != null)
                    {
                        destinations.Add(card, powerCard.OwnerSpiritController.Discard);
                    }
                    else if (powerCard.PowerType == PowerType.Major)
                    {
                        destinations.Add(card, MajorPowerDiscard);
                    }
                    else
                    {
                        destinations.Add(card, MinorPowerDiscard);
                    }
                }
                else if (card is FearCardController)
                {
                    destinations.Add(card, FearDiscard);
                }
            }

            return new DiscardCardsAction(this, source, cards, destinations);
        }

        #endregion Card Actions

        #region Misc actions

        public DefendAction DefendLand(BaseController source, LandController targetLand, int defenseAmount)
        {
            // Wraps the single land in an array so one DefendAction type serves both overloads.
            return new DefendAction(this, source, new LandController[] { targetLand }, defenseAmount);
        }

        public DefendAction DefendLands(BaseController source, IEnumerable<LandController> targetLands, int defenseAmount)
        {
            return new DefendAction(this, source, targetLands, defenseAmount);
        }

        public UsePowerAction UsePower(BaseController source, SpiritController spiritUsingPower, PowerController powerToUse, PowerTargetController powerTarget, Dictionary<ElementType, int> elementsInUse, BaseModel repeatSource)
        {
            return new UsePowerAction(this, source, spiritUsingPower, powerToUse, powerTarget, elementsInUse, repeatSource);
        }

        #endregion Misc actions

        #region status effects

        public AddStatusEffectAction AddStatusEffect(BaseController source, StatusEffectController effect)
        {
            return new AddStatusEffectAction(this, source, effect);
        }

        public ExpireStatusEffectAction ExpireStatusEffect(BaseController source, StatusEffectController effect)
        {
            return new ExpireStatusEffectAction(this, source, effect);
        }

        #endregion status effects

        #region Other actions

        public CancelAction CancelAction(BaseController source, GameAction actionToCancel)
        {
            return new CancelAction(this, source, actionToCancel);
        }

        public ChangeStateAction ChangeState(BaseController source, StateController toStateController)
        {
            return new ChangeStateAction(this, source, toStateController);
        }

        public ChangeSpiritPhaseStatusAction ChangeSpiritPhaseStatus(BaseController source, SpiritController spirit, SpiritPhaseStatus? status)
        {
            return new ChangeSpiritPhaseStatusAction(this, source, spirit, status);
        }

        public SpiritUniqueAction DoSpiritUniqueAction(BaseController source, SpiritController spiritWithAction, IEnumerable<PieceController> piecesToAffect)
        {
            return new SpiritUniqueAction(this, source, spiritWithAction, piecesToAffect);
        }

        public SpiritUniqueAction DoSpiritUniqueAction(IEnumerable<BaseController> sources, SpiritController spiritWithAction, IEnumerable<PieceController> piecesToAffect)
        {
            return new SpiritUniqueAction(this, sources, spiritWithAction, piecesToAffect);
        }

        public ScenarioUniqueAction DoScenarioUniqueAction(BaseController source, LocationController locationForAction = null)
        {
            return new ScenarioUniqueAction(this, source, locationForAction);
        }

        public ModifyMaxHealthAction ModifyMaxHealth(BaseController source, IEnumerable<IslandPieceController> piecesToModify, int healthModifier)
        {
            return new ModifyMaxHealthAction(this, source, piecesToModify, healthModifier);
        }

        public ModifyPowersAction ModifyPowers(BaseController source, IEnumerable<PowerController> powersToModify, bool resetPower, bool? powerSpeed = null, SpiritController modifyBySpiritRule = null)
        {
            return new ModifyPowersAction(this, source, powersToModify, resetPower, powerSpeed, modifyBySpiritRule);
        }

        public MessageAction SendMessage(BaseController source, string message, MessagePriority messagePriority = MessagePriority.Standard)
        {
            return new MessageAction(this, source, message, messagePriority);
        }

        /// <summary>
        /// Builds in every land that the invader card selects, one BuildAction at a time in list
        /// order; a null card does nothing. When the source is a StateController, a land list
        /// already recorded in this state's journal is reused instead of recomputing it.
        /// </summary>
        public IEnumerator BuildInLands(BaseController source, InvaderCardController invaderCard)
        {
            if (invaderCard != null)
            {
                var landTypes = invaderCard.ToInvaderCard().LandTypes;
                IEnumerable<LandController> landsToBuildIn = null;

                if (source is StateController)
                {
                    var journalEntry = Journal.FindJournalEntriesThisState<InvaderStateJournalEntry>(je => true).FirstOrDefault();
                    if (journalEntry != null)
                    {
                        // If FindLandControllers returns null, the null-conditional leaves
                        // landsToBuildIn null, so the lands are computed below.
                        landsToBuildIn = FindLandControllers(journalEntry.LandsToActUpon)?.ToList();
                    }
                }

                if (landsToBuildIn == null)
                {
                    // Because && binds tighter than ||, a land qualifies if its type is on the
                    // card, or if the card lists Coastal and the land is coastal. Either way it
                    // must also pass ShouldBuildInLand.
                    landsToBuildIn = FindLandControllers(source, l => (landTypes.Contains(l.LandType) || landTypes.Contains(LandType.Coastal) && l.IsCoastal(source)) && ShouldBuildInLand(l)).ToList();

                    if (source is StateController)
                    {
                        // Recording the computed lands lets a later call during the same state
                        // find them through the lookup above.
                        Journal.RecordInvaderStateJournalEntry(landsToBuildIn.Select(l => l.Land).ToList());
                    }
                }

                foreach (var land in landsToBuildIn)
                {
                    var action = BuildLand(source, land);
                    var enumerator = DoAction(action);
                    ExhaustCoroutine(enumerator);
                    yield return StartCoroutine(enumerator);
                }
            }
        }

        /// <summary>
        /// For each Spirit in play, call SelectLocationsAndDoAction to give that Spirit the option of performing an action on a selected location (land in play by default).
        /// </summary>
        public IEnumerator EachPlayerSelectsLandAndPerformsAction(BaseController source, Func<SpiritController, LandController, bool> landCritieria, 
            Func<BaseController, SpiritController, LandController, IEnumerator> actionToPerform, SelectLocationReason reason, bool isOptional = false, 
            List<SelectLocationActivation> storedResultsLocation = null, bool eliminateOptions = false, Func<IEnumerator> performAfterSelection = null,
            RuleActionType? ruleActionType = null, string criteriaDescription = "lands")
        {
            // Both lists are shared across all spirits. With eliminateOptions, a land picked by an
            // earlier spirit is excluded for later ones, and every selection passes the same
            // storedMessage list.
            List<LocationController> selectedLocations = new List<LocationController>();
            List<MessageAction> storedMessage = new List<MessageAction>();
            foreach (var spirit in SpiritControllers)
            {
                // A location qualifies only if it is a land in play, not already taken when
                // options are being eliminated, and accepted by landCritieria for this spirit.
                Func<LocationController, bool> criteria = (l) =>
                {
                    if(l.IsLand && IsLandInPlay(source, l.ToLand()))
                    {
                        if(!eliminateOptions || !selectedLocations.Contains(l))
                        {
                            return landCritieria(spirit, l.ToLand());
                        }
                    }
                    return false;
                };
                // The land is recorded as selected before its action runs, so the elimination
                // check sees it even while that action is still in progress.
                Func<BaseController, LocationController, IEnumerator> performAction = (BaseController selectionSource, LocationController l) => 
                {
                    selectedLocations.Add(l);

                    // When a rule action type is given, the action is wrapped and run through
                    // PerformRuleAction instead of being called directly.
                    if (ruleActionType != null)
                    {
                        Func<BaseController, IEnumerator> ruleAction = (bc) => actionToPerform(bc, spirit, l.ToLand());
                        return PerformRuleAction(selectionSource, ruleAction, (RuleActionType)ruleActionType);
                    }
                    else
                    {
                        return actionToPerform(selectionSource, spirit, l.ToLand());
                    }
                };

                // A new skip list for each spirit. It is read after the selection to decide
                // whether to stop the loop.
                List<bool> storedSkips = new List<bool>();
                // Asks only this spirit to choose, allowing a single land per spirit.
                var enumerator = SelectLocationsAndDoAction(source, criteria, performAction, reason, storedResultsLocation, 1, spirit.ToEnumerable(), isOptional,
                                                        eliminateOptions, null, false, false, storedSkips, criteriaDescription, storedMessage: storedMessage);
                ExhaustCoroutine(enumerator);
                yield return StartCoroutine(enumerator);

                // Runs after each spirit's selection, not once at the end. A null enumerator from
                // the callback is ignored.
                if(performAfterSelection != null)
                {
                    enumerator = performAfterSelection();
                    if(enumerator != null)
                    {
                        ExhaustCoroutine(enumerator);
                        yield return StartCoroutine(enumerator);
                    }
                }

                // If this spirit skipped, the loop ends and the remaining spirits get no
                // selection.
                if(storedSkips.Any(s => s))
                {
                    break;
                }
            }
        }

        #endregion Other actions
    }
}
