/*
 * Describes one scenario from the "scenarios" array of ScenarioList: its difficulty, its display
 * text split into paragraph lists, flags for special fear handling and a unique action, and
 * victory text. As a GameModifierDefinition it also carries setup and rule adjustments.
 * base.LoadJSON reads those from the same JSON object after the scenario's own fields.
 */
using Boomlagoon.JSON;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Model.Definitions
{
    public class ScenarioDefinition : GameModifierDefinition
    {
        public override string JSONFilename => "ScenarioList";
        public override string JSONBaseObjectName => "scenarios";

        public string Title { get; private set; }
        public int Difficulty { get; private set; }
        public string FlavorText { get; private set; }

        public IEnumerable<string> NotablyEasierBody { get; private set; }
        public IEnumerable<string> NotablyHarderBody { get; private set; }

        public IEnumerable<string> IntroductionBody { get; private set; }

        public IEnumerable<string> RulesChangesBody { get; private set; }

        public IEnumerable<string> SetupChangesBody { get; private set; }

        public string ScenarioUniqueActionDescription { get; private set; }

        public bool UseSpecialFearHandling { get; private set; }

        // This is normally a single string.
        public IEnumerable<string> Victory { get; private set; }

        public ScenarioDefinition() : base()
        {
        }

        public ScenarioDefinition(string identifier) : base(identifier)
        {
        }

        public override void LoadJSON(JSONObject jsonObject)
        {
            Title = GetString(jsonObject, "title", false, false);
            // The cast throws if GetInteger returns null, so difficulty must be present.
            Difficulty = (int)GetInteger(jsonObject, "difficulty", false, null);
            FlavorText = GetString(jsonObject, "flavorText", false, false);
            // Title, flavor text and the notably-harder and rules-changes bodies are required
            // reads. The easier, introduction and setup bodies and the victory text are optional.
            NotablyEasierBody = GetArrayStr(jsonObject, "notablyEasierBody", true);
            NotablyHarderBody = GetArrayStr(jsonObject, "notablyHarderBody", false);
            RulesChangesBody = GetArrayStr(jsonObject, "rulesChangesBody", false);
            IntroductionBody = GetArrayStr(jsonObject, "introductionBody", true);
            SetupChangesBody = GetArrayStr(jsonObject, "setupChangesBody", true);
            ScenarioUniqueActionDescription = GetString(jsonObject, "scenarioUniqueActionDescription", true, false);
            // .Value needs a non-null result from GetBoolean.
            UseSpecialFearHandling = GetBoolean(jsonObject, "useSpecialFearHandling", true, false).Value;
            Victory = GetArrayStr(jsonObject, "victory", true);
            // Without this call the inherited modifier properties, such as health adjustments and
            // invader card moves, keep their default null or false values.
            base.LoadJSON(jsonObject);
        }
    }
}
