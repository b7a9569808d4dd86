/*
 * Describes one invader card from the "cards" array of InvaderCardList. LoadJSON reads the stage,
 * the land types and the escalation flag, then builds Title from them with GenerateTitle.
 */
using Boomlagoon.JSON;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Model.Definitions
{
    public class InvaderCardDefinition : BaseDefinition
    {
        public override string JSONFilename => "InvaderCardList";
        public override string JSONBaseObjectName => "cards";

        public int Stage { get; private set; }
        public IEnumerable<LandType> LandTypes { get; private set; }

        public bool Escalation { get; private set; }

        // auto-generated
        public string Title { get; private set; }

        public InvaderCardDefinition() : base()
        {
        }

        public InvaderCardDefinition(string identifier) : base(identifier)
        {
        }

        public override void LoadJSON(JSONObject jsonObject)
        {
            Stage = (int)GetInteger(jsonObject, "stage", false, null);
            LandTypes = GetArrayEnum<LandType>(jsonObject, "landTypes", false);
            Escalation = GetBoolean(jsonObject, "escalation", true, false).Value;

            // Must run after Stage, LandTypes and Escalation are set, because GenerateTitle reads
            // all three.
            Title = GenerateTitle();
        }

        /// <summary>
        /// Builds "Stage ", then one "I" per stage, then the first land type, then "+" and the
        /// second type if there are more than one, then " [Escalation]" if flagged. Stage 2 with
        /// types X and Y and escalation gives "Stage II X+Y [Escalation]". Types past the second
        /// are left out, and ElementAt(0) throws if LandTypes is empty.
        /// </summary>
        public string GenerateTitle()
        {
            string title = "Stage ";
            for (int i = 0; i < this.Stage; i++)
            {
                title += "I";
            }
            title += $" {LandTypes.ElementAt(0)}";
            if (LandTypes.Count() > 1)
            {
                title += $"+{LandTypes.ElementAt(1)}";
            }
            if (Escalation)
            {
                title += " [Escalation]";
            }
            return title;
        }
    }
}
