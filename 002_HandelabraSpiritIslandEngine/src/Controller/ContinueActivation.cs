using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    /// <summary>
    /// Continue any activations marked optional if no others are available.
    /// </summary>
    public class ContinueActivation : Activation
    {
        /// <summary>
        /// The reason for continuation.
        /// </summary>
        public ContinueReason ContinueReason { get; private set; }

        /// <summary>
        /// Includes the state index, so a continue offered in a different state is a distinct
        /// activation.
        /// </summary>
        public override string ActivationString => $"Continue-{ContinueReason}-{GameController.StateIndex}-{SourceController?.Identifier}-";

        public ContinueActivation(GameController gameController, BaseController source, IEnumerable<SpiritController> decisionMakers, ContinueReason continueReason) : base(gameController, source, decisionMakers)
        {
            ContinueReason = continueReason;
            // These handlers are removed in OnDeactivation. Without that, a deactivated continue
            // would keep reacting to later activations.
            GameController.OnActivationInvoker += CheckForSelfDeactivation;
            GameController.OnDeactivationInvoker += CheckForSelfDeactivation;
        }

        /// <summary>
        /// Trigger self deactivation when all other mandatory activations are over.
        /// </summary>
        /// <param name="activation"></param>
        protected void CheckForSelfDeactivation(IEnumerable<Activation> activation)
        {
            if (!IsProceeding)
            {
                // An activation blocks continuing if it is non-persistent and either enabled or
                // disabled by a source that asks disabled activations to block continue.
                IEnumerable<Activation> blockingActivations = GameController.Activations.Where(a => !a.IsPersistent && a != this && (a.IsEnabled || a.IsDisabledBySomeSource(bc => bc.DisabledActivationsShouldBlockContinue)));

                // A reason of None never continues or deactivates on its own; it only proceeds
                // when chosen.
                if (activation != this && ContinueReason != ContinueReason.None && !blockingActivations.Any())
                {
                    if (IsEnabled)
                    {
                        Continue();
                    }
                    else
                    {
                        DeactivateSelf();
                    }
                }
            }
        }

        protected override bool ShouldBeEnabledNow()
        {
            // The continue is offered only while every other enabled, non-persistent activation is
            // optional.
            IEnumerable<Activation> otherMandatoryActivations = GameController.Activations.Where(a => a != this && a.IsEnabled && !a.IsPersistent);

            if (otherMandatoryActivations.Any(a => !a.IsOptional))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Continue past a state once all other activations are completed.
        /// </summary>
        /// <returns></returns>
        public override IEnumerator DoActivation()
        {
            Continue();

            yield return null;
        }

        /// <summary>
        /// Continue past the invader or dahan state or a group of other activations.
        /// If the continuation has been grouped, only the other activations in the group are discarded.
        /// </summary>
        private void Continue()
        {
            IEnumerable<Activation> nonExclusiveOtherActivations = GameController.FindActivationsWhere(a => !a.IsExclusive && !a.IsPersistent);

            // When grouped, only the non-exclusive activations of the same group are removed.
            // Exclusive activations are removed in every case.
            if (IsGrouped)
            {
                nonExclusiveOtherActivations = nonExclusiveOtherActivations.Where(a => a.ActivationGroup == ActivationGroup);
            }

            #region Disable
            GameController.Deactivate(this as BaseController, a => a.IsExclusive);
            GameController.Deactivate(this as BaseController, nonExclusiveOtherActivations);
            #endregion Disable
        }

        public override void OnDeactivation()
        {
            GameController.OnActivationInvoker -= CheckForSelfDeactivation;
            GameController.OnDeactivationInvoker -= CheckForSelfDeactivation;
        }

        public override string ToString() => $"[{GetType().Name}: ActivationString={ActivationString} Title={Title}]";

        public override string ToFriendlyString() => $"Continue ({ContinueReason})";
    }
}
