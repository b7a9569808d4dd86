/*
 * Undoes the playing of a power card as a series of nested actions run in order. The spirit's
 * energy is adjusted by the card's cost, and the card goes back to the spirit's hand. During the
 * play phases a card play is given back. Last, a journal entry marks the play as undone.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System.Collections;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class UnplayPowerCardAction : GameAction
    {
        public SpiritController SpiritController { get; private set; }
        public PowerCardController PowerCardController { get; private set; }

        public UnplayPowerCardAction(GameController gameController, BaseController source, SpiritController spirit, PowerCardController powerCard)
            : base(gameController, source)
        {
            SpiritController = spirit;
            PowerCardController = powerCard;
        }

        public override IEnumerator DoActionCoroutine()
        {
            IEnumerator coroutine = null;
            GameAction action = null;

            // The sign of the cost picks the step: a cost of 3 gains the spirit 3 energy, a cost
            // of -2 makes it pay 2, and a cost of 0 skips the energy step.
            int failed = PowerCardController.EnergyCost;
            if (failed > 0)
            {
                action = GameController.GainEnergy(this, SpiritController, PowerCardController.EnergyCost, false, false);
                coroutine = GameController.DoAction(action, true, true);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
            }
            else if (failed < 0)
            {
                action = GameController.PayEnergy(this, SpiritController, -failed);
                coroutine = GameController.DoAction(action, true, true);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
            }

            // The card returns to the hand after the energy change, whatever the cost was.
            action = GameController.MoveCard(this, PowerCardController, SpiritController.Hand, MoveCardReason.UnplayingPowerCard);
            coroutine = GameController.DoAction(action, true, true);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);

            // If in play power phase, give the players a number of card plays
            switch (GameController.StateController.StateType)
            {
                // Only these two state types give back a play; in any other state the card returns
                // to the hand without one.
                case StateType.PlayPayPower:
                case StateType.SpiritPhase:
                    action = GameController.AdjustCardPlays(this, SpiritController, 1, false);
                    coroutine = GameController.DoAction(action, true, true);
                    GameController.ExhaustCoroutine(coroutine);
                    yield return GameController.StartCoroutine(coroutine);
                    break;
            }

            // Written as a play-power-card entry with the flag set to true, the same entry type
            // that a play uses.
            JournalIndex = Journal.RecordPlayPowerCardJournalEntry(SpiritController.Spirit, PowerCardController.PowerCard, true);
        }

        public override string ToFriendlyString(bool pastTense = true)
        {
            var tense = pastTense ? "unplayed" : "unplays";
            return $"{SpiritController.Title} {tense} {PowerCardController.Title}!";
        }

        public override bool ShouldSaveAfterAction()
        {
            // Saves only when the current state is SpiritPhase, not in PlayPayPower, even though
            // both states give back a card play.
            return IsCurrentState(StateType.SpiritPhase);
        }
    }
}
