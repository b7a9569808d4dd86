/*
 * A button that runs a caller-supplied callback when clicked. Configure sets its label text,
 * stores the activation and callback and brings it in front, and ClearAndHide drops both
 * references, sends it back and deactivates the object.
 */
using Handelabra.SpiritIsland.Engine.Controller;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Handelabra.SpiritIsland.View
{
    public class ActivationButton : BaseView
    {
        public TextMeshProUGUI Label;
        public Button Button;

        [NonSerialized]
        private Activation _activation;
        [NonSerialized]
        private Action _completionHandler;

        public void Configure(Activation activation, string text, bool setInFront, Action completionHandler)
        {
            Label.text = TextHelper.ReplaceTemplates(text);
            _activation = activation;
            _completionHandler = completionHandler;
            SetInFront(setInFront, 2);
        }

        public void Clicked()
        {
            // Does nothing when no handler is set, so a click before Configure or after
            // ClearAndHide is ignored.
            _completionHandler?.Invoke();
        }

        public void ClearAndHide()
        {
            this._activation = null;
            this._completionHandler = null;
            SetInFront(false, 1, false);
            gameObject.SetActive(false);
        }
    }
}
