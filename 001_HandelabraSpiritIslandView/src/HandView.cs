/*
 * Hand location that orders power cards by speed, then energy cost, then title, and can stretch
 * itself to the full screen width when enabled.
 */
using Handelabra.SpiritIsland.Engine.Controller;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Handelabra.SpiritIsland.View
{
    public class HandView : LocationView
    {

        public bool FitToScreenWidth = false;

        void OnEnable()
        {
            if (FitToScreenWidth)
            {
                RectTransform t = GetComponent<RectTransform>();
                Canvas canvas = GetComponentInParent<Canvas>();

                // here is teh real width
                float width = Screen.width / canvas.scaleFactor;

                // Screen.width is in pixels, so dividing by the canvas scale factor converts it to
                // canvas units: 1920 px at scale 1.5 gives a width of 1280.
                t.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
            }
        }

        protected override IEnumerable<CardController> SortCards(IEnumerable<CardController> cards)
        {
            // Every card must be a PowerCardController or Cast throws once the sequence is
            // enumerated; the highest Speed comes first, and lower energy cost and then
            // alphabetical title break ties.
            cards = cards.Cast<PowerCardController>().OrderByDescending(c=>c.Speed).ThenBy(c=>c.EnergyCost).ThenBy(c=>c.Title);
            // Reversal flips the whole sorted sequence, including the tie-break order.
            if (ReverseOrder)
            {
                cards = cards.Reverse();
            }
            return cards;
        }
    }
}
