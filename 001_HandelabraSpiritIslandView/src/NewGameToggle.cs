/*
 * Keeps a toggle's on state in PlayerPrefsX under PlayerPrefsKey and shows the matching
 * description text.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Handelabra.SpiritIsland.View
{
	public class NewGameToggle : MonoBehaviour
	{
		public Toggle Toggle;
		public string EnabledText;
		public string DisabledText;
		public TextMeshProUGUI DescriptionLabel;
		public string PlayerPrefsKey;
		public bool DefaultIsOn;
		public bool BeginnerDefaultIsOn;

		void Start()
		{
			// A saved value wins; otherwise beginners get BeginnerDefaultIsOn and everyone else
			// gets DefaultIsOn.
			bool onValue = DefaultIsOn;

			if (PlayerPrefsX.HasKey(PlayerPrefsKey))
            {
				onValue = PlayerPrefsX.GetBool(PlayerPrefsKey);
            }
			else if (GameConstants.GetPlayerExperienceLevel() == PlayerExperienceLevel.Beginner)
            {
				onValue = BeginnerDefaultIsOn;
            }

			// Setting the value without notify keeps the toggle's listeners from firing during
			// start-up.
			Toggle.SetIsOnWithoutNotify(onValue);

			UpdateText();
		}

		public void Toggled()
		{
			PlayerPrefsX.SetBool(PlayerPrefsKey, Toggle.isOn);
			UpdateText();
		}

		void UpdateText()
		{
			DescriptionLabel.text = Toggle.isOn ? EnabledText : DisabledText;
		}
	}
}
