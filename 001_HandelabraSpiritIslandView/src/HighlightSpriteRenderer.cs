/*
 * Pulses a sprite's color from HighlightStartColor to HighlightEndColor and back on an endless
 * tween, and shows or hides the highlight by turning its own GameObject on or off; enabling the
 * object restarts the pulse.
 */
using DG.Tweening;
using Handelabra.SpiritIsland.View;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
    [RequireComponent(typeof(SpriteRenderer))]
    public class HighlightSpriteRenderer : MonoBehaviour
    {
        public Color HighlightStartColor;
        public Color HighlightEndColor;
        public float HighlightFadeDuration;
        private bool _highlighted;

        void OnEnable()
        {
            UpdateHighlightColor();
        }

        public void SetHighlighted(bool highlighted)
        {
            if (highlighted != _highlighted)
            {
                SpriteRenderer rend = GetComponent<SpriteRenderer>();
                // Activating the object runs OnEnable, which restarts the pulse from the start
                // color.
                gameObject.SetActive(highlighted);
                rend.color = HighlightStartColor;
                _highlighted = highlighted;
            }
        }

        public void UpdateHighlightColor()
        {
            SpriteRenderer rend = GetComponent<SpriteRenderer>();
            rend.color = HighlightStartColor;
            // Kills any earlier color tween so repeated calls never stack loops; -1 loops with
            // Yoyo runs forever.
            rend.DOKill();
            rend.DOColor(HighlightEndColor, HighlightFadeDuration).SetLoops(-1, LoopType.Yoyo);
        }
    }
}
