/*
 * Acts as a base for panels that show several locations. Subclasses override Configure and call
 * ConfigureLocation for each view, which configures the view and records it by location.
 * FindCardView then finds a card's view through the location that owns the card.
 */
using System;
using System.Collections.Generic;
using Handelabra.SpiritIsland.Engine.Controller;

namespace Handelabra.SpiritIsland.View
{
    public class MultiInspectorPanel : BlockingPanel
    {
        [NonSerialized]
        private Dictionary<LocationController, LocationView> _locationViews = new Dictionary<LocationController, LocationView>();

        public virtual void Configure(GameController gc)
        {
        }

        protected void ConfigureLocation(LocationController location, LocationView view, Func<CardController, bool> filter=null)
        {
            view.Configure(location, null, filter);
            // Indexer assignment replaces an earlier view for the same location instead of
            // throwing.
            _locationViews[location] = view;
        }

        public CardView FindCardView(CardController card)
        {
            CardView result = null;
            // A card whose owning location has no registered view yields null rather than an
            // error.
            LocationView locationView = FindLocationView(card.OwnerLocationController);
            if (locationView != null)
            {
                result = locationView.FindCardView(card);
            }
            return result;
        }

        public LocationView FindLocationView(LocationController location)
        {
            LocationView result;
            // TryGetValue leaves result null when the location is absent.
            _locationViews.TryGetValue(location, out result);
            return result;
        }
    }
}
