/*
 * Plays a power card for a spirit as a chain of nested actions run one after another. First it
 * settles the card's energy cost, then moves the card to the spirit's play area, then gains its
 * elements, and, in the play/pay power state or the spirit phase, spends one card play. Each
 * nested action is yielded on before the next one starts. The journal entry is written last, and
 * its index is stored on the action. Saving after this action happens only during the spirit
 * phase.
 */
using System.Collections;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller
{

    public class PlayPowerCardAction : GameAction
    {
        public SpiritController SpiritController { get; private set; }

        public PowerCardController PowerCardController { get; private set; }

        public PlayPowerCardAction(GameController gameController, BaseController source, SpiritController spirit, PowerCardController powerCard) : base(gameController, source)
        {
            SpiritController = spirit;
            PowerCardController = powerCard;
        }

        public override IEnumerator DoActionCoroutine()
        {
            IEnumerator coroutine = null;
            GameAction action = null;

            // Pay Energy Cost
            var cost = PowerCardController.EnergyCost;
            // A positive cost is paid and a negative cost is gained as energy, so a cost of -1
            // gives 1 energy. A cost of zero skips both.
            if (cost > 0)
            {
                action = GameController.PayEnergy(this, SpiritController, PowerCardController.EnergyCost);

                coroutine = GameController.DoAction(action);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);

            }
            else if (cost < 0)
            {
                // gain energy
                action = GameController.GainEnergy(this, SpiritController, -cost, false, false);
                coroutine = GameController.DoAction(action);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
            }

            // Move it into play area
            action = GameController.MoveCard(this, PowerCardController, SpiritController.PlayArea, MoveCardReason.PlayingPowerCard);
            coroutine = GameController.DoAction(action);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);

            // Gain elements
            if (PowerCardController.ElementTypes != null)
            {
                action = GameController.GainElements(this, SpiritController, PowerCardController.ElementTypes);
                coroutine = GameController.DoAction(action);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
            }

            // Spend a card play when playing during the play/pay power state or the spirit phase
            var state = GameController.StateController.StateType;
            if (state == StateType.PlayPayPower || state == StateType.SpiritPhase)
            {
                action = GameController.AdjustCardPlays(this, SpiritController, -1);
                coroutine = GameController.DoAction(action);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
            }

            // This is written after all nested actions finish, so the entry follows the cost, move
            // and element steps.
            JournalIndex = Journal.RecordPlayPowerCardJournalEntry(SpiritController.Spirit, PowerCardController.PowerCard, false);
        }

        public override string ToFriendlyString(bool pastTense = true)
        {
            var verb = pastTense ? "played" : "plays";

            return $"{SpiritController.Title} {verb} {PowerCardController.Title}!";
        }

        public override bool ShouldSaveAfterAction()
        {
            return IsCurrentState(StateType.SpiritPhase);
        }
    }
}
