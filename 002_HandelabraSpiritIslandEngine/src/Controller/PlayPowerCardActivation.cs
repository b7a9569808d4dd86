/*
 * Offers one spirit the choice to play one specific power card, then sets up what follows from
 * that play. Using it disables the activation, runs the play action to completion, and then either
 * queues immediate use of the card when the current power phase matches the card's speed, or
 * offers an unplay activation during that spirit's play step. It deactivates itself only after
 * that follow-up has been raised.
 */
using System.Collections;
using System.Collections.Generic;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class PlayPowerCardActivation : Activation
    {
        /// <summary>
        /// The spirit to play the power card.
        /// </summary>
        public SpiritController SpiritToPlayPowerCard { get; private set; }

        /// <summary>
        /// The power card to play.
        /// </summary>
        public PowerCardController PowerCardToPlay { get; private set; }

        public override string ActivationString => $"PlayPowerCard-{PowerCardToPlay.Identifier}-";

        public PlayPowerCardActivation(GameController gameController, BaseController source, SpiritController spirit, PowerCardController powerCard) : base(gameController, source, new SpiritController[] { spirit }, false, false)
        {
            SpiritToPlayPowerCard = spirit;
            PowerCardToPlay = powerCard;
        }

        protected override bool ShouldBeEnabledNow()
        {
            StateType stateType = GameController.StateController.StateType;

            // Enabled only when the spirit can pay the card's cost as computed by GameController,
            // and either has card plays left or the game is outside the PlayPayPower and
            // SpiritPhase states; outside those two states the remaining play count is not
            // checked.
            return SpiritToPlayPowerCard != null && SpiritToPlayPowerCard.Energy >= GameController.GetEnergyCostOfPowerCard(SourceController, PowerCardToPlay) &&
                (SpiritToPlayPowerCard.RemainingCardPlays > 0 || (stateType != StateType.PlayPayPower && stateType != StateType.SpiritPhase));
        }

        public override IEnumerator DoActivation()
        {
            // Once used, this activation should not be used again
            DisableSelf();

            PlayPowerCardAction playAction = GameController.PlayPowerCard(this, SpiritToPlayPowerCard, PowerCardToPlay);

            IEnumerator playCoroutine = GameController.DoAction(playAction);
            GameController.ExhaustCoroutine(playCoroutine);
            yield return GameController.StartCoroutine(playCoroutine);

            // The state is read after the play finishes, because playing the card may itself have
            // taken time during which the state could be queried anew.
            StateType stateType = GameController.StateController.StateType;

            // If playing a fast/slow while already in a latter phase, it should be used now
            if ((stateType == StateType.FastPower && PowerCardToPlay.IsFast) || (stateType == StateType.SlowPower && PowerCardToPlay.IsSlow))
            {
                // A fast card played during FastPower, or a slow card during SlowPower, is used
                // straight away through a use-power activation sourced from this activation.
                var usePowerCard = GameController.CreateUsePowerActivation(this, PowerCardToPlay);
                GameController.Activate(this, usePowerCard.ToEnumerable());
            }
            else if(GameController.StateController.IsPlayPowerStateForSpirit(SpiritToPlayPowerCard))
            {
                // During the spirit's play step the play is made reversible by activating an
                // UnplayPowerCardActivation for the same card, sourced from the state controller
                // rather than from this activation.
                var unPlay = GameController.CreateUnplayPowerCardActivation(GameController.StateController, SpiritToPlayPowerCard, PowerCardToPlay);
                GameController.Activate(GameController.StateController, unPlay.ToEnumerable());
            }

            DeactivateSelf();
        }

        public override string ToFriendlyString() => "Play " + PowerCardToPlay.Title;
    }
}
