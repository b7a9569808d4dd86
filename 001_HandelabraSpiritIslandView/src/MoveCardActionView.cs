/*
 * Animates the view side of a single card move after the engine has performed it. The animation
 * depends on the card's kind and on the location types at both ends. Invader cards use the shared
 * invader animation. Fear cards entering the earned-fear pile get a fear icon that turns into a
 * card back and shrinks into the HUD. Power cards take one of several branches keyed on where they
 * come from and where they go, and terror-level cards leaving the deck are removed from the fear
 * inspector. Any other case is logged as an error and pauses the editor.
 */
using DG.Tweening;
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Handelabra.SpiritIsland.View
{
    public class MoveCardActionView : GameActionView
    {
        /// <summary>
        /// Prefab instantiated under the HUD fear label at the start of the earned-fear animation;
        /// each copy is destroyed when that animation ends.
        /// </summary>
        public Image FearImagePrefab;

        /// <summary>
        /// Always true, so DidPerformAction is reported as implemented for single card moves.
        /// </summary>
        public override bool ImplementsDidPerformAction
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Runs as a coroutine, and most branches yield until their own animation is over, so it
        /// usually ends only after the visuals for this move are finished.
        /// </summary>
        public override IEnumerator DidPerformAction(GameAction action)
        {
            MoveCardAction move = action as MoveCardAction;
            Debug.Log("MoveCardActionView: " + string.Format("{0} from {1} to {2} {3}", move.CardBeingMoved.Identifier, move.FromLocationController.Identifier, move.ToLocationController.Identifier, move.ToLocationController.LocationType));

            // Either view can be null. The fear and deck branches check for that, and the deck
            // branch uses a different animation when the source has no view.
            LocationView fromView = this.GameViewController.FindLocationView(move.FromLocationController);
            LocationView toView = this.GameViewController.FindLocationView(move.ToLocationController);

            LocationType fromType = move.FromLocationController.LocationType;
            LocationType toType = move.ToLocationController.LocationType;

            CardView cardView;

            // Card kinds are tested in this order, and a card is handled only by the first branch
            // that matches.
            if (move.CardBeingMoved.IsInvaderCard)
            {
                yield return StartCoroutine(AnimateMovingInvaderCard(move.CardBeingMoved, fromView, toView));
                // The invader inspector is refreshed only after the animation has returned.
                HUDView.UpdateInvaderCardInspector(move.GameController);
            }
            else if (move.CardBeingMoved.IsFearCard)
            {
                if (toView != null)
                {
                    // Fear cards going anywhere other than earned fear get no animation, but they
                    // still refresh the fear inspector below.
                    if (toType == LocationType.FearEarned)
                    {
                        // The animation runs in three phases, each half the move duration, so it
                        // lasts 1.5 times CardMoveDuration. With a duration of 1 second, each
                        // phase takes 0.5 seconds and the whole animation takes 1.5 seconds.
                        float duration = GameConstants.CardMoveDuration;
                        float halfDuration = duration / 2.0f;

                        Image fear = UnityEngine.Object.Instantiate(FearImagePrefab, this.HUDView.FearLabel.transform);
                        // The icon starts at 1% scale, then grows to half scale while rising 100
                        // units above the fear label during the first phase.
                        fear.transform.localScale = Vector3.one * 0.01f;

                        fear.transform.DOScale(0.5f, halfDuration);
                        fear.transform.DOLocalMove(Vector3.up * 100.0f, halfDuration);

                        yield return new WaitForSeconds(halfDuration);

                        // A card back is created under the earned-fear view at the icon's position
                        // and starts faded out, so it can fade in while the icon fades out during
                        // the second phase.
                        cardView = CardViewFactory.CreateCardView(move.CardBeingMoved, CardViewFactory.CardViewType.SmallCardBack, this.HUDView.EarnedFearView.transform);
                        cardView.transform.position = fear.transform.position;
                        cardView.Fade(0, 0, 0);

                        fear.DOFade(0, halfDuration);
                        cardView.Fade(1, halfDuration);

                        yield return new WaitForSeconds(halfDuration);

                        // In the third phase the card back slides to the earned-fear view's local
                        // origin while shrinking to 1% scale.
                        cardView.transform.DOLocalMove(Vector3.zero, halfDuration);
                        cardView.transform.DOScale(0.01f, halfDuration);

                        yield return new WaitForSeconds(halfDuration);

                        // Both temporary objects are destroyed, and the pile records the new card
                        // only by raising its count by one.
                        Object.Destroy(fear.gameObject);
                        Object.Destroy(cardView.gameObject);
                        toView.AdjustCardCount(1);
                    }
                } 
                
                // Runs for every fear card move, including the ones that skipped the animation.
                this.HUDView.UpdateFearCardInspector(move.GameController);
            }
            else if (move.CardBeingMoved.IsPowerCard)
            {
                // Source checks come before destination checks, so a card leaving the reveal area
                // is handled here whatever its destination, and only a move into a hand is
                // animated.
                if (fromType == LocationType.Reveal)
                {
                    cardView = RevealedCardsArea.FindCardView(move.CardBeingMoved);
                    if (cardView != null)
                    {
                        if (move.ToLocationController.IsHand)
                        {
                            EffectsHelper.PlayEffect("Click-Heavy");

                            // Every card view under the reveal location's card parent, including
                            // the moving one, is set to ignore layout before the animation starts.
                            CardView[] views = cardView.FindLocationView().CardParent.GetComponentsInChildren<CardView>();
                            foreach (CardView view in views)
                            {
                                view.IgnoreLayout(true);
                            }
                            yield return StartCoroutine(AnimateMovingFullCardToSmallCard(cardView, toView));

                            // The full-size view is destroyed once it has animated toward the
                            // hand.
                            UnityEngine.Object.Destroy(cardView.gameObject);
                        }
                    }
                    else
                    {
                        Debug.LogWarning("Could not find card view in reveal area: " + move.CardBeingMoved.Identifier);
                    }
                }
                else if (move.FromLocationController.IsDeck)
                {
                    // When a source view exists, a temporary full card is shown growing out of the
                    // deck's small card back, at the deck's card scale.
                    if (fromView != null)
                    {
                        yield return StartCoroutine(AnimateShowingTemporaryFullCardFromSmallCard(move.CardBeingMoved, CardViewFactory.CardViewType.SmallCardBack, fromView, toView, Vector3.zero, fromView.CardScale));
                    }
                    else
                    {
                        // With no source view, the card is shown alone in the temporary full-card
                        // panel and brought to the front. It is held behind the dimming panel for
                        // the progression display duration, then animated down into the
                        // destination before the panel is hidden.
                        cardView = TemporaryFullCardPanel.ShowSingleFullCard(move.CardBeingMoved);
                        cardView.SetInFront(true, 3);

                        yield return StartCoroutine(DimmingPanel.ShowForDuration(GameConstants.ProgressionPowerCardDisplayDuration));

                        yield return StartCoroutine(AnimateMovingFullCardToSmallCard(cardView, toView));
                        TemporaryFullCardPanel.HideCard();
                    }
                }
                else if (toType == LocationType.OutOfGame)
                {
                    // Looks in the source location first and falls back to a search of the whole
                    // game view.
                    cardView = fromView.FindCardView(move.CardBeingMoved) ?? GameViewController.FindCardView(move.CardBeingMoved);
                    // The card is removed from the full-card panel whether or not a small view was
                    // found.
                    GameViewController.FullCardPanel.RemoveCardView(move.CardBeingMoved);
                    if (cardView != null)
                    {
                        EffectsHelper.PlayEffect("Power-Forget");

                        cardView.ShowTooltip(false);
                        cardView.Fade(0, GameConstants.FadeDuration);

                        yield return new WaitForSeconds(GameConstants.FadeDuration);

                        // The view is removed and destroyed only after the fade wait, so it stays
                        // visible while it fades out.
                        fromView.RemoveCardView(cardView);
                        UnityEngine.Object.Destroy(cardView.gameObject);
                    }
                    else
                    {
                        Debug.LogWarning("Could not find card view for " + move.CardBeingMoved);
                        Debug.Break();
                    }

                    // The source count drops by one even when no view was found.
                    fromView.AdjustCardCount(-1);

                    if (move.FromLocationController.IsDiscard)
                    {
                        GameViewController.InspectorPanel.Close();
                    }
                }
                else if (toType == LocationType.MajorPowerDiscard || toType == LocationType.MinorPowerDiscard)
                {
                    // Follows the same fade, remove and count steps as the out-of-game branch,
                    // here for cards sent to the major or minor power discard.
                    cardView = fromView.FindCardView(move.CardBeingMoved) ?? GameViewController.FindCardView(move.CardBeingMoved);
                    GameViewController.FullCardPanel.RemoveCardView(move.CardBeingMoved);
                    if (cardView != null)
                    {
                        EffectsHelper.PlayEffect("Power-Forget");

                        cardView.ShowTooltip(false);
                        cardView.Fade(0, GameConstants.FadeDuration);

                        yield return new WaitForSeconds(GameConstants.FadeDuration);

                        fromView.RemoveCardView(cardView);
                        UnityEngine.Object.Destroy(cardView.gameObject);
                    }
                    else
                    {
                        Debug.LogWarning("Could not find card view for " + move.CardBeingMoved);
                        Debug.Break();
                    }

                    fromView.AdjustCardCount(-1);

                    if (move.FromLocationController.IsDiscard)
                    {
                        GameViewController.InspectorPanel.Close();
                    }
                }
                else if (fromType == LocationType.Hand && toType == LocationType.PlayArea)
                {
                    // The general play sound is followed by one sound per element on the card. A
                    // card with Fire and Water plays three effects, and element types not listed
                    // in the switch add none.
                    EffectsHelper.PlayEffect("Power-Play");

                    if (move.CardBeingMoved.IsPowerCard)
                    {
                        foreach (ElementType type in move.CardBeingMoved.ToPowerCard().ElementTypes)
                        {
                            switch (type)
                            {
                                case ElementType.Air:
                                    EffectsHelper.PlayEffect("Power-Play-Air");
                                    break;
                                case ElementType.Animal:
                                    EffectsHelper.PlayEffect("Power-Play-Animal");
                                    break;
                                case ElementType.Earth:
                                    EffectsHelper.PlayEffect("Power-Play-Earth");
                                    break;
                                case ElementType.Fire:
                                    EffectsHelper.PlayEffect("Power-Play-Fire");
                                    break;
                                case ElementType.Moon:
                                    EffectsHelper.PlayEffect("Power-Play-Moon");
                                    break;
                                case ElementType.Plant:
                                    EffectsHelper.PlayEffect("Power-Play-Plant");
                                    break;
                                case ElementType.Sun:
                                    EffectsHelper.PlayEffect("Power-Play-Sun");
                                    break;
                                case ElementType.Water:
                                    EffectsHelper.PlayEffect("Power-Play-Water");
                                    break;
                            }
                        }
                    }

                    // The full-card panel drops the card before the small card moves into the play
                    // area.
                    GameViewController.FullCardPanel.RemoveCardView(move.CardBeingMoved);

                    // Move one small card to another one
                    yield return StartCoroutine(AnimateMovingSmallPowerCard(move.CardBeingMoved, fromView, toView));
                }
                else if (fromType == LocationType.PlayArea && toType == LocationType.Hand)
                {
                    // A played card returning to hand uses the same small-card animation, with no
                    // sound.
                    yield return StartCoroutine(AnimateMovingSmallPowerCard(move.CardBeingMoved, fromView, toView));
                }
                else if (fromType == LocationType.Discard && toType == LocationType.Hand)
                {
                    EffectsHelper.PlayEffect("Power-Reclaim");

                    // Reclaiming reuses the card's view from the discard's inspector when one is
                    // found there: the view is moved into the hand, rescaled to the hand's card
                    // scale, and the inspector is closed. Otherwise a new view of the hand's card
                    // type is created. Neither path waits, so this branch finishes within the same
                    // frame.
                    CardView cardView2 = fromView.InspectorPanel.LocationView.FindCardView(move.CardBeingMoved);
                    if (cardView2 != null)
                    {
                        toView.AddCardView(cardView2);
                        cardView2.transform.localScale = Vector3.one * toView.CardScale;
                        fromView.InspectorPanel.Close();
                    }
                    else
                    {
                        toView.CreateCardView(move.CardBeingMoved, toView.CardViewType);
                    }
                    // The discard count goes down by one in both cases.
                    fromView.AdjustCardCount(-1);
                }
                else if (fromType == LocationType.Hand && toType == LocationType.Hand)
                {
                    // The card is dropped from the full-card panel and then animated like a played
                    // card.
                    GameViewController.FullCardPanel.RemoveCardView(move.CardBeingMoved);

                    yield return StartCoroutine(AnimateMovingSmallPowerCard(move.CardBeingMoved, fromView, toView));
                }
                else
                {
                    // Any other power-card route is logged as an error, and Debug.Break pauses the
                    // editor.
                    Debug.LogError("Unhandled MoveCardAction with power card: " + action);

                    Debug.Break();
                }
            }
            else if (move.CardBeingMoved.IsTerrorLevelCard)
            {
                // Only a terror-level card moving from the deck to out of game has a visible
                // effect: if its view is found in the fear inspector, it is removed from its
                // location. Other terror-level moves do nothing.
                if (fromType == LocationType.Deck && toType == LocationType.OutOfGame)
                {
                    CardView view = HUDView.FindCardViewInFearInspector(move.CardBeingMoved);
                    if (view != null)
                    {
                        view.FindLocationView().RemoveCardView(view);
                    }
                }
            }
            else
            {
                // Reached by card kinds other than invader, fear, power and terror-level.
                Debug.LogError("Unhandled MoveCardAction: " + action);
                Debug.Break();
            }
        }
    }
}
