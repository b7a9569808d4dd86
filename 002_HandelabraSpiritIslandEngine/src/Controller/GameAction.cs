using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public abstract class GameAction : BaseControllerSourced
    {
        #region Property Overrides

        public override BaseModel BaseModel { get { return SourceModel; } }

        #endregion Property Overrides

        #region Properties

        private List<GameAction> _subActions;
        protected Game Game { get { return GameController.Game; } }

        #endregion Properties

        #region Boolean Properties

        /// <summary>
        /// Set to true when this action is finished - in DoAction or something similar.
        /// </summary>
        public bool IsFinished { get; private set; }

        /// <summary>
        /// Set this to true when processing an action that came from the journal.
        /// </summary>
        public bool IsContinuingGame { get; private set; }

        /// <summary>
        /// Whether this action was successful or not. Typically only set in a CancelAction.
        /// </summary>
        public bool IsSuccessful { get; private set; }

        public bool IsFromSavedGame{ get; private set;}

        public virtual bool IsRuleAction { get { return false; } }

        /// <summary>
        /// These classify by runtime type. Any subclass of the named action counts too.
        /// </summary>
        public bool IsBlightAction { get { return this is ResolveBlightCardEffectAction; } }
        public bool IsFearAction { get { return this is ResolveFearCardAction;} }
        public bool IsInvaderAction { get { return this is InvaderAction; } }
        public virtual bool IsSpiritAction { get { return this is SpiritAction; } }

        /// <summary>
        /// True if all main logic for this game action is contained in a coroutine.
        /// False if it is stored in an Action that runs immediately with little to no delay.
        /// </summary>
        public virtual bool ShouldUseCoroutines { get { return true; } }

        public virtual bool ShouldCallBeforeAction { get { return false; } }
        public virtual bool ShouldCallAfterAction { get { return false; } }

        #endregion Boolean Properties

        #region ReadOnlies

        /// <summary>
        /// This exposes the live list, so sub-actions added later show up to existing enumerators.
        /// Changing the list during enumeration throws.
        /// </summary>
        public IEnumerable<GameAction> SubActions { get { return _subActions; } }

        /// <summary>
        /// Used when this action is a re-enactment from a saved game. Only valid while the journal is 
        /// active playing this back.
        /// </summary>
        public int? JournalIndex { get; protected set; }

        #endregion ReadOnlies

        #region Overrides

        public override string Identifier
        {
            get
            {
                // The identifier is null-indexed ("Type-") until a journal index is set, so
                // actions of the same type share an identifier outside replay.
                return string.Format("{0}-{1}", GetType(), JournalIndex);
            }
        }
        #endregion Overrides

        #region Constructors

        /// <summary>
        /// Construct using just one source. It will be a list of one automatically.
        /// </summary>
        public GameAction(GameController gameController, BaseController source) : this(gameController, source.ToEnumerable())
        {
        }

        /// <summary>
        /// Normal Constructor.
        /// </summary>
        public GameAction(GameController gameController, IEnumerable<BaseController> sources) : base(gameController, sources)
        {
            // Actions start as successful; only an explicit SetSuccessful(false) marks failure.
            IsContinuingGame = false;
            IsSuccessful = true;
            IsFromSavedGame = false;

            _subActions = new List<GameAction>();

            // Add this action to the SubActions of all of its parents
            List<GameAction> parents = FindTypeInSourceChain<GameAction>();
            foreach (GameAction parent in parents)
            {
                parent.AddSubAction(this);
            }
            JournalIndex = null;
        }
        #endregion Constructors

        #region Actions

        /// <summary>
        /// Performs this action. Uses a non-coroutine call that completes before it ends.
        /// </summary>
        public virtual void DoAction()
        {
            // Exactly one of DoAction or DoActionCoroutine is meant to run, chosen by
            // ShouldUseCoroutines. Calling the wrong one only logs an error and does nothing.
            if (ShouldUseCoroutines)
            {
                Log.Error(GetType().Name + ".DoAction was called even though ShouldUseCoroutines was true!");
                return;
            }
            else
            {
                // this should never get polled based on the GameController.
                Log.Error(GetType().Name + ".DoAction was called, but was not defined, even though ShouldUseCoroutines was false!");
            }
        }

        /// <summary>
        /// Performs this action. Uses a coroutine to allow for asynchronous activity.
        /// </summary>
        public virtual IEnumerator DoActionCoroutine()
        {
            if (ShouldUseCoroutines)
            {
                Log.Error(GetType().Name + ".DoActionCoroutine was called, but was not defined, even though ShouldUseCoroutines was true!");
            }
            else
            {
                // this should never get polled based on the GameController.
                Log.Error(GetType().Name + ".DoActionCoroutine was called even though ShouldUseCoroutines was false!");
            }
            // This yields once so the coroutine still advances even when not overridden.
            yield return null;
        }
        public virtual IEnumerator BeforeAction()
        {
            yield return null;
        }
        public virtual IEnumerator AfterAction()
        {
            yield return null;
        }
        #endregion Actions

        public override string ToString()
        {
            return "[" + GetType().Name + ": Source: " + SourceString + "]";
        }

        /// <summary>
        /// Returns true if the game action is completed and there are no more activations - 
        /// including saved or blocked gameActions
        /// </summary>
        public virtual bool IsResolved()
        {
            // Finished alone is not enough; pending activations, including saved or blocked ones,
            // keep the action unresolved.
            return IsFinished && !HasActivations(this);
        }

        public void SetSuccessful(bool successful)
        {
            IsSuccessful = successful;
        }

        public virtual bool ShouldSaveBeforeAction()
        {
            return false;
        }

        public virtual bool ShouldClearSavesBeforeAction()
        {
            return false;
        }

        public virtual bool ShouldSaveAfterAction()
        {
            return false;
        }

        public virtual bool ShouldClearSavesAfterAction()
        {
            return false;
        }

        public virtual bool ShouldNotifyView()
        {
            // Journal replay suppresses view notifications so a restored game does not replay its
            // visuals.
            if (IsContinuingGame)
            {
                return false;
            }
            return true;
        }

        #region Methods

        public abstract string ToFriendlyString(bool pastTense = true);

        // Get a list of the sources of this action and all parent actions.
        public IEnumerable<BaseController> GetSourcesRecursive()
        {
            return FindSourcesRecursive(SourceController);
        }

        // Mark this action to reflect that it has finished. This allows things to pick up where they left off.
        public void SetIsFinished(bool finished)
        {
            IsFinished = finished;
        }

        public void AddSubAction(GameAction gameAction)
        {
            // The sub-action is pushed up to every ancestor, so each holds all its descendants,
            // not only direct children. The Contains check stops the same action from being listed
            // twice when it arrives both from construction and from a child.
            List<GameAction> parents = FindTypeInSourceChain<GameAction>();
            foreach (GameAction parent in parents)
            {
                parent.AddSubAction(gameAction);
            }
            if (!_subActions.Contains(gameAction))
            {
                _subActions.Add(gameAction);
            }
        }

        public bool HasSubActions(Func<GameAction, bool> subActionCriteria = null)
        {
            // A null criterion counts any sub-action.
            if (subActionCriteria == null)
            {
                subActionCriteria = a => true;
            }
            return SubActions.Where(subActionCriteria).Any();
        }

        public virtual RuleActionType? GetRuleActionType()
        {
            return null;
        }

        /// <summary>
        /// Used only by MidCoroutineChoiceSelectionDecision
        /// </summary>
        public virtual JournalEntry FindMatchingMidCoroutineJournalEntries()
        {
            return null;
        }

        /// <summary>
        /// Returns true if the evaluated criteria (say a Memory/Presence/Token) was pieces moved on the board
        /// Useful for actions that have no targets, but still may cause a Terror Level or Blight Event
        /// </summary>
        /// <param name="criteria"> A Function that evaluates pieces for Moves State</param>
        public virtual bool DoesMovePieces(Func<PieceController, bool> criteria)
        {
            return false;
        }

        /// <summary>
        /// Sets the journal index for this action.
        /// </summary>
        public void SetJournalIndex(int journalIndex)
        {
            // This should only be set while the journal is replaying; the identifier changes once
            // it is set.
            JournalIndex = journalIndex;
        }

        /// <summary>
        /// Performs actions when specific actions are cancelled. 
        /// </summary>
        /// <param name="cancel">The cancelled action.</param>
        public virtual void PerformOnCancel(CancelAction cancel)
        {
            return;
        }

        #endregion Methods
    }
}
