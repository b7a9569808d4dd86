using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
    /// <summary>
    /// Pan and zoom of the 2D map: zooming to an object scrolls it to the middle of the view and
    /// zooms in; resetting goes back to where the map was when first zoomed.
    /// </summary>
    public class IslandScrollRect : MonoBehaviour, IMapAnimator
    {
        public ZoomableScrollRect ScrollRect;

        /// <summary>
        /// How much more the map is zoomed when zoomed to an object.
        /// </summary>
        public float ZoomFactor = 1.5f;

        private IEnumerable<BlockingPanel> _blockingPanels = Enumerable.Empty<BlockingPanel>();
        private bool _isAnimating;
        private Transform _target;
        private bool _following;
        private Vector2? _initialPosition;
        private float _initialZoom;

        private void LateUpdate()
        {
            // The player may drag the map only when nothing animates and no blocking panel shows.
            ScrollRect.enabled = !_isAnimating && !_blockingPanels.Any(p => p.ShouldBlockMapInteraction());

            if (_following && _target != null && !_isAnimating)
            {
                ScrollRect.content.anchoredPosition = GetCenteredPosition(_target);
            }
        }

        public void SetBlockingPanels(IEnumerable<BlockingPanel> panels)
        {
            _blockingPanels = panels;
        }

        public void SetAnimating(bool animating)
        {
            _isAnimating = animating;
        }

        public IEnumerator ZoomToLandView(LandView landView)
        {
            yield return StartCoroutine(ZoomToObject(landView.transform, false));
        }

        /// <summary>
        /// Does nothing when already zoomed to the target.
        /// </summary>
        public IEnumerator ZoomToObject(Transform target, bool follow)
        {
            if (_target != target)
            {
                if (_initialPosition == null)
                {
                    _initialPosition = ScrollRect.content.anchoredPosition;
                    _initialZoom = ScrollRect.Zoom;
                }

                _isAnimating = true;
                _target = target;

                float duration = GameConstants.ZoomToLandDuration;
                float delay = GameConstants.ZoomToLandDelay;

                yield return new WaitForSeconds(delay);
                ScrollRect.SetZoomImmediate(_initialZoom * ZoomFactor);
                ScrollRect.content.DOAnchorPos(GetCenteredPosition(target), duration);
                yield return new WaitForSeconds(duration);

                _isAnimating = false;
                _following = follow;
            }
        }

        public void EnableFollowing(bool isEnabled)
        {
            _following = isEnabled;
        }

        public IEnumerator ResetCamera(bool force)
        {
            if ((force || _target != null) && _initialPosition != null)
            {
                _isAnimating = true;
                _target = null;
                _following = false;

                float duration = GameConstants.ZoomResetDuration;

                ScrollRect.SetZoomImmediate(_initialZoom);
                ScrollRect.content.DOAnchorPos(_initialPosition.Value, duration);
                yield return new WaitForSeconds(duration);

                _isAnimating = false;
            }
        }

        /// <summary>
        /// The content position that puts the target in the middle of the view.
        /// </summary>
        private Vector2 GetCenteredPosition(Transform target)
        {
            RectTransform content = ScrollRect.content;
            Vector3 targetInContent = content.InverseTransformPoint(target.position);
            return -(Vector2)(targetInContent * ScrollRect.Zoom);
        }
    }
}
