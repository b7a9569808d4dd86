/*
 * Resolves one drawn fear card: it is flipped faceup if needed, its effect for the game's current
 * terror level is run, and it is then discarded and journaled. Only terror levels 1 to 3 select an
 * effect; any other level logs a warning and skips the effect, but the discard, the resolved-level
 * marker and the journal entry still happen. Each step is run to completion before the next
 * starts, so the discard always follows the effect.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    /// <summary>
    /// Represent the resolution of a fear card that has been drawn. See rule C.10.
    /// </summary>
    public class ResolveFearCardAction : GameAction
    {
        public FearCardController FearCardBeingResolved { get; private set; }

        /// <summary>
        /// Whether this counts as a single rule action is decided by the fear card itself.
        /// </summary>
        public override bool IsRuleAction => FearCardBeingResolved.UseSingleRuleAction;

        public ResolveFearCardAction(GameController gameController, BaseController source, FearCardController fearCard) : base(gameController, source)
        {
            FearCardBeingResolved = fearCard;
            // The fear card is added to the source controllers, and Union keeps it from appearing
            // twice if it is already a source.
            SourceControllers = SourceControllers.Union(fearCard.ToEnumerable());
        }

        public override IEnumerator DoActionCoroutine()
        {
            // Flip the card faceup
            if(!FearCardBeingResolved.IsFlipped)
            {
                FlipCardAction flipCardAction = GameController.FlipCard(this, FearCardBeingResolved);
                IEnumerator flipCoroutine = GameController.DoAction(flipCardAction);
                GameController.ExhaustCoroutine(flipCoroutine);
                yield return GameController.StartCoroutine(flipCoroutine);
            }

            IEnumerator coroutine = null;

            // The terror level is read once to choose the effect; levels outside 1 to 3 fall to
            // the default case.
            int terrorLevel = GameController.TerrorLevel;

            switch (terrorLevel)
            {
                case 1:
                    coroutine = FearCardBeingResolved.TerrorLevel1Effect(this);
                    break;
                case 2:
                    coroutine = FearCardBeingResolved.TerrorLevel2Effect(this);
                    break;
                case 3:
                    coroutine = FearCardBeingResolved.TerrorLevel3Effect(this);
                    break;
                default:
                    Log.Warning($"{GetType().Name} could not resolve fear card {FearCardBeingResolved.Title} because the game's terror level is at {terrorLevel}.");
                    break;
            }

            // If this fails then it's a null coroutine
            if (coroutine != null)
            {
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
            }

            // Discard the fear card regardless of effect success
            DiscardCardsAction discardFearCardAction = GameController.DiscardCards(this, FearCardBeingResolved.ToEnumerable());
            coroutine = GameController.DoAction(discardFearCardAction);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);

            // Both here and in the journal entry the terror level is read again after the effect
            // has run, not taken from the value used to choose the effect.
            FearCardBeingResolved.SetResolvedAtTerrorLevel(GameController.TerrorLevel);

            JournalIndex = Journal.RecordResolveFearCardJournalEntry(FearCardBeingResolved.FearCard, GameController.TerrorLevel);
        }

        public override string ToFriendlyString(bool pastTense = true) => (pastTense ? "Resolving" : "Resolved") + " Fear Card " + FearCardBeingResolved.Title + ".";

        public override string ToString() => $"[{GetType().Name}: Source: {SourceString}, FearCard: {FearCardBeingResolved?.Identifier}]";

        public override RuleActionType? GetRuleActionType() => RuleActionType.FearAction;

        /// <summary>
        /// A save is requested before the action only when a FearStateController is among the
        /// sources.
        /// </summary>
        public override bool ShouldSaveBeforeAction() => SourceControllers.Any(bc => bc is FearStateController);

        /// <summary>
        /// A mid-coroutine journal entry matches only when it names this fear card and was recorded
        /// on the current turn index.
        /// </summary>
        public override JournalEntry FindMatchingMidCoroutineJournalEntries() => Journal.FindMidCoroutineJournalEntries<ResolveFearCardJournalEntry>(e => (e.FearCardResolved == FearCardBeingResolved.FearCard) && (e.TurnIndex == Game.TurnIndex)).FirstOrDefault();
    }
}
