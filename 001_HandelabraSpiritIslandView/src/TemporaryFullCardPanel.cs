/*
 * Shows at most one full-size card under this panel. Any previous card view is destroyed before a
 * new one is created and scaled by CardScale. HideCard removes the current card and does nothing
 * when none is shown.
 */
using Handelabra.SpiritIsland.Engine.Controller;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
    public class TemporaryFullCardPanel : MonoBehaviour
    {
        public float CardScale = 0.95f;

        public DimmingPanel DimmingPanel;

        /// <summary>
        /// Holds the card view currently shown, or null when the panel is empty.
        /// </summary>
        CardView _cardView;

        public CardView ShowSingleFullCard(CardController card, bool front = true)
        {
            // Hiding first keeps only one card view alive when cards are shown back to back.
            HideCard();

            // The front face uses the full front type, and the back uses the full back type.
            CardViewFactory.CardViewType type = front ? CardViewFactory.CardViewType.FullCardFront : CardViewFactory.CardViewType.FullCardBack;

            _cardView = CardViewFactory.CreateCardView(card, type, transform);
            // The scale is uniform, so the default 0.95 shrinks the card to 95% on every axis.
            _cardView.transform.localScale = Vector3.one * CardScale;

            return _cardView;
        }

        public void HideCard()
        {
            if(_cardView != null)
            {
                Destroy(_cardView.gameObject);
                _cardView = null;
            }
        }
    }
}
