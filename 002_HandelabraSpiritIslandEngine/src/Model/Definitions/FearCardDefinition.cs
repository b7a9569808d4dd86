/*
 * Reads one fear card from the "cards" array of the fear card list into an identifier, a title and
 * a sequence of body strings. LoadJSON sets Identifier from the object itself instead of going
 * through base.LoadJSON.
 */
using Boomlagoon.JSON;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Model.Definitions
{
    public class FearCardDefinition : BaseDefinition
    {
        public override string JSONFilename
        {
            get
            {
                return "FearCardList";
            }
        }

        public override string JSONBaseObjectName
        {
            get
            {
                return "cards";
            }
        }

        public string Title { get; private set; }

        public IEnumerable<string> Body { get; private set; }
                
        public FearCardDefinition()
        {
        }

        public FearCardDefinition(string identifier) : base(identifier) { }

        public override void LoadJSON(JSONObject jsonObject)
        {
            Identifier = GetString(jsonObject, "identifier");
            Title = GetString(jsonObject, "title");
            // Body holds whatever sequence GetArrayStr returns for the "body" entry.
            Body = GetArrayStr(jsonObject, "body");
        }
    }
}
