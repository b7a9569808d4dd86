/*
 * Deck location that, after the base click handling, opens the inspector panel of its linked
 * discard pile whenever one is assigned.
 */
using Handelabra.SpiritIsland.Engine.Controller;

namespace Handelabra.SpiritIsland.View
{
    public class DeckView : LocationView
    {
        public DiscardView DiscardView;

        protected override void HandleClick()
        {
            base.HandleClick();

            if (DiscardView != null)
            {
                DiscardView.ShowInspectorPanel();
            }
        }
    }
}
