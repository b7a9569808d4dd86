/*
 * Holds one growth choice: a required GrowthType read from "growthType" and an optional Number. It
 * has no resource of its own, since both names are null. The shown code builds it from objects
 * nested in a spirit's JSON, using the constructor that needs no identifier, or from the value
 * constructor.
 */
using Boomlagoon.JSON;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Model.Definitions
{
    public class GrowthOptionDefinition : BaseDefinition
    {
        public override string JSONFilename { get { return null; } }
        public override string JSONBaseObjectName { get { return null; } }

        public GrowthType GrowthType { get; private set; }

        public int? Number { get; private set; }

        public GrowthOptionDefinition()
        { }

        public GrowthOptionDefinition(JSONObject jsonObject) : base(jsonObject, false)
        { }

        public GrowthOptionDefinition(GrowthType growthType, int? number)
        {
            GrowthType = growthType;
            Number = number;
        }

        public override void LoadJSON(JSONObject jsonObject)
        {
            GrowthType = (GrowthType)GetEnum<GrowthType>(jsonObject, "growthType", false);
            // A missing "number" leaves Number null rather than zero.
            Number = GetInteger(jsonObject, "number");
        }
    }
}
