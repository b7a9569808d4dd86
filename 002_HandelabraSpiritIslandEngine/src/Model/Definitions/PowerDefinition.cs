/*
 * Describes a power read from JSON: title and body text, power type, a speed flag, range limits,
 * target type and element-cost options. LoadJSON requires powerType, speed and targetType, and
 * leaves the other fields null or false when they are absent. Element options become nested
 * PowerElementOptionDefinition objects through GetArrayDefinition.
 */
using Boomlagoon.JSON;
using Handelabra.SpiritIsland.Engine.Model;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Model.Definitions
{
    public class PowerDefinition : BaseDefinition
    {
        public override string JSONFilename { get { return null; } }
        public override string JSONBaseObjectName { get { return null; } }

        public string Title { get; private set; }
        public IEnumerable<string> Body { get; private set; }

        // Type of power
        public PowerType PowerType { get; private set; }

        // Speed
        public bool Speed { get; private set; }

        // Range
        public bool RangeSacredSite { get; private set; }
        public IEnumerable<LandType> RangeLandTypes { get; private set; }
        public int? RangeDistance { get; private set; }

        public TargetType TargetType { get; private set; }

        // Element cost options
        public IEnumerable<PowerElementOptionDefinition> PowerElementOptionDefinitions { get; private set; }

        public PowerDefinition()
        { }

        /// <summary>
        /// Requires an "identifier" key, unlike creation through GetArrayDefinition, which reads
        /// the identifier as optional.
        /// </summary>
        public PowerDefinition(JSONObject jsonObject) : base(jsonObject, true)
        { }

        /// <summary>
        /// Leaves Identifier null, since it is set only through SetIdentifier or a loading path.
        /// </summary>
        public PowerDefinition(string title, IEnumerable<string> body, PowerType powerType, bool speed, bool rangeSacredSite, IEnumerable<LandType> landTypes, int? rangeDistance, TargetType targetType, IEnumerable<PowerElementOptionDefinition> elementOptions)
        {
            Title = title;
            Body = body;
            PowerType = powerType;
            Speed = speed;
            RangeSacredSite = rangeSacredSite;
            RangeLandTypes = landTypes;
            RangeDistance = rangeDistance;
            TargetType = targetType;
            PowerElementOptionDefinitions = elementOptions;
        }

        public override void LoadJSON(JSONObject jsonObject)
        {
            Title = GetString(jsonObject, "title");
            Body = GetArrayStr(jsonObject, "body");
            PowerType = (PowerType)GetEnum<PowerType>(jsonObject, "powerType", false);
            // Speed must be present in the JSON; rangeSacredSite falls back to false when missing.
            Speed = (bool)GetBoolean(jsonObject, "speed", false);
            RangeSacredSite = (bool)GetBoolean(jsonObject, "rangeSacredSite", true, false);
            // Null both when the key is missing and when the array is empty, never an empty
            // sequence.
            RangeLandTypes = GetArrayEnum<LandType>(jsonObject, "rangeLandTypes");
            RangeDistance = GetInteger(jsonObject, "rangeDistance");
            TargetType = (TargetType)GetEnum<TargetType>(jsonObject, "targetType", false);
            // Deferred sequence: each enumeration of PowerElementOptionDefinitions builds new
            // option objects.
            PowerElementOptionDefinitions = GetArrayDefinition<PowerElementOptionDefinition>(jsonObject, "elementOptions", true);
        }
    }
}
