/*
 * Lays out children in a row like a fanned hand of cards. When their combined width exceeds the
 * row, spacing turns negative so they overlap. After each positioning pass, every child is tilted
 * and lowered according to its distance from the middle.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Handelabra.SpiritIsland.View
{
    public class HandLayout : HorizontalLayoutGroup
    {
        /// <summary>
        /// Degrees of tilt per step away from the centre; each step adds 2 × RotationFactor.
        /// </summary>
        public float RotationFactor = 1f;
        /// <summary>
        /// Base drop per step: a child n steps from the centre drops YFactor × (1 + 2 + … + n).
        /// </summary>
        public float YFactor = 1f;
        /// <summary>
        /// Spacing used whenever the children fit or there is only one.
        /// </summary>
        public float RegularSpacing;

        public override void SetLayoutHorizontal()
        {
            base.SetLayoutHorizontal();
            UpdateRotation();
        }

        public override void SetLayoutVertical()
        {
            base.SetLayoutVertical();
            UpdateRotation();
        }

        public override void CalculateLayoutInputVertical()
        {
            base.CalculateLayoutInputVertical();
        }

        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            UpdateSpacing();
        }

        private void UpdateSpacing()
        {
            var availableSpace = rectTransform.rect.size[0];
            var childCount = rectChildren.Count;
            var totalRequiredSize = rectChildren.Select((c) => c.rect.width).Sum();

            if (childCount > 1 && totalRequiredSize > availableSpace)
            {
                // Spacing is a negative number in this case
                spacing = (availableSpace - totalRequiredSize) / (childCount - 1);
            }
            else
            {
                spacing = RegularSpacing;
            }
        }

        private void UpdateRotation()
        {
            int childCount = rectChildren.Count;

            if (childCount == 0)
                return;

            float maxRotation = childCount * RotationFactor;
            // Always equals 2 × RotationFactor, whatever the child count.
            float rotationPerCount = (maxRotation * 2) / childCount;
            float halfwayPoint = childCount / 2f;

            for (int i = 0; i < childCount; i++)
            {
                RectTransform child = rectChildren[i];
                // Distance from the centre in child slots. With 3 children it is 1, 0, 1; with 4
                // it is 1.5, 0.5, 0.5, 1.5.
                float displacement = Mathf.Abs((float) i - halfwayPoint + 0.5f);
                float rotation = rotationPerCount * displacement;

                float yMove = 0;

                // Runs for each whole step below the distance: 1.5 gives steps 1 and 2, a drop of
                // 3 × YFactor; 0.5 gives 1 × YFactor.
                for (int y = 0; y < displacement; y++)
                {
                    yMove += YFactor * (y + 1);
                }
                
                // Children right of the centre tilt the other way. With 3 children and factor 1
                // the tilts are 2°, 0° and −2°.
                if (i + 0.5f > halfwayPoint)
                    rotation = -rotation;

                child.localRotation = Quaternion.Euler(0, 0, rotation);
                child.localPosition += Vector3.down * yMove;
            }
        }
    }
}
