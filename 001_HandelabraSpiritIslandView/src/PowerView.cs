using DG.Tweening;
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.Engine.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.U2D;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace Handelabra.SpiritIsland.View
{
    public class PowerView : BaseView, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerEnterHandler, IPointerExitHandler
    {
        // Your typical properties/fields
        public TextMeshProUGUI TitleLabel;
        public TargetBarView TargetBarView;

        // The main image used that's shown when the SpiritView isn't full
        public Image MainImage;
        // We need the sprite atlas to get access to the card images
        public SpriteAtlas SpriteAtlas;
        // Used to draw the line on use power (much cooler than just an arrow)
        public UILineRenderer LineRenderer;
        public Image TargetingImage;
        public Image TargetingGlowImage;
        public float LineOffset;
        // In code, we change the fast/slow border color. This is used to determine that
        public Image[] SpeedColorImages;

        // Leftovers from the old way of handling element options
        public bool ShowElementOptions;
        public RectTransform ElementOptionContainer;
        public ElementOptionView ElementOptionPrefab;
        public TextMeshProUGUI BodyLabel;
        // We need images for the element costs, but they aren't structured like other things in the engine
        public Image[] ElementImages;
        [NonSerialized]
        private Dictionary<PowerElementOption, ElementOptionView> _optionViews = new Dictionary<PowerElementOption, ElementOptionView>();
        public ShowFullSpirit ShowFullSpirit;

        // TargetingAtlas is slightly different because the images are now based on the color of the element, so the targeting image changes
        // depending on the spirit. It produces another sprite atlas, that's what that it for.
        public SpriteAtlas TargetingAtlas;
        // This indicator displays when you're hovering over a target while targeting with a power.
        // It shows whether the target adds an energy cost.
        public GameObject TargetingEnergyCostIndicator;

        public HighlightGraphic EffectIndicatorHighlight;

        // Needed to properly get the tooltip location.
        public PowerView TooltipPowerView;
        public RectTransform BottomTooltipLocation;
        public RectTransform TopTooltipLocation;

        // This is how we handle letting certain part of the cards pass through the raycast
        // Example: Targets and subtargets on powers are shown as the same thing, and executed as the same thing.
        // Subtargets are slightly executed slightly differently, so there needed to be a way to be certain the correct thing was being hovered over.
        // This was the easiest way to do it
        public Graphic[] DragDisableRaycasts;

        // Achievements are badges that show up on the top left of Power Cards in the Card Browser that indicate whether or not the player has earned the card and used it
        public Image AchievementIndicator;
        public SpriteAtlas AchievementSpriteAtlas;

        [NonSerialized]
        private PowerController _power;
        [NonSerialized]
        private UsePowerActivation _usePowerActivation;
        [NonSerialized]
        private Action<PowerTargetController> _usePowerCompletionHandler;

        private UsePowerActivationView _usePowerActivationView;

        // This is set to true when ending a drag over an element in an element option. The drag normally doesn't end,
        // but going through the NotSelectedResult.ResetForEffect route ends the drag
        public bool ShouldResetOnEndDrag = false;

        private HashSet<EffectIndicator> _effectIndicators = new HashSet<EffectIndicator>();
		
        private bool _tooltipLocationNeedsUpdate = false;

        private BaseView _previousDraggingView;

        public PowerController Power
        {
            get
            {
                return _power;
            }
        }

        public bool HasActivation
        {
            get
            {
                return (_usePowerActivation != null);
            }
        }
		
		// MANDATORY - configure the each instance of the view correctly
        public void Configure(PowerController power)
        {
            _power = power;

            if (TitleLabel != null)
                TitleLabel.text = _power.Title;
            // Body is also the text of the card, so this is a way to display it.
            if (BodyLabel != null)
            {
                BodyLabel.text = TextHelper.ReplaceTemplates(_power.Body.ToRecursiveString(Environment.NewLine));
            }

            if (MainImage != null && SpriteAtlas != null)
            {
                MainImage.sprite = SpriteAtlas.GetSprite(_power.Identifier);
            }

            // Element option setup
            if (ElementOptionContainer != null)
            {
                if (power.PowerElementOptions.Any())
                {
                    ElementOptionContainer.gameObject.SetActive(ShowElementOptions);

                    if (ElementOptionPrefab != null)
                    {
                        // First make sure there's the right number of views
                        foreach (var option in power.PowerElementOptions)
                        {
                            // Views are keyed by option and reused when Configure runs again, so
                            // calling it repeatedly does not duplicate them. Views for options no
                            // longer on the power are kept and are still configured below.
                            if (!_optionViews.TryGetValue(option, out var optionView))
                            {
                                optionView = Instantiate(ElementOptionPrefab, ElementOptionContainer);
                                _optionViews[option] = optionView;
                            }
                        }

                        // Second, tell them to configure themselves
                        foreach (var pair in _optionViews)
                        {
                            // Every view gets the whole dictionary, so each can see its sibling
                            // options.
                            pair.Value.Configure(power, pair.Key, power.OwnerSpiritController, _optionViews);
                        }
                    }

                    // Third, adjust the fonts on the body label so things fit
                    if (BodyLabel != null)
                    {
                        // Element options take space on the card, so the body text is limited to
                        // auto-size between 18 and 24.
                        BodyLabel.fontSizeMin = 18;
                        BodyLabel.fontSizeMax = 24;
                    }
                }
                else
                {
                    ElementOptionContainer.gameObject.SetActive(false);
                }

                
            }

            // We need to configure the element cost displays depending on the state
            // Images of ElementImages is set in the editor to the images in the full spirit panel that may appear (IAV, Ocean, River Bombardment)
            if (ElementImages != null && ElementImages.Any())
            {
                // Uses the last option the owning spirit can currently afford. If none is
                // affordable, useOption is null and every element cost image is hidden.
                var useOption = _power.PowerElementOptions.LastOrDefault(o => _power.OwnerSpiritController.DoesHaveEnoughElementsToUsePowerElementOption(o));
                
                foreach ( var image in ElementImages )
                {
                    // Each image's GameObject name must exactly match an ElementType member.
                    // Enum.Parse throws for any other name.
                    var element = (ElementType)Enum.Parse(typeof(ElementType), image.name);
                    var hasElement = useOption != null && useOption.CostElements[element] > 0;
                    image.gameObject.SetActive(hasElement);
                }
            }

            if (_power.OwnerSpiritController != null && LineRenderer != null)
            {
                string spiritId = _power.OwnerSpiritController.Identifier;

                // Sprites are looked up as "Line-" or "Arrow-" plus the spirit identifier, so each
                // spirit needs both sprites in TargetingAtlas.
                LineRenderer.sprite = TargetingAtlas.GetSprite("Line-" + spiritId);
                TargetingImage.sprite = TargetingAtlas.GetSprite("Arrow-" + spiritId);
            }

            UpdateSpeedDisplay();
            UpdateOptionViews();

            // Configure tooltip
            if ( TooltipPowerView != null )
            {
                TooltipPowerView.Configure(power);
                // The position is set in Update through a coroutine, not here, because layout has
                // not settled yet.
                _tooltipLocationNeedsUpdate = true;
            }

            // Handle card browser achievements
            if ( AchievementIndicator != null )
            {
                // Badges show only when the active scene is named exactly "CardBrowser". In every
                // other scene the indicator is hidden.
                bool achievementsEnabled = SceneManager.GetActiveScene().name == "CardBrowser";
                AchievementIndicator.gameObject.SetActive(achievementsEnabled);
                if ( achievementsEnabled )
                {
                    string spriteName = "UseAllPowers";
                    if ( !SISocialHelper.HasPowerBeenUsed(power) )
                    {
                        spriteName += "_Unearned";
                    }
                    AchievementIndicator.sprite = AchievementSpriteAtlas.GetSprite(spriteName);
                }
            }
        }

        private void OnEnable()
        {
            // Re-enabling the view, including the toggle in OnEndDrag, refreshes option views
            // against the current activation.
            UpdateOptionViews();
        }

        private void UpdateOptionViews()
        {
            UpdateOptionViews(_usePowerActivation, _usePowerActivationView);
        }

        protected void UpdateOptionViews(UsePowerActivation activation, UsePowerActivationView activationView)
        {
            foreach (var pair in _optionViews)
            {
                pair.Value.UpdateForUsePower(activation, activationView);
            }
        }

        // Used to update other views if, for example, this view has an activation but the other view doesn't
        public void UpdateOtherPowerView(PowerView powerView)
        {
            powerView.UpdateOptionViews(_usePowerActivation, _usePowerActivationView);
        }

        public IEnumerator UpdateToolTipLocation()
        {
            // Need to delay setting the tooltip location a bit because this element might shift around after being placed
            // in a horizontal or vertical layout group
            yield return null;
            if ( TooltipPowerView != null )
            {
                RectTransform tooltipRectTransform = null;
                Vector3 pos = transform.position;
                var screenPos = Camera.main.WorldToScreenPoint(pos);
                // A card in the upper half of the screen puts its tooltip at the bottom location,
                // and otherwise at the top, so the tooltip stays on screen.
                if ( screenPos.y > Screen.height / 2 )
                {
                    tooltipRectTransform = BottomTooltipLocation;
                }
                else
                {
                    tooltipRectTransform = TopTooltipLocation;
                }

                if ( tooltipRectTransform != null )
                {
                    var tooltip = TooltipPowerView.GetComponent<RectTransform>();
                    tooltip.anchorMax = tooltipRectTransform.anchorMax;
                    tooltip.anchorMin = tooltipRectTransform.anchorMin;
                    tooltip.pivot = tooltipRectTransform.pivot;
                    tooltip.anchoredPosition = tooltipRectTransform.anchoredPosition;
                    tooltip.sizeDelta = tooltipRectTransform.sizeDelta;
                }
            }
        }

        protected override void Update()
        {
            base.Update();
            // This is a special case for power cards to make sure they end their drag.
            // This prevents views/cursors from being stuck on the card.
            if (_draggingView == this && !Input.GetMouseButton(0))
            {
                Debug.LogWarning("PowerView.Update forcing end drag: " + name, this);
                PerformEndDrag();
                // Cleared after PerformEndDrag, because PerformEndDrag only restores the line and
                // cursor. The reset to null is what lets the raycast and highlight checks below
                // see that no drag is active.
                _draggingView = null;
            }

            // So this doesn't block when not being dragged, we need to make sure the raycast is turned off
            // It will stop targeting lines from being used on cards
            if (DragDisableRaycasts != null)
            {
                // These graphics take raycasts only while nothing is being dragged. During a drag
                // they let the pointer pass through to the targets underneath.
                for (int x = 0; x < DragDisableRaycasts.Length; x++)
                    DragDisableRaycasts[x].raycastTarget = (_draggingView == null);
            }

            if (_tooltipLocationNeedsUpdate)
            {
                _tooltipLocationNeedsUpdate = false;
                StartCoroutine(UpdateToolTipLocation());
            }
			
            // Highlighting depends on whether any view is dragging, so interactions are refreshed
            // once whenever that changes, not every frame.
            if ( _draggingView != _previousDraggingView )
            {
                UpdateInteractions();
                _previousDraggingView = _draggingView;
            }
        }

        public void UpdateSpeedDisplay()
        {
            if (_power != null)
            {
                if (TargetBarView != null)
                {
                    TargetBarView.Configure(_power.Power);
                }

				// this is the entire way we handle displaying the power speed
                foreach (Image image in SpeedColorImages)
                {
                    image.color = _power.Power.PowerDefinition.Speed
                        ? GameConstants.FastColor
                        : GameConstants.SlowColor;
                }

                if ( TooltipPowerView != null )
                {
                    TooltipPowerView.UpdateSpeedDisplay();
                }
            }
        }

        public void SetupShowFull(SpiritView spiritView, FullCardPanel fullCardPanel)
        {
            if (ShowFullSpirit == null )
            {
                ShowFullSpirit = gameObject.AddComponent<ShowFullSpirit>();
            }
            ShowFullSpirit.FullCardPanel = fullCardPanel;
            ShowFullSpirit.MainView = spiritView;
        }

        public void ActivateForUsePower(UsePowerActivation activation, UsePowerActivationView activationView, Action<PowerTargetController> completionHandler)
        {
            _usePowerActivation = activation;
            _usePowerCompletionHandler = completionHandler;
            _usePowerActivationView = activationView;

            UpdateOptionViews();

            UpdateInteractions();

            if ( TooltipPowerView != null )
            {
                TooltipPowerView.ActivateForUsePower(activation, activationView, completionHandler);
            }
        }

        public void DeactivateForUsePower(UsePowerActivation activation)
        {
            _usePowerActivation = null;
            _usePowerCompletionHandler = null;
            _usePowerActivationView = null;

            // This is specifically handling the times when the tooltip is being shown but
            // the activation is complete
            HideTooltip();

            UpdateInteractions();
        }

        public void UpdateDisplayForUsePower(UsePowerActivation activation)
        {
            UpdateInteractions();
        }
		
		// called when landview lets the user try to do an activation on the desired target
        public void UsePowerOnLand(LandController land)
        {
            // Does nothing when no usable activation is present, so the completion handler is
            // never called with nothing to complete.
            if (CanUsePower())
            {
				// complete the activation
                _usePowerCompletionHandler(land);
            }
        }

        public void UsePowerOnSpirit(SpiritController spirit)
        {
            if (CanUsePower())
            {
                _usePowerCompletionHandler(spirit);
            }
        }

        public bool CanPowerTarget(PowerTargetController target)
        {
            // With no activation view, no target can be chosen.
            return _usePowerActivationView?.CanPowerTargetBeChosen(_usePowerActivation, target) ?? false;
        }

        private bool CanUsePower()
        {
            // False when there is no activation, so the use and drag paths do nothing.
            return _usePowerActivation?.CanBeUsedByView ?? false;
        }

        public bool UpdateInteractions()
        {
            // The card is highlighted only when it can be used and no drag is in progress,
            // including its own drag.
            var newHighlighted = CanUsePower() && _draggingView == null;
            SetHighlighted(newHighlighted);
            return newHighlighted;
        }

        public void AddEffectIndicator(EffectIndicator indicator)
        {
            _effectIndicators.Add(indicator);
        }

        public void RemoveEffectIndicator(EffectIndicator indicator)
        {
            _effectIndicators.Remove(indicator);
        }

        public void ShowEffectIndicatorHighlight(bool show)
        {
            if ( EffectIndicatorHighlight != null )
            {
                EffectIndicatorHighlight.SetHighlighted(show);
            }
        }

        public void HideTooltip()
        {
            if ( TooltipPowerView != null )
            {
                TooltipPowerView.gameObject.SetActive(false);
                var tooltipHelper = GetComponent<TooltipHelper>();
                if (tooltipHelper != null)
                {
                    tooltipHelper.HideTooltip();
                }
            }
            var cardView = GetComponent<PowerCardView>();
            if (cardView != null)
            {
                cardView.ShowTooltip(false);
            }
        }

        // This is a consequence of only making one ActivationView instance actually work
        // It works, but it's a little weird
        public void TransferActivations(PowerView toOtherView)
        {
            // The other view must be activated first. DeactivateForUsePower clears the fields that
            // are passed along here.
            toOtherView.ActivateForUsePower(_usePowerActivation, _usePowerActivationView, _usePowerCompletionHandler);
            DeactivateForUsePower(_usePowerActivation);
        }

        public ElementOptionView GetOptionView( PowerElementOption option )
        {
            ElementOptionView optionView = null;
            _optionViews.TryGetValue(option, out optionView);
            return optionView;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Effect highlights respond only to plain hovering. They are skipped while anything is
            // being dragged over the card.
            if (eventData.pointerDrag == null)
            {
                foreach ( var indicator in _effectIndicators )
                {
                    indicator.ShowHighlight(true);
                }
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (eventData.pointerDrag == null)
            {
                foreach ( var indicator in _effectIndicators )
                {
                    indicator.ShowHighlight(false);
                }
            }
        }

        public void DraggedOnTarget(PowerTargetController target)
        {
            if (_usePowerActivation?.CanBeUsedByView ?? false)
            {
                if (CanPowerTarget(target))
                {
                    var addedCost = _usePowerActivation.GetEnergyCostForPowerTarget(target);
                    // The indicator is shown only when this target adds an energy cost. A null
                    // cost hides it.
                    TargetingEnergyCostIndicator.SetActive(addedCost != null);
                }
            }
        }

        public void DraggedOffTarget(PowerTargetController target)
        {
            TargetingEnergyCostIndicator.SetActive(false);
        }

        // These are defined in the prefab themselves, and the line and targeting image objects are turned off by default.
        public void OnBeginDrag(PointerEventData eventData)
        {
            // Starts only when no drag is active and the power can be used. This keeps a second
            // card from starting its own targeting line.
            if (_draggingView != this && _draggingView == null && CanUsePower())
            {
                Debug.Log("PowerView.OnBeginDrag use power: " + name, this);

                _draggingView = this;
                SetInFront(true);

                if (LineRenderer != null)
                {
                    LineRenderer.gameObject.SetActive(true);
                    TargetingImage.gameObject.SetActive(true);

                    SetDraggedPosition(eventData, TargetingImage.rectTransform);

                    // The arrow image stands in for the cursor while targeting. The cursor is
                    // shown again in PerformEndDrag.
                    Cursor.visible = false;

                    // The glow pulses between alpha 0.1 and 0.5, taking 0.7 seconds each way, and
                    // loops until stopped.
                    TargetingGlowImage.color = new Color(1f, 1f, 1f, 0.1f);
                    TargetingGlowImage.DOFade(0.5f, 0.7f).SetLoops(-1, LoopType.Yoyo);

                    TargetingEnergyCostIndicator.SetActive(false);
                }

                // The activation view is told about the drag only after the line visuals are set
                // up.
                _usePowerActivationView.BeginDrag(_usePowerActivation, this);

                HideTooltip();
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (LineRenderer != null)
            {
                SetDraggedPosition(eventData, TargetingImage.rectTransform);

                // Keeps the arrow inside the screen area.
                TargetingImage.rectTransform.MoveOnScreen(eventData.pressEventCamera);

                // Converts the arrow position into this card's local space, so the line runs from
                // the card origin to the arrow.
                var normalPos = RectTransform.InverseTransformPoint(TargetingImage.transform.position);
                
                var angle = GetAngle(normalPos);
                TargetingImage.transform.localRotation = Quaternion.Euler(0, 0, -angle);
                // Shortens the line by LineOffset toward the card so that it stops before the
                // arrow head.
                normalPos = Vector2.MoveTowards(normalPos, Vector2.zero, LineOffset);
                LineRenderer.Points = new Vector2[] { Vector2.zero, normalPos };

                // Keeps the cost indicator upright no matter how the arrow is rotated.
                TargetingEnergyCostIndicator.transform.rotation = Quaternion.identity;
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            // This fixes a weirdness where for some reason the renderer/viewport doesn't update after a targeting drag was done.
            gameObject.SetActive(false);
            gameObject.SetActive(true);

            // Only the card that owns the drag cleans it up. Drags started on other cards, or
            // refused at the start, are ignored.
            if (_draggingView == this)
            {
                Debug.Log("PowerView.OnEndDrag: " + name, this);
                PerformEndDrag();
                _draggingView = null;
            }
        }

        protected void PerformEndDrag()
        {
            SetInFront(false);
            if (LineRenderer != null)
            {
                LineRenderer.Points = null;
                LineRenderer.gameObject.SetActive(false);
                TargetingImage.gameObject.SetActive(false);
                TargetingGlowImage.DOKill();

                Cursor.visible = true;
            }

            // for the actual activation
            if (CanUsePower())
            {
                // The drop target is found by casting a ray from the island camera through the
                // mouse position. The power is used only if the hit object has a LandView that
                // accepts this drop.
                _usePowerActivationView.EndDrag(_usePowerActivation, this);
                // We need to raycast forward in order to determine the target. This is how powers get targeted
                if (Physics.Raycast(_usePowerActivationView.IslandView.Camera.ScreenPointToRay(Input.mousePosition), out RaycastHit hit))
                {
                    var landView = hit.transform.GetComponent<LandView>();
                    if (landView != null && landView.AcceptsDroppedView(this, _usePowerActivation))
                    {
                        Debug.Log("Dropped on land view!", landView);
                        // This is the part that actually does the activation
                        _usePowerCompletionHandler.Invoke(landView.Location as LandController);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the clockwise angle from straight up, in degrees, in the range 0 to 360. Atan2
        /// takes (x, y) here rather than (y, x), so it measures from the up axis. For a negative x
        /// it gives a negative angle, which is wrapped into range. For example, (-1, 0) gives Atan2
        /// = -90, so the result is 360 - 90 = 270, and (1, 0) gives 90.
        /// </summary>
        private float GetAngle(Vector2 p_vector2)
        {
            if (p_vector2.x < 0)
            {
                return 360 - (Mathf.Atan2(p_vector2.x, p_vector2.y) * Mathf.Rad2Deg * -1);
            }
            else
            {
                return Mathf.Atan2(p_vector2.x, p_vector2.y) * Mathf.Rad2Deg;
            }
        }

    }
}
