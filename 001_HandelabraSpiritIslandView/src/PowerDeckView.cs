/*
 * A LocationView for a power deck that, when a click reaches HandleClick, opens the button panel
 * and labels its buttons with the card counts of this deck and of the linked discard pile.
 */
using Handelabra.SpiritIsland.Engine.Controller;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Handelabra.SpiritIsland.Engine;
using DG.Tweening;

namespace Handelabra.SpiritIsland.View
{
    public class PowerDeckView : LocationView
    {
        public DiscardView DiscardView;
        public Button ShowDeckButton;
        public TextMeshProUGUI ShowDeckLabel;
        public Button ShowDiscardButton;
        public TextMeshProUGUI ShowDiscardLabel;

        /// <summary>
        /// The panel stays shown if already open, as after a confirm button was added, or if it
        /// holds no confirm buttons; e.g. 12 cards and 3 discarded give "View Deck (12)" and "View
        /// Discard (3)".
        /// </summary>
        protected override void HandleClick()
        {
            base.HandleClick();

            if (ConfirmActivationButtonParent != null)
            {
                var showOptions = ButtonPanel.gameObject.activeSelf || ConfirmActivationButtonParent.childCount == 0;
                ButtonPanel.SetActive(showOptions);
                if (showOptions)
                {
                    ShowDeckLabel.text = $"View Deck ({Location.NumberOfCards})";
                    ShowDiscardLabel.text = $"View Discard ({DiscardView.Location.NumberOfCards})";
                }
            }
        }
    }
}
