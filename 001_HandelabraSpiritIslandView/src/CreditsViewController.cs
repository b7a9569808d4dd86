/*
 * A credits screen that cycles through text assets: Start shows the first one, and ToggleContents
 * advances with wraparound, scrolls back to the top and shows the gradients only for the first
 * asset.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Handelabra.SpiritIsland.View
{
    public class CreditsViewController : ViewController
    {
        public ScrollRect ScrollView;
        public TextAsset[] Contents;
        public TextMeshProUGUI ContentLabel;
        public GameObject[] Gradients;

        private int _contentIndex;

        private void Start()
        {
            _contentIndex = 0;
            ContentLabel.text = Contents[0].text;
        }

        public void ToggleContents()
        {
            _contentIndex++;
            if (_contentIndex >= Contents.Length)
            {
                _contentIndex = 0;
            }

            ContentLabel.text = Contents[_contentIndex].text;
            // A vertical normalized position of 1 is the top of the scroll view.
            ScrollView.verticalNormalizedPosition = 1f;
            foreach (GameObject g in Gradients)
            {
                g.SetActive(_contentIndex == 0);
            }
        }
    }
}
