/*
 * Holds one keyed value for BaseModel's property lists. Normally only one of the three value
 * fields is set, and BaseModel decides which one by the list it stores the entry in.
 */
using System;

namespace Handelabra.SpiritIsland.Engine.Model
{
    [Serializable]
    public class ModelProperty
    {
        public string Key;
        public int? IntValue;
        public bool? BoolValue;
        public string StringValue;

        public ModelProperty(string key, int? intValue = null, bool? boolValue = null, string stringValue = null)
        {
            Key = key;
            IntValue = intValue;
            BoolValue = boolValue;
            StringValue = stringValue;
        }

        public string ToFriendlyString()
        {
            // When more than one value is set, int wins over bool and bool wins over string. An
            // entry with none shows "Key: No Value".
            if (IntValue != null)
            {
                return $"{Key}: {IntValue.Value}";
            }

            if (BoolValue != null)
            {
                return $"{Key}: {BoolValue}";
            }

            if (StringValue != null)
            {
                return $"{Key}: {StringValue}";
            }

            return $"{Key}: No Value";

        }
    }
}
