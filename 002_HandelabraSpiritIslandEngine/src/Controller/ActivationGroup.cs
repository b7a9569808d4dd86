using System.Collections.Generic;
using System.Linq;
using System.Collections;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    // class for handling flow activations 
    public class ActivationGroup : BaseController
    {
        private List<Activation> _activations;
        /// <summary>
        /// Static and never reset, so group indices keep increasing across all groups created in
        /// the process.
        /// </summary>
        private static int NextGroupIndex = 0;

        public override BaseModel BaseModel { get { return null; } }

        public IEnumerable<Activation> Activations { get { return this._activations; } }

        public int GroupIndex { get; private set; }

        public int? NumberOfActivationsToUse { get; private set; }

        // how many of the group have been used 
        public int NumberOfActivationsUsed { get; private set; }

        public int? NumberOfActivationsToUseRemaining
        {
            get
            {
                // Null means no limit; for example 3 to use with 1 used gives 2 remaining.
                return (this.NumberOfActivationsToUse == null) ? null : this.NumberOfActivationsToUse - this.NumberOfActivationsUsed;
            }
        }

        public bool IsFinished
        {
            get
            {
                return this.Activations.Any(a => a.IsActivated) == false;
            }
        }

        // who was the group initially proceed from
        public BaseController SourceController { get; private set; }

        public ActivationGroup(GameController gameController, BaseController source, int? numberOfActivationsToUse = null)
            : base(gameController)
        {
            this._activations = new List<Activation>();
            this.SourceController = source;
            this.GroupIndex = NextGroupIndex++;
            this.NumberOfActivationsToUse = numberOfActivationsToUse;
        }

        public void AddActivationToGroup(Activation activation)
        {
            if (!this._activations.Contains(activation))
            {
                this._activations.Add(activation);
                // Set only on first add, so adding the same activation twice neither duplicates it
                // nor reassigns its group.
                activation.SetActivationGroup(this);
            }
        }

        public void OnDeactivation(Activation activation)
        {
            if (this._activations.Contains(activation))
            {
                this._activations.Remove(activation);
            }

            // When the last member leaves, everything disabled on the group's behalf is
            // re-enabled.
            if (this.Activations.Any() == false)
            {
                this.GameController.EnableActivations(this, a => true);
            }
        }

        public IEnumerator BeforeUseActivation(Activation activation)
        {
            if (this._activations.Contains(activation))
            {
                // Without a limit the group ends only once it has no members left; with a limit it
                // ends when the used count reaches it. The used count is increased on each use.
                this.NumberOfActivationsUsed++;
                if (this.ShouldEndGroup())
                {
                    // we should deactive the other activations in this group,
                    // then disable everything else
                    this.DeactivateOthers(activation);

                    if (activation.IsActivated)
                    {
                        // Opting in first lets the journal still record this use after the
                        // activation deactivates itself.
                        activation.ShouldRecordUseActivationJournalEntryIfDeactivated = true;
                        activation.DeactivateSelf();
                    }
                }
                else
                {
                    // disable every other activation while this one is being used
                    this.GameController.DisableActivations(this, a => a != activation);
                }
            }            

            yield return null;
        }

        public IEnumerator AfterUseActivation(Activation activation)
        {
            if (this.ShouldEndGroup())
            {
                // re-enable everything
                this.GameController.EnableActivations(this, a => true);
            }
            else
            {
                // re-enable this group's activations, except for this activation
                this.GameController.EnableActivations(this, a => a != activation);
            }

            if (this.Activations.Any(a => a is ContinueActivation))
            {
                // Once only Continue and disabled members are left, Continue is enabled and
                // proceeded automatically.
                if (this.Activations.All(a => a is ContinueActivation || a.IsEnabled == false))
                {
                    // if the group only contains the Continue activation that can still be proceeded, 
                    // end the group and proceed that activation
                    ContinueActivation continueAct = this.Activations.Where(a => a is ContinueActivation).First() as ContinueActivation;
                    // Re-enables the Continue activation, and the IsEnabled check below still
                    // guards against other disabling sources.
                    this.GameController.EnableActivations(this, a => a == continueAct);
                    if (continueAct.IsEnabled)
                    {
                        IEnumerator coroutine = continueAct.Proceed();
                        this.GameController.ExhaustCoroutine(coroutine);
                        yield return this.GameController.StartCoroutine(coroutine);
                    }
                }
            }
        }
        
        public void DeactivateOthers(Activation activation)
        {
            this.GameController.Deactivate(this, a => a != activation && a.IsPartOfGroup(this));
        }

        private bool ShouldEndGroup()
        {
            return !this.NumberOfActivationsToUse.HasValue && !this.Activations.Any() || this.NumberOfActivationsUsed == this.NumberOfActivationsToUse;
        }

        public bool IsInGroup(Activation activation)
        {
            return this._activations.Contains(activation);
        }

        public override string ToString()
        {
            return "[" + this.GetType().Name + ": Activations=[" + this.Activations.Select(a => a.ActivationString).ToCommaList() + "]]";
        }
    }
}
