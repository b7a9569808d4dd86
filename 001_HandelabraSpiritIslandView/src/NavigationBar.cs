using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Handelabra
{
    /// <summary>
    /// Top bar of a menu screen: a title and an optional right button whose
    /// action is wired in the scene.
    /// </summary>
    public class NavigationBar : MonoBehaviour
    {
        public TextMeshProUGUI TitleLabel;
        public Button RightButton;
        public TextMeshProUGUI RightButtonLabel;

        public void SetTitle(string title)
        {
            if (TitleLabel != null)
            {
                TitleLabel.text = title;
            }
        }

        public void SetRightButtonVisible(bool visible, string label)
        {
            if (RightButton != null)
            {
                RightButton.gameObject.SetActive(visible);
            }

            if (RightButtonLabel != null)
            {
                RightButtonLabel.text = label;
            }
        }
    }
}
