/*
 * Holds a titled special rule whose body is a list of text lines; both "title" and "body" are
 * required when loading from JSON.
 */
using Boomlagoon.JSON;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Model.Definitions
{
    public class SpecialRuleDefinition : BaseDefinition
    {

        public override string JSONFilename { get { return null; } }
        public override string JSONBaseObjectName { get { return null; } }
        public string Title { get; private set; }
        public IEnumerable<string> Body { get; private set; }

        public SpecialRuleDefinition()
        { }

        public SpecialRuleDefinition(string title, string body)
        {
            Title = title;
            // The single body string is wrapped in a one-item list so Body has the same shape as
            // when it is loaded from JSON.
            Body = new List<string> { body };
        }

        public override void LoadJSON(JSONObject jsonObject)
        {
            Title = GetString(jsonObject, "title", false);
            Body = GetArrayStr(jsonObject, "body", false);
        }
    }
}
