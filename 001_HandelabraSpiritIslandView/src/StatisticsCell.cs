/*
 * A list cell whose Configure call replaces its label's text with the given string.
 */
using TMPro;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
    public class StatisticsCell : MonoBehaviour
    {
        public TextMeshProUGUI Label;

        public void Configure(string text)
        {
            Label.text = text;
        }
    }
}
