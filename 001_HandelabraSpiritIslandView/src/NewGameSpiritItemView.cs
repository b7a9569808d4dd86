/*
 * Shows one spirit as a card that can be dragged out of its layout and snaps back when the drag
 * ends. Configure fills in the title, sprite and full-card link. It also subscribes to the panel's
 * power progression toggle, so the progression marker follows a stored preference. OnBeginDrag
 * claims the inherited _draggingView slot and OnDrag moves the card. OnEndDrag, or the fallback in
 * Update, releases the card through PerformEndDrag.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.Engine.Model;
using Handelabra.SpiritIsland.Engine.Model.Definitions;
using TMPro;


namespace Handelabra.SpiritIsland.View
{
    public class NewGameSpiritItemView : BaseView, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public TextMeshProUGUI TitleLabel;
        public Image MainImage;
        public UnityEngine.U2D.SpriteAtlas MainImageAtlas;
        public ShowFullSpirit ShowFullSpirit;
        public GameObject ProgressionIndicator;

        /// <summary>
        /// Set true at each drag start; clearing it before the drag ends leaves the card where it
        /// was dropped instead of returning it to the layout.
        /// </summary>
        public bool ShouldResetOnEndDrag;

        /// <summary>
        /// True only between a successful OnBeginDrag and the end of that drag.
        /// </summary>
        protected bool _draggingActualSpirit;

        private FullCardPanel _fullCardPanel;
        private UnityEngine.Events.UnityAction<bool> _progressionListener;

        public void Configure(SpiritController spirit, FullCardPanel fullCardPanel)
        {
            if (TitleLabel != null)
            {
                TitleLabel.text = spirit.Title;
            }

            if (MainImage != null && MainImageAtlas != null)
            {
                MainImage.sprite = MainImageAtlas.GetSprite(spirit.Identifier);
            }

            ShowFullSpirit.Thing = spirit;

            ShowFullSpirit.FullCardPanel = fullCardPanel;
            // Each Configure call replaces this item's listener on the shared toggle; OnDestroy
            // removes it.
            if (_fullCardPanel != null && _progressionListener != null)
            {
                _fullCardPanel.PowerProgressionToggle.onValueChanged.RemoveListener(_progressionListener);
            }
            _fullCardPanel = fullCardPanel;
            // The delegate is kept in a field because RemoveListener needs the same instance that
            // was added.
            _progressionListener = (value) => UpdateProgressionIndicator();
            fullCardPanel.PowerProgressionToggle.onValueChanged.AddListener(_progressionListener);

            UpdateProgressionIndicator();
        }

        private void OnDestroy()
        {
            if (_fullCardPanel != null && _progressionListener != null)
            {
                _fullCardPanel.PowerProgressionToggle.onValueChanged.RemoveListener(_progressionListener);
            }
        }

        public void UpdateProgressionIndicator()
        {
            // The key depends on the GameObject name, which the container sets to the spirit
            // identifier before calling Configure.
            ProgressionIndicator.SetActive(PlayerPrefsX.GetBool($"PowerProgression-{name}"));
        }

        protected override void Update()
        {
            base.Update();

            // Clear drag if the mouse button is no longer held
            if (_draggingView == this && !Input.GetMouseButton(0))
            {
                Debug.LogWarning($"{nameof(NewGameSpiritItemView)}.{nameof(Update)} forcing end drag: {name}", this);

                // PerformEndDrag runs before the flags are cleared because it checks
                // _draggingActualSpirit to decide whether to reset the card.
                PerformEndDrag();

                _draggingView = null;
                _draggingActualSpirit = false;
			}
		}

		public virtual void OnBeginDrag(PointerEventData eventData)
        {
            // Only one view may drag at a time; a begin-drag while another view owns _draggingView
            // is ignored, and this view's OnDrag then does nothing.
            if (_draggingView == null)
			{
				Debug.Log($"{nameof(NewGameSpiritItemView)}.{nameof(OnBeginDrag)}: {this.name}", this);

                ShouldResetOnEndDrag = true;

				SetInFront(true, 1);
                IgnoreLayout(true);
                SetDraggedPosition(eventData, RectTransform);

				_draggingView = this;
                _draggingActualSpirit = true;
			}
        }

		public virtual void OnDrag(PointerEventData eventData)
		{
			if (_draggingView == this && _draggingActualSpirit)
			{
				SetDraggedPosition(eventData, RectTransform);

				// MoveOnScreen is applied after positioning, using the camera that received the
				// press.
				RectTransform.MoveOnScreen(eventData.pressEventCamera);
			}
		}

		public void OnEndDrag(PointerEventData eventData)
        {
            // Toggle object to fix position (fixes not being able to discard/return spirit card if card balloon is up)
            gameObject.SetActive(false);
            gameObject.SetActive(true);

            if (_draggingView == this)
            {
                Debug.Log($"{nameof(NewGameSpiritItemView)}.{nameof(OnEndDrag)}: {this.name}", this);

                PerformEndDrag();

                _draggingView = null;
                _draggingActualSpirit = false;
            }
        }

        protected virtual void PerformEndDrag()
        {
			// The spirit effect plays every time a drag ends, including the forced end from
			// Update, even when the card is not reset.
			string identifier = ShowFullSpirit.Thing.Identifier;
			EffectsHelper.PlayEffect($"Spirit-{identifier}");

			if (_draggingActualSpirit && ShouldResetOnEndDrag)
            {
				SetInFront(false, 1);
				IgnoreLayout(false);
				// A zero local position puts the card back at its parent's origin before the
				// layout is rebuilt.
				this.transform.localPosition = Vector3.zero;

				// Toggle game object to call Layout rebuild
				gameObject.SetActive(false);
				gameObject.SetActive(true);
			}
        }
    }
}
