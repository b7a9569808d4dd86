/*
 * Shows the cards of one engine location inside a Unity UI container and lets the player select or
 * inspect that location. Configure stores the location, refreshes the count label, clears
 * CardParent and builds views for the top card or for every filtered, sorted card. The
 * context-card function it stores later decides where AddCardView places each new view among its
 * siblings. Selection activations registered through ActivateForSelectLocation drive highlighting
 * and are resolved in Clicked, either directly or through a confirm button in ButtonPanel. Mouse
 * handlers record the press position so that moving more than ten pixels turns the press into a
 * drag and cancels the click; drag-and-drop hooks accept nothing unless a subclass overrides them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Handelabra.SpiritIsland.View
{
    public class LocationView : BaseView, IPointerEnterHandler, IPointerExitHandler, IDropHandler
    {
        public TextMeshProUGUI CardCountLabel;

        public bool ShowTopCard;

        public bool ShowAllCards;

        public Transform CardParent;

        public CardViewFactory.CardViewType CardViewType;

        public FullCardPanel FullCardPanel;

        public bool OrderAlphabetically;

        public bool ReverseOrder;

        public Button Button;

        public LocationInspectorView InspectorPanel;

        public bool InspectorReverseOrder;

        public bool ClickCardsForInspectorPanel;

        public bool ShowOwner;

        public GameObject ButtonPanel;
        public ActivationButton ConfirmActivationButtonPrefab;
        public RectTransform ConfirmActivationButtonParent;


        public float CardScale = 1f;

        public LocationController Location { get { return _location; } }

        [NonSerialized]
        private LocationController _location;
        [NonSerialized]
        private Func<CardController, IEnumerable<CardController>> _contextCards;
        [NonSerialized]
        protected HashSet<Activation> _clickActivations = new HashSet<Activation>();
        [NonSerialized]
        private Dictionary<SelectLocationActivation, ActivationHandler<SelectLocationActivation, SelectLocationActivationView, LocationController, BaseController>>
            _selectLocationActivationHandlers = new Dictionary<SelectLocationActivation, ActivationHandler<SelectLocationActivation, SelectLocationActivationView, LocationController, BaseController>>();

        /// <summary>
        /// Slot numbers passed to SetHighlighted, one per highlight reason, so each reason can be
        /// switched on or off on its own.
        /// </summary>
        public const int CanClickHighlightIndex = 0;
        public const int CanDropHighlightIndex = 1;
        public const int DragOverHighlightIndex = 2;
        public const int ClickMouseOverHighlightIndex = 3;
        public const int ClickMouseDownHighlightIndex = 4;
        public const int TutorialHighlightIndex = 5;

        /// <summary>
        /// Screen position where the current press started, or null when no press is being tracked.
        /// </summary>
        private Vector3? _mouseDownPosition;
        /// <summary>
        /// Set once the pointer has moved far enough from the press that the release counts as a
        /// drag rather than a click.
        /// </summary>
        private bool _preventClick;

        /// <summary>
        /// Rebinds this view to a location and rebuilds its card views; a null cardFilter keeps
        /// every card, and a null contextCards gets a default built from the same filter and sort.
        /// </summary>
        public virtual void Configure(LocationController location,
            Func<CardController, IEnumerable<CardController>> contextCards = null,
            Func<CardController, bool> cardFilter = null)
        {
            _location = location;

            if (CardCountLabel != null)
            {
                CardCountLabel.text = location.NumberOfCards.ToString();
            }

            // Destroy old cardviews
            if (CardParent != null)
            {
                // Old views are destroyed first so that calling Configure again does not duplicate
                // cards.
                CardParent.DestroyAllChildren();

                // Show cards
                if (contextCards == null)
                {
                    // Default context is the card's own location, filtered and sorted like the
                    // displayed cards, so sibling order and full-panel browsing match what is
                    // shown; it yields null when the card or its owner location is null.
                    contextCards = card =>
                    {
                        var cards = card?.OwnerLocationController?.CardControllers;
                        if (cards != null)
                        {
                            if (cardFilter != null)
                                cards = cards.Where(cardFilter);
                            cards = SortCards(cards);
                        }
                        return cards;
                    };
                }

                // The context function is only stored when CardParent is set, since no card views
                // can exist without it.
                _contextCards = contextCards;

                // ShowTopCard wins over ShowAllCards; if neither flag is set, no card views are
                // created.
                if (ShowTopCard)
                {
                    // If the location has no top card, CreateCardView returns null and nothing is
                    // shown.
                    CreateCardView(location.TopCard, CardViewType, contextCards);
                }
                else if (ShowAllCards)
                {
                    var cards = location.CardControllers;
                    if (cardFilter != null)
                        cards = cards.Where(cardFilter);
                    cards = SortCards(cards);
                    foreach (var card in cards)
                    {
                        CreateCardView(card, CardViewType, contextCards);
                    }
                }
            }
        }

        protected override void Update()
        {
            base.Update();

            // Measures how far the pointer has moved since the press; e.g. a press at (100,100)
            // with the mouse now at (108,107) is about 10.6 pixels away, past the 10-pixel limit,
            // so the click is cancelled.
            if (!_preventClick && _mouseDownPosition != null)
            {
                if (Vector3.Distance(_mouseDownPosition.Value, Input.mousePosition) > 10f)
                {
                    _preventClick = true;

                    // The drag still shows the mouse-over highlight when the location could be
                    // clicked.
                    if (_clickActivations.Any(a => a.CanBeUsedByView))
                    {
                        SetHighlighted(true, ClickMouseOverHighlightIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when card is null or the factory produces no view; otherwise the view is
        /// parented, ordered and scaled here.
        /// </summary>
        public virtual CardView CreateCardView(CardController card, CardViewFactory.CardViewType viewType,
            Func<CardController, IEnumerable<CardController>> contextCards = null, bool enforceViewType = false)
        {
            CardView cardView = null;

            if (card != null)
            {
                var toggledViewType = viewType;
                if (!enforceViewType)
                {
                    // A small card back is swapped for a small front when the factory says this
                    // card should be shown face up, unless enforceViewType is set.
                    if (viewType == CardViewFactory.CardViewType.SmallCardBack && CardViewFactory.ShouldShowFrontSideInsteadOfBack(card))
                    {
                        toggledViewType = CardViewFactory.CardViewType.SmallCardFront;
                    }
                }

                cardView = CardViewFactory.CreateCardView(card, toggledViewType, CardParent);

                if (cardView != null)
                {
                    // A null argument falls back to the stored context; a non-null one replaces
                    // the stored context for every later view as well.
                    if (contextCards == null)
                    {
                        contextCards = _contextCards;
                    }
                    else
                    {
                        _contextCards = contextCards;
                    }

                    if (this.FullCardPanel != null)
                    {
                        cardView.SetupShowFull(this.FullCardPanel, contextCards);
                    }

                    // Add to UI.
                    AddCardView(cardView);

                    // Scale is set after parenting so CardScale is applied as the view's local
                    // scale under CardParent.
                    cardView.transform.localScale = Vector3.one * CardScale;
                }
            }

            return cardView;
        }

        /// <summary>
        /// Places the view at its card's position in the context list, so views added out of order
        /// still end up in display order.
        /// </summary>
        public virtual void AddCardView(CardView cardView)
        {
            int? index = null;
            if (_contextCards != null)
            {
                index = _contextCards(cardView.Card).IndexOf(cardView.Card);
            }
            cardView.transform.SetParent(CardParent);
            // If the index is past the current children, the view stays at the end; e.g. a card at
            // position 5 of its context list with only 3 children stays last.
            if (index != null && index < CardParent.childCount)
            {
                cardView.transform.SetSiblingIndex(index.Value);
            }
        }

        /// <summary>
        /// Only detaches the view; it is not destroyed, so the caller decides what happens to it.
        /// </summary>
        public virtual void RemoveCardView(CardView cardView)
        {
            if (cardView != null)
            {
                cardView.transform.SetParent(null);
            }
        }

        /// <summary>
        /// Alphabetical ordering runs before reversal, so with both flags set titles B, A, C become
        /// A, B, C and then C, B, A; with neither flag the source order is kept.
        /// </summary>
        protected virtual IEnumerable<CardController> SortCards(IEnumerable<CardController> cards)
        {
            if (OrderAlphabetically)
            {
                cards = cards.OrderBy(c => c.Title);
            }

            if (ReverseOrder)
            {
                cards = cards.Reverse();
            }

            return cards;
        }

        /// <summary>
        /// Searches all descendants of CardParent and returns the first view showing this card, or
        /// null; views on inactive objects are skipped by the default GetComponentsInChildren.
        /// </summary>
        public CardView FindCardView(CardController card)
        {
            CardView cardView = null;
            if (CardParent != null)
            {
                cardView = CardParent
                    .GetComponentsInChildren<CardView>()
                    .FirstOrDefault(v => v.Card == card);
            }
            return cardView;
        }

        // Power
        public PowerView AddPowerView(PowerController power, SpiritView spiritView)
        {
            PowerView cardView = null;

            if (power != null)
            {
                cardView = CardViewFactory.CreatePowerView(power, CardViewType, CardParent);

                if (this.FullCardPanel != null)
                {
                    cardView.SetupShowFull(spiritView, this.FullCardPanel);
                }

                // Add to UI.
                cardView.transform.localScale = Vector3.one * CardScale;
            }

            return cardView;
        }

        /// <summary>
        /// Same search as FindCardView, matching on the power instead of the card.
        /// </summary>
        public PowerView FindPowerView(PowerController power)
        {
            PowerView cardView = null;
            if (CardParent != null)
            {
                cardView = CardParent
                    .GetComponentsInChildren<PowerView>()
                    .FirstOrDefault(v => v.Power == power);
            }
            return cardView;
        }

        /// <summary>
        /// The replacement takes the old view's sibling slot before the old one is destroyed, so
        /// the card keeps its place in the layout.
        /// </summary>
        public void ReplaceCardView(CardView oldView, CardViewFactory.CardViewType newType)
        {
            var index = oldView.transform.GetSiblingIndex();
            CreateCardView(oldView.Card, newType).transform.SetSiblingIndex(index);
            Destroy(oldView.gameObject);
        }

        /// <summary>
        /// Coroutine with four steps of a quarter of CardFlipDuration each, for a total of
        /// CardFlipDuration: the old card zooms to 1.8, both cards turn 90 degrees while shrinking
        /// to 1.62, the views swap at the edge-on point, and the new card turns face-on, zooms to
        /// 1.8 and settles back to 1.
        /// </summary>
        public IEnumerator FlipCardView(CardView oldView, CardViewFactory.CardViewType newType, bool inPlace)
        {
            float duration = GameConstants.CardFlipDuration / 2;
            float quarterDuration = duration / 2;
            float dimmerValue = 0.5f;
            float zoomUpFactor = 1.8f;
            float inScaleFactor = zoomUpFactor * 0.9f;
            oldView.SetInFront(true, 1);
            CardView cardViewInUI = CreateCardView(oldView.Card, newType);
            cardViewInUI.SetInFront(true, 1);
            // The new view stays hidden until the midpoint, when the old card is edge-on and the
            // swap cannot be seen.
            cardViewInUI.gameObject.SetActive(false);

            // In place, the new view takes the old one's slot and ignores layout so it overlaps
            // the old card instead of shifting the other cards.
            if (inPlace)
            {
                cardViewInUI.transform.SetSiblingIndex(oldView.transform.GetSiblingIndex());
                cardViewInUI.IgnoreLayout(true);
            }

            Vector3 endingRotation = new Vector3(0, 180, 0);
            Vector3 switchingRotation = new Vector3(0, 90 * -1, 0);
            var scale = 1f;

            // Starting the new card at 180 degrees means the shared -90 turn leaves it at 90,
            // edge-on just like the old card, before it rotates to face-on.
            cardViewInUI.transform.rotation = Quaternion.Euler(endingRotation);
            // The new card starts half dimmed and fades to clear in the third step, while the old
            // card darkens to the same level as it turns away.
            cardViewInUI.DimmerImage.color = new Color(0, 0, 0, dimmerValue);
            oldView.DimmerImage.color = new Color(0, 0, 0, 0);
            oldView.BeforeFlip();
            cardViewInUI.BeforeFlip();
            oldView.transform.DOScale(scale * zoomUpFactor, quarterDuration);
            yield return new WaitForSeconds(quarterDuration);

            var easing = Ease.Linear;
            oldView.transform.DOBlendableRotateBy(switchingRotation, quarterDuration).SetEase(easing);
            oldView.transform.DOScale(scale * inScaleFactor, quarterDuration).SetEase(easing); ;
            cardViewInUI.transform.DOBlendableRotateBy(switchingRotation, quarterDuration).SetEase(easing);
            cardViewInUI.transform.DOScale(inScaleFactor, quarterDuration).SetEase(easing);
            oldView.DimmerImage.DOFade(dimmerValue, quarterDuration).SetEase(easing);
            EffectsHelper.PlayEffect("Card-Flip");
            yield return new WaitForSeconds(quarterDuration);
            cardViewInUI.gameObject.SetActive(true);
            oldView.gameObject.SetActive(false);
            Destroy(oldView.gameObject);
            // Layout is restored once the old view is gone, so the new view settles into the freed
            // slot.
            cardViewInUI.IgnoreLayout(false);

            var finalScale = 1f;

            easing = Ease.Linear;
            cardViewInUI.transform.DORotate(Vector3.zero, quarterDuration).SetEase(easing);
            cardViewInUI.DimmerImage.DOFade(0, quarterDuration).SetEase(easing);
            cardViewInUI.transform.DOScale(scale * zoomUpFactor, quarterDuration).SetEase(easing);
            yield return new WaitForSeconds(quarterDuration);

            cardViewInUI.transform.DOScale(finalScale, quarterDuration);
            yield return new WaitForSeconds(quarterDuration);
            cardViewInUI.SetInFront(false, 1);
        }

        /// <summary>
        /// The button also stays interactable when an inspector panel exists, so a click can open
        /// it without any activation; highlighting depends only on usable activations, and that
        /// state is returned to overriding classes.
        /// </summary>
        protected virtual bool UpdateInteractions()
        {
            var canBeClicked = _clickActivations.Any(a => a.CanBeUsedByView);

            if (Button != null)
            {
                Button.interactable = canBeClicked || InspectorPanel != null;
            }

            var highlighted = canBeClicked;
            SetHighlighted(highlighted, CanClickHighlightIndex);

            return highlighted;
        }

        public void ActivateForSelectLocation(SelectLocationActivation activation,
            SelectLocationActivationView activationView,
            Action<LocationController> callback)
        {
            _selectLocationActivationHandlers[activation] = new ActivationHandler<SelectLocationActivation, SelectLocationActivationView, LocationController, BaseController>(activation, activationView, callback);
            // The set ignores a duplicate, so activating twice still needs only one deactivation
            // to clear the click state.
            _clickActivations.Add(activation);
            UpdateInteractions();
        }

        public void DeactivateForSelectLocation(SelectLocationActivation activation)
        {
            _selectLocationActivationHandlers.Remove(activation);
            _clickActivations.Remove(activation);
            UpdateInteractions();
        }

        /// <summary>
        /// Only re-evaluates highlighting, since the activation's usability may have changed.
        /// </summary>
        public void UpdateDisplayForSelectLocation(SelectLocationActivation activation)
        {
            UpdateInteractions();
        }

        /// <summary>
        /// A click while ButtonPanel is open only closes it. Otherwise each usable selection either
        /// gets a confirm button in ButtonPanel, whose action completes the selection with this
        /// location, or, without a panel, completes at once. Clicks left unhandled go to
        /// HandleClick.
        /// </summary>
        public void Clicked()
        {
            Debug.Log("LocationView.Clicked: " + name + " [" + Location?.Identifier + "]", this);
            bool handled = false;


            if (ButtonPanel != null && ButtonPanel.gameObject.activeSelf)
            {
                CleanupActivationButtons();
                handled = true;
            }
            else
            {
                foreach (var kvp in _selectLocationActivationHandlers)
                {
                    var activation = kvp.Value.Activation;
                    if (activation.CanBeUsedByView)
                    {
                        EffectsHelper.PlayEffect("Land-Select");
                        handled = true;
                        if (ButtonPanel != null && ButtonPanel != null)
                        {
                            ButtonPanel.gameObject.SetActive(true);
                            ActivationButton button = Instantiate(ConfirmActivationButtonPrefab, ConfirmActivationButtonParent);
                            string message = "Confirm";
                            if (activation.SelectLocationReason == SelectLocationReason.PowerDeckToDrawFrom)
                            {
                                var spirit = activation.DecisionMakers.FirstOrDefault();
                                // For a power-deck choice the button reads the spirit title, a
                                // line break and "Gain a <b>Minor</b> Power" or "Major" according
                                // to this deck's type.
                                string type = _location.LocationType == LocationType.MinorPowerDeck ? "Minor" : "Major";
                                message = spirit?.Title + "," + Environment.NewLine + "Gain a <b>" + type + "</b> Power";
                            }
                            button.Configure(activation, message, true, () =>
                            {
                                kvp.Value.CompletionHandler1(_location);
                                CleanupActivationButtons();
                            });
                            // A power deck leaves the click unhandled so its HandleClick still
                            // runs after the confirm button is added.
                            if (this is PowerDeckView)
                            {
                                handled = false;
                            }
                        }
                        else
                        {
                            // The loop stops right after, so at most one selection is completed
                            // per click and the handler dictionary is not walked further once a
                            // handler has run.
                            kvp.Value.CompletionHandler1(_location);
                            break;
                        }
                    }

                }
            }
            if (!handled)
            {
                HandleClick();
            }
        }

        /// <summary>
        /// Expects both ConfirmActivationButtonParent and ButtonPanel to be assigned.
        /// </summary>
        public virtual void CleanupActivationButtons()
        {
            ConfirmActivationButtonParent.DestroyAllChildren();
            ButtonPanel.gameObject.SetActive(false);
        }
        /// <summary>
        /// Starts drag tracking on every press, but shows the press highlight only when the pointer
        /// is not over a UI element, so presses on overlaying UI do not highlight the location.
        /// </summary>
        private void OnMouseDown()
        {
            _mouseDownPosition = Input.mousePosition;
            _preventClick = false;

            if (EventSystem.current?.IsPointerOverGameObject() == false)
            {
                if (_clickActivations.Any(a => a.CanBeUsedByView))
                {
                    SetHighlighted(true, ClickMouseDownHighlightIndex);
                }
            }
        }

        /// <summary>
        /// Unity calls this only when the release is over the same collider as the press; a click
        /// needs no drag and no UI element under the pointer, and the tracking state is reset
        /// either way.
        /// </summary>
        protected virtual void OnMouseUpAsButton()
        {
            if (!_preventClick)
            {
                if (EventSystem.current?.IsPointerOverGameObject() == false)
                {
                    Clicked();
                }
            }

            _preventClick = false;
            _mouseDownPosition = null;
        }

        /// <summary>
        /// Clears the press on any release, including one away from the collider, so Update stops
        /// measuring distance.
        /// </summary>
        private void OnMouseUp()
        {
            _mouseDownPosition = null;
        }

        protected virtual void HandleClick()
        {

        }

        /// <summary>
        /// Shifts the displayed number by adjustment through AdjustNumber rather than re-reading
        /// the location's card count.
        /// </summary>
        public void AdjustCardCount(int adjustment)
        {
            if (CardCountLabel != null)
            {
                Debug.Log(string.Format("AdjustCardCount {0} {1}", name, adjustment), this);
                CardCountLabel.AdjustNumber(adjustment);
            }
        }

        /// <summary>
        /// The panel is activated before Configure so it is configured as an active object.
        /// </summary>
        public void ShowInspectorPanel()
        {
            Debug.Log("ShowInspectorPanel");
            if (InspectorPanel != null)
            {
                InspectorPanel.gameObject.SetActive(true);
                InspectorPanel.Configure(this);
            }
        }

        /// <summary>
        /// Which card was clicked is not used; the inspector opens for the whole location.
        /// </summary>
        public void CardViewClickedWithoutActivation(CardView cardView)
        {
            if (InspectorPanel != null)
            {
                ShowInspectorPanel();
            }
        }

        #region Drag and Drop

        /// <summary>
        /// A drop this view rejects is passed on to an enclosing SpiritView, if one exists.
        /// </summary>
        public void OnDrop(PointerEventData data)
        {
            Debug.Log("LocationView.OnDrop: " + name, this);
            BaseView draggedView = GetDroppedView(data);

            if (AcceptsDroppedView(draggedView, null))
            {
                Debug.Log("View dropped: " + draggedView.name, draggedView);
                HandleDroppedView(draggedView);
                SetHighlighted(false, null);
            }
            else
            {
                var spiritView = GetComponentInParent<SpiritView>();
                if (spiritView != null)
                {
                    spiritView.OnDrop(data);
                }
            }
        }

        /// <summary>
        /// Entering with an accepted drag swaps the can-drop highlight for the drag-over highlight;
        /// exiting reverses it.
        /// </summary>
        public void OnPointerEnter(PointerEventData data)
        {
            var droppedView = GetDroppedView(data);
            if (AcceptsDroppedView(droppedView, null))
            {
                SetHighlighted(true, DragOverHighlightIndex);
                SetHighlighted(false, CanDropHighlightIndex);
                HandleDragEnter(droppedView);
            }
        }

        public void OnPointerExit(PointerEventData data)
        {
            var droppedView = GetDroppedView(data);
            if (AcceptsDroppedView(droppedView, null))
            {
                SetHighlighted(false, DragOverHighlightIndex);
                SetHighlighted(true, CanDropHighlightIndex);
                HandleDragExit(droppedView);
            }
        }


        /// <summary>
        /// Returns null when no drag is in progress or the dragged object has no BaseView.
        /// </summary>
        private BaseView GetDroppedView(PointerEventData data)
        {
            BaseView draggedView = null;
            if (data != null && data.pointerDrag != null)
            {
                draggedView = data.pointerDrag.GetComponent<BaseView>();
            }
            return draggedView;
        }

        /// <summary>
        /// Rejects everything here; a subclass decides which views it accepts, and the drag
        /// handlers in this class always pass a null activation.
        /// </summary>
        public virtual bool AcceptsDroppedView(BaseView draggedView, Activation activation)
        {
            return false;
        }

        protected virtual void HandleDroppedView(BaseView draggedView)
        {

        }

        protected virtual void HandleDragEnter(BaseView draggedView)
        {

        }

        protected virtual void HandleDragExit(BaseView draggedView)
        {

        }

        #endregion
    }
}
