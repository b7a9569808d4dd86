/*
 * A story-step button that shows two labels and, when clicked, passes itself to the callback given
 * in Configure; Configure must run before Clicked, or invoking the null callback throws.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System;

namespace Handelabra.SpiritIsland.View
{
	public class NewGameStoryButton : MonoBehaviour
	{
		public TextMeshProUGUI ButtonLabel;
		public Button Button;
		public TextMeshProUGUI InfoLabel;
		public Image Image;

		Action<NewGameStoryButton> _callback;

		public void Configure(string buttonText, string infoText, Action<NewGameStoryButton> callback)
		{
			ButtonLabel.text = buttonText;
			InfoLabel.text = infoText;
			_callback = callback;
		}

		public void Clicked()
		{
			_callback.Invoke(this);
		}
	}
}
