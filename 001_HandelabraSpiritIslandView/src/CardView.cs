/*
 * Base view for an on-screen card. Configure binds a CardController and fills the title, body,
 * image and tooltip. ActivateForSelectCard and ActivateForSelectEffect store an engine activation
 * and its completion handler and add buttons or highlights; the matching Deactivate methods undo
 * this, and TransferActivations moves both to another view. Clicks pass through Clicked and
 * HandleClick, which on mobile delay a tap to detect double taps and drop long presses. Drag
 * handlers move the card only while a drag activation is usable and otherwise forward events to an
 * enclosing ScrollRect.
 */
using Handelabra;
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.U2D;
using UnityEngine.UI;
using TMPro;

namespace Handelabra.SpiritIsland.View
{
    public class CardView : BaseView, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public TextMeshProUGUI TitleLabel;
        public TextMeshProUGUI BodyLabel;

        public Image CardImage;
        public SpriteAtlas CardImageAtlas;
        public SpriteAtlas SupportAtlas;
        public Button Button;
		public ActivationButton ActivationButton;
        public Transform SelectEffectButtonParent;
        public SelectEffectButton SelectEffectButtonPrefab;
        public bool SelectEffectShowSpirit;
        public ShowFullCard ShowFullCard;
        public CardViewTooltip Tooltip;
        public RectTransform BottomTooltipLocation;
        public RectTransform TopTooltipLocation;

        /// <summary>
        /// Activations answered by clicking this view; UpdateInteractions enables the button and
        /// the highlight when any of them CanBeUsedByView.
        /// </summary>
        [NonSerialized]
        protected HashSet<Activation> _clickActivations = new HashSet<Activation>();

        /// <summary>
        /// Activations that allow dragging this view; OnBeginDrag starts a card drag only when one
        /// of them is usable.
        /// </summary>
        [NonSerialized]
        protected HashSet<Activation> _dragCardActivations = new HashSet<Activation>();

        [NonSerialized]
        private CardController _card;

        /// <summary>
        /// Set together by ActivateForSelectCard and cleared together by DeactivateForSelectCard;
        /// HandleClick invokes the handler, and TransferActivations hands both to another view.
        /// </summary>
        [NonSerialized]
        private SelectCardActivation _selectCardActivation;

        [NonSerialized]
        private Action _selectCardCompletionHandler;

        /// <summary>
        /// Kept so TransferActivations can rebuild the effect buttons on another view with the same
        /// handler.
        /// </summary>
        [NonSerialized]
        private SelectEffectActivation _selectEffectActivation;

        [NonSerialized]
        private Action<Effect> _selectEffectCompletionHandler;

        /// <summary>
        /// True only while this view is moving itself in a drag it started, as opposed to a drag
        /// forwarded to a scroll rect.
        /// </summary>
        protected bool _draggingActualCard;
        /// <summary>
        /// Set on each drag start. PerformEndDrag snaps the card back only while this is true, so
        /// clearing it during a drag leaves the card where it was dropped.
        /// </summary>
        public bool ShouldResetOnEndDrag;
        /// <summary>
        /// Highlight indices passed to SetHighlighted; UpdateInteractions chooses one by the kind
        /// of usable activation.
        /// </summary>
        public const int MainHighlightIndex = 0;
        public const int ForgetHighlightIndex = 1;
        public const int GiftHighlightIndex = 2;
        public const int ReclaimHighlightIndex = 3;
        public const int UnplayHighlightIndex = 4;

        public bool HasActivation => _clickActivations.Any() || _dragCardActivations.Any() || _selectEffectActivation != null;
        public CardController Card => _card;

        /// <summary>
        /// Runs every frame as a fallback for a drag whose end event never arrived, doing the same
        /// cleanup OnEndDrag does for its own drag.
        /// </summary>
        protected override void Update()
        {
            base.Update();
            // If this is the current dragging view but the 
            // left mouse button isn't being held, then we ended the drag.
            if (_draggingView == this && !Input.GetMouseButton(0))
            {
                Debug.LogWarning("CardView.Update forcing end drag: " + name, this);
                PerformEndDrag();
                _draggingView = null;
                _draggingActualCard = false;
            }
        }

        /// <summary>
        /// Each serialized reference may be unset and is then skipped. GetBodyText is virtual, so a
        /// subclass supplies the body that both the label and the tooltip show.
        /// </summary>
        public virtual void Configure(CardController card, bool frontSide)
        {
            _card = card;

            // title
            if (TitleLabel != null)
            {
                TitleLabel.text = card.Title;
            }

            // body
            if (BodyLabel != null)
            {
                BodyLabel.text = GetBodyText(frontSide);
            }

            // image
            if (CardImage != null && CardImageAtlas != null)
            {
                CardImage.sprite = CardImageAtlas.GetSprite(card.Identifier);
            }

            if (Tooltip != null)
            {
                Tooltip.Configure(card, GetBodyText(frontSide), this);
                // The tooltip starts hidden and appears only through ShowTooltip; the coroutine
                // sets its anchor a frame later.
                Tooltip.gameObject.SetActive(false);

                StartCoroutine(UpdateToolTipLocation());
            }

            // Only the back side sets this; configuring the front side does not set it back to
            // true.
            if (this.ShowFullCard != null && !frontSide)
            {
                this.ShowFullCard.OverrideShowFrontSide = false;
            }
        }

        /// <summary>
        /// For cards whose owning location belongs to a spirit, copies the layout of the bottom or
        /// top tooltip anchor onto the tooltip. For example, with Screen.height 1080 a card at
        /// screen y 700 is above 540 and uses BottomTooltipLocation. Other cards, or an unassigned
        /// anchor, leave the tooltip layout unchanged.
        /// </summary>
        public IEnumerator UpdateToolTipLocation()
        {
            // Waiting one frame means the position below is read after the frame in which
            // Configure ran.
            yield return null;

            if (Tooltip != null)
            {
                var location = Card.OwnerLocationController;
                RectTransform anchorTransform = null;
                if (location?.Owner is SpiritController)
                {
                    var screenPoint = this.transform.position; 
                    // if the card is on the top half of the screen, use the bottom tooltip location
                    if (Camera.main.WorldToScreenPoint(screenPoint).y > Screen.height/2)
                    {
                        anchorTransform = this.BottomTooltipLocation;
                    }
                    // otherwise use the top tooltip location
                    else
                    {
                        anchorTransform = this.TopTooltipLocation;
                    }
                }

                if (anchorTransform != null)
                {
                    // apply the same anchor, offset, and pivot values to the tooltip as the tooltip location
                    var tooltipRect = Tooltip.GetComponent<RectTransform>();
                    tooltipRect.anchorMax = anchorTransform.anchorMax;
                    tooltipRect.anchorMin = anchorTransform.anchorMin;
                    tooltipRect.pivot = anchorTransform.pivot;
                    tooltipRect.anchoredPosition = anchorTransform.anchoredPosition;
                    tooltipRect.sizeDelta = anchorTransform.sizeDelta;
                }
            }
        }

        /// <summary>
        /// Base cards have no body text; subclasses such as the blight card view override this.
        /// </summary>
        protected virtual string GetBodyText(bool frontSide)
        {
            return "";
        }

        /// <summary>
        /// Hiding also asks any TooltipHelper on this object to hide its tooltip; showing only
        /// activates the tooltip object.
        /// </summary>
        public void ShowTooltip(bool show)
        {
            if (Tooltip != null)
            {
                Tooltip.gameObject.SetActive(show);
                if (!show)
                {
                    TooltipHelper trigger = this.GetComponent<TooltipHelper>();
                    if (trigger != null)
                    {
                        trigger.HideTooltip();
                    }
                }
            }
        }

        /// <summary>
        /// Adds the activation to the click set and labels the activation button by the selection
        /// reason. For GainPower the button is left unconfigured. An unknown reason logs a warning
        /// but keeps the default "Select Card" label.
        /// </summary>
        public void ActivateForSelectCard(SelectCardActivation activation, Action completionHandler)
        {
            _selectCardActivation = activation;
            _selectCardCompletionHandler = completionHandler;

            // add select card activation to the buttons
            _clickActivations.Add(activation);
            if (ActivationButton != null)
            {
                var buttonText = "Select Card";
                bool showButton = true;
                switch (activation.SelectCardReason)
                {
                    case SelectCardReason.FlipCard:
                        buttonText = "Flip Card";
                        break;
                    case SelectCardReason.ForgetPower:
                        buttonText = "Forget Card";
                        break;
                    case SelectCardReason.GainPower:
                        buttonText = "Gain Card";
                        showButton = false; // CardSelectionPanel handles this
                        break;
                    case SelectCardReason.GiftPower:
                        buttonText = "Gift Card";
                        break;
                    case SelectCardReason.ReclaimCard:
                        buttonText = "Reclaim Card";
                        break;
                    case SelectCardReason.RepeatPower:
                        buttonText = "Repeat Card";
                        break;
                    default:
                        Debug.LogWarning("Unhandled SelectCardReason: " + activation.SelectCardReason);
                        break;
                }
                if (showButton)
                {
                    ActivationButton.Configure(activation, buttonText, true, completionHandler: completionHandler);
                }
            }

            // mark the view as being interactable
            UpdateInteractions();
        }

        /// <summary>
        /// Clears the stored activation and handler whichever activation is passed, but removes
        /// only the passed one from the click set.
        /// </summary>
        public void DeactivateForSelectCard(SelectCardActivation activation)
        {
            _selectCardActivation = null;
            _selectCardCompletionHandler = null;

            // remove select card activation from the buttons
            _clickActivations.Remove(activation);
        
            UpdateInteractions();
        }

        /// <summary>
        /// Returns whether the card ended up highlighted. While a click activation is usable and an
        /// activation button exists, clicks normally go through that button and the card's own
        /// Button is disabled; a usable GainPower selection reverses this. The highlight index goes
        /// first to Forget, then Gift, then Reclaim, then an unplay activation, and otherwise to
        /// the main index.
        /// </summary>
        public virtual bool UpdateInteractions()
        {
            bool canRespond = _clickActivations.Any(a => a.CanBeUsedByView);
            if (Button != null)
            {
                Button.interactable = canRespond;
            }

            if (ActivationButton != null)
            {
                ActivationButton.gameObject.SetActive(canRespond);
                if (canRespond)
                {
                    // hide the select card activation button when on the hand or trap selection panel
                    // the card select panel handles that
                    if (_selectCardActivation?.CanBeUsedByView == true && _selectCardActivation?.SelectCardReason == SelectCardReason.GainPower)
                    {
                        Button.interactable = true;
                        ActivationButton.gameObject.SetActive(false);
                    }
                    else
                    {
                        Button.interactable = false;
                    }
                }
            }

            bool canBeDragged = _dragCardActivations.Any(a => a.CanBeUsedByView);

            bool canUpdateHighlight = canRespond || canBeDragged;

            // The index is null when nothing is usable, though the reason checks below can still
            // replace it.
            int? highlightIndex = canUpdateHighlight ? MainHighlightIndex : (int?)null;
            if (_selectCardActivation?.CanBeUsedByView == true && _selectCardActivation.SelectCardReason == SelectCardReason.ForgetPower)
            {
                // make sure to highlight the card with the break background in the hand
                highlightIndex = ForgetHighlightIndex;
            }
            else if (_selectCardActivation?.CanBeUsedByView == true && _selectCardActivation.SelectCardReason == SelectCardReason.GiftPower)
            {
                // make sure to highlight the card with the hamper background in the hand
                highlightIndex = GiftHighlightIndex;
            }
            else if (_selectCardActivation?.CanBeUsedByView == true && _selectCardActivation.SelectCardReason == SelectCardReason.ReclaimCard)
            {
                // make sure to highlight the card with the reclaim background in the discard
                highlightIndex = ReclaimHighlightIndex;
            }
            else if (_clickActivations.Any(a => a.CanBeUsedByView && a is UnplayPowerCardActivation))
            {
                // hihglight purple in play area
                highlightIndex = UnplayHighlightIndex;
            }

            SetHighlighted(canUpdateHighlight, highlightIndex);

            return canUpdateHighlight;
        }

        /// <summary>
        /// Records when the press began so HandleClick can measure how long it was held.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            _touchDownTime = Time.time;
        }
        float? _lastClickTime = null;
        float? _touchDownTime = null;
        /// <summary>
        /// On mobile, the first tap schedules HandleClick after GameConstants.MobileDoubleTapDelay.
        /// A second tap inside that window cancels the pending call and clears both timestamps, so
        /// a double tap runs no click here. For example, taps at t and at t plus half the delay run
        /// nothing, while taps farther apart each schedule their own click. Other platforms handle
        /// the click at once.
        /// </summary>
        public void Clicked()
        {
            Debug.Log(nameof(CardView) + "." + nameof(Clicked));

            // Refresh the tooltip hover in case we moved while it was open.
            this.gameObject.SetActive(false);
            this.gameObject.SetActive(true);

            // mobile hack to allow double taps
            if(Application.isMobilePlatform)
            {
                if (_lastClickTime == null || Time.time - _lastClickTime > GameConstants.MobileDoubleTapDelay)
                {
                    _lastClickTime = Time.time;
                    Invoke(nameof(HandleClick), GameConstants.MobileDoubleTapDelay);
                }
                else
                {
                    CancelInvoke(nameof(HandleClick));
                    _lastClickTime = null;
                    _touchDownTime = null;
                }

            }
            else
            {
                HandleClick();
            }
        }

        /// <summary>
        /// Returns true when the click is cancelled as a long press, meaning a mobile press held
        /// one second or more. If no press time was recorded, the difference is null, the
        /// comparison is false and the click goes ahead. Otherwise the select-card handler runs
        /// only while that activation is usable.
        /// </summary>
        protected virtual bool HandleClick()
        {
            var upDiff = Time.time - _touchDownTime;
            _touchDownTime = null;

            if (Application.isMobilePlatform && upDiff >= 1f)
            {
                Debug.Log(nameof(CardView) + ".Click canceling click from long press");
                return true;
            }
            else
            {
                if (_selectCardActivation?.CanBeUsedByView == true)
                {
                    _selectCardCompletionHandler?.Invoke();
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the nearest LocationView on this object or its ancestors, or null if there is
        /// none.
        /// </summary>
        public LocationView FindLocationView()
        {
            return GetComponentInParent<LocationView>();
        }

        /// <summary>
        /// Creates one button per effect choice under SelectEffectButtonParent. Each button calls
        /// completionHandler with its own choice and shares this view's ShowFullCard setup. When
        /// restrictedChoice is set, every button with a different identifier is disabled; with
        /// choices A and B and restrictedChoice B, only B can be pressed. Without a parent or
        /// prefab, it logs an error and pauses the editor via Debug.Break.
        /// </summary>
        public void ActivateForSelectEffect(SelectEffectActivation activation, string restrictedChoice, Action<Effect> completionHandler)
        {
            if (SelectEffectButtonParent != null && SelectEffectButtonPrefab != null)
            {
                _selectEffectActivation = activation;
                _selectEffectCompletionHandler = completionHandler;
                foreach (Effect choice in activation.EffectChoices)
                {
                    SelectEffectButton selectEffectButton = Instantiate(SelectEffectButtonPrefab, SelectEffectButtonParent);
                    selectEffectButton.gameObject.SetActive(true);
                    selectEffectButton.name = choice.Identifier;
                    selectEffectButton.Configure(activation, choice, () => completionHandler(choice), SelectEffectShowSpirit);

                    selectEffectButton.ShowFullCard.Configure(this.ShowFullCard);

                    if(restrictedChoice != null && choice.Identifier != restrictedChoice)
                    {
                        selectEffectButton.Button.interactable = false;
                    }
                }
            }
            else
            {
                Debug.LogError("Card view cannot activate for select effect!", this);
                Debug.Break();
            }
        }

        /// <summary>
        /// Clears the stored activation and handler and removes the choice buttons under the
        /// parent; the activation argument is not used.
        /// </summary>
        public void DeactivateForSelectEffect(SelectEffectActivation activation)
        {
            if (SelectEffectButtonParent != null)
            {
                _selectEffectActivation = null;
                _selectEffectCompletionHandler = null;
                SelectEffectButtonParent.DestroyAllChildren();
            }
            else
            {
                Debug.LogError("Card view cannot deactivate for select effect!", this);
                Debug.Break();
            }
        }

        /// <summary>
        /// Passes the tutorial effect only to interactable buttons, so choices disabled by a
        /// restriction are not pointed out.
        /// </summary>
        public void ShowTutorialEffectForSelectEffect(SelectEffectActivation activation, bool show)
        {
            // the select effect button manages it for now
            if (SelectEffectButtonParent != null)
            {
                for (int i = 0; i < SelectEffectButtonParent.childCount; i++)
                {
                    SelectEffectButton selectEffectButton = SelectEffectButtonParent.GetChild(i).GetComponent<SelectEffectButton>();
                    if (selectEffectButton.Button.interactable)
                    {
                        selectEffectButton.ShowTutorialEffects(show);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a ShowFullCard component if none is assigned, then points it at the panel, this
        /// view and the context function that maps a card to related cards.
        /// </summary>
        public void SetupShowFull(FullCardPanel fullCardPanel, Func<CardController, IEnumerable<CardController>> context)
        {
            if (ShowFullCard == null)
            {
                ShowFullCard = gameObject.AddComponent<ShowFullCard>();
            }
            ShowFullCard.FullCardPanel = fullCardPanel;
            ShowFullCard.MainView = this;
            ShowFullCard.Context = context;
        }

        /// <summary>
        /// Activates the other view before deactivating this one, because deactivation clears the
        /// fields being handed over. The select-effect activation moves with a null restriction, so
        /// every choice is interactable on the other view.
        /// </summary>
        public virtual void TransferActivations(CardView toOtherView)
        {
            // Transfer any activations we have.
            if (_selectCardActivation != null)
            {
                toOtherView.ActivateForSelectCard(_selectCardActivation, _selectCardCompletionHandler);
                DeactivateForSelectCard(_selectCardActivation);
            }
            if (_selectEffectActivation != null)
            {
                toOtherView.ActivateForSelectEffect(_selectEffectActivation, null, _selectEffectCompletionHandler);
                DeactivateForSelectEffect(_selectEffectActivation);
            }
        }

        /// <summary>
        /// Starts a card drag only when no view is already dragging and a drag activation is
        /// usable; the card is lifted out of its layout and placed under the pointer. In every
        /// other case the event goes to the nearest parent ScrollRect so the list can still scroll.
        /// </summary>
        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (_draggingView == null)
            {
                if (_dragCardActivations.Any(a => a.CanBeUsedByView))
                {
                    Debug.Log("CardView.OnBeginDrag: " + name, this);

                    ShouldResetOnEndDrag = true;

                    // bring it in front of other views
                    SetInFront(true);

                    // ignore the layout group if we have one
                    // otherwise, the layout will interfere with the dragging
                    IgnoreLayout(true);

                    // reset rotation
                    transform.localRotation = Quaternion.identity;

                    SetDraggedPosition(eventData, RectTransform);

                    _draggingView = this;
                    _draggingActualCard = true;
                }
            }

            if(_draggingView != this)
            {
                // Pass the drag to a containing scroll rect.
                ScrollRect scroll = GetComponentInParent<ScrollRect>();
                if (scroll != null)
                {
                    scroll.OnBeginDrag(eventData);
                }
            }
        }

        /// <summary>
        /// Moves the card only during a drag this view started; forwarded drags keep scrolling the
        /// parent instead.
        /// </summary>
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (_draggingView == this && _draggingActualCard)
            {
                SetDraggedPosition(eventData, RectTransform);

                // In case we move off screen for some reason, move back on.
                RectTransform.MoveOnScreen(eventData.pressEventCamera);
            }

            if (_draggingView != this)
            {
                // Pass the drag to a containing scroll rect.
                ScrollRect scroll = GetComponentInParent<ScrollRect>();
                if (scroll != null)
                {
                    scroll.OnDrag(eventData);
                }
            }
        }

        /// <summary>
        /// Ends this view's own drag and clears the dragging state, or forwards the end to the
        /// parent ScrollRect that received the begin.
        /// </summary>
        public void OnEndDrag(PointerEventData eventData)
        {
            // Refresh the tooltip hover in case we moved while it was open.
            this.gameObject.SetActive(false);
            this.gameObject.SetActive(true);

            if (_draggingView == this)
            {
                Debug.Log("CardView.OnEndDrag: " + name, this);

                PerformEndDrag();

                _draggingView = null;
                _draggingActualCard = false;
            }
            else
            {
                // Pass the end drag to a containing scroll rect.
                ScrollRect scroll = GetComponentInParent<ScrollRect>();
                if (scroll != null)
                {
                    scroll.OnEndDrag(eventData);
                }
            }
        }

        /// <summary>
        /// Undoes what OnBeginDrag did, in order: front ordering, then the layout, then the
        /// position at the parent's origin. A drag that only scrolled does nothing here.
        /// </summary>
        protected virtual void PerformEndDrag()
        {
            if (_draggingActualCard)
            {
                if (ShouldResetOnEndDrag)
                {
                    // turn off in front behavior
                    SetInFront(false);

                    // stop ignoring the layout group
                    IgnoreLayout(false);

                    // force the card back to its original position
                    transform.localPosition = Vector3.zero;

                    // Toggle gameobject because the VLG won't reset its GUI state.
                    this.gameObject.SetActive(false);
                    this.gameObject.SetActive(true);
                }
            }
        }
    }
}
