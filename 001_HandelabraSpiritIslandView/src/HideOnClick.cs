using UnityEngine;
using UnityEngine.UI;

namespace Handelabra
{
    /// <summary>
    /// Hides this object when the button on it is clicked, while this component is enabled.
    /// </summary>
    public class HideOnClick : MonoBehaviour
    {
        private void Awake()
        {
            GetComponent<Button>().onClick.AddListener(HideObject);
        }

        public void HideObject()
        {
            if (enabled)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
