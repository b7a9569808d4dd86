/*
 * A section tab whose slider shows paging progress: Configure sets the section it answers to and
 * uses the page count as the slider maximum, and UpdateProgress moves the slider.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Handelabra.SpiritIsland.View
{
    public class CardBrowserIndexButton : MonoBehaviour
    {
        public Slider Slider;

        public string SectionID { get; private set; }

        public void Configure(string sectionID, int numPages)
        {
            SectionID = sectionID;
            Slider.maxValue = numPages;
        }

        public void UpdateProgress(int pageNumber)
        {
            Slider.value = pageNumber;
        }
    }
}
