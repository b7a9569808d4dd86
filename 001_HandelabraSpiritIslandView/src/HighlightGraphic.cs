/*
 * Pulses a UI Graphic, or a Renderer's material, between two colours in an endless back-and-forth
 * tween while the object is active. SetHighlighted turns the highlight on or off by activating the
 * object, and activation restarts the pulse in OnEnable.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Handelabra.SpiritIsland.View
{
    public class HighlightGraphic : MonoBehaviour
    {
        public Color HighlightStartColor;
        public Color HighlightEndColor;
        public float HighlightFadeDuration;
        public Graphic AlternateGraphic;

        private bool _highlighted;
        private Graphic _graphic;
        private Renderer _renderer;

        private void OnEnable()
        {
            _graphic = this.GetComponent<Graphic>();
            _renderer = this.GetComponent<Renderer>();

            // Components are cached before the tween starts, because UpdateHighlightColor tweens
            // whatever they found.
            UpdateHighlightColor();
        }

        public void SetHighlighted(bool highlighted)
        {
            // Repeated calls with the same value do nothing; _highlighted starts false.
            if (highlighted != _highlighted)
            {
                // Activating the object runs OnEnable, which starts the pulse.
                this.gameObject.SetActive(highlighted);

                _highlighted = highlighted;

                // AlternateGraphic, when set, is tinted instead of this object's own Graphic.
                var graphic = AlternateGraphic ?? _graphic;
                if (graphic != null)
                {
                    graphic.color = HighlightStartColor;
                }

                if (_renderer != null)
                {
                    _renderer.material.color = HighlightStartColor;
                }
            }
        }

        public void UpdateHighlightColor()
        {
            var graphic = AlternateGraphic ?? _graphic;
            if (graphic != null)
            {
                graphic.color = HighlightStartColor;
                // Any running colour tween is killed first so repeated calls do not stack loops;
                // SetLoops(-1, Yoyo) then cycles start to end and back without end.
                graphic.DOKill();
                graphic.DOColor(HighlightEndColor, HighlightFadeDuration).SetLoops(-1, LoopType.Yoyo);
            }

            if (_renderer != null)
            {
                _renderer.material.color = HighlightStartColor;
                _renderer.material.DOKill();
                _renderer.material.DOColor(HighlightEndColor, HighlightFadeDuration).SetLoops(-1, LoopType.Yoyo);
            }
        }
    }
}
