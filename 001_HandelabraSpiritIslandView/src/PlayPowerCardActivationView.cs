/*
 * Lets the player play a power card by wiring the matching card view to the activation. Activate
 * looks up the view for the activation's card and gives it a click callback that intends the
 * activation. Deactivate and UpdateDisplay forward to that card view and to the full card panel.
 * ActivateOnFullCardView offers the same click on a view the caller supplies.
 */
using UnityEngine;
using Handelabra.SpiritIsland.Engine.Controller;

namespace Handelabra.SpiritIsland.View
{
    public class PlayPowerCardActivationView : ActivationView
    {
        public override void Activate(Activation activation, bool allowProceed)
        {
            base.Activate(activation, allowProceed);

            PlayPowerCardActivation playPowerCardActivation = activation as PlayPowerCardActivation;

            Debug.Log("PlayPowerCardActivationView.Activate: " + playPowerCardActivation.Identifier);
            // The `as` cast yields null if the found view is not a PowerCardView. That takes the
            // warning branch, so no click handler is set and the activation is not intended from
            // here.
            PowerCardView card = GameViewController.FindCardView(playPowerCardActivation.PowerCardToPlay) as PowerCardView;
            if (card != null)
            {
                // The callback runs later, when the card is clicked. Only then is the activation
                // intended, with the allowProceed value given to Activate.
                card.ActivateForPlayPowerCard(playPowerCardActivation, delegate ()
                {
                    IntendActivation(activation, allowProceed);
                });
            }
            else
            {
                Debug.LogWarning("PlayPowerCard: Could not find card view for " + playPowerCardActivation.PowerCardToPlay.Identifier);
            }
        }

        public override bool Deactivate(Activation activation)
        {
            bool result = base.Deactivate(activation);

            PlayPowerCardActivation playPowerCardActivation = activation as PlayPowerCardActivation;

            PowerCardView card = GameViewController.FindCardView(playPowerCardActivation.PowerCardToPlay) as PowerCardView;
            if (card != null)
            {
                card.DeactivateForPlayPowerCard(playPowerCardActivation);
            }
            // The full card panel is deactivated whether or not a card view was found.
            GameViewController.FullCardPanel.DeactivateForPlayPowerCard(playPowerCardActivation);

            return result;
        }

        public override void UpdateDisplay(Activation activation)
        {
            base.UpdateDisplay(activation);

            PlayPowerCardActivation playPowerCardActivation = activation as PlayPowerCardActivation;

            PowerCardView card = GameViewController.FindCardView(playPowerCardActivation.PowerCardToPlay) as PowerCardView;
            if (card != null)
            {
                card.UpdateDisplayForPlayPowerCard(playPowerCardActivation);
            }
            GameViewController.FullCardPanel.UpdateDisplayForPlayPowerCard(playPowerCardActivation);
        }

        protected override string GetHintText(Activation activation)
        {
            // The hint is fixed and does not vary with the activation.
            return "Click a card in hand to play it.";
        }

        /// <summary>
        /// Unlike Activate, the proceed flag is derived from the activation rather than passed in.
        /// An exclusive activation is intended with allowProceed false, a non-exclusive one with
        /// true.
        /// </summary>
        public void ActivateOnFullCardView(PlayPowerCardActivation activation, PowerCardView view)
        {
            view.ActivateForPlayPowerCard(activation, delegate ()
            {
                IntendActivation(activation, !activation.IsExclusive);
            });
        }
    }
}
