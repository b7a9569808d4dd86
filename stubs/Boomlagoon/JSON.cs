// Stand-in for the Boomlagoon JSON library (Boomlagoon.JSON: JSONObject, JSONArray, JSONValue).
// Only the members the engine and the view call are here; the parsing itself is done by System.Text.Json.
using System.Collections;
using System.Collections.Generic;
using System.Text.Json;

namespace Boomlagoon.JSON
{
    /// <summary>
    /// One JSON value: an object, array, string, number or boolean. Members of the other kinds give null, NaN or false.
    /// </summary>
    public class JSONValue
    {
        public JSONObject Obj { get; private set; }
        public JSONArray Array { get; private set; }
        public string Str { get; private set; }
        public double Number { get; private set; } = double.NaN;
        public bool Boolean { get; private set; }

        internal static JSONValue FromElement(JsonElement element)
        {
            JSONValue value = new JSONValue();
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    value.Obj = JSONObject.FromElement(element);
                    break;
                case JsonValueKind.Array:
                    value.Array = JSONArray.FromElement(element);
                    break;
                case JsonValueKind.String:
                    value.Str = element.GetString();
                    break;
                case JsonValueKind.Number:
                    value.Number = element.GetDouble();
                    break;
                case JsonValueKind.True:
                    value.Boolean = true;
                    break;
            }
            return value;
        }
    }

    /// <summary>
    /// A JSON array of values, in order.
    /// </summary>
    public class JSONArray : IEnumerable<JSONValue>
    {
        private readonly List<JSONValue> values = new List<JSONValue>();

        internal static JSONArray FromElement(JsonElement element)
        {
            JSONArray array = new JSONArray();
            foreach (JsonElement item in element.EnumerateArray())
            {
                array.values.Add(JSONValue.FromElement(item));
            }
            return array;
        }

        public IEnumerator<JSONValue> GetEnumerator()
        {
            return values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// A JSON object: keys with values, in the order of the text. A repeated key keeps its last value.
    /// </summary>
    public class JSONObject : IEnumerable<KeyValuePair<string, JSONValue>>
    {
        private readonly Dictionary<string, JSONValue> values = new Dictionary<string, JSONValue>();

        /// <summary>
        /// Returns null when the text is not well-formed JSON or is not an object.
        /// </summary>
        public static JSONObject Parse(string jsonString)
        {
            if (string.IsNullOrEmpty(jsonString))
            {
                return null;
            }
            try
            {
                using (JsonDocument document = JsonDocument.Parse(jsonString))
                {
                    if (document.RootElement.ValueKind != JsonValueKind.Object)
                    {
                        return null;
                    }
                    return FromElement(document.RootElement);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        internal static JSONObject FromElement(JsonElement element)
        {
            JSONObject obj = new JSONObject();
            foreach (JsonProperty property in element.EnumerateObject())
            {
                obj.values[property.Name] = JSONValue.FromElement(property.Value);
            }
            return obj;
        }

        public bool ContainsKey(string key)
        {
            return values.ContainsKey(key);
        }

        private JSONValue GetValue(string key)
        {
            JSONValue value;
            values.TryGetValue(key, out value);
            return value;
        }

        public string GetString(string key)
        {
            return GetValue(key)?.Str;
        }

        public double GetNumber(string key)
        {
            JSONValue value = GetValue(key);
            return value != null ? value.Number : double.NaN;
        }

        public bool GetBoolean(string key)
        {
            JSONValue value = GetValue(key);
            return value != null && value.Boolean;
        }

        public JSONArray GetArray(string key)
        {
            return GetValue(key)?.Array;
        }

        public JSONObject GetObject(string key)
        {
            return GetValue(key)?.Obj;
        }

        public IEnumerator<KeyValuePair<string, JSONValue>> GetEnumerator()
        {
            return values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
