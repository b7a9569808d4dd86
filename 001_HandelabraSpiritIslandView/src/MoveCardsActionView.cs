/*
 * Animates a batch of card moves that the engine performed as one action, walking the movements in
 * order and picking an animation from the card's kind and the two location types. Invader moves
 * are awaited one by one. Cards leaving the reveal area or going to a discard fly off as tweens
 * that are not awaited, and a single wait after the loop covers them, sized by the last branch
 * that set it. Afterwards the fear and invader inspectors are refreshed when the batch held such
 * cards, and a batch taken entirely from the reveal area clears that area.
 */
using DG.Tweening;
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using System.Collections;
using System.Linq;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
    public class MoveCardsActionView : GameActionView
    {
        public override bool ImplementsDidPerformAction
        {
            get
            {
                return true;
            }
        }
        public override IEnumerator DidPerformAction(GameAction action)
        {
            MoveCardsAction moveCards = action as MoveCardsAction;
            Debug.Log("MoveCardsActionView: " + moveCards.CardMovements.Select(c => c.Item1.Identifier).ToRecursiveString(", ") + " from " + moveCards.CardMovements.Select(c => c.Item2.Identifier).ToRecursiveString(", ") + " to " + moveCards.CardMovements.Select(c => c.Item3.Identifier).ToRecursiveString(", "));

            // Stays 0 unless a branch sets it, so a batch of only invader, inspector-reclaim or
            // discard-to-deck moves ends without a final wait. Each new setting replaces the
            // previous value rather than adding to it.
            float pauseDuration = 0;
            foreach (var tuple in moveCards.CardMovements)
            {
                CardController card = tuple.Item1;
                LocationController fromLocationController = tuple.Item2;
                LocationController toLocationController = tuple.Item3;

                LocationView fromView = this.GameViewController.FindLocationView(fromLocationController);
                LocationView toView = this.GameViewController.FindLocationView(toLocationController);

                if (fromView != null)
                {
                    if (card.IsInvaderCard)
                    {
                        yield return StartCoroutine(AnimateMovingInvaderCard(card, fromView, toView));
                    }
                    else if (fromLocationController.LocationType == LocationType.Reveal || toLocationController.LocationType == LocationType.Discard)
                    {
                        // Checked before the reclaim branch, so a card leaving the reveal area is
                        // handled here even when it goes to a hand.
                        pauseDuration = GameConstants.DiscardCardDuration;

                        if (toLocationController.LocationType == LocationType.Discard)
                        {
                            // discard

                            EffectsHelper.PlayEffect("Card-Discard");
                        }

                        CardView view = fromView.FindCardView(card);
                        if (view != null)
                        {
                            // The view flies to the destination and shrinks over pauseDuration.
                            // The tween is not awaited, so several cards in one batch move
                            // together.
                            view.transform.DOMove(toView.transform.position, pauseDuration);
                            view.transform.DOScale(0.01f, pauseDuration).OnComplete(() =>
                            {
                                Object.Destroy(view.gameObject);
                                // When their tween completes, fear cards skip the count increase.
                                if (!card.IsFearCard)
                                {
                                    toView.AdjustCardCount(1);
                                }
                            });
                        }
                    }
                    else if (fromLocationController.IsDiscard && toLocationController.IsHand)
                    {
                        EffectsHelper.PlayEffect("Power-Reclaim");

                        CardView cardView2 = fromView.InspectorPanel.LocationView.FindCardView(card);
                        if (cardView2 != null)
                        {
                            toView.AddCardView(cardView2);
                            cardView2.transform.localScale = Vector3.one * toView.CardScale;
                            fromView.InspectorPanel.Close();
                        }
                        else
                        {
                            // When no view is found in the inspector, a small front view is
                            // created in the discard and given a frame to exist. It is then
                            // animated to the hand by a coroutine that is started but not awaited.
                            pauseDuration = GameConstants.CardMoveDuration;

                            fromView.CreateCardView(card, CardViewFactory.CardViewType.SmallCardFront);

                            yield return null;

                            StartCoroutine(AnimateMovingSmallPowerCard(card, fromView, toView));

                            yield return null;
                        }
                        // The discard count falls by one in both cases.
                        fromView.AdjustCardCount(-1);
                    }
                    else if (fromLocationController.IsDiscard && toLocationController.IsDeck)
                    {
                        // Discard-to-deck moves only adjust the two counts, with no animation.
                        fromView.AdjustCardCount(-1);
                        toView.AdjustCardCount(1);
                    }
                    else
                    {
                        Debug.LogWarning("Unhandled MoveCardsAction: " + $"from {fromLocationController?.Identifier} to {toLocationController?.Identifier}");

                        Debug.Break();
                    }
                }
                else
                {
                    // A movement whose source has no view is skipped after a warning and an editor
                    // pause.
                    Debug.LogWarning("Could not find location view for MoveCardsAction: " + $"from {fromLocationController?.Identifier} to {toLocationController?.Identifier}");

                    Debug.Break();
                }
            }

            // One wait covers the whole batch. With a DiscardCardDuration of 0.5 seconds, five
            // discards take 0.5 seconds in total rather than 2.5.
            yield return new WaitForSeconds(pauseDuration);

            if (moveCards.CardsBeingMoved.Any(c => c.IsFearCard))
            {
                HUDView.UpdateFearCardInspector(moveCards.GameController);
            }

            if (moveCards.CardsBeingMoved.Any(c => c.IsInvaderCard))
            {
                HUDView.UpdateInvaderCardInspector(moveCards.GameController);
            }

            // When every origin is the reveal area, the first origin is cleared from the
            // revealed-cards area. The area itself is hidden if all moved cards were major powers.
            if (moveCards.CardOrigins.All(loc => loc.LocationType == LocationType.Reveal))
            {
                LocationController location = moveCards.CardOrigins.First();

                RevealedCardsArea.ClearLocation(location, false);

                if (moveCards.CardsBeingMoved.All(c => c.IsMajorPowerCard))
                {
                    RevealedCardsArea.gameObject.SetActive(false);
                }
            }
        }
    }
}
