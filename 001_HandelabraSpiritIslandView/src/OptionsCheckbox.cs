/*
 * Binds a UI toggle to a saved preference, loading it each time the object is enabled and writing
 * it back on every change. Without a toggle group the key holds a bool. Inside a group, every
 * member shares one key, which stores the GroupValue of whichever member was last switched on.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Handelabra.SpiritIsland.View
{
    [RequireComponent(typeof(Toggle))]
    public class OptionsCheckbox : MonoBehaviour
    {
        public string PlayerPrefsKey;
        public bool DefaultValue = false;

        public Toggle Toggle;
        public bool LogAnalyticsEvent;

        public int GroupValue;
        public int GroupDefaultValue;

        private void OnEnable()
        {
            if (Toggle.group != null)
            {
                // A stored value that matches GroupValue turns this toggle on; otherwise the
                // toggle is left as it was, and the group member whose value matches is the one
                // that gets switched on.
                if (PlayerPrefsX.GetInt(PlayerPrefsKey, GroupDefaultValue) == GroupValue)
                {
                    Toggle.SetIsOnWithoutNotify(true);
                }
            }
            else
            {
                Toggle.SetIsOnWithoutNotify(PlayerPrefsX.GetBool(PlayerPrefsKey, DefaultValue));
            }

            // Removing the handler before adding it keeps repeated enables from registering it
            // twice.
            Toggle.onValueChanged.RemoveListener(OnCheckboxChange);
            Toggle.onValueChanged.AddListener(OnCheckboxChange);
        }

        public void OnCheckboxChange(bool value)
        {
            if (value)
            {
                EffectsHelper.PlayEffect("Click-Light");
            }

            if (Toggle.group != null)
            {
                // Only the member being switched on writes its value; the member the group
                // switches off leaves the shared key alone.
                if (value == true)
                {
                    PlayerPrefsX.SetInt(PlayerPrefsKey, GroupValue);
                    if (LogAnalyticsEvent)
                    {
                        AnalyticsHelper.LogBooleanEvent("Options Toggle " + PlayerPrefsKey, value, true);
                    }
                }
            }
            else
            {
                PlayerPrefsX.SetBool(PlayerPrefsKey, value);
                if (LogAnalyticsEvent)
                {
                    AnalyticsHelper.LogBooleanEvent("Options Toggle " + PlayerPrefsKey, value, true);
                }
            }

            PlayerPrefsX.Save();
        }
    }
}
