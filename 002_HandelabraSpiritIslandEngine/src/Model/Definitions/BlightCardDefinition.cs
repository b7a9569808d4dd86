/*
 * Reads one blight card from the "cards" array of the blight card list. The healthy-island front
 * is read with plain lookups. The blighted-island back is read with lookups that pass true, and
 * its per-player number is kept as a nullable int. LoadJSON sets Identifier from the JSON object
 * itself and does not call base.LoadJSON.
 */
using Boomlagoon.JSON;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Model.Definitions
{
    public class BlightCardDefinition : BaseDefinition
    {
        public override string JSONFilename
        {
            get
            {
                return "BlightCardList";
            }
        }

        public override string JSONBaseObjectName
        {
            get
            {
                return "cards";
            }
        }

        // Front
        public string Title { get; private set; }
        public int HealthyIslandNumberPerPlayer { get; private set; } 
        public IEnumerable<string> HealthyIslandBody { get; private set; }

        // Back
        public int? BlightedIslandNumberPerPlayer { get; private set; } 
        public IEnumerable<string> BlightedIslandBody { get; private set; }
        public string BlightedIslandEffectTitle { get; private set; }
        public string BlightedIslandEffectBody { get; private set; }

        public BlightCardDefinition()
        {
        }

        public BlightCardDefinition(string identifier) : base(identifier) { }

        public override void LoadJSON(JSONObject jsonObject)
        {
            Identifier = GetString(jsonObject, "identifier");
            Title = GetString(jsonObject, "title");
            // .Value throws InvalidOperationException if this number is absent, unlike the back's
            // count below, which keeps a null result.
            HealthyIslandNumberPerPlayer = GetInteger(jsonObject, "healthyIslandNumberPerPlayer").Value;
            HealthyIslandBody = GetArrayStr(jsonObject, "healthyIslandBody");

            // Every back-side field passes true as the last argument, unlike the front-side reads
            // above.
            BlightedIslandNumberPerPlayer = GetInteger(jsonObject, "blightedIslandNumberPerPlayer", true);
            BlightedIslandBody = GetArrayStr(jsonObject, "blightedIslandBody", true);
            BlightedIslandEffectTitle = GetString(jsonObject, "blightedIslandEffectTitle", true);
            BlightedIslandEffectBody = GetString(jsonObject, "blightedIslandEffectBody", true);
        }
    }
}
