/*
 * Fades an image between a hidden and a showing color to dim what lies behind it, optionally
 * letting a click dismiss it. Show, ShowForDuration and Hide share the _shouldBeShown flag, so a
 * Hide from elsewhere ends a timed show early and a Show during a fade-out keeps the panel active.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Handelabra.SpiritIsland.View
{
    public class DimmingPanel : MonoBehaviour
    {
        public Image Image;
        public Color HiddenColor;
        public Color ShowingColor;
        public Button HideButton;
        public RectTransform CardParent;

        /// <summary>
        /// True from Show until Hide; the fade-out callback checks it so a Show arriving mid-fade
        /// is not undone.
        /// </summary>
        private bool _shouldBeShown;

        public void Show(bool animated = true, bool clickToHide = false)
        {
            this.gameObject.SetActive(true);
            _shouldBeShown = true;
            if (animated)
            {
                Image.color = HiddenColor;
                Image.DOColor(ShowingColor, GameConstants.FadeDuration);
            }
            else
            {
                Image.color = ShowingColor;
            }
            // Both follow clickToHide; with false the image catches no pointer events and the hide
            // button cannot be pressed.
            Image.raycastTarget = clickToHide;
            HideButton.interactable = clickToHide;
        }

        public IEnumerator ShowForDuration(float duration, bool animated = true, bool clickToHide = false)
        {
            Show(animated, clickToHide);
            float timeout = duration;
            while (_shouldBeShown)
            {
                timeout -= Time.deltaTime;
                // Counts down on scaled frame time, e.g. duration 2 at 60 fps ends after about 120
                // frames.
                if (timeout <= 0.0f)
                {
                    break;
                }
                yield return null;
            }

            // Skipped when Hide already ran during the wait, so it is not hidden twice.
            if (_shouldBeShown)
            {
                Hide(animated);
            }
        }

        public void Hide(bool animated = true)
        {
            _shouldBeShown = false;

            if (animated)
            {
                Image.DOColor(HiddenColor, GameConstants.FadeDuration).OnComplete(() =>
                {
                    if (_shouldBeShown == false)
                    {
                        gameObject.SetActive(false);
                    }
                });
            }
            else
            {
                // Stops coroutines started on this component, such as a ShowForDuration loop run
                // here.
                StopAllCoroutines();
                this.gameObject.SetActive(false);
            }
        }

        public void Clicked()
        {
            Hide();
        }
    }
}
