/*
 * Base class for panels that slide on and off screen beside a spirit view. Show either tweens the
 * panel by OffscreenPositionOffset or simply toggles it, then calls the optional completion
 * handler once the change is done. Minimize hides the panel and then reveals RestoreButton.
 * Restore does the reverse and asks a sister spirit view to minimize its panels. CanShow reports
 * whether that sister has a growth or presence panel active, and AnimateShowHide lets callers
 * force instant changes.
 */
using DG.Tweening;
using Handelabra.SpiritIsland.Engine.Controller;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Handelabra.SpiritIsland.View
{
    public class SpiritSubPanel : BaseView
    {
        [SerializeField] public Vector3 OffscreenPositionOffset;
        [SerializeField] public TextMeshProUGUI SpiritNameLabel;
        [SerializeField] public Button RestoreButton;
        [SerializeField] public SpiritView SisterSpiritView;
        [NonSerialized]
        protected SpiritController _spirit;
        /// <summary>
        /// When false, Show ignores its animated argument and switches visibility instantly.
        /// </summary>
        public bool AnimateShowHide = true;

        public virtual void Configure(SpiritController spirit)
        {
            // Stored for subclasses, so this must run before any code that reads _spirit.
            _spirit = spirit;

            if (SpiritNameLabel != null)
                SpiritNameLabel.text = spirit.Title;
        }

        protected bool CanShow()
        {
            var canShow = true;

            if (SisterSpiritView != null)
            {
                // activeSelf checks only the panels' own flags, not whether their parents are
                // active.
                if (SisterSpiritView.GrowthPanel.gameObject.activeSelf ||
                    SisterSpiritView.PresencePanel.gameObject.activeSelf)
                    canShow = false;
            }
            
            return canShow;
        }

        public void Show(bool show, Action completionHandler = null, bool animated = true)
        {
            Debug.Log($"SpiritSubPanel.Show: {name} = {show} animated:{animated}",this);
            if (AnimateShowHide && animated)
            {
                if (show)
                {
                    gameObject.SetActive(true);
                    // The panel jumps by the offset and tweens back by its negative, ending where
                    // it started: with an offset of (0, -300, 0) it appears 300 units low and
                    // rises into place.
                    transform.localPosition += OffscreenPositionOffset;

                        transform.DOBlendableLocalMoveBy(-OffscreenPositionOffset, GameConstants.PanelMoveDuration).SetEase(Ease.OutCubic)
                            .OnComplete(
                                () =>
                                {
                                    completionHandler?.Invoke();
                                });
                }
                else
                {
                    if (!(this is GrowthPanel))
                        EffectsHelper.PlayEffect("SpiritSubPanel-Exit");
                    
                    // Hiding tweens outward by the offset, and the completion handler runs only
                    // after the tween finishes.
                    transform.DOBlendableLocalMoveBy(OffscreenPositionOffset, GameConstants.PanelMoveDuration).SetEase(Ease.InCubic)
                        .OnComplete(
                            () =>
                            {
                                // This has to happen before gameObject becomes inactive.
                                transform.localPosition -= OffscreenPositionOffset;

                                gameObject.SetActive(false);
                                completionHandler?.Invoke();
                            }
                            );
                }
            }
            else
            {
                // Without animation the handler is called straight away, inside this same call.
                gameObject.SetActive(show);
                completionHandler?.Invoke();
            }
        }

        public void Minimize()
        {
            Minimize(true);
        }

        public void Minimize(bool animated)
        {
            // The restore button appears only after the hide finishes, because it is set in the
            // completion callback.
            Show(false, () =>
            {
                if (RestoreButton != null)
                {
                    RestoreButton.gameObject.SetActive(true);
                }
            }, animated);
        }

        public void Restore()
        {
            Restore(true);
        }

        public void Restore(bool animated)
        {
            Debug.Log("Restore: " + name, this);
            if (RestoreButton != null)
            {
                RestoreButton.gameObject.SetActive(false);
            }
            // Only GrowthPanel plays an enter effect here, while Show plays the exit effect for
            // every panel except GrowthPanel.
            if (this is GrowthPanel)
                EffectsHelper.PlayEffect("GrowthPanel-Enter");
            
            Show(true, animated:animated);

            // Restoring this panel asks the sister view to minimize its panels with the same
            // animated flag, the pairing that CanShow also checks.
            if (SisterSpiritView != null)
                SisterSpiritView.MinimizePanels(animated);
        }
    }
}
