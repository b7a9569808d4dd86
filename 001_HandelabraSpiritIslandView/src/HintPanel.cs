/*
 * Keeps a sliding side panel of hint rows, one per activation, with a toggle button whose arrow
 * image rotates. AddOrUpdateHint creates or refreshes a row and opens the panel for new hints.
 * RemoveHint destroys a row and closes the panel once none are left. Both then collapse rows with
 * identical label text into one visible row that carries the icons of every merged activation.
 * _intendedHidden remembers that the user closed the panel with the button, so later automatic
 * opens only nudge it instead of sliding it out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Controller;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Handelabra.SpiritIsland.View
{
    public class HintPanel : MonoBehaviour
    {
        public RectTransform HintParent;
        public HintItem HintItemPrefab;
        public Button ShowHideButton;
        public Image ShowHideButtonImage;
        public float ShowHideOffset;

        private bool _showing;
        private Vector3 _hidePosition;
        private Vector3 _showPosition;

        [NonSerialized]
        private Dictionary<Activation, HintItem> _items = new Dictionary<Activation, HintItem>();
        private Tweener _showHideTweener;
        private Tweener _rotateTweener;
        private Tweener _bounceTweener;
        /// <summary>
        /// Set when the user closes the panel and cleared when they open it; it blocks automatic
        /// opening.
        /// </summary>
        private bool _intendedHidden;

        void Awake()
        {
            // Hidden position is wherever the parent sits at Awake; the shown position lies
            // ShowHideOffset to the right, e.g. x = -300 with offset 300 gives x = 0.
            _hidePosition = HintParent.localPosition;
            _showPosition = _hidePosition + Vector3.right * ShowHideOffset;
        }

        public void ShowHideClicked()
        {
            // Closing sets this to true and opening sets it to false, before the toggle is
            // applied.
            _intendedHidden = _showing;
            Show(!_showing, true);
        }

        public void Show(bool show, bool immediate)
        {
            // Stops a slide in progress so the new one starts from the current position.
            if (_showHideTweener != null)
            {
                _showHideTweener.Kill();
            }
            // An automatic open while the user has the panel closed only plays a short punch to
            // the right; _showing stays unchanged.
            if (show && !immediate && _intendedHidden)
            {
                // Only one bounce runs at a time; OnComplete clears the field so the next one can
                // start.
                if (_bounceTweener == null)
                {
                    _bounceTweener = HintParent
                        .DOPunchPosition(Vector3.right * 20f, 0.5f, 1, 0.5f)
                        .OnComplete(() =>
                        {
                            _bounceTweener = null;
                        });
                }
            }
            else
            {
                Vector3 targetPosition = show ? _showPosition : _hidePosition;
                _showHideTweener = HintParent.DOLocalMove(targetPosition, GameConstants.PanelMoveDuration);
                if (_rotateTweener != null)
                {
                    _rotateTweener.Kill();
                }
                // The button image turns 180 degrees when shown and back to 0 when hidden.
                Vector3 targetRotation = show ? new Vector3(0f, 0f, 180f) : Vector3.zero;
                _rotateTweener = ShowHideButtonImage.transform.DORotate(targetRotation, GameConstants.PanelMoveDuration);
                // Automatic moves wait 0.3 seconds, while button clicks move at once.
                if (!immediate)
                {
                    float delay = 0.3f;
                    _showHideTweener = _showHideTweener.SetDelay(delay);
                    _rotateTweener = _rotateTweener.SetDelay(delay);
                }
                _showing = show;
            }
        }

        public void AddOrUpdateHint(Activation activation, string text)
        {
            HintItem item;
            if (_items.TryGetValue(activation, out item))
            {
                // A row that exists may have been hidden as a duplicate, so it is reconfigured and
                // shown again before collapsing.
                item.Configure(activation, text);
                item.gameObject.SetActive(true);
            }
            else
            {
                item = Instantiate(HintItemPrefab, HintParent);
                item.Configure(activation, text);
                _items[activation] = item;
                // Only a new hint opens the panel, and that open obeys _intendedHidden.
                if (!_showing)
                {
                    Show(true, false);
                }
            }
            CollapseDuplicateHints();
            ShowHideButton.interactable = true;
        }

        private void CollapseDuplicateHints()
        {
            // pairList holds rows not yet handled. The first one absorbs every other row with the
            // same text, which is hidden and dropped from pairList so it never becomes a keeper.
            // With rows A, B and C where A and C match, A gains C's icons, C is hidden, and B is
            // handled next.
            var pairList = _items.ToList();
            while (pairList.Count > 0)
            {
                var pair = pairList.First();
                foreach (var otherPair in _items)
                {
                    if (otherPair.Value != pair.Value && otherPair.Value.HintLabel.text == pair.Value.HintLabel.text)
                    {
                        pair.Value.Combine(otherPair.Key);
                        otherPair.Value.gameObject.SetActive(false);
                        pairList.Remove(otherPair);
                    }
                }
                pairList.Remove(pair);
            }
        }

        public void RemoveHint(Activation activation)
        {
            HintItem item;
            if (_items.TryGetValue(activation, out item))
            {
                Destroy(item.gameObject);
                _items.Remove(activation);
                // Reshows every remaining row with its own activation and current text so the
                // collapse below starts over from all rows.
                foreach (var pair in _items)
                {
                    pair.Value.Configure(pair.Key, pair.Value.HintLabel.text);
                    pair.Value.gameObject.SetActive(true);
                }
                CollapseDuplicateHints();
                // When the last hint goes, the panel slides away after the delay and the toggle is
                // disabled until AddOrUpdateHint turns it on again.
                if (_items.Count == 0)
                {
                    Show(false, false);
                    ShowHideButton.interactable = false;
                }
            }
        }
    }
}
