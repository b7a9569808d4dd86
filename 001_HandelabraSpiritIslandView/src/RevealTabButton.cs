/*
 * Tab in the reveal area that labels a spirit's power gain, passes clicks to the handler given in
 * Configure, and tints itself when selected.
 */
using System;
using Handelabra.SpiritIsland.Engine.Controller;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Handelabra.SpiritIsland.View
{
    public class RevealTabButton : MonoBehaviour
    {
        public Image Image;

        public ColorLibrary SelectedColorLibrary;
        
        public Color UnselectedColor;

        public TextMeshProUGUI Label;

        private Action _clickHandler;

        private Color _selectedColor;

        public void Configure(SpiritController spirit, bool? isMajor, Action clickHandler)
        {
            _clickHandler = clickHandler;
            string majorMinorText = "";
            if (isMajor != null)
            {
                // Example: isMajor true gives "Title, Gain a Major Power", while null leaves the
                // word out.
                majorMinorText = isMajor == true ? "Major " : "Minor ";
            }
            Label.text = $"{spirit.Title}, Gain a <b>{majorMinorText}</b>Power";
            // The selected colour is looked up by the spirit's identifier and used at half
            // opacity.
            _selectedColor = SelectedColorLibrary.colors[spirit.Identifier];
            _selectedColor.a = 0.5f;
        }

        public void Clicked()
        {
            // Configure must run first, because the handler is null until then.
            _clickHandler();
        }

        public void SetSelected(bool selected)
        {
            Image.color = selected ? _selectedColor : UnselectedColor;
        }
    }
}
