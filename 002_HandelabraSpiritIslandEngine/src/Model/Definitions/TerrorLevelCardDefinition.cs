/*
 * Describes one terror level card from the "cards" array of TerrorLevelCardList. It holds the
 * card's identifier and title, its terror level and the victory conditions it lists as
 * VictoryCondition values.
 */
using Boomlagoon.JSON;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Model.Definitions
{
    public class TerrorLevelCardDefinition : BaseDefinition
    {
        public override string JSONFilename => "TerrorLevelCardList";
        public override string JSONBaseObjectName => "cards";

        public string Title { get; private set; }
        public int TerrorLevel { get; private set; }
        public IEnumerable<VictoryCondition> VictoryConditions { get; private set; }

        public TerrorLevelCardDefinition() : base()
        {
        }

        public TerrorLevelCardDefinition(string identifier) : base(identifier)
        {
        }

        public override void LoadJSON(JSONObject jsonObject)
        {
            // don't auto-load the identifier since it's actually based on the title.
            this.Identifier = GetString(jsonObject, "identifier", false, false);
            this.Title = GetString(jsonObject, "title", false, false);
            // The cast throws if GetInteger returns null, so each card must give its terror level.
            this.TerrorLevel = (int)GetInteger(jsonObject, "terrorLevel", false, null);
            // Read as an optional enum array, unlike the other fields.
            this.VictoryConditions = GetArrayEnum<VictoryCondition>(jsonObject, "victoryConditions", true);
        }
    }
}
