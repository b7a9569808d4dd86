using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;

namespace Handelabra.SpiritIsland.View
{
    /// <summary>
    /// One tutorial popup panel, fading its CanvasGroup in and out over 0.3 seconds.
    /// </summary>
    public class TutorialPopupView : MonoBehaviour
    {
        public RectTransform RectTransform;
        public TextMeshProUGUI Label;
        public Image TeacherImage;
        public SpriteAtlas TeacherAtlas;

        public Button NextButton;
        public CanvasGroup CanvasGroup;

        private bool _shouldBeShown;
        private float _lastHideTime;

        public void Configure(TutorialPopup popup)
        {
            Label.text = popup.Text;
            // TutorialPanel checks whether this button is active to decide when to block game
            // actions.
            NextButton.gameObject.SetActive(popup.IsModal || popup.RequireClick);

            // With no Sprite, the previous teacher image stays.
            if (popup.Sprite != null)
            {
                TeacherImage.sprite = TeacherAtlas.GetSprite("Narrator" + popup.Sprite);
            }
        }

        public void Show(bool animated)
        {
            gameObject.SetActive(true);
            _shouldBeShown = true;
            // In case another animation is running
            CanvasGroup.DOKill();
            // In case the sequence of popups is short (i.e. cancellation of a "hide" animation) 
            // disable animating in that case.
            if (Time.time - _lastHideTime < 0.1f)
            {
                // For example, hidden at 10.00 s and shown again at 10.05 s gives 0.05 < 0.1, so
                // it appears at full alpha.
                animated = false;
            }
            if (animated)
            {
                CanvasGroup.alpha = 0;
                CanvasGroup.DOFade(1, 0.3f);
            }
            else
            {
                CanvasGroup.alpha = 1f;
            }
        }

        public void Hide(bool animated)
        {
            // Repeated hides while already hidden keep the first hide time.
            if (_shouldBeShown)
            {
                // Set to now if this was the first hide in a while
                _lastHideTime = Time.time;
            }
            _shouldBeShown = false;
            // In case another animation is running
            CanvasGroup.DOKill();
            if (animated)
            {
                CanvasGroup.DOFade(0, 0.3f).OnComplete(() =>
                {
                    // A Show during the fade sets _shouldBeShown again, so the object is left
                    // active.
                    if (!_shouldBeShown)
                    {
                        gameObject.SetActive(false);
                    }
                });
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
    }
}
