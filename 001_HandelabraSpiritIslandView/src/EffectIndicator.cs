/*
 * Displays one status or scenario effect as an icon and links it to the power view that produced
 * it. Configure picks a sprite from the atlas and, for status effects, registers this indicator
 * with the source PowerView; Cleanup undoes that registration and clears the highlight before the
 * slot is reused. Hover through UI pointer events or collider mouse events toggles both this
 * icon's highlight and the source view's highlight. A mouse press that moves more than 10 pixels
 * before release counts as a drag, which suppresses the click that opens the full card or spirit.
 */
using Handelabra.SpiritIsland.Engine.Controller;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Handelabra.SpiritIsland.View
{
    public class EffectIndicator : BaseView, IPointerEnterHandler, IPointerExitHandler
    {
        public Image Image;
        public SpriteRenderer SpriteRenderer;
        public UnityEngine.U2D.SpriteAtlas SpriteAtlas;
        public HighlightGraphic HighlightGraphic;
        public HighlightSpriteRenderer HighlightSpriteRenderer;

        private PowerView _sourcePowerView;
        public PowerView SourcePowerView => _sourcePowerView;

        /// <summary>
        /// Screen position of the current mouse press, or null when no press is in progress; Update
        /// compares it with the pointer each frame.
        /// </summary>
        private Vector3? _mouseDownPosition;
        private bool _preventClick;

        public void Configure(StatusEffectController effect, PowerView sourcePowerView = null)
        {
            Debug.Log("EffectIndicator.Configure: " + effect.Identifier);
            name = "Effect " + effect.SourceController?.Identifier;

            _sourcePowerView = sourcePowerView;

            if (SpriteAtlas != null)
            {
                string spriteName = null;

                if (effect.SourceController != null)
                {
                    // Fear card effects share one sprite, any other source uses its identifier as
                    // the sprite name, and with no source the name stays null.
                    if (effect.SourceController is FearCardController)
                    {
                        spriteName = "FearCardEffect";
                    }
                    else
                    {
                        spriteName = effect.SourceController.Identifier;
                    }
                }

                Debug.Log("Sprite name: " + spriteName);
                Sprite sprite = SpriteAtlas.GetSprite(spriteName);
                if (Image != null)
                {
                    Image.sprite = sprite;
                }
                if (SpriteRenderer != null)
                {
                    SpriteRenderer.sprite = sprite;
                }
            }

            if (sourcePowerView != null)
            {
                // Registering here lets Cleanup later remove this indicator from the same power
                // view.
                sourcePowerView.AddEffectIndicator(this);
            }
        }

        public void Configure(ScenarioController scenario)
        {
            name = "Effect " + scenario.Identifier;

            if (SpriteAtlas != null)
            {
                string spriteName = scenario.Identifier;

                Debug.Log("Sprite name: " + spriteName);
                Sprite sprite = SpriteAtlas.GetSprite(spriteName);
                if (Image != null)
                {
                    Image.sprite = sprite;
                }
                if (SpriteRenderer != null)
                {
                    SpriteRenderer.sprite = sprite;
                }
            }
        }

        protected override void Update()
        {
            base.Update();

            // Recognize and prevent dragging
            if (_mouseDownPosition.HasValue)
            {
                float dist = Vector3.Distance(_mouseDownPosition.Value, Input.mousePosition);
                // Distance is in screen pixels: a pointer moving from (100,100) to (108,107)
                // travels about 10.6, which exceeds 10 and blocks the click.
                if (dist > 10)
                {
                    _preventClick = true;
                }
            }
        }

        public void Cleanup()
        {
            // The highlight is cleared while the source view is still known, before detaching from
            // it.
            ShowHighlight(false);

            if (_sourcePowerView != null)
            {
                _sourcePowerView.RemoveEffectIndicator(this);
            }
            _sourcePowerView = null;
        }

        public void ShowHighlight(bool show)
        {
            if (_sourcePowerView != null 
                && _sourcePowerView.gameObject != null) // for deleted game objects accessed via OnMouseExit
            {
                _sourcePowerView.ShowEffectIndicatorHighlight(show);
            }

            if (HighlightGraphic != null)
            {
                HighlightGraphic.SetHighlighted(show);
            }
            if (HighlightSpriteRenderer != null)
            {
                HighlightSpriteRenderer.SetHighlighted(show);
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // No highlight while something is being dragged over the indicator.
            if (eventData.pointerDrag == null)
            {
                ShowHighlight(true);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (eventData.pointerDrag == null)
            {
                ShowHighlight(false);
            }
        }

        /// <summary>
        /// Collider-based counterparts of the pointer handlers, gated on the shared DraggingView
        /// instead of the event's drag object.
        /// </summary>
        void OnMouseEnter()
        {
            if (DraggingView == null)
            {
                ShowHighlight(true);
            }
        }

        void OnMouseExit()
        {
            if (DraggingView == null)
            {
                ShowHighlight(false);
            }
        }

        private void OnMouseDown()
        {
            _mouseDownPosition = Input.mousePosition;
            _preventClick = false;
        }

        private void OnMouseUp()
        {
            _mouseDownPosition = null;
        }

        void OnMouseUpAsButton()
        {
            // Clicks are ignored after a drag, while the pointer is over UI, or while a view is
            // being dragged; both flags reset either way.
            if (_preventClick == false
                && !EventSystem.current.IsPointerOverGameObject()
                && DraggingView == null)
            {
                Clicked();
            }

            _preventClick = false;
            _mouseDownPosition = null;
        }

        public void Clicked()
        {
            if (_sourcePowerView != null)
            {
                // A source view with a CardView opens the full card; otherwise the spirit's full
                // view opens.
                CardView cardView = _sourcePowerView.GetComponent<CardView>();
                if (cardView != null)
                {
                    cardView.ShowFullCard.Show();
                }
                else
                {
                    _sourcePowerView.ShowFullSpirit.Show();
                }
            }
        }
    }
}
