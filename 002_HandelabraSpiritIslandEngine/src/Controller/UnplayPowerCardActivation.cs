/*
 * Lets a spirit take back a power card it has played during its play-and-pay step. Using it
 * disables the activation, runs the unplay action to completion, and, while the spirit is still in
 * that step, offers a play activation for the same card again unless one already exists, so play
 * and unplay can alternate. It deactivates itself last.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class UnplayPowerCardActivation : Activation
    {
        /// <summary>
        /// The spirit to play the power card.
        /// </summary>
        public SpiritController SpiritToUnplayPowerCard { get; private set; }

        /// <summary>
        /// The power card to unplay.
        /// </summary>
        public PowerCardController PowerCardToUnplay { get; private set; }

        public override string ActivationString => $"UnplayPowerCard-{PowerCardToUnplay.Identifier}-";

        public UnplayPowerCardActivation(GameController gameController, BaseController source, SpiritController spirit, PowerCardController powerCard) : base(gameController, source, new SpiritController[] { spirit }, false, false)
        {
            SpiritToUnplayPowerCard = spirit;
            PowerCardToUnplay = powerCard;
        }

        protected override bool ShouldBeEnabledNow()
        {
            StateType stateType = GameController.StateController.StateType;

            // Enabled only when both the spirit and the card are set, the card sits in a play
            // area, and the game is in PlayPayPower or in SpiritPhase with this spirit's status at
            // PlayPayPower; the energy check compares against the negated cost from
            // GameController.
            var result = (SpiritToUnplayPowerCard != null) && (PowerCardToUnplay != null) && PowerCardToUnplay.OwnerLocationController.IsPlayArea && ((stateType == StateType.PlayPayPower) || (stateType == StateType.SpiritPhase && SpiritToUnplayPowerCard.SpiritPhaseStatus == SpiritPhaseStatus.PlayPayPower)) && SpiritToUnplayPowerCard.Energy >= -GameController.GetEnergyCostOfPowerCard(SourceController, PowerCardToUnplay);
            return result;
        }

        public override IEnumerator DoActivation()
        {
            // Once used, this activation should not be used again
            DisableSelf();

            UnplayPowerCardAction unplayAction = GameController.UnplayPowerCard(this, SpiritToUnplayPowerCard, PowerCardToUnplay);

            IEnumerator playCoroutine = GameController.DoAction(unplayAction);
            GameController.ExhaustCoroutine(playCoroutine);
            yield return GameController.StartCoroutine(playCoroutine);

            // The state is checked again after unplaying, because a new play activation is only
            // offered while the spirit is still in its play step.
            if (IsCurrentState(StateType.PlayPayPower) || (IsCurrentState(StateType.SpiritPhase) && SpiritToUnplayPowerCard.SpiritPhaseStatus == SpiritPhaseStatus.PlayPayPower))
            {
                var playActivations = FindActivations<PlayPowerCardActivation>(ppc => ppc.PowerCardToPlay == PowerCardToUnplay).ToList();

                // With the precedence of ! and ??, this is true only when no play activation for
                // this card exists, since ToList never returns null. The list is then just the
                // newly created activation, which avoids offering a duplicate play choice.
                if (!playActivations?.Any() ?? false)
                {
                    playActivations.Add(GameController.CreatePlayPowerCardActivation(GameController.StateController, SpiritToUnplayPowerCard, PowerCardToUnplay));
                    GameController.Activate(GameController.StateController, playActivations);
                }
            }

            DeactivateSelf();
        }

        public override string ToFriendlyString() => "Unplay " + PowerCardToUnplay.Title;
    }
}
