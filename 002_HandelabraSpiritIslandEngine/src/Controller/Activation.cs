/*
 * Defines the base for game activations that a view can proceed, such as moving presence or
 * picking a growth group. Whether one is enabled comes from two things: a list of controllers that
 * have disabled it, and a subclass hook, ShouldBeEnabledNow. Proceed re-checks that state and runs
 * the subclass's DoActivation coroutine. Around it, either the ActivationGroup's before and after
 * hooks run, or every activation is disabled and then enabled again. After that come any
 * registered responses whose use count matches, and the use counter goes up. Deactivation clears
 * the flags, re-enables other activations and tells the group, and journal entries record each use
 * with a snapshot of every activation's state.
 */
using System;
using Handelabra.SpiritIsland.Engine.Model;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public abstract class Activation : BaseControllerSourced
    {
        public abstract string ActivationString { get; }

        public abstract IEnumerator DoActivation();

        public override string Identifier
        {
            get
            {
                // Joins the per-instance number and ActivationString, so instance 7 with
                // ActivationString "Foo" gives "7/Foo".
                return string.Format("{0}/{1}", InstanceNumber, ActivationString);
            }
        }

        /// <summary>
        /// Assigned once, as the last step of the main constructor, from
        /// GameController.GetNextActivationNumber.
        /// </summary>
        public int InstanceNumber { get; private set; } // used to give a unique identifier to each instance

        /// <summary>
        /// Never null after construction: a null argument is replaced by an empty list.
        /// </summary>
        public IEnumerable<SpiritController> DecisionMakers { get; private set; }

        /// <summary>
        /// Delegates to the source controller's model and gives null when there is no source
        /// controller.
        /// </summary>
        public override BaseModel BaseModel
        {
            get
            {
                // no overly specific model yet 
                return (this.SourceController != null) ? this.SourceController.BaseModel : null;
            }
        }

        private bool _enabled;
        /// <summary>
        /// Within this class it is written only by EvaluateIsEnabled, SetEnabled and
        /// OnBaseDeactivation, so it can go stale between those calls.
        /// </summary>
        public bool IsEnabled { get { return this._enabled; } protected set { this._enabled = value; } }

        // should it be possible to use this activation even if it's disabled?
        public bool AllowIfDisabled { get; set; }

        // should this activation persist after being used?
        public bool IsPersistent { get; protected set; }

        /// <summary>
        /// Starts false in the constructor and is only turned on by WatchActions; nothing here
        /// turns it off.
        /// </summary>
        public bool IsWatchingActions { get; private set; }

        // when proceeding this activation, should no others be available?
        public bool IsExclusive { get; private set; }

        // is this activation optional?
        protected bool _isOptional = true;
        public virtual bool IsOptional { get { return this._isOptional; } }

        public Func<Activation, bool> DoNotDisable { get; private set; }

        public ActivationGroup ActivationGroup { get; set; }

        public bool IsGrouped { get { return this.ActivationGroup != null; } }

        public virtual bool HasViewGivenInfo { get; set; }

        /// <summary>
        /// True only while the successful branch of Proceed runs, from before the group or disable
        /// step until after the group or re-enable step.
        /// </summary>
        public bool IsProceeding { get; private set; }

        public bool IsWaiting { get; private set; }

        public bool ViewWillCallProceed { get; set; }

        public bool CanBeUsedByView
        {
            // Excludes an activation that is already proceeding or that the view has said it will
            // proceed, so the view can't start it twice.
            get { return this.IsEnabled && !this.IsProceeding && !this.ViewWillCallProceed; }
        }

        public bool IsActivated { get; private set; }

        /// <summary>
        /// Controllers that currently disable this activation; any entry forces it disabled
        /// whatever ShouldBeEnabledNow says. Add does not check for duplicates, so a source that
        /// disabled twice is listed twice and one non-silent enable removes only one entry.
        /// </summary>
        private List<BaseController> _disabled;

        /// <summary>
        /// Each entry pairs a callback with an optional use count: null runs after every Proceed,
        /// while a number runs only when NumberOfTimesUsed equals it before the increment at the
        /// end of Proceed.
        /// </summary>
        protected List<Tuple<Func<Activation, IEnumerator>, int?>> _responses;

        /// <summary>
        /// Wraps the single source as a sequence and chains to the main constructor.
        /// </summary>
        public Activation(GameController gameController, BaseController source, IEnumerable<SpiritController> decisionMakers, bool isPersistent = false, bool isExclusive = false, bool isOptional = true, bool isGrowthIcon = false, bool skipToAutoResolve = false)
            : this(gameController, source.ToEnumerable(), decisionMakers, isPersistent, isExclusive, isOptional, isGrowthIcon, skipToAutoResolve)
        {
            this._disabled = new List<BaseController>();
        }

        public Activation(GameController gameController, IEnumerable<BaseController> sources, IEnumerable<SpiritController> decisionMakers, bool isPersistent = false, bool isExclusive = false, bool isOptional = true, bool isGrowthIcon = false, bool skipToAutoResolve = false)
            : base(gameController, sources)
        {
            // Every new activation starts activated and with no uses and no disabling sources; the
            // subclass overrides decide the rest.
            this.IsPersistent = isPersistent;
            this._isOptional = isOptional;
            this.IsActivated = true;
            this.DecisionMakers = decisionMakers;
            if (this.DecisionMakers == null)
            {
                this.DecisionMakers = new List<SpiritController>();
            }
            this._responses = new List<Tuple<Func<Activation, IEnumerator>, int?>>();
            this.IsWatchingActions = false;
            this.IsExclusive = isExclusive;
            this.ShouldRecordUseActivationJournalEntry = true;
            this.ShouldRecordUseActivationJournalEntryIfDeactivated = false;
            this.IsGrowthIcon = isGrowthIcon;
            this.SkipToAutoResolve = skipToAutoResolve;
            this.NumberOfTimesUsed = 0;
            this._disabled = new List<BaseController>();
            // Taken last, after all fields are set, because the GameController receives this
            // instance.
            this.InstanceNumber = this.GameController.GetNextActivationNumber(this);
        }

        /// <summary>
        /// A re-evaluation keeps every earlier SetEnabled(false) source and combines them with
        /// ShouldBeEnabledNow.
        /// </summary>
        public void EvaluateIsEnabled()
        {
            // ensure the list exists then evaluate it
            if (_disabled == null)
                _disabled = new List<BaseController>();
            // Subclasses can refresh state inside ShouldBeEnabledNow, so this call can have side
            // effects beyond setting IsEnabled.
            this.IsEnabled = this.BaseShouldBeEnabledNow();
        }

        public bool IsReadyToProceed()
        {
            // GetWarningOutput doubles as the readiness test: any non-null text means not ready,
            // and Proceed logs that text.
            return GetWarningOutput() == null;
        }

        protected virtual string GetWarningOutput()
        {
            return null;
        }

        /// <summary>
        /// Order matters: the flags are cleared and the subclass hook runs before other activations
        /// are re-enabled and the group drops this member. When the group becomes empty, the group
        /// may then re-enable everything.
        /// </summary>
        public void OnBaseDeactivation()
        {
            this.IsEnabled = false;
            this.IsActivated = false;
            this.OnDeactivation();

            // set all activations in the GameController to enabled to make sure that they are re-evaluated
            this.GameController.EnableActivations(this, a => true);

            // if the activation is a part of a group, let the group handler know that this activation is deactivated
            if (this.ActivationGroup != null)
            {
                this.ActivationGroup.OnDeactivation(this);
            }
        }

        public virtual void OnDeactivation()
        {

        }

        /// <summary>
        /// Each call, whether it succeeds or is refused, still runs the matching responses and
        /// increments NumberOfTimesUsed.
        /// </summary>
        public IEnumerator Proceed()
        {
            // Cleared first, so the view's pending-proceed flag is reset even when this call is
            // refused.
            this.ViewWillCallProceed = false;

            // ensure this activation is enabled before proceeding
            this.EvaluateIsEnabled();

            // AllowIfDisabled lets a disabled activation run; readiness is still required.
            if (this.IsEnabled || this.AllowIfDisabled)
            {
                if (this.IsReadyToProceed())
                {
                    IEnumerator coroutine = null;

                    this.GameController.AddProceedingActivation(this);
                    this.IsProceeding = true;

                    // A grouped activation leaves disabling to the group's BeforeUseActivation,
                    // which may also deactivate other members and this one once the group's limit
                    // is reached.
                    if (this.ActivationGroup != null)
                    {
                        coroutine = this.ActivationGroup.BeforeUseActivation(this);
                        this.GameController.ExhaustCoroutine(coroutine);
                        yield return this.GameController.StartCoroutine(coroutine);
                    }
                    else
                    {
                        // disable all other activations while proceeding
                        this.GameController.DisableActivations(this, a => true);
                    }

                    // the actual action of the activation goes here
                    coroutine = this.DoActivation();
                    // Each coroutine is passed to ExhaustCoroutine and then yielded through
                    // StartCoroutine, the same two-step pattern used for every nested coroutine
                    // here.
                    this.GameController.ExhaustCoroutine(coroutine);
                    yield return this.GameController.StartCoroutine(coroutine);

                    // Mirrors the earlier branch: the group decides what to re-enable, or else
                    // every activation is re-enabled.
                    if (this.ActivationGroup != null)
                    {
                        coroutine = this.ActivationGroup.AfterUseActivation(this);
                        this.GameController.ExhaustCoroutine(coroutine);
                        yield return this.GameController.StartCoroutine(coroutine);
                    }
                    else
                    {
                        // re-enable activations once this one is finished proceeding
                        this.GameController.EnableActivations(this, a => true);
                    }

                    // Cleared only after re-enabling, so CanBeUsedByView stays false during the
                    // after-use step.
                    this.IsProceeding = false;
                    this.GameController.RemoveProceedingActivation(this);

                    // Marks the entry from RecordUseActivationJournalEntry or
                    // ConfigureWithUseActivationJournalEntry as completed, if one exists.
                    if (this.UseActivationJournalEntry != null)
                        this.UseActivationJournalEntry.SetCompleted(true);

                    // ShouldSaveAfterActivation is false unless a subclass overrides it.
                    if (ShouldSaveAfterActivation())
                        this.GameController.SuggestSaveNow();
                }
                else
                {
                    Log.Warning(this.GetType().Name + ": View called Proceed(), however " + this.GetWarningOutput() + ".");
                }
            }
            else
            {
                Log.Warning(string.Format("View called Proceed() on Activation while it was disabled. Not proceeding. ({0})", this));
            }

            // Responses run in the order they were added, each to completion before the next.
            foreach (Tuple<Func<Activation, IEnumerator>, int?> response in this._responses)
            {
                // With usesBeforeResponse 0 the response runs on the first Proceed (count 0) and
                // never again; with 2 it runs on the third.
                if (response.Item2 == null || response.Item2 == this.NumberOfTimesUsed)
                {
                    IEnumerator coroutine = response.Item1(this);
                    if (coroutine != null)
                    {
                        this.GameController.ExhaustCoroutine(coroutine);
                        yield return this.GameController.StartCoroutine(coroutine);
                    }
                }
            }

            // Incremented after the responses, so they see the count from before this use.
            this.NumberOfTimesUsed++;
        }

        public bool BaseShouldBeEnabledNow()
        {
            // Both conditions must hold: no disabling source and the subclass hook returning true.
            return this._disabled.Any() == false && this.ShouldBeEnabledNow();
        }

        /// <summary>
        /// Hook for subclasses; the base never blocks enabling.
        /// </summary>
        protected virtual bool ShouldBeEnabledNow()
        {
            return true;
        }

        public virtual string ToFriendlyString()
        {
            return this.Title;
        }

        // start passing all performed Actions through to OnActionCompleted
        public void WatchActions()
        {
            this.IsWatchingActions = true;
        }

        // make this Activation deactivated
        public void DeactivateSelf()
        {
            // if this activation is already deactivated, skip and do base deactivation to clean up
            if (this.GameController.Activations.Contains(this))
            {
                // Still active in the GameController: deactivation goes through the
                // GameController, passing this as both the source and the single target.
                this.GameController.Deactivate(this, new Activation[] { this });
            }
            else
            {
                // call base deactivation here to cover the edge case where 
                // already deactivated activations are told to deactivate again
                this.OnBaseDeactivation();
            }
        }

        public void EnableSelf()
        {
            // Only this activation matches, with itself as the source.
            this.GameController.EnableActivations(this, a => a == this);
        }

        public void DisableSelf()
        {
            this.GameController.DisableActivations(this, a => a == this);
        }

        // set whether the activation can currently be proceeded
        public void SetEnabled(BaseController source, bool enabled, bool silent)
        {
            if (this._disabled == null)
                this._disabled = new List<BaseController>();

            // A null source changes no list but still recomputes IsEnabled.
            if (source != null)
            {
                // is this coming from disabling it?
                if (!enabled)
                {
                    // do not allow the activation to disable itself
                    if (source != this)
                        this._disabled.Add(source);
                }
                else
                {
                    // only clear the source if this isn't a silent disable
                    if (!silent && this._disabled.Contains(source))
                        this._disabled.Remove(source);
                }
            }

            // Recomputed on every call, including silent ones and ones where the source was
            // ignored.
            this.IsEnabled = BaseShouldBeEnabledNow();
        }

        public bool IsDisabledBy(BaseController source)
        {
            return this._disabled.Contains(source);
        }

        public bool IsDisabledBySomeSource(Func<BaseController, bool> criteria = null)
        {
            // A null criteria means any disabling source counts.
            return this._disabled.Any(o => criteria == null || criteria(o));
        }

        public void AddResponse(Func<Activation, IEnumerator> response, int? usesBeforeResponse = null)
        {
            // usesBeforeResponse keeps null for "every use"; see the matching check in Proceed.
            this._responses.Add(Tuple.Create(response, usesBeforeResponse));
        }

        public override string ToString()
        {
            return string.Format("[{0}: InstanceNumber: {1} InstanceIdentifier: {2} Source: {3} IsOptional: {4} IsEnabled: {5}]", this.GetType().Name, this.InstanceNumber, this.ActivationString, this.SourceString, this.IsOptional, this.IsEnabled);
        }

        // is this activation from the source?
        public bool IsSameSource(BaseController source)
        {
            // Compares only SourceController by reference, not the other sources passed to the
            // constructor.
            if (this.SourceController == source)
                return true;
            else
                return false;
        }

        public IEnumerable<BaseController> GetSourcesRecursive()
        {
            return this.FindSourcesRecursive(this.SourceController, null);
        }

        // is this activation a part of the same group?
        public bool IsPartOfGroup(ActivationGroup group)
        {
            // False when either group is null, so two ungrouped activations are not counted as one
            // group.
            return group != null && this.ActivationGroup != null && this.ActivationGroup == group;
        }

        // let this activation know that a flow activation cannot continue until a selector decides what to do
        public void SetIsWaiting(bool isWaiting)
        {
            this.IsWaiting = isWaiting;
        }

        // required to determine what ActivationGroup all of the Activations are a part of to chain together proceeds
        // whenever there are multiple Activations from the same source
        public void SetActivationGroup(ActivationGroup group)
        {
            this.ActivationGroup = group;
        }
        #region Journal

        /// <summary>
        /// Raised by one at the end of every Proceed, used or refused.
        /// </summary>
        public int NumberOfTimesUsed { get; protected set; }

        /// <summary>
        /// Set by RecordUseActivationJournalEntry or ConfigureWithUseActivationJournalEntry, and
        /// marked completed at the end of a successful Proceed.
        /// </summary>
        public UseActivationJournalEntry UseActivationJournalEntry { get; private set; }

        public bool ShouldRecordUseActivationJournalEntry { get; set; }

        public bool ShouldRecordUseActivationJournalEntryIfDeactivated { get; set; }

        public virtual bool ShouldConfigureWithUseActivationJournalEntry { get { return false; } }
        #endregion Journal

        // if this activation can be told to auto-resolve, what to do when it is asked to autoresolve 
        public virtual bool ShouldAutoResolve()
        {
            return false;
        }

        public virtual void AutoResolve()
        {
        }

        public virtual bool ShouldAskViewForAutoResolve()
        {
            return false;
        }

        /// <summary>
        /// Does nothing when recording is off. When this activation is already deactivated it logs
        /// an error and skips, unless ShouldRecordUseActivationJournalEntryIfDeactivated is set;
        /// ActivationGroup sets it before deactivating a member that uses up the group.
        /// </summary>
        public void RecordUseActivationJournalEntry(PowerTargetController powerTarget = null, IEnumerable<ElementType> elementTypes = null, int? selectionIndex = null, Power power = null, Location location = null, List<BaseController> selectionChoices = null)
        {
            if (this.ShouldRecordUseActivationJournalEntry)
            {
                bool shouldRecord = true;

                if (!this.IsActivated && !this.ShouldRecordUseActivationJournalEntryIfDeactivated)
                {
                    Log.Error("Journal tried to record a UseActivationJournalEntry while the activation was deactivated: " + this);
                    shouldRecord = false;
                }

                if (shouldRecord)
                {
                    List<string> activationsState = new List<string>();
                    foreach (Activation activation in this.GameController.Activations)
                    {
                        // Type "Foo" with ActivationString "Bar" while disabled gives
                        // "Foo-Bar-[Disabled]".
                        var disabledSymbol = (activation.IsEnabled) ? "" : "-[Disabled]";
                        var text = activation.GetType().Name + "-" + activation.ActivationString + disabledSymbol;
                        activationsState.Add(text);
                    }

                    List<string> selectionChoiceStrings = null;
                    if (selectionChoices != null)
                    {
                        // Choices are stored by Identifier; null choices stay null.
                        selectionChoiceStrings = selectionChoices.Select(bc => bc.Identifier).ToList();
                    }
                    // The optional power target is unwrapped to its model, or passed as null.
                    this.UseActivationJournalEntry = Journal.RecordUseActivationJournalEntry(this.GameController.Game, this.SourceModel, this.GetType().Name, this.ActivationString, powerTarget == null ? null : powerTarget.PowerTarget, elementTypes, selectionIndex, power, location, selectionChoiceStrings);
                }
            }
        }

        public virtual void ConfigureWithUseActivationJournalEntry(UseActivationJournalEntry entry)
        {
            this.UseActivationJournalEntry = entry;
        }

        public virtual bool ShouldSkipIfUseActivationJournalEntryExists(UseActivationJournalEntry entry)
        {
            return false;
        }

        public virtual bool ShouldSaveAfterActivation()
        {
            return false;
        }

        public bool IsGrowthIcon { get; protected set; }

        /// <summary>
        /// Also what the base ToFriendlyString returns.
        /// </summary>
        public override string Title
        {
            get { return this.ActivationString; }
        }

        public virtual bool DoesRequireViewToCallGiveInfo { get { return false; } }

        public virtual bool CanAutoResolve { get { return false; } }

        /// <summary>
        /// Fixed by the constructor argument; subclasses may change it.
        /// </summary>
        public bool SkipToAutoResolve { get; protected set; }

        public virtual bool DoesAffectIsland { get { return false; } }
    }
}
