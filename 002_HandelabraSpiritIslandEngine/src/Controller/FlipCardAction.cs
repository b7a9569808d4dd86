/*
 * Flips one card to its opposite face and, when that card is the blight card, follows up by moving
 * newly created blight pieces onto it. The four save overrides choose whether the game state is
 * saved or cleared before or after the flip, depending on the kind of card.
 */
using System.Collections;
using System.Collections.Generic;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class FlipCardAction : GameAction
    {
        public CardController CardBeingFlipped { get; private set; }

        /// <summary>
        /// Null until DoAction runs; while it is null, the past-tense text names no face.
        /// </summary>
        public bool? FlippedValueAfterAction { get; private set; }

        public override bool ShouldUseCoroutines { get { return false; } }

        public override bool ShouldCallAfterAction { get { return true; } }

        public FlipCardAction(GameController gameController, BaseController source, CardController cardToFlip) : base(gameController, source)
        {
            this.CardBeingFlipped = cardToFlip;
        }

        public override void DoAction()
        {
            // True when the card was face up and now goes face down.
            bool flippedAfterAction = !this.CardBeingFlipped.IsFlipped;
            
            this.CardBeingFlipped.Card.SetFlipped(flippedAfterAction);

            this.FlippedValueAfterAction = flippedAfterAction;
        }

        public override string ToFriendlyString(bool pastTense = true)
        {
            if(pastTense)
            {
                string flipDesc = "";
                if(FlippedValueAfterAction.HasValue)
                {
                    flipDesc = FlippedValueAfterAction.Value ? " face-down" : " face-up";
                }

                return $"{CardBeingFlipped.Title} flipped{flipDesc}.";
            }
            else
            {
                return $"{CardBeingFlipped.Title} flips...";
            }
        }

        /// <summary>
        /// Blight card: no clear or save before the flip, then clear and save after it. Invader
        /// card: clear before only. Any other card: clear and save before, nothing after.
        /// </summary>
        public override bool ShouldClearSavesBeforeAction()
        {
            return !CardBeingFlipped.IsBlightCard;
        }

        public override bool ShouldSaveBeforeAction()
        {
            return !CardBeingFlipped.IsInvaderCard && !CardBeingFlipped.IsBlightCard;
        }

        public override bool ShouldClearSavesAfterAction()
        {
            // Defined as the inverse of the clear-before rule, so exactly one of the two clears
            // happens for any card.
            return !ShouldClearSavesBeforeAction();
        }

        public override bool ShouldSaveAfterAction()
        {
            return CardBeingFlipped.IsBlightCard;
        }

        public override IEnumerator AfterAction()
        {
            // Runs on every flip of the blight card, whichever face results. The piece count
            // scales with players; for example, 3 per player with 2 spirits creates 6 blight
            // pieces, all moved to the card's blight location.
            if(CardBeingFlipped.IsBlightCard)
            {
                if(GameController.BlightCardController.BlightedIslandNumberPerPlayer != null)
                {
                    IEnumerable<PieceController> blightPieceControllers = GameController.CreateBlightPieceControllers(GameController.BlightCardController.BlightedIslandNumberPerPlayer.Value * GameController.NumberOfSpirits);
                    MovePiecesAction movePiecesAction = GameController.MovePieces(SourceController, blightPieceControllers, GameController.BlightCardController.BlightLocation);
                    IEnumerator movePiecesCoroutine = GameController.DoAction(movePiecesAction);
                    GameController.ExhaustCoroutine(movePiecesCoroutine);
                    yield return GameController.StartCoroutine(movePiecesCoroutine);
                }
            }

            yield break;
        }
    }
}
