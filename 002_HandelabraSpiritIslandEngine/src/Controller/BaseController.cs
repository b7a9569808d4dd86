/*
 * Serves as the shared base for game controllers. Each controller keeps the GameController it was
 * built with, and most members pass lookups for cards, lands, pieces, states, spirits, locations
 * and powers on to it. Many of the piece, state and location lookups return null when that
 * GameController is null. A set of virtual Ask hooks returns null by default to mean no opinion,
 * and subclasses override the ones they answer. Property helpers pass through to BaseModel, and
 * AddTrigger registers triggers with this controller as their owner.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using Handelabra.SpiritIsland.Engine.Model;

using System.Collections;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public abstract class BaseController
    {
        public const string LookupCardByInstanceIdentifier = "LookupCardByInstanceIdentifier";

        /// <summary>
        /// Cache for FindSourcesRecursive only; it holds the last list that was built, which is
        /// either empty or holds a single controller.
        /// </summary>
        private IEnumerable<BaseController> _sourcesRecursive;

        public abstract BaseModel BaseModel { get; }

        /// <summary>
        /// The null-conditional means Identifier and Title are null, rather than throwing, while
        /// BaseModel is null.
        /// </summary>
        public virtual string Identifier => BaseModel?.Identifier;

        public virtual string Title => BaseModel?.Title;

        public GameController GameController { get; private set; }

        /// <summary>
        /// True for CardController and for any class derived from it.
        /// </summary>
        public bool IsCard => this is CardController;

        protected IEnumerable<SpiritController> SpiritControllers => GameController.SpiritControllers;

        protected BlightCardController BlightCardController => GameController.BlightCardController;

        protected int NumberOfSpirits => GameController.NumberOfSpirits;

        protected Journal Journal => GameController.Journal;

        public BaseController(GameController gameController)
        {
            GameController = gameController;
        }

        /// <summary>
        /// Subclasses override this to return false when their disabled activations should not stop
        /// the game from continuing.
        /// </summary>
        public virtual bool DisabledActivationsShouldBlockContinue => true;

        /// <summary>
        /// Gives the same result as IsModel: both compare with == against BaseModel.
        /// </summary>
        public bool IsBaseModel(BaseModel baseModel)
        {
            return BaseModel == baseModel;
        }

        /// <summary>
        /// Registers this controller with the GameController for the given ask type.
        /// </summary>
        public void AddToAskList(AskType askType)
        {
            GameController.AddToAskList(askType, this);
        }

        /// <summary>
        /// Returns Title, so the result can be null when the model or its title is missing.
        /// </summary>
        public override string ToString()
        {
            return Title;
        }

        public IslandPieceController CreateIslandPiece(IslandPieceType type)
        {
            return GameController.CreateIslandPiece(type);
        }

        protected IEnumerable<T> FindActivations<T> (Func<T, bool> criteria) where T : Activation
        {
            return GameController.FindActivations<T>(criteria);
        }

        protected CardController FindCardController(Card card)
        {
            return GameController.FindCardController(card);
        }

        protected CardController FindCardController(Func<CardController, bool> criteria)
        {
            return GameController.FindCardController(criteria);
        }

        protected IEnumerable<CardController> FindCardControllers(IEnumerable<Card> cards)
        {
            return GameController.FindCardControllers(cards);
        }

        protected IEnumerable<CardController> FindCardControllers(Func<CardController, bool> criteria)
        {
            return this.GameController.FindCardControllers(criteria);
        }

        /// <summary>
        /// Returns a list holding only mySource, not a walk of its sources. Without a stop type the
        /// list is cached and reused while later calls pass the same source. With a stop
        /// type a new list is always built, and mySource must not be null or GetType throws.
        /// </summary>
        protected IEnumerable<BaseController> FindSourcesRecursive(BaseController mySource, Type stopWhenTypeFound = null)
        {
            // The list is rebuilt when there is no cache, when a stop type is given, or when the
            // cached list lacks mySource. Example: a call with A caches [A], a later call with B
            // rebuilds it as [B], and a call with A again rebuilds it as [A]. A null mySource
            // caches an empty list, which never contains null, so every later call with null
            // rebuilds it.
            if (_sourcesRecursive == null || stopWhenTypeFound != null || !_sourcesRecursive.Contains(mySource))
            {
                var myList = new List<BaseController>();
                if (mySource != null)
                    myList.Add(mySource);
                // The early return skips the assignment below, so the cache is left as it was when
                // the type matches.
                if (stopWhenTypeFound != null && mySource.GetType() == stopWhenTypeFound)
                    return myList;
                // When a stop type is given but does not match, the new list still replaces the
                // cache.
                _sourcesRecursive = myList;
            }
            return _sourcesRecursive;
        }

        protected LandController FindHighestNumberedLandOnBoard(LandType landType, IslandBoardController islandBoard)
        {
            return GameController.FindHighestNumberedLandOnBoard(this, landType, islandBoard);
        }

        protected StateController FindStateController(StateType stateType)
        {
            // Like most lookups below, this one returns null instead of throwing when there is no
            // GameController. The land, card, power and spirit lookups have no such guard.
            if (GameController != null)
                return GameController.FindStateController(stateType);
            return null;
        }

        protected StateController FindStateController(Func<StateController, bool> criteria)
        {
            if (GameController != null)
                return GameController.FindStateController(criteria);
            return null;
        }

        protected StateController FindStateController(State state)
        {
            if (GameController != null)
                return GameController.FindStateController(state);
            return null;
        }

        protected IEnumerable<LandController> FindLandControllers(IEnumerable<Land> lands)
        {
            return GameController.FindLandControllers(lands);
        }

        protected IEnumerable<LandController> FindLandControllers(IEnumerable<string> identifiers)
        {
            // Keeps each land whose Identifier appears in identifiers, which is checked once per
            // land. This overload and the land lookups below pass this controller and false on to
            // the GameController.
            return GameController.FindLandControllers(this, l => identifiers.Contains(l.Identifier), false);
        }

        protected IslandBoardController FindIslandBoardController(IslandBoard board)
        {
            return GameController.FindIslandBoardController(board);
        }

        protected SpiritController FindSpiritController(Spirit spirit)
        {
            return GameController.FindSpiritController(spirit);
        }

        protected SpiritController FindSpiritController(string spiritIdentifier)
        {
            return GameController.FindSpiritController(spiritIdentifier);
        }

        protected IEnumerable<SpiritController> FindSpiritControllers(Func<SpiritController, bool> spiritCriteria)
        {
            return GameController.FindSpiritControllers(spiritCriteria);
        }

        protected PieceController FindPieceController(Piece piece)
        {
            if (GameController != null)
                return GameController.FindPieceController(piece);
            return null;
        }

        protected PieceController FindPieceController(Func<PieceController, bool> pieceCriteria)
        {
            if (GameController != null)
                return GameController.FindPieceControllerInPlay(pieceCriteria);
            return null;
        }

        protected PieceController FindPieceController(string identifier)
        {
            if (GameController != null)
                return GameController.FindPieceController(identifier);
            return null;
        }

        protected IEnumerable<PieceController> FindPieceControllers(Func<PieceController, bool> pieceCriteria)
        {
            if (GameController != null)
                return GameController.FindPieceControllersInPlay(pieceCriteria);
            return null;
        }

        /// <summary>
        /// The result is materialised with ToList before filtering, and the method always returns a
        /// List, filtered to pieces whose IsInPlay is true when inPlayOnly is set.
        /// </summary>
        protected IEnumerable<PieceController> FindPieceControllers(IEnumerable<Piece> pieces, bool inPlayOnly = false)
        {
            if (GameController != null)
            {
                var pieceControllers = GameController.FindPieceControllers(pieces).ToList();
                if (inPlayOnly)
                    pieceControllers = pieceControllers.Where(p => p.IsInPlay).ToList();
                return pieceControllers;
            }
            return null;
        }

        protected IslandPieceController FindIslandPieceController(string identifier)
        {
            if (GameController != null)
                return GameController.FindIslandPieceController(identifier);
            return null;
        }

        protected IslandPieceController FindIslandPieceController(IslandPiece piece)
        {
            if (GameController != null)
                return GameController.FindIslandPieceController(piece);
            return null;
        }

        /// <summary>
        /// damageTarget must not be null, because IsIslandPiece is read first. A target that is an
        /// IslandPiece is looked up to find its controller, and one that is already an
        /// IslandPieceController is returned as is. Any other target returns null.
        /// </summary>
        protected IslandPieceController FindIslandPieceController(DamageTargetController damageTarget)
        {
            if (damageTarget.IsIslandPiece)
            {
                IslandPieceController islandPieceController = null;
                if (damageTarget is IslandPiece)
                {
                    islandPieceController = FindIslandPieceController(damageTarget as IslandPiece);
                }
                else if(damageTarget is IslandPieceController)
                {
                    islandPieceController = damageTarget as IslandPieceController;
                }
                return islandPieceController;
            }
            return null;
        }

        protected IEnumerable<IslandPieceController> FindIslandPieceControllers(Func<IslandPieceController, bool> pieceCriteria)
        {
            if (GameController != null)
                return GameController.FindIslandPieceControllers(pieceCriteria);
            return null;
        }

        protected IEnumerable<IslandPieceController> FindIslandPieceControllers(IEnumerable<IslandPiece> pieces)
        {
            // The result is copied into a List, so callers get a fixed snapshot rather than a lazy
            // query.
            if (GameController != null)
                return GameController.FindIslandPieceControllers(pieces).ToList();
            return null;
        }

        protected IEnumerable<PresenceController> FindPresenceControllers(IEnumerable<Presence> presence)
        {
            if (GameController != null)
                return GameController.FindPresenceControllers(presence);
            return null;
        }

        protected PresenceTrackNodeController FindPresenceTrackNodeController(PresenceTrackNode node)
        {
            return GameController.FindPresenceTrackNodeController(node);
        }

        protected LocationController FindLocationController(Location location)
        {
            if (GameController != null)
                return GameController.FindLocationController(location);
            return null;
        }

        protected LocationController FindLocationController(string identifier)
        {
            if (GameController != null)
                return GameController.FindLocationController(identifier);
            return null;
        }

        protected LocationController FindLocationController(Func<LocationController, bool> criteria)
        {
            return GameController.FindLocationController(criteria);
        }

        protected LandController FindLandController(Func<LandController, bool> landCriteria)
        {
            return GameController.FindLandController(this, landCriteria, false);
        }

        protected LandController FindLandController(Land land)
        {
            return GameController.FindLandController(land);
        }

        protected IEnumerable<LandController> FindLandControllers(Func<LandController, bool> landCriteria)
        {
            return GameController.FindLandControllers(this, landCriteria, false);
        }

        protected PowerTargetController FindPowerTargetController(PowerTarget target)
        {
            return GameController.FindPowerTargetController(target);
        }

        protected IEnumerable<PowerController> FindPowerControllers(IEnumerable<Power> powers)
        {
            return GameController.FindPowerControllers(powers);
        }

        /// <summary>
        /// A null criteria is passed straight on to the GameController.
        /// </summary>
        protected bool IsActivated<T> (Func<T, bool> criteria = null) where T : Activation
        {
            return GameController.IsActivated<T>(criteria);
        }

        protected bool HasActivations(BaseController source)
        {
            return GameController.HasActivations(source);
        }

        /// <summary>
        /// A hook that does nothing by default; subclasses override it to change a use-power
        /// activation in place.
        /// </summary>
        public virtual void AskIfModifiesUsePowerActivation(UsePowerActivation activation)
        {
        }

        /// <summary>
        /// A simple membership test on the GameController's set of practice modes.
        /// </summary>
        public bool IsPracticeModeInUse(PracticeModeType mode)
        {
            if (GameController.PracticeModeTypes.Contains(mode))
                return true;
            return false;
        }

        public bool IsCurrentState(StateType stateType)
        {
            return GameController.IsCurrentState(stateType);
        }

        public bool IsModel(BaseModel baseModel)
        {
            return BaseModel == baseModel;
        }

        /// <summary>
        /// Uses the default equality of Contains and throws if baseModels is null.
        /// </summary>
        public bool IsOneOfTheseModels(IEnumerable<BaseModel> baseModels)
        {
            return baseModels.Contains(BaseModel);
        }

        /// <summary>
        /// Only the first stored activation is checked; a null or empty sequence counts as no
        /// selection.
        /// </summary>
        public bool DidSelectPiece(IEnumerable<SelectPieceActivation> activation)
        {
            return activation != null && activation.Any() && activation.First().SelectedPiece != null;
        }

        /// <summary>
        /// Unlike the overload above, this one has no null check, so activation must not be null.
        /// </summary>
        public bool DidSelectPiece(SelectPieceActivation activation)
        {
            return activation.SelectedPiece != null;
        }

        public bool DidSelectPieces(IEnumerable<SelectPiecesActivation> activation)
        {
            return activation != null && activation.Any() && activation.First().SelectedPieces != null;
        }

        public bool DidSelectLocation(IEnumerable<SelectLocationActivation> activation)
        {
            return activation != null && activation.Any() && activation.First().SelectedLocation != null;
        }

        /// <summary>
        /// First() throws on an empty sequence, so call DidSelectPiece before this.
        /// </summary>
        public PieceController GetSelectedPiece(IEnumerable<SelectPieceActivation> activation)
        {
            return activation.First().SelectedPiece;
        }

        /// <summary>
        /// Like GetSelectedPiece, this reads only the first activation and throws when the sequence
        /// is empty.
        /// </summary>
        public IEnumerable<PieceController> GetSelectedPieces(IEnumerable<SelectPiecesActivation> activation)
        {
            return activation.First().SelectedPieces;
        }

        /// <summary>
        /// True only when the first stored result pushed at least one piece; a null or empty
        /// sequence gives false.
        /// </summary>
        public bool DidPushPieces(IEnumerable<PushPiecesActivation> storedResults)
        {
            if (storedResults != null && storedResults.Any() && storedResults.First().PiecesPushed.Any())
                return true;
            return false;
        }

        /// <summary>
        /// Returns null when there is no stored result, so callers must check for it.
        /// </summary>
        public IEnumerable<LandController> GetLandsPushedInto(IEnumerable<PushPiecesActivation> storedResults)
        {
            if (storedResults != null && storedResults.Any())
                return storedResults.First().LandsPushedInto;
            return null;
        }

        /// <summary>
        /// index chooses which stored selection to read; the default of 0 is the first one.
        /// </summary>
        public CardController GetSelectedCard(IEnumerable<SelectCardActivation> storedResults, int index = 0)
        {
            return GameController.GetSelectedCard(storedResults, index);
        }

        public bool DidSelectCard(IEnumerable<SelectCardActivation> storedResults, int index = 0)
        {
            return GameController.DidSelectCard(storedResults, index);
        }

        public LocationController GetSelectedLocation(IEnumerable<SelectLocationActivation> storedResults, int index = 0)
        {
            return GameController.GetSelectedLocation(storedResults, index);
        }

        public bool DidSelectLocation(IEnumerable<SelectLocationActivation> storedResults, int index = 0)
        {
            return GameController.DidSelectLocation(storedResults, index);
        }

        /// <summary>
        /// All of the Ask hooks below return null to mean no opinion. A subclass returns a value
        /// only for the questions it answers; AdversaryLevelController does this for damage amount.
        /// </summary>
        public virtual StateController AskForNextStateController(StateController fromStateController, StateController toStateController)
        {
            return null;
        }

        public virtual int? AskForBlightCardBlightedIslandNumberPerPlayerAdjustment(BlightCardController blightCard)
        {
            return null;
        }

        public virtual int? AskForDefenseValueAdjustment(LandController land)
        {
            return null;
        }

        public virtual int? AskForDamageAmountAdjustment(DamageSource damageSource)
        {
            return null;
        }

        public virtual int? AskForEnergyCostAdjustment(BaseController source, PowerCardController powerCardController)
        {
            return null;
        }

        /// <summary>
        /// forPowerTargeting lets an override answer differently when the question is part of power
        /// targeting.
        /// </summary>
        public virtual bool? AskIfContainsSacredSite(SpiritController spirit, LandController land, bool forPowerTargeting = false)
        {
            return null;
        }

        public virtual bool? AskForPowerSpeed(BaseController source, PowerController power)
        {
            return null;
        }

        public virtual LandType? AskForLandType(LandController land)
        {
            return null;
        }

        public virtual bool? AskIfLandIsInPlay(BaseController source, LandController land)
        {
            return null;
        }

        public virtual bool? AskIfShouldBuildInLand(LandController land)
        {
            return null;
        }

        public virtual bool? AskIfSpiritOwnsPresence(SpiritController spirit, PresenceController presence, bool forPowerTargeting = false)
        {
            return null;
        }

        public virtual int? AskPowerRange(PowerController power)
        {
            return null;
        }

        public virtual bool? AskIfDahanDealSimultaneousDamage(LandController land)
        {
            return null;
        }

        public virtual bool? AskIfPreventsAutoRavage(List<LandController> landsToRavage)
        {
            return null;
        }

        /// <summary>
        /// ignoreInvaderDamage is passed in by the caller so that an override can judge the ravage
        /// with invader damage left out.
        /// </summary>
        public virtual bool? AskIfCanLoseFromRavage(List<LandController> landsToRavage, bool ignoreInvaderDamage = false)
        {
            return null;
        }

        public virtual bool? AskIfCanWinFromRavage(List<LandController> landsToRavage, bool ignoreInvaderDamage = false)
        {
            return null;
        }

        public virtual bool? AskIfLandCanBeRavaged(LandController landController)
        {
            return null;
        }

        public virtual int? AskForIslandPieceHealthAdjustment(IslandPieceController piece, LocationController origin, LocationController destination)
        {
            return null;
        }

        public virtual bool? AskIfLandCanBeBlighted(LandController landController)
        {
            return null;
        }

        /// <summary>
        /// Returning true here pairs with PerformReplacementEnding, which by default only yields
        /// one null.
        /// </summary>
        public virtual bool? AskIfShouldReplaceEnding(EndingResult endingResult)
        {
            return null;
        }
        public virtual IEnumerator PerformReplacementEnding()
        {
            yield return null;
        }

        /// <summary>
        /// setDamageInstead is passed so that an override can tell a set-damage call apart from a
        /// normal damage call.
        /// </summary>
        public virtual bool? AskIfDamageShouldBePretend(BaseController source, List<DamageSource> damageSources, bool setDamageInstead)
        {
            return null;
        }

        /// <summary>
        /// Every property helper below writes to or reads from BaseModel, so each one needs a
        /// non-null BaseModel.
        /// </summary>
        protected void ClearProperty(string key)
        {
            BaseModel.ClearProperty(key);
        }

        protected void SetPropertyString (string key, string value)
        {
            BaseModel.SetPropertyString(key, value);
        }

        protected void SetPropertyBool(string key, bool? value)
        {
            BaseModel.SetPropertyBool(key, value);
        }

        protected void SetPropertyInt(string key, int? value)
        {
            BaseModel.SetPropertyInt(key, value);
        }

        protected void IncrementIntProperty(string key)
        {
            BaseModel.IncrementProperty(key);
        }

        /// <summary>
        /// defaultValue is returned when the key is not set; it is null unless given.
        /// </summary>
        protected int? GetPropertyInt(string key, int? defaultValue = null)
        {
            return BaseModel.GetPropertyInt(key, defaultValue);
        }

        protected bool GetPropertyBool(string key, bool valueIfNotSet)
        {
            return BaseModel.GetPropertyBool(key, valueIfNotSet);
        }

        /// <summary>
        /// Passes null as the default, so an unset key reads as null.
        /// </summary>
        protected string GetPropertyString(string key)
        {
            return BaseModel.GetPropertyString(key, null);
        }

        /// <summary>
        /// Subclasses override this to register their triggers and call the base first, as
        /// AdversaryController does.
        /// </summary>
        public virtual void AddTriggers()
        {
        }

        /// <summary>
        /// The returned ITrigger is the handle to pass to RemoveTrigger later. The default priority
        /// is Standard.
        /// </summary>
        public ITrigger AddTrigger<T>(Func<T, bool> criteria, Func<T, IEnumerator> response, TriggerTiming triggerTiming, TriggerPriority triggerPriority = TriggerPriority.Standard) where T : GameAction
        {
            return GameController.AddTrigger(this, criteria, response, triggerTiming, triggerPriority);
        }

        public void RemoveTrigger(ITrigger trigger)
        {
            GameController.RemoveTrigger(trigger);
        }

        /// <summary>
        /// The type test needs an exact match, so a subclass of T does not count. A null criteria
        /// accepts any activation of that exact type.
        /// </summary>
        bool IsGameAction<T> (Activation action, Func<T, bool> criteria) where T : Activation
        {
            if (criteria == null)
            {
                criteria = (T a) => true;
            }

            if (action.GetType().Equals(typeof(T)) && criteria(action as T))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// This works the same as IsGameAction but uses a direct cast, which is safe because the
        /// exact type match is checked first.
        /// </summary>
        bool IsActivation<T> (Activation activation, Func<T, bool> criteria) where T : Activation
        {
            if (criteria == null)
            {
                criteria = (T a) => true;
            }

            if (activation.GetType().Equals(typeof(T)) && criteria((T)activation))
                return true;

            return false;
        }
    }
}
