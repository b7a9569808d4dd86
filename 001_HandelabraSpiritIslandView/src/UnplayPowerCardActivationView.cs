/*
 * Lets the player take back a played power card by clicking that card's view. Activate, Deactivate
 * and UpdateDisplay each look up the card's view and cast it to PowerCardView, and do nothing
 * further when that gives null. Only Activate logs a warning in that case. ActivateOnFullCardView
 * attaches the same kind of submitting callback to a view supplied by the caller.
 */
using Handelabra.SpiritIsland.Engine.Controller;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
    public class UnplayPowerCardActivationView : ActivationView
    {
        public override void Activate(Activation activation, bool allowProceed)
        {
            base.Activate(activation, allowProceed);

            var powerCardActivation = activation as UnplayPowerCardActivation;
            var powerCardToUnplay = powerCardActivation.PowerCardToUnplay;
            Debug.Log($"UnplayPowerCardActivationView.Activate: {powerCardActivation.Identifier}");

            // The cast gives null both when no view is found and when the found view is not a
            // PowerCardView, and either case leads to the warning below.
            var powerCardToUnplayView = GameViewController.FindCardView(powerCardToUnplay) as PowerCardView;

            if (powerCardToUnplayView != null)
            {
                powerCardToUnplayView.ActivateForUnplayPowerCard(powerCardActivation, () =>
                {
                    IntendActivation(activation, allowProceed);
                });
            }
            else
            {
                Debug.LogWarning($"UnplayPowerCard: Could not find card view for {powerCardActivation.PowerCardToUnplay.Identifier}");
            }
        }

        public override bool Deactivate(Activation activation)
        {
            var oldCanBeUsedByView = base.Deactivate(activation);

            var powerCardActivation = activation as UnplayPowerCardActivation;
            var powerCardToUnplay = powerCardActivation.PowerCardToUnplay;
            var powerCardToUnplayView = GameViewController.FindCardView(powerCardToUnplay) as PowerCardView;

            if (powerCardToUnplayView != null)
            {
                powerCardToUnplayView.DeactivateForUnplayPowerCard(powerCardActivation);
            }

            return oldCanBeUsedByView;
        }

        public override void UpdateDisplay(Activation activation)
        {
            base.UpdateDisplay(activation);

            var powerCardActivation = activation as UnplayPowerCardActivation;
            var powerCardToUnplay = powerCardActivation.PowerCardToUnplay;
            var powerCardToUnplayView = GameViewController.FindCardView(powerCardToUnplay) as PowerCardView;

            if (powerCardToUnplayView != null)
            {
                powerCardToUnplayView.UpdateDisplayForUnplayPowerCard(powerCardActivation);
            }
        }

        public void ActivateOnFullCardView(UnplayPowerCardActivation activation, PowerCardView view)
        {
            view.ActivateForUnplayPowerCard(activation, () =>
            {
                // No allowProceed flag reaches this method, so it is taken from the activation: a
                // non-exclusive activation allows proceeding, and an exclusive one does not.
                IntendActivation(activation, !activation.IsExclusive);
            });
        }
    }
}
