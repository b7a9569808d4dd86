
/*
 * Flips a location's entire card stack in the model and journals the flip, keeping the entry's
 * index in JournalIndex.
 */
namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class FlipCardStackAction : GameAction
    {
        public LocationController CardStackBeingFlipped { get; private set; }

        public override bool ShouldUseCoroutines { get { return false; } }

        public FlipCardStackAction(GameController gameController, BaseController source, LocationController stackToFlip) : base(gameController, source)
        {
            CardStackBeingFlipped = stackToFlip;
        }

        public override void DoAction()
        {
            CardStackBeingFlipped.Location.FlipCardStack();

            // Journaled after the flip so the entry follows the model change; only the location is
            // recorded.
            JournalIndex = Journal.RecordFlipCardStackJournalEntry(CardStackBeingFlipped.Location);
        }

        public override string ToFriendlyString(bool pastTense = true)
        {
            return $"{CardStackBeingFlipped.Title}'s entire stack is flipped around.";
        }
    }
}
