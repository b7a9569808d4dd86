/*
 * Shows an enlarged, modal view of one power card, one spirit panel or one island board, and lets
 * the player step through, flip and act on it. Each Show method clears the previous view, builds a
 * new one under CardParent, stores an optional context function for Next/Previous navigation, then
 * refreshes the buttons. For cards and spirits, ConnectActivations binds the game's pending
 * use-power, play-card and select-card activations to the enlarged view so those choices still
 * work here. While the panel is active it blocks other intents and game actions except card plays
 * and card selections. Clear resets all view and context state, and OnDisable calls it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using Handelabra.SpiritIsland.Engine.Controller;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Handelabra.SpiritIsland.View
{
    public class FullCardPanel : BlockingPanel
    {
        public RectTransform CardParent;
        public Button FlipButton;
        public Button NextButton;
        public Button PreviousButton;
        public bool HideCardLocations;
        public Toggle PowerProgressionToggle;
        public GameViewController GameViewController;
        /// <summary>
        /// Local position of the spirit view in normal mode; ToggleShowingHand tweens between this
        /// and SpiritViewHandModeOffset.
        /// </summary>
        public Vector3 SpiritViewOffset;
        public Vector3 SpiritViewHandModeOffset;
        public Button ShowHandButton;
        public TextMeshProUGUI ShowHandButtonLabel;
        public BoardViewPrefabs FullBoardViewPrefabs;
        public HideOnClick HideButton;

        [System.NonSerialized]
        private Func<CardController, IEnumerable<CardController>> _contextCards;
        [System.NonSerialized]
        private Func<SpiritController, IEnumerable<SpiritController>> _contextSpirits;
        [System.NonSerialized]
        private Func<IslandBoardController, IEnumerable<IslandBoardController>> _contextIslandBoards;

        [SerializeField]
        protected CardView FullCardView;
        [SerializeField]
        protected SpiritView FullSpiritView;
        [SerializeField]
        public IslandBoardView FullIslandBoardView;
        
        /// <summary>
        /// True only on clones made by ShowCard while a spirit view is open; OnDisable destroys
        /// such clones instead of keeping them for reuse.
        /// </summary>
        protected bool IsSubPanel;

        /// <summary>
        /// Which side the current view shows; flipping inverts it, and ShowAdjacentCard passes it
        /// on so the next item opens on the same side.
        /// </summary>
        private bool _showingFront;
        /// <summary>
        /// Hand mode of the spirit view; Clear resets it to false, which keeps it in step with the
        /// "Show Hand" label.
        /// </summary>
        private bool _showingHand;

        /// <summary>
        /// Disabling the panel, for example by RemoveCardView, destroys the shown view and drops
        /// the contexts, so a reopened panel starts empty.
        /// </summary>
        private void OnDisable()
        {
            Clear();

            if (IsSubPanel)
            {
                Destroy(this.gameObject);
            }
        }

        /// <summary>
        /// When a spirit view is open, the card opens in a nested clone of this panel so the spirit
        /// view stays underneath; otherwise the current view is replaced.
        /// </summary>
        public void ShowCard(CardController card, bool showFront, Func<CardController, IEnumerable<CardController>> contextCards = null)
        {
            // Spirits could end up here after using cards that allow viewing full cards.
            if (FullSpiritView != null)
            {
                // The clone is parented to this panel, so disabling this panel also disables the
                // clone, whose OnDisable then destroys it.
                var subPanel = Instantiate(this, this.transform);
                subPanel.IsSubPanel = true;

                // Clear nulls the clone's view fields, including FullSpiritView, so the recursive
                // ShowCard below takes the normal path instead of nesting again.
                subPanel.Clear();
                subPanel.ShowCard(card, showFront, contextCards);
                return;
            }

            Clear();

            var cardViewType = showFront ? CardViewFactory.CardViewType.FullCardFront : CardViewFactory.CardViewType.FullCardBack;
            FullCardView = CreateCardView(card, cardViewType);
            _showingFront = showFront;
            _contextCards = contextCards;

            // Don't allow interacting with the cloned card
            foreach (var graphic in FullCardView.GetComponentsInChildren<Graphic>())
            {
                graphic.raycastTarget = false;
            }

            // These run after the view and context fields are set, because UpdateNextPrevious
            // reads FullCardView.Card and _contextCards.
            UpdateNextPrevious();
            UpdateFlipButton();
            ConnectActivations();
        }

        public void ShowSpirit(SpiritController spirit, bool showFront, Func<SpiritController, IEnumerable<SpiritController>> contextSpirits = null)
        {
            Debug.Log("ShowSpirit: " + spirit.Identifier, this);

            Clear();

            var cardViewType = showFront ? CardViewFactory.CardViewType.FullCardFront : CardViewFactory.CardViewType.FullCardBack;
            FullSpiritView = CreateSpiritView(spirit, cardViewType);
            // Clear has just reset hand mode, so the normal offset is the matching start position.
            FullSpiritView.transform.localPosition = SpiritViewOffset;

            _showingFront = showFront;
            _contextSpirits = contextSpirits;

            UpdateNextPrevious();
            UpdateFlipButton();

            // PowerProgressionToggle
            var show = NewGameDataContainer.Instance != null && spirit.Spirit.SpiritDefinition.PowerProgressionIdentifiers?.Any() == true;
            PowerProgressionToggle.gameObject.SetActive(show);
            if (show)
            {
                // Restores the saved per-spirit choice under the key "PowerProgression-" plus the
                // spirit identifier, without raising the toggle's change event.
                PowerProgressionToggle.SetIsOnWithoutNotify(PlayerPrefsX.GetBool("PowerProgression-" + spirit.Identifier));
            }

            ShowHandButton.gameObject.SetActive(true);

            // Make the hide button close the panel if clicked from Hand Mode
            if (FullSpiritView.HandView != null)
            {
                FullSpiritView.HandView.Button.onClick.AddListener(HideButton.HideObject);
            }

            ConnectActivations();
        }

        /// <summary>
        /// Boards get no activations; navigation only consults card and spirit contexts, so the
        /// Next and Previous buttons stay hidden for boards.
        /// </summary>
        public void ShowIslandBoard(IslandBoardController board, bool showFront, Func<IslandBoardController, IEnumerable<IslandBoardController>> contextBoards = null)
        {
            Clear();

            var cardViewType = showFront ? CardViewFactory.CardViewType.FullCardFront : CardViewFactory.CardViewType.FullCardBack;
            FullIslandBoardView = CreateIslandBoardView(board, cardViewType);
            _showingFront    = showFront;
            _contextIslandBoards = contextBoards;

            // Don't allow interacting with the cloned card
            foreach (var graphic in FullIslandBoardView.GetComponentsInChildren<Graphic>())
            {
                graphic.raycastTarget = false;
            }

            if (board.IsThematic)
            {
                // Thematic boards are drawn at 80% of the prefab's scale.
                FullIslandBoardView.transform.localScale *= 0.8f;
            }

            UpdateNextPrevious();
            UpdateFlipButton();
        }

        // Called by ShowHandButton
        public void ToggleShowingHand()
        {
            // The label is set only when the 0.3 s move completes, and the button stays
            // non-interactable until then so a second click cannot start an overlapping tween. The
            // label names the mode the next click switches to.
            _showingHand = !_showingHand;

            var offset = _showingHand ? SpiritViewHandModeOffset : SpiritViewOffset;
            var label = _showingHand ? "Show Spirit Panel" : "Show Hand";

            ShowHandButton.interactable = false;
            UpdateFlipButton();
            FullSpiritView.transform.DOLocalMove(offset, 0.3f)
                .OnComplete(() =>
                {
                    ShowHandButton.interactable = true;
                    ShowHandButtonLabel.text = label;
                });
        }

        /// <summary>
        /// Does nothing without a GameViewController. For a power card it binds the use-power
        /// activation. For a spirit it binds each innate power's use-power activation and, for each
        /// hand card, any play-card and select-card activations. Activations that come back null
        /// are skipped.
        /// </summary>
        private void ConnectActivations()
        {
            if (this.GameViewController != null)
            {
                if (FullCardView is PowerCardView powerCardView)
                {
                    var usePower = GameViewController.GetUsePowerActivation(powerCardView.PowerCard.PowerController);
                    if(usePower != null)
                    {
                        var usePowerView = GameViewController.ActivationViewFactory.GetViewForActivation(usePower, GameViewController) as UsePowerActivationView;
                        powerCardView.PowerView.ActivateForUsePower(usePower, usePowerView, null);
                    }
                }
                // Spirit View
                else if(FullSpiritView != null)
                {
                    // innate powers
                    foreach(var power in FullSpiritView.SpiritController.InnatePowerControllers)
                    {
                        var activation = GameViewController.GetUsePowerActivation(power);
                        if(activation != null)
                        {
                            var usePowerView = GameViewController.ActivationViewFactory.GetViewForActivation(activation, GameViewController) as UsePowerActivationView;
                            FullSpiritView.FindInnatePowerView(power, false).ActivateForUsePower(activation, usePowerView, null);
                        }
                    }
                    // play card
                    foreach(var card in FullSpiritView.SpiritController.Hand.CardControllers)
                    {
                        var playActivation = GameViewController.GetPlayCardActivation(card);
                        if(playActivation != null)
                        {
                            var cardPlayDecisionView = GameViewController.ActivationViewFactory.GetViewForActivation(playActivation, GameViewController) as PlayPowerCardActivationView;
                            var cardView = FullSpiritView.HandView.FindCardView(card) as PowerCardView;
                            cardPlayDecisionView.ActivateOnFullCardView(playActivation, cardView);
                        }

                        var cardSelectActivation = GameViewController.GetSelectCardActivation(card);
                        if (cardSelectActivation != null)
                        {
                            var cardSelectActivationView = GameViewController.ActivationViewFactory.GetViewForActivation(cardSelectActivation, GameViewController) as SelectCardActivationView;
                            var cardView = FullSpiritView.HandView.FindCardView(card) as PowerCardView;
                            cardSelectActivationView.ActivateOnFullCardView(cardSelectActivation, cardView);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Forwards the update to the matching hand card inside the spirit view; with a card or
        /// board view, or a card not in the hand, nothing happens.
        /// </summary>
        public void UpdateDisplayForPlayPowerCard(PlayPowerCardActivation play)
        {
            if (FullSpiritView != null)
            {
                var cardView = FullSpiritView.HandView.FindCardView(play.PowerCardToPlay) as PowerCardView;
                if (cardView != null)
                {
                    cardView.UpdateDisplayForPlayPowerCard(play);
                }
            }
        }

        public void DeactivateForPlayPowerCard(PlayPowerCardActivation play)
        {
            if (FullSpiritView != null)
            {
                var cardView = FullSpiritView.HandView.FindCardView(play.PowerCardToPlay) as PowerCardView;
                if (cardView != null)
                {
                    cardView.DeactivateForPlayPowerCard(play);
                }
            }
        }

        /// <summary>
        /// Every card choice of the selection is looked up, because one selection can span several
        /// hand cards.
        /// </summary>
        public void DeactivateForSelectCard(SelectCardActivation selectCard)
        {
            if (FullSpiritView != null)
            {
                foreach (var card in selectCard.CardChoices)
                {
                    var cardView = FullSpiritView.HandView.FindCardView(card);
                    if (cardView != null)
                    {
                        cardView.DeactivateForSelectCard(selectCard);
                    }
                }
            }
        }
        /// <summary>
        /// Shows each button only when a neighbour exists. For context [A, B, C], B shows both, A
        /// only Next and C only Previous. A card or spirit missing from its list, or no context,
        /// hides both.
        /// </summary>
        private void UpdateNextPrevious()
        {
            if (NextButton != null && PreviousButton != null)
            {
                var nextState = false;
                var previousState = false;

                if (_contextCards != null)
                {
                    var card = FullCardView.Card;
                    var cards = _contextCards(card);

                    if (cards != null && card != null)
                    {
                        // If context card was not found, this will leave both buttons off
                        if (cards.Contains(card))
                        {
                            nextState = cards.IndexOf(card) < (cards.Count() - 1);
                            previousState = cards.IndexOf(card) > 0;
                        }
                    }
                    else
                    {
                        Debug.LogWarning($"{this.GetType().Name}.UpdateNextPrevious() has a null Card or _contextCards.");
                    }
                }
                else if (_contextSpirits != null)
                {
                    var sc = FullSpiritView.SpiritController;
                    var spirits = _contextSpirits(sc);

                    // If context spirit was not found, this will leave both buttons off
                    if (spirits.Contains(sc))
                    {
                        nextState = spirits.IndexOf(sc) < (spirits.Count() - 1);
                        previousState = spirits.IndexOf(sc) > 0;
                    }
                }

                NextButton.gameObject.SetActive(nextState);
                PreviousButton.gameObject.SetActive(previousState);
            }
        }

        /// <summary>
        /// The flip button shows for a card only when the factory allows its flip side. It is
        /// hidden for a spirit in hand mode and always hidden for a board. With no view it stays
        /// visible.
        /// </summary>
        private void UpdateFlipButton()
        {
            if (FlipButton != null)
            {
                var currentlyForward = true;
                if (FullCardView != null)
                {
                    currentlyForward = CardViewFactory.ShouldAllowViewingFlipSide(FullCardView.Card);
                }
                else if (FullSpiritView != null)
                {
                    currentlyForward = !_showingHand;
                }
                else if (FullIslandBoardView != null)
                {
                    currentlyForward = false;
                }

                FlipButton.gameObject.SetActive(currentlyForward);
            }
        }

        private CardView CreateCardView(CardController card, CardViewFactory.CardViewType type)
        {
            return CardViewFactory.CreateCardView(card, type, CardParent);
        }

        private SpiritView CreateSpiritView(SpiritController spirit, CardViewFactory.CardViewType type)
        {
            return CardViewFactory.CreateSpiritView(spirit, type, CardParent, this, true);
        }

        private IslandBoardView CreateIslandBoardView(IslandBoardController board, CardViewFactory.CardViewType type)
        {
            var boardView = Instantiate(FullBoardViewPrefabs.boards[board.Identifier], CardParent);
            boardView.Configure(board);
            return boardView;
        }

        /// <summary>
        /// Besides destroying the view, it resets the spirit-only controls. Callers that still need
        /// the context, such as ShowAdjacentCard, copy it before calling this.
        /// </summary>
        public void Clear()
        {
            if (FullCardView != null)
            {
                Destroy(FullCardView.gameObject);
                FullCardView = null;
            }

            if (FullSpiritView != null)
            {
                Destroy(FullSpiritView.gameObject);
                FullSpiritView = null;
            }

            if (FullIslandBoardView != null)
            {
                Destroy(FullIslandBoardView.gameObject);
                FullIslandBoardView = null;
            }

            _contextCards = null;
            _contextSpirits = null;
            _contextIslandBoards = null;

            // This is a rough way of resetting necessary state while Spirit Panels can sometimes be reused
            this.PowerProgressionToggle.gameObject.SetActive(false);
            this.ShowHandButton.gameObject.SetActive(false);
            this._showingHand = false;
            this.ShowHandButtonLabel.text = "Show Hand";
        }

        // Called by FlipButton
        public void FlipCard()
        {
            // Boards cannot be flipped; with no card or spirit shown the call is ignored.
            if (FullCardView != null || FullSpiritView != null) this.StartCoroutine(AnimateFlipCard());
        }

        /// <summary>
        /// Runs in two halves of GameConstants.CardFlipDuration; at 0.6 s each half takes 0.3 s.
        /// The old view turns edge-on, shrinks and darkens, then the new view replaces it and turns
        /// face-on, brightens and grows back to full size.
        /// </summary>
        IEnumerator AnimateFlipCard()
        {
            // Re-enabled only at the end, so a second flip cannot start while both views exist.
            FlipButton.interactable = false;

            var duration = GameConstants.CardFlipDuration;
            var halfDuration = duration / 2f;
            var dimmedAmount = 0.5f;
            var midScale = 0.9f;
            var flippedType = _showingFront ? CardViewFactory.CardViewType.FullCardBack : CardViewFactory.CardViewType.FullCardFront;

            BaseView oldView;
            BaseView newView;

            if (FullCardView != null)
            {
                oldView = FullCardView;
                var newCardView = CreateCardView(FullCardView.Card, flippedType);
                // The field points at the new view right away, so other calls act on it while the
                // old one is still animating.
                FullCardView = newCardView;
                newView = newCardView;
            }
            else
            {
                oldView = FullSpiritView;
                var newSpiritView = CreateSpiritView(FullSpiritView.SpiritController, flippedType);
                FullSpiritView = newSpiritView;
                newView = newSpiritView;
                // Hidden during a spirit flip; re-shown at the end only if the front side is
                // showing.
                ShowHandButton.gameObject.SetActive(false);
            }

            _showingFront = !_showingFront;

            // Inactive until flip animation completes
            newView.gameObject.SetActive(false);

            var rotation = new Vector3(0, 180, 0);
            var halfRotation = new Vector3(0, -90, 0);
            var defaultScale = 1f;

            // Display both old and new in the same location
            newView.transform.localPosition = oldView.transform.localPosition;
            // The new view starts turned 180° away. Both views then rotate by -90°, so at the
            // midpoint the old one is at -90° and the new one at 90°: both edge-on, where the swap
            // cannot be seen.
            newView.transform.rotation = Quaternion.Euler(rotation);
            // The new view starts half-dimmed while the old one fades from clear to the same 0.5,
            // so their shading matches at the swap.
            newView.DimmerImage.color = new Color(0, 0, 0, dimmedAmount);
            oldView.DimmerImage.color = new Color(0, 0, 0, 0);

            oldView.BeforeFlip();
            newView.BeforeFlip();

            var easeType = Ease.Linear;

            oldView.transform.DOBlendableRotateBy(halfRotation, halfDuration).SetEase(easeType);
            oldView.transform.DOScale(defaultScale * midScale, halfDuration).SetEase(easeType);

            newView.transform.DOBlendableRotateBy(halfRotation, halfDuration).SetEase(easeType);
            newView.transform.DOScale(midScale, halfDuration).SetEase(easeType);

            oldView.DimmerImage.DOFade(dimmedAmount, halfDuration).SetEase(easeType);

            yield return new WaitForSeconds(halfDuration);

            // Swap at the edge-on midpoint; the old view is destroyed and only the new one
            // finishes the turn.
            newView.gameObject.SetActive(true);
            oldView.gameObject.SetActive(false);
            Destroy(oldView.gameObject);

            easeType = Ease.Linear;
            var largeScale = 1f;

            newView.transform.DORotate(Vector3.zero, halfDuration).SetEase(easeType);
            newView.DimmerImage.DOFade(0, halfDuration).SetEase(easeType);
            newView.transform.DOScale(largeScale, halfDuration).SetEase(easeType);

            yield return new WaitForSeconds(halfDuration);

            newView.AfterFlip();

            FlipButton.interactable = true;

            if (_showingFront && FullSpiritView != null)
                ShowHandButton.gameObject.SetActive(true);
        }

        // Called by NextButton
        public void NextCard()
        {
            ShowAdjacentCard(1);
        }

        // Called by PreviousButton
        public void PreviousCard()
        {
            ShowAdjacentCard(-1);
        }

        /// <summary>
        /// Offset is +1 or -1. The index stays in range because UpdateNextPrevious hides the button
        /// that would step past either end.
        /// </summary>
        private void ShowAdjacentCard(int offset)
        {
            if (_contextCards != null)
            {
                var card = FullCardView.Card;
                var cards = _contextCards(card);

                if (cards.Contains(card))
                {
                    var index = cards.IndexOf(card) + offset;
                    var adjacentCard = cards.ElementAt(index.Value);
                    // Copied because Clear nulls _contextCards; ShowCard rebuilds the view and
                    // recomputes the buttons from this copy.
                    var context = _contextCards;

                    Clear();

                    // If we are moving to a card that must show its front, make sure that we can.
                    if (!CardViewFactory.ShouldAllowViewingFlipSide(adjacentCard)) _showingFront = false;

                    ShowCard(adjacentCard, _showingFront, context);
                }
            }
            else if (_contextSpirits != null)
            {
                var sc = FullSpiritView.SpiritController;
                var spirits = _contextSpirits(sc);

                if (spirits.Contains(sc))
                {
                    var index = spirits.IndexOf(sc) + offset;
                    var adjacentSpirit = spirits.ElementAt(index.Value);
                    // Copied for the same reason; the spirit opens on the side currently shown.
                    var context = _contextSpirits;

                    Clear();

                    ShowSpirit(adjacentSpirit, _showingFront, context);
                }
            }
        }

        /// <summary>
        /// Adds or removes the shown spirit in the new-game progression list to match the toggle,
        /// then logs the new state to analytics.
        /// </summary>
        public void PowerProgressionChanged()
        {
            var container = NewGameDataContainer.Instance;
            var spiritId = FullSpiritView.SpiritController.Identifier;

            if (PowerProgressionToggle.isOn)
            {
                container.AddProgression(spiritId, true);
            }
            else
            {
                container.RemoveProgression(spiritId, true);
            }

			SIAnalyticsHelper.LogPowerProgressionToggle(spiritId, PowerProgressionToggle.isOn);
        }

        /// <summary>
        /// While the panel is active in the hierarchy it blocks every intent except card plays and
        /// card selections, which the enlarged views can carry out themselves.
        /// </summary>
        public override bool ShouldBlockIntent(Intent intent)
        {
            var shouldBlock = gameObject.activeInHierarchy;

            if (shouldBlock)
            {
                if (intent.Activation is PlayPowerCardActivation || intent.Activation is SelectCardActivation)
                {
                    shouldBlock = false;
                }
            }

            return shouldBlock;
        }

        /// <summary>
        /// Same rule applied to game actions, judged by the activation that produced them.
        /// </summary>
        public override bool ShouldBlockGameAction(GameAction action)
        {
            var shouldBlock = gameObject.activeInHierarchy;

            if (shouldBlock)
            {
                var activation = action.SourceActivation;
                if( activation is PlayPowerCardActivation)
                {
                    shouldBlock = false;
                }
                else if(activation is SelectCardActivation)
                {
                    shouldBlock = false;
                }
            }

            return shouldBlock;
        }

        /// <summary>
        /// If the removed card is the one shown, the panel disables itself, and OnDisable clears
        /// it. With a spirit shown, only that card's view is taken out of the hand and destroyed.
        /// </summary>
        public void RemoveCardView(CardController card)
        {
            if (gameObject.activeSelf)
            {
                var fullCardController = FullCardView?.Card;
                if (fullCardController == card)
                {
                    // Close panel if showing view of destroyed card
                    gameObject.SetActive(false);
                }
                else if (FullSpiritView != null)
                {
                    var cardView = FullSpiritView.HandView.FindCardView(card);
                    if (cardView != null)
                    {
                        FullSpiritView.HandView.RemoveCardView(cardView);
                        Destroy(cardView.gameObject);
                    }
                }
            }
        }

        public void UpdateSpiritInnatePowerViewsImmediate()
        {
            if (FullSpiritView != null)
            {
                FullSpiritView.UpdateInnatePowerViewsImmediate();
            }
        }
    }
}
