/*
 * Shows a tooltip object after a hover delay and keeps it on screen. Entering the pointer without
 * a drag schedules ShowTooltip, and leaving cancels that and hides it. ShowTooltip activates the
 * tooltip transparent, then MoveOnScreen waits LayoutFrameDelay frames so layout can settle, moves
 * it inside the camera view on screen-space-camera canvases, and makes it visible; HideTooltip
 * restores the position saved at show time.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Handelabra.SpiritIsland.View
{
    public class TooltipHelper : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        // so fucking hacky. unity's sucks
        public int LayoutFrameDelay = 1;

        public GameObject Tooltip;

        /// <summary>
        /// Local position captured at show time and restored on hide, so each showing starts from
        /// the same place before MoveOnScreen shifts it.
        /// </summary>
        private Vector3 _originalLocalPosition;

        /// <summary>
        /// True between ShowTooltip and HideTooltip; guards the restore so a hide without a prior
        /// show leaves the position alone.
        /// </summary>
        private bool _isShown;


        public void OnPointerEnter(PointerEventData eventData)
        {
            // No tooltip is scheduled while something is being dragged.
            if (eventData.pointerDrag == null)
            {
                Invoke("ShowTooltip", GameConstants.TooltipShowDelay);
            }
        }


        public void OnPointerExit(PointerEventData eventData)
        {
            HideTooltip();
        }


        public void ShowTooltip()
        {
            Debug.Log("ShowTooltip " + name, this);
            Tooltip.SetActive(true);

            // make sure we start at the same position
            _originalLocalPosition = Tooltip.transform.localPosition;
            _isShown = true;

            CanvasGroup g = Tooltip.GetComponent<CanvasGroup>();
            if (g != null)
            {
                // make sure it is invisible to start
                g.alpha = 0;
            }

            StartCoroutine(MoveOnScreen());
        }


        IEnumerator MoveOnScreen()
        {
            // A delay of zero or less skips the wait.
            for (int i = 0; i < LayoutFrameDelay; ++i)
            {
                yield return null;
            }

            RectTransform t = Tooltip.GetComponent<RectTransform>();
            if (t != null)
            {
                Canvas canvas = t.GetComponentInParent<Canvas>();
                // Only screen-space-camera canvases are adjusted, using the canvas camera; in
                // other modes the tooltip just becomes visible where it is.
                if (canvas != null && canvas.renderMode == RenderMode.ScreenSpaceCamera)
                {
                    t.MoveOnScreen(canvas.worldCamera);
                }
            }

            CanvasGroup g = Tooltip.GetComponent<CanvasGroup>();
            if (g != null)
            {
                // now make it visible
                g.alpha = 1;
            }
        }


        public void HideTooltip()
        {
            Tooltip.SetActive(false);
            // Cancelling covers exits before the delay ends, so a pending show cannot fire after
            // the pointer has left.
            CancelInvoke("ShowTooltip");

            // reset position
            if (_isShown)
            {
                Tooltip.transform.localPosition = _originalLocalPosition;
                _isShown = false;
            }
        }
    }
}
