/*
 * Loads adversary data from JSON. AdversaryDefinition.LoadJSON reads the adversary's titles and
 * Stage II escalation text. It then builds one AdversaryLevelDefinition from each entry of its
 * "levels" array through GetArrayDefinition, and each level reads its own fields. Both classes set
 * their own fields first and call base.LoadJSON last. The file name and base object name locate
 * the adversary list, while levels have neither because they arrive nested inside an adversary.
 */
using Boomlagoon.JSON;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Model.Definitions
{
    public class AdversaryDefinition : GameModifierDefinition
    {
        public override string JSONFilename
        {
            get
            {
                return "AdversaryList";
            }
        }

        public override string JSONBaseObjectName
        {
            get
            {
                return "adversaries";
            }
        }

        public string Title { get; private set; }

        public string ShortTitle { get; private set; }
        public string StageIIEscalationTitle { get; private set; }
        public string StageIIEscalationBody { get; private set; }
        
        public IEnumerable<AdversaryLevelDefinition> AdversaryLevelDefinitions { get; private set; }

        public AdversaryDefinition()
        {
        }

        public AdversaryDefinition(string identifier) : base(identifier) { }

        public override void LoadJSON(JSONObject jsonObject)
        {
            Title = GetString(jsonObject, "title");
            ShortTitle = GetString(jsonObject, "shortTitle");

            StageIIEscalationTitle = GetString(jsonObject, "stageIIEscalationTitle");
            StageIIEscalationBody = GetString(jsonObject, "stageIIEscalationBody");

            // Each element of the "levels" array becomes an AdversaryLevelDefinition, and that
            // element is handed to the level's own LoadJSON.
            AdversaryLevelDefinitions = GetArrayDefinition<AdversaryLevelDefinition>(jsonObject, "levels", false);

            base.LoadJSON(jsonObject);
        }
    }

    public class AdversaryLevelDefinition : GameModifierDefinition
    {
        /// <summary>
        /// Both return null because level objects are read from an adversary's "levels" array, not
        /// from a list file of their own.
        /// </summary>
        public override string JSONFilename { get { return null; } }

        public override string JSONBaseObjectName { get { return null; } }

        public int LevelNumber { get; private set; }
        public int StageIFearCards { get; private set; }
        public int StageIIFearCards { get; private set; }
        public int StageIIIFearCards { get; private set; }
        public string GameEffectTitle { get; private set; }
        public string GameEffectBody { get; private set; }
        public int Difficulty { get; private set; }

        public AdversaryLevelDefinition()
        {
        }

        public override void LoadJSON(JSONObject jsonObject)
        {
            // .Value throws InvalidOperationException when GetInteger yields no value, so
            // levelNumber and difficulty must be present for a level to load.
            LevelNumber = GetInteger(jsonObject, "levelNumber").Value;

            // fearCards holds the three stage counts separated by slashes, so "3/4/3" gives Stage
            // I 3, Stage II 4 and Stage III 3. A string with fewer than three parts throws
            // IndexOutOfRangeException on the indexing below.
            string[] cardStages = GetString(jsonObject, "fearCards").Split('/');
            StageIFearCards = cardStages[0].ToInt();
            StageIIFearCards = cardStages[1].ToInt();
            StageIIIFearCards = cardStages[2].ToInt();

            GameEffectTitle = GetString(jsonObject, "gameEffectTitle");
            GameEffectBody = GetString(jsonObject, "gameEffectBody");

            Difficulty = GetInteger(jsonObject, "difficulty").Value;

            base.LoadJSON(jsonObject);
        }
    }
}
