using UnityEngine;
using UnityEngine.UI;

namespace Handelabra
{
    /// <summary>
    /// Hides an object when the button on this object is clicked, while this component is
    /// enabled.
    /// </summary>
    public class HideOnClick : MonoBehaviour
    {
        /// <summary>
        /// The object to hide; this object when not set.
        /// </summary>
        public GameObject ObjectToHide;

        private void Awake()
        {
            Button button = GetComponent<Button>();
            if (button != null)
            {
                button.onClick.AddListener(HideObject);
            }
        }

        public void HideObject()
        {
            if (enabled)
            {
                (ObjectToHide != null ? ObjectToHide : gameObject).SetActive(false);
            }
        }
    }
}
