using UnityEngine;

namespace Handelabra
{
    public static class AndroidHelper
    {
        /// <summary>
        /// True in the frame the Android menu button was pressed; always false elsewhere.
        /// </summary>
        public static bool IsMenuButtonPressed()
        {
            return Application.platform == RuntimePlatform.Android && Input.GetKeyDown(KeyCode.Menu);
        }
    }
}
