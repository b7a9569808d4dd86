using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using TMPro;
using UnityEngine;

namespace Handelabra
{
    /// <summary>
    /// Extension methods for lists used by the view; the shared sequence helpers are in the
    /// engine's EnumerableExtensions.
    /// </summary>
    public static class ListExtensions
    {
        /// <summary>
        /// One item chosen at random with the given generator, or the default when there is none.
        /// </summary>
        public static T TakeRandomFirstOrDefault<T>(this IEnumerable<T> items, System.Random random)
        {
            return items.TakeRandom(1, random).FirstOrDefault();
        }

        /// <summary>
        /// Exchanges the items at the two positions.
        /// </summary>
        public static void Swap<T>(this IList<T> list, int index1, int index2)
        {
            T temp = list[index1];
            list[index1] = list[index2];
            list[index2] = temp;
        }
    }

    /// <summary>
    /// Extension methods for Unity objects.
    /// </summary>
    public static class UnityExtensions
    {
        /// <summary>
        /// Destroys every child object of the transform.
        /// </summary>
        public static void DestroyAllChildren(this Transform transform)
        {
            foreach (Transform child in transform.Cast<Transform>().ToList())
            {
                UnityEngine.Object.Destroy(child.gameObject);
            }
        }

        /// <summary>
        /// Fills corners with the rect's four corners in screen pixels (bottom left, top left,
        /// top right, bottom right). A null camera means a screen space overlay canvas.
        /// </summary>
        public static void GetScreenCorners(this RectTransform rectTransform, Vector3[] corners, Camera camera)
        {
            rectTransform.GetWorldCorners(corners);
            if (camera != null)
            {
                for (int i = 0; i < corners.Length; i++)
                {
                    corners[i] = camera.WorldToScreenPoint(corners[i]);
                }
            }
        }

        /// <summary>
        /// Moves the rect the least needed to bring it fully onto the screen.
        /// </summary>
        public static void MoveOnScreen(this RectTransform rectTransform, Camera camera)
        {
            Vector3[] corners = new Vector3[4];
            rectTransform.GetScreenCorners(corners, camera);

            float offsetX = 0f;
            float offsetY = 0f;
            if (corners[0].x < 0f)
            {
                offsetX = -corners[0].x;
            }
            else if (corners[2].x > Screen.width)
            {
                offsetX = Screen.width - corners[2].x;
            }
            if (corners[0].y < 0f)
            {
                offsetY = -corners[0].y;
            }
            else if (corners[2].y > Screen.height)
            {
                offsetY = Screen.height - corners[2].y;
            }

            if (offsetX == 0f && offsetY == 0f)
            {
                return;
            }

            Vector3 offset = new Vector3(offsetX, offsetY, 0f);
            if (camera == null)
            {
                rectTransform.position += offset;
            }
            else
            {
                Vector3 screenPosition = camera.WorldToScreenPoint(rectTransform.position) + offset;
                RectTransform parent = rectTransform.parent as RectTransform;
                Vector3 worldPosition;
                if (parent != null && RectTransformUtility.ScreenPointToWorldPointInRectangle(parent, screenPosition, camera, out worldPosition))
                {
                    rectTransform.position = worldPosition;
                }
            }
        }

        /// <summary>
        /// Adds the adjustment to the number the label shows and returns the new number. A label
        /// that shows no number counts as defaultValue.
        /// </summary>
        public static int AdjustNumber(this TextMeshProUGUI label, int adjustment, int defaultValue = 0)
        {
            int value = label.text.ToInt(defaultValue) + adjustment;
            label.text = value.ToString();
            return value;
        }

        /// <summary>
        /// Counts the label's number up or down to value over duration while scaleTarget pulses
        /// up to punchScale times its size. Run as a coroutine.
        /// </summary>
        public static IEnumerator SetNumberAnimated(this TextMeshProUGUI label, int value, float duration, float punchScale, Transform scaleTarget)
        {
            int start = label.text.ToInt(0);
            if (scaleTarget != null)
            {
                scaleTarget.DOPunchScale(Vector3.one * (punchScale - 1f), duration);
            }

            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                float t = Mathf.Clamp(elapsed / duration, 0f, 1f);
                label.text = Mathf.RoundToInt(start + (value - start) * t).ToString();
                yield return null;
            }

            label.text = value.ToString();
        }
    }
}
