/*
 * Base class for views that animate engine game actions. A subclass sets the Implements flag of
 * each hook it overrides: WillPerformAction runs before the action and DidPerformAction after it.
 * Every shortcut property and helper reads through GameViewController. The protected helpers use
 * DOTween to move piece views between lands or in and out of play, and to move card views between
 * location views. AnimateShowingTemporaryFullCardFromSmallCard ends by calling
 * AnimateMovingFullCardToSmallCard, so a revealed card returns small to a location.
 */
using System.Collections;
using DG.Tweening;
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.Engine.Model;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
    public class GameActionView : MonoBehaviour
    {
        /// <summary>
        /// Not serialized, so it cannot come from the scene and must be assigned in code. Any
        /// member used before it is set throws a null reference.
        /// </summary>
        [System.NonSerialized]
        public GameViewController GameViewController;

        public IslandView IslandView => GameViewController.IslandView;

        public HUDView HUDView => GameViewController.HUDView;

        public RevealAreaView RevealedCardsArea => GameViewController.RevealedCardsArea;

        public TemporaryFullCardPanel TemporaryFullCardPanel => GameViewController.TemporaryFullCardPanel;

        public DimmingPanel DimmingPanel => GameViewController.DimmingPanel;

        /// <summary>
        /// Defaults to false. Subclasses that override WillPerformAction override this flag to
        /// return true, and the same pairing holds for DidPerformAction below.
        /// </summary>
        public virtual bool ImplementsWillPerformAction => false;

        public virtual IEnumerator WillPerformAction(Engine.Controller.GameAction action)
        {
            yield return null;
        }

        public virtual bool ImplementsDidPerformAction => false;

        public virtual IEnumerator DidPerformAction(Engine.Controller.GameAction action)
        {
            yield return null;
        }

        /// <summary>
        /// Only land views are refreshed; a location with no view, or with a non-land view, is
        /// skipped.
        /// </summary>
        protected void UpdateLandViewIfNecessary(LocationController location)
        {
            if (GameViewController.FindLocationView(location) is LandView land)
            {
                land.UpdateAllPieceViews();
                land.UpdateDefendIndicator();
            }
        }

        /// <summary>
        /// Makes piece views follow an engine move in one of three branches. If both locations have
        /// views, only land-to-land moves are animated. If the source has no view, pieces entering
        /// from out of game grow in. If the destination has no view, pieces leaving to out of game
        /// are removed. Other cases log a warning or do nothing.
        /// </summary>
        protected IEnumerator AnimateMovingPiece(Engine.Controller.GameAction gameAction, PieceController piece, LocationController fromLocation, LocationController toLocation)
        {
            LocationView fromView = GameViewController.FindLocationView(fromLocation);
            LocationView toView = GameViewController.FindLocationView(toLocation);
            if (fromView != null && toView != null)
            {
                if (fromView is LandView && toView is LandView)
                {
                    LandView fromLandView = fromView as LandView;
                    LandView toLandView = toView as LandView;
                    PieceView pieceView = fromLandView.FindPieceView(piece);
                    Debug.Log("Moving piece " + piece.IdentifierAndLand, pieceView);
                    if (pieceView is PresenceView presenseView)
                    {
                        presenseView.ShowSacredSiteIndicator(false, false);
                    }
                    var targetPosition = Vector3.zero;
                    // Picks a slot and a local position in the destination land. With no slot, the
                    // move only logs a warning and the view stays where it is.
                    var targetSlot = toLandView.GetAvailablePiecePlacement(piece, out targetPosition);
                    if (targetSlot != null)
                    {
                        float duration = GameConstants.PieceMoveDuration;
                        if (!(gameAction.SourceActivation is PushPiecesActivation) && !(gameAction.SourceActivation is GatherPiecesActivation))
                        {
                            // If we're pushing or gathering, we'll adjust the count label when we perform the action.
                            // Otherwise, we've already performed the action, so adjust the label now.
                            Debug.Log("Adjusting count label", pieceView);
                            pieceView.AdjustCountLabel(-1, false);
                        }
                        // The target slot takes the view before the tween starts. The land
                        // bookkeeping and the +1 count change wait until the move finishes.
                        targetSlot.AddPieceView(pieceView, false);
                        EffectsHelper.PlayEffect("IslandPiece-Move-Long");
                        // Need to check to see if this was part of a pushing action.
                        // Previous pushes might be doing their own animation on this piece.
                        // If so, stop those animations and apply a new one.
                        int numStopped = pieceView.transform.DOKill();
                        if (numStopped > 0)
                        {
                            Debug.Log(string.Format("Stopped {0} tweens on piece {1}", numStopped, piece.Identifier), pieceView);
                        }
                        // The view's ZOffset is added along the depth axis. For example, a target
                        // of (2,1,0) with ZOffset 0.5 tweens the view to (2,1,0.5).
                        pieceView.transform.DOLocalMove(targetPosition + Vector3.forward * pieceView.ZOffset, duration);
                        yield return new WaitForSeconds(duration);
                        pieceView.SetInFront(false);
                        fromLandView.RemovePieceView(pieceView);
                        toLandView.AddPieceView(pieceView);
                        pieceView.AdjustCountLabel(1, false);
                    }
                    else
                    {
                        Debug.LogWarning("No available placement!", toLandView);
                    }
                }
            }
            else if (fromView == null)
            {
                // A missing source view is handled only for pieces coming from out of game; moves
                // from other locations are not animated.
                if (fromLocation.IsOutOfGame)
                {
                    // Blight moving to the blight card's location has no land view there, so only
                    // the HUD blight display is refreshed.
                    if (toLocation == piece.GameController.BlightCardController.BlightLocation && piece is BlightPieceController)
                    {
                        HUDView.UpdateBlight(piece.GameController.BlightCardController);
                    }
                    else
                    {
                        if (piece is PresenceController presence && toView is LandView toPresenceLandView)
                        {
                            // Each emerge case adds the view at 0.01 scale, tweens it back to its
                            // own scale over PieceEmergeDuration and waits that long. For
                            // presence, the owning spirit's presence panel then updates its
                            // destroyed presence.
                            var pieceView = toPresenceLandView.AddPiece(piece, true);
                            var localScale = pieceView.transform.localScale;
                            pieceView.transform.localScale = Vector3.one * 0.01f;
                            pieceView.transform.DOScale(localScale, GameConstants.PieceEmergeDuration);
                            yield return new WaitForSeconds(GameConstants.PieceEmergeDuration);
                            GameViewController.FindSpiritView(presence.OwnerSpiritController).PresencePanel.UpdateDestroyedPresence();
                            yield break;
                        }
                        if (piece is IslandPieceController islandPieceController && toView is LandView toIslandPieceLandView)
                        {
                            // Island pieces pass false as AddPiece's second argument, unlike
                            // presence and blight. Their count label is refreshed only once the
                            // growth finishes.
                            var pieceView = toIslandPieceLandView.AddPiece(islandPieceController, false);
                            var localScale = pieceView.transform.localScale;
                            pieceView.transform.localScale = Vector3.one * 0.01f;
                            pieceView.transform.DOScale(localScale, GameConstants.PieceEmergeDuration);
                            yield return new WaitForSeconds(GameConstants.PieceEmergeDuration);
                            pieceView.UpdateCountLabel();
                            yield break;
                        }
                        if (piece is BlightPieceController && toView is LandView toBlightPieceLandView)
                        {
                            var pieceView = toBlightPieceLandView.AddPiece(piece, true);
                            var localScale = pieceView.transform.localScale;
                            pieceView.transform.localScale = Vector3.one * 0.01f;
                            pieceView.transform.DOScale(localScale, GameConstants.PieceEmergeDuration);
                            yield return new WaitForSeconds(GameConstants.PieceEmergeDuration);
                            yield break;
                        }

                        Debug.LogWarning("AnimateMovingPiece: out of game case not handled");
                    }
                }
                else
                {
                    Debug.LogWarning("AnimateMovingPiece: fromView is null, doing nothing: " + fromLocation);
                }
            }
            else if (toView == null)
            {
                // Only moves to out of game from a land view are animated. The removal animation
                // plays, then the view is detached and destroyed and its slot's count label
                // refreshed.
                if (toLocation.LocationType == LocationType.OutOfGame)
                {
                    if (fromView is LandView fromLandView)
                    {
                        var pieceView = fromLandView.FindPieceView(piece);
                        yield return StartCoroutine(pieceView.AnimateRemoval());
                        fromLandView.RemovePieceView(pieceView);
                        // As with destroyed pieces, the slot is found before detaching. The detach
                        // removes the view from the hierarchy at once, while Destroy lands later
                        // in the frame.
                        var slot = pieceView.GetComponentInParent<PlacementSlot>();
                        pieceView.transform.SetParent(null);
                        Destroy(pieceView.gameObject);
                        if (slot != null)
                        {
                            slot.UpdateCountLabel();
                        }
                    }
                }
                else
                {
                    Debug.LogWarning("AnimateMovingPiece: toView is null, doing nothing: " + toLocation);
                }
            }
        }

        /// <summary>
        /// Moves an invader card view between location views. An invisible copy is created at the
        /// destination, the original flies to the copy's position and rotation, and then the
        /// original is destroyed and the copy shown. With no destination view, the original fades
        /// out over FadeDuration and is destroyed instead.
        /// </summary>
        protected IEnumerator AnimateMovingInvaderCard(CardController card, LocationView fromView, LocationView toView)
        {
            CardView cardView = null;
            if (fromView != null)
            {
                cardView = fromView.FindCardView(card);
            }

            if (toView != null)
            {
                var newView = toView.CreateCardView(cardView.Card, toView.CardViewType);
                newView.Fade(0, 0, 0);
                // One frame passes before the copy's position is read as the flight target.
                yield return null;
                cardView.IgnoreLayout(true);
                cardView.SetInFront(true);
                float duration = .5f;
                cardView.transform.DOMove(newView.transform.position, duration);
                // The coroutine does not wait for this tween. The swap to the copy happens in the
                // completion callback 0.5 seconds later, after the coroutine has ended.
                cardView.transform.DOLocalRotate(Vector3.zero, duration).OnComplete(delegate
                {
                    Destroy(cardView.gameObject);
                    newView.Fade(1, 0, 0);
                });
            }
            else
            {
                cardView.Fade(0, GameConstants.FadeDuration, 0);
                yield return new WaitForSeconds(GameConstants.FadeDuration);
                Destroy(cardView.gameObject);
            }
        }

        /// <summary>
        /// Shrinks a full card into a new small card at the target location. The small view starts
        /// hidden at the full card's position at 4.4 scale. Over 0.5 seconds, both views fly to the
        /// small view's original position, while the full view shrinks to 0.18 scale, turns to
        /// match and fades out.
        /// </summary>
        protected IEnumerator AnimateMovingFullCardToSmallCard(CardView fullView, LocationView toView)
        {
            var smallView = toView.CreateCardView(fullView.Card, toView.CardViewType);
            smallView.Fade(0, 0, 0);
            // The small view's position is captured after the frame ends and before IgnoreLayout
            // is set, and that position is the target both views fly to.
            yield return new WaitForEndOfFrame();
            Vector3 smallViewPosition = smallView.transform.position;
            smallView.SetInFront(true, GameConstants.FullCardAnimationDepth, false, GameConstants.SortingLayerFront);
            smallView.IgnoreLayout(true);
            smallView.transform.position = fullView.transform.position;
            smallView.transform.localScale = Vector3.one * 4.4f;
            smallView.Fade(1, 0, 0);
            float duration = 0.5f;
            fullView.transform.DOScale(0.18f, duration);
            smallView.transform.DOScale(toView.CardScale, duration);
            fullView.transform.DORotate(smallView.transform.rotation.eulerAngles, duration);
            fullView.transform.DOMove(smallViewPosition, duration);
            fullView.Fade(0, duration, 0);
            smallView.transform.DOMove(smallViewPosition, duration);
            yield return new WaitForSeconds(duration);
            // The full view is left faded rather than destroyed; the caller hides the temporary
            // full card panel afterwards.
            smallView.IgnoreLayout(false);
            smallView.SetInFront(false);
        }

        /// <summary>
        /// Flies an existing small card view to another location. A hidden dummy view at the
        /// destination supplies the target position and rotation. After CardMoveDuration the dummy
        /// is destroyed and the real view is added to the destination. If the source has no view
        /// for the card, nothing happens.
        /// </summary>
        protected IEnumerator AnimateMovingSmallPowerCard(CardController card, LocationView fromView, LocationView toView)
        {
            var cardView = fromView.FindCardView(card);
            if (cardView != null)
            {
                cardView.IgnoreLayout(true);
                cardView.SetInFront(true);
                cardView.ShowTooltip(false);
                var dummyView = toView.CreateCardView(cardView.Card, toView.CardViewType);
                dummyView.Fade(0, 0, 0);
                yield return null;
                float duration = GameConstants.CardMoveDuration;
                cardView.transform.DORotate(dummyView.transform.rotation.eulerAngles, duration);
                cardView.transform.DOScale(toView.CardScale, duration);
                cardView.transform.DOMove(dummyView.transform.position, duration);
                yield return new WaitForSeconds(duration);
                Destroy(dummyView.gameObject);
                toView.AddCardView(cardView);
                cardView.IgnoreLayout(false);
                cardView.SetInFront(false);
            }
        }

        /// <summary>
        /// Reveals a card at full size. A small card view created in the source is offset and
        /// scaled, then flies toward the temporary full card while turning edge-on. At the quarter
        /// mark the full card takes its place, turning back face-on as it grows. The dimming panel
        /// holds, then the full card shrinks into the destination and the panel's card is hidden.
        /// </summary>
        protected IEnumerator AnimateShowingTemporaryFullCardFromSmallCard(CardController card, CardViewFactory.CardViewType smallType, LocationView fromLocationView, LocationView toLocationView, Vector3 initialOffset, float initialScale)
        {
            var smallView = fromLocationView.CreateCardView(card, smallType, null, true);
            var fullView = TemporaryFullCardPanel.ShowSingleFullCard(card);
            Vector3 fullScale = fullView.transform.localScale;
            fullView.Fade(0, 0, 0);
            smallView.Fade(0, 0, 0);
            float duration = GameConstants.CardFlipDuration;
            // With a flip duration of 1 second, halfDuration is 0.5 and quarterDuration is 0.25.
            // The small card turns 90 degrees in 0.25 s and is replaced then, so its 0.5 s flight
            // is cut short. The full card turns from 90 to 0 degrees over the next 0.5 s.
            float halfDuration = duration / 2;
            float quarterDuration = halfDuration / 2;
            yield return null;
            // The source's card count drops by one as the small view leaves it.
            fromLocationView.AdjustCardCount(-1);
            smallView.SetInFront(true, 3);
            smallView.IgnoreLayout(true);
            smallView.transform.localPosition += initialOffset;
            smallView.transform.localScale = Vector3.one * initialScale;
            smallView.Fade(1, 0, 0);
            Vector3 target = fullView.transform.position;
            smallView.transform.DOMove(target, halfDuration).SetEase(Ease.InCubic);
            smallView.transform.DOScale(1, halfDuration).SetEase(Ease.InCubic);
            smallView.transform.DOLocalRotate(new Vector3(0, -90, 0), quarterDuration).SetEase(Ease.InCubic);
            EffectsHelper.PlayEffect("Card-Reveal");
            yield return new WaitForSeconds(quarterDuration);
            // The full card can be destroyed during the quarter wait; a destroyed Unity object
            // compares equal to null here.
            if (fullView == null)
            {
                // We got destroyed during the wait.
                yield break;
            }
            fullView.Fade(1, 0, 0);
            // The full card starts at 1.05 times the small card's world position, at 0.18 scale
            // and rotated 90 degrees, so it picks up where the edge-on small card left off.
            fullView.transform.position = smallView.transform.position * 1.05f;
            fullView.transform.localScale = Vector3.one * 0.18f;
            fullView.transform.localRotation = Quaternion.Euler(0, 90, 0);
            fullView.SetInFront(true, 3);
            Destroy(smallView.gameObject);
            fullView.transform.DOScale(fullScale, halfDuration);
            fullView.transform.DOMove(target, halfDuration).SetEase(Ease.OutCubic);
            fullView.transform.DOLocalRotate(Vector3.zero, halfDuration).SetEase(Ease.OutCubic);
            // The full card's growth runs during this dimming wait, which lasts halfDuration plus
            // FearCardDisplayDuration.
            yield return StartCoroutine(DimmingPanel.ShowForDuration(halfDuration + GameConstants.FearCardDisplayDuration, true, true));
            yield return StartCoroutine(AnimateMovingFullCardToSmallCard(fullView, toLocationView));
            TemporaryFullCardPanel.HideCard();
        }
    }
}
