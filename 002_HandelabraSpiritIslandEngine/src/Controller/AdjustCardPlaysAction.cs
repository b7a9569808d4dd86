/*
 * Changes how many cards a spirit may still play this turn, applied at once rather than as a
 * coroutine because ShouldUseCoroutines is false.
 */
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class AdjustCardPlaysAction : GameAction
    {
        public SpiritController SpiritAdjustingCardPlays;
        /// <summary>
        /// Signed change: a positive value adds plays and a negative one takes them away.
        /// </summary>
        public int NumberOfCardPlays;

        public override bool ShouldUseCoroutines
        {
            get
            {
                return false;
            }
        }

        public AdjustCardPlaysAction(GameController gameController, BaseController source, SpiritController spirit, int adjustment)
            : base(gameController, source)
        {
            SpiritAdjustingCardPlays = spirit;
            NumberOfCardPlays = adjustment;

            // Zero is allowed and only logged as a warning; the action still runs and changes
            // nothing.
            if (NumberOfCardPlays == 0)
            {
                Log.Warning($"{GetType().Name} was called, but {nameof(NumberOfCardPlays)} was set to 0, so nothing will happen.");
            }
        }

        public override void DoAction()
        {
            SpiritAdjustingCardPlays.Spirit.AdjustRemainingCardPlays(NumberOfCardPlays);
        }

        public override string ToFriendlyString(bool pastTense = true)
        {
            // Positive values get an explicit plus sign and negatives keep their own minus, so 2
            // shows as "+2", -1 as "-1" and 0 as "0".
            var positive = NumberOfCardPlays > 0 ? $"+{NumberOfCardPlays}" : $"{NumberOfCardPlays}";
            return $"{SpiritAdjustingCardPlays.Title} gets {positive} card plays this turn.";
        }
    }
}
