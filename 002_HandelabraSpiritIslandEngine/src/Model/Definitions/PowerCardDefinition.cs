/*
 * Describes one power card from the "cards" array of PowerCardList: title, energy cost, elements
 * and artist. It adds a PowerDefinition built from the same JSON object, so the power's fields are
 * read from the card entry itself.
 */
using Boomlagoon.JSON;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Model.Definitions
{
    public class PowerCardDefinition : BaseDefinition
    {
        public override string JSONFilename => "PowerCardList";
        public override string JSONBaseObjectName => "cards";

        public string Title { get; private set; }
        public int EnergyCost { get; private set; }
        public IEnumerable<ElementType> ElementTypes { get; private set; }
        public string ArtistName { get; private set; }
        public PowerDefinition PowerDefinition { get; private set; }

        public PowerCardDefinition() : base()
        {
        }

        public PowerCardDefinition(string identifier) : base(identifier)
        {
        }

        public override void LoadJSON(JSONObject jsonObject)
        {
            // don't auto-load the identifier since it's actually based on the title.
            this.Identifier = GetString(jsonObject, "identifier", false, false);
            this.Title = GetString(jsonObject, "title", false, false);
            // The int cast throws if GetInteger returns null, so every card needs an energy cost.
            this.EnergyCost = (int)GetInteger(jsonObject, "energyCost", false, null);
            this.ElementTypes = GetArrayEnum<ElementType>(jsonObject, "elementTypes", true);
            // Swapping a missing element list for an empty one lets callers enumerate ElementTypes
            // without checking for null.
            if (this.ElementTypes == null)
            {
                // this should only happen for certain special cards
                this.ElementTypes = new List<ElementType>();
            }
            this.ArtistName = GetString(jsonObject, "artistName", true, false); // optional
            // Created last, from the whole card object rather than a nested one.
            this.PowerDefinition = new PowerDefinition(jsonObject);
        }
    }
}
