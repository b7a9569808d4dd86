/*
 * Loads game definitions from JSON text embedded in the engine assembly, and offers typed readers
 * that subclasses use inside their LoadJSON overrides. A definition is filled in one of two ways.
 * It can be built from a JSONObject passed to the constructor. Or it can be found by identifier:
 * LoadByIdentifier reads the embedded resource named by JSONFilename, takes the array under
 * JSONBaseObjectName, and passes the first entry whose "identifier" matches to LoadJSON. The Get
 * helpers share one pattern: a missing key gives null or a given default when optional, and throws
 * when required, with Identifier in the message. Nested definitions come from CreateDefinition,
 * GetDefinition and GetArrayDefinition, which create a new T, set its identifier and call its
 * LoadJSON.
 */
using Boomlagoon.JSON;
using System.IO;
using System.Linq;
using System;
using System.Reflection;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Model.Definitions
{
    public abstract class BaseDefinition
    {
        /// <summary>
        /// Set to true only by LoadByIdentifier when a matching entry was loaded. Check it after a
        /// lookup, because FindDefinitionByIdentifier returns an instance even when nothing
        /// matched.
        /// </summary>
        public bool WasDefinitionFound { get; private set; }

        /// <summary>
        /// Name of the embedded resource, without its namespace prefix and .txt suffix, that
        /// LoadByIdentifier and LoadJSONArray read; together with JSONBaseObjectName it locates the
        /// list of entries for this type.
        /// </summary>
        public abstract string JSONFilename { get; }
        public abstract string JSONBaseObjectName { get; }

        /// <summary>
        /// Set by SetIdentifier and also assigned directly by some LoadJSON overrides; the Get
        /// helpers put it in their exception messages, so it may still be null while they run.
        /// </summary>
        public string Identifier { get; protected set; }

        /// <summary>
        /// Leaves the definition empty; the new() constraint on the generic factory methods needs
        /// it, and they fill the object afterwards.
        /// </summary>
        public BaseDefinition()
        { }

        /// <summary>
        /// When requireIdentifier is true, a missing "identifier" key throws from GetString before
        /// anything else is read. LoadJSON is then called virtually from this constructor, so it
        /// runs before the body of the derived constructor; the derived JSON constructors shown
        /// have empty bodies and leave its results untouched.
        /// </summary>
        public BaseDefinition(JSONObject jsonObject, bool requireIdentifier = true)
        {
            if (requireIdentifier)
            {
                SetIdentifier(GetString(jsonObject, "identifier", false));
            }
            LoadJSON(jsonObject);

        }

        /// <summary>
        /// Fills the definition by searching this type's embedded resource for the identifier; if
        /// none matches, an error is logged and only Identifier is set.
        /// </summary>
        public BaseDefinition(string identifier)
        {
            LookupByIdentifier(identifier, true);
        }

        public void SetIdentifier(string identifier)
        {
            Identifier = identifier;
        }

        /// <summary>
        /// Identifier is set first, so it is kept even when loadJSON is false or the search finds
        /// nothing.
        /// </summary>
        public void LookupByIdentifier(string identifier, bool loadJSON = true)
        {
            SetIdentifier(identifier);
            if (loadJSON)
            {
                LoadByIdentifier(identifier);
            }
        }

        public abstract void LoadJSON(JSONObject jsonObject);

        /// <summary>
        /// Returns every entry of this type's resource, for example all spirit objects for
        /// SpiritDefinition, or null when the text cannot be parsed.
        /// </summary>
        public JSONArray LoadJSONArray()
        {
            return LoadJSONArray(JSONFilename, JSONBaseObjectName);
        }

        /// <summary>
        /// Always returns a new T. When no entry matches, the object carries only its Identifier
        /// and WasDefinitionFound stays false. DefinitionCache wraps this call so the resource is
        /// not reread for repeated requests.
        /// </summary>
        public static T FindDefinitionByIdentifier<T>(string identifier) where T : BaseDefinition, new()
        {
            T obj = new T();
            obj.LookupByIdentifier(identifier);
            return obj;
        }

        public static JSONArray LoadJSONArray(string filename, string baseObjectName)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            // The resource name is the namespace prefix plus the file name plus .txt. For example,
            // "SpiritList" gives Handelabra.SpiritIsland.Engine.Definitions.SpiritList.txt, so the
            // file must be compiled as an embedded resource under that name.
            string resourcePath = "Handelabra.SpiritIsland.Engine.Definitions." + filename + ".txt";
            // GetManifestResourceStream returns null when no resource has exactly that name, which
            // leads to the exception at the end of the method.
            Stream stream = assembly.GetManifestResourceStream(resourcePath);
            if (stream != null)
            {
                string jsonText = null;
                using (StreamReader reader = new StreamReader(stream))
                {
                    jsonText = reader.ReadToEnd();
                }

                if (jsonText != null)
                {
                    // If parsing yields null, a warning is logged and null is returned instead of
                    // throwing, so callers must handle a null array; LoadByIdentifier logs an
                    // error in that case.
                    JSONObject jsonObject = JSONObject.Parse(jsonText);
                    if (jsonObject != null)
                    {
                        // The static two-argument GetArray returns null when the base object name
                        // is absent, without raising an error.
                        return GetArray(jsonObject, baseObjectName);
                    }
                    Log.Warning("LoadJSONArray could not load jsonObject of filename=" + filename + ", baseObjectName=" + baseObjectName + ". Try validating the JSON file.");
                    return null;
                }
                throw new Exception("LoadJSONArray() Could not load JSON from resource for FileName: " + filename);
            }
            throw new Exception("LoadJSONArray() Could not load resource named: " + resourcePath + ". Did you set the Build Action to EmbeddedResource?");
        }

        public void LoadByIdentifier(string identifier)
        {
            JSONArray jsonArray = LoadJSONArray(JSONFilename, JSONBaseObjectName);
            if (jsonArray != null)
            {
                // Entries are scanned in order and the first matching one is loaded, so a
                // duplicate identifier later in the file is never used. Each entry is read through
                // its Obj property as a JSON object.
                foreach (JSONValue jsonValue in jsonArray)
                {
                    JSONObject jsonObject = jsonValue.Obj;
                    // Read as optional, so an entry without an identifier yields null and simply
                    // fails the comparison.
                    string cardIdentifier = GetString(jsonObject, "identifier");
                    if (cardIdentifier == identifier)
                    {
                        LoadJSON(jsonObject);
                        WasDefinitionFound = true;
                        break;
                    }
                }

                if (!WasDefinitionFound)
                {
                    Log.Error("LoadByIdentifier could not load definition with identifier: " + identifier);
                    return;
                }
            }
            else
            {
                Log.Error("LoadByIdentifier could not find JSON file with filename " + JSONFilename + " or base object name " + JSONBaseObjectName + ".");
            }
        }

        /// <summary>
        /// Returns the string with escaped quotes turned into plain quotes, lowercased if
        /// outputToLower is set. A present key whose value reads as null logs an error when
        /// required and returns null. A missing required key throws.
        /// </summary>
        protected static string GetString(JSONObject jsonObject, string strIdentifier, bool isOptional = true, bool outputToLower = false)
        {
            if (jsonObject.ContainsKey(strIdentifier))
            {
                string result = jsonObject.GetString(strIdentifier);
                if (result != null)
                {
                    result = result.Replace("\\\"", "\"");   //handle quotes

                    if (outputToLower)
                    {
                        result = result.ToLower();
                    }
                    return result;
                }
                else
                {
                    if (!isOptional)
                    {
                        Log.Error("GetString() found key " + strIdentifier + ", but the resulting string was null.");
                    }
                }
            }
            else
            {
                if (!isOptional)
                {
                    // The object's own "identifier" value is used in the message because this
                    // helper is static and has no Identifier property to read. The recursive call
                    // is optional, so it cannot throw again; it may yield null.
                    string identity = GetString(jsonObject, "identifier");
                    throw new Exception("JSONObject does not contain key " + strIdentifier + ", which is not optional: " + identity);
                }
            }

            return null;
        }

        /// <summary>
        /// A present key returns the library's boolean for it. The default applies only when the
        /// key is missing: for example, an absent rangeSacredSite gives false in PowerDefinition.
        /// </summary>
        protected bool? GetBoolean(JSONObject jsonObject, string strIdentifier, bool isOptional = true, bool? defautValueIfUnspecified = null)
        {
            if (jsonObject.ContainsKey(strIdentifier))
            {
                return jsonObject.GetBoolean(strIdentifier);
            }
            else
            {
                if (!isOptional)
                {
                    throw new Exception("JSONObject for " + Identifier + " does not contain key " + strIdentifier + ", which is not optional.");
                }
            }

            return defautValueIfUnspecified;
        }

        /// <summary>
        /// Unlike the static overload, this one rejects a null object and throws for a missing
        /// required key. A call with only two arguments binds to the static overload, because C#
        /// prefers the candidate that needs no default parameter filled in.
        /// </summary>
        protected JSONArray GetArray(JSONObject jsonObject, string arrayIdentifier, bool isOptional = true)
        {
            if (jsonObject == null)
            {
                throw new Exception(Identifier + "'s provided JSONObject was null! Could not get array: " + arrayIdentifier);
            }
            if (jsonObject.ContainsKey(arrayIdentifier))
            {
                return jsonObject.GetArray(arrayIdentifier);
            }
            else
            {
                if (!isOptional)
                {
                    throw new Exception("JSONObject for " + Identifier + " does not contain key " + arrayIdentifier + ", which is not optional.");
                }
            }

            return null;
        }

        /// <summary>
        /// This method does not trigger errors if it is non-optional, it just returns null.
        /// </summary>
        public static JSONArray GetArray(JSONObject jsonObject, string arrayIdentifier)
        {
            if (jsonObject.ContainsKey(arrayIdentifier))
            {
                return jsonObject.GetArray(arrayIdentifier);
            }
            return null;
        }

        /// <summary>
        /// The JSON number is cast to int, so a fraction is cut toward zero: 2.9 becomes 2 and -2.9
        /// becomes -2. valueIfNull is returned only for a missing key.
        /// </summary>
        protected int? GetInteger(JSONObject jsonObject, string integerIdentifier, bool isOptional = true, int? valueIfNull = null)
        {
            if (jsonObject == null)
            {
                throw new Exception(Identifier + "'s provided JSONObject was null! Could not get integer: " + integerIdentifier);
            }
            if (jsonObject.ContainsKey(integerIdentifier))
            {
                return (int)jsonObject.GetNumber(integerIdentifier);
            }
            else
            {
                if (!isOptional)
                {
                    throw new Exception("JSONObject for " + Identifier + " does not contain key " + integerIdentifier + ", which is not optional.");
                }
            }

            return valueIfNull;
        }

        /// <summary>
        /// Same rules as GetInteger but with no default value: a missing optional key gives null.
        /// </summary>
        protected float? GetFloat(JSONObject jsonObject, string floatIdentifier, bool isOptional = true)
        {
            if (jsonObject == null)
            {
                throw new Exception(Identifier + "'s provided JSONObject was null! Could not get float: " + floatIdentifier);
            }
            if (jsonObject.ContainsKey(floatIdentifier))
            {
                return (float)jsonObject.GetNumber(floatIdentifier);
            }
            else
            {
                if (!isOptional)
                {
                    throw new Exception("JSONObject for " + Identifier + " does not contain key " + floatIdentifier + ", which is not optional.");
                }
            }

            return null;
        }

        /// <summary>
        /// Same rules as GetFloat, with the number converted to decimal.
        /// </summary>
        protected decimal? GetDecimal(JSONObject jsonObject, string decimalIdentifier, bool isOptional = true)
        {
            if (jsonObject == null)
            {
                throw new Exception(Identifier + "'s provided JSONObject was null! Could not get decimal: " + decimalIdentifier);
            }
            if (jsonObject.ContainsKey(decimalIdentifier))
            {
                return (decimal)jsonObject.GetNumber(decimalIdentifier);
            }
            else
            {
                if (!isOptional)
                {
                    throw new Exception("JSONObject for " + Identifier + " does not contain key " + decimalIdentifier + ", which is not optional.");
                }
            }

            return null;
        }

        /// <summary>
        /// Returns a deferred sequence: the quote unescaping runs again each time the result is
        /// enumerated, and each element is read through its Str property.
        /// </summary>
        protected IEnumerable<string> GetArrayStr(JSONObject jsonObject, string arrayIdentifier, bool isOptional = true)
        {
            var jsonArray = GetArray(jsonObject, arrayIdentifier, isOptional);
            if (jsonArray != null)
            {
                return jsonArray.Select((a) => a.Str.Replace("\\\"", "\""));
            }
            return null;
        }

        /// <summary>
        /// Deferred like GetArrayStr; each element is taken through its Obj property.
        /// </summary>
        protected IEnumerable<JSONObject> GetArrayObj(JSONObject jsonObject, string objIdentifier, bool isOptional = true)
        {
            var jsonArray = GetArray(jsonObject, objIdentifier, isOptional);
            if (jsonArray != null)
            {
                return jsonArray.Select((a) => a.Obj);
            }
            return null;
        }

        /// <summary>
        /// isOptional has no default here, so every caller must state it; each number is cut to int
        /// as in GetInteger.
        /// </summary>
        protected IEnumerable<int> GetArrayInt(JSONObject jsonObject, string arrayIdentifier, bool isOptional)
        {
            var jsonArray = GetArray(jsonObject, arrayIdentifier, isOptional);
            if (jsonArray != null)
            {
                return jsonArray.Select((a) => (int)a.Number);
            }
            return null;
        }

        /// <summary>
        /// Deferred like the other array readers; each element is taken through its Array property,
        /// giving nested arrays.
        /// </summary>
        protected IEnumerable<JSONArray> GetArrayArray(JSONObject jsonObject, string arrayIdentifier, bool isOptional)
        {
            var jsonArray = GetArray(jsonObject, arrayIdentifier, isOptional);
            if (jsonArray != null)
            {
                return jsonArray.Select((a) => a.Array);
            }
            return null;
        }

        /// <summary>
        /// A missing optional key gives null; a missing required key throws with Identifier in the
        /// message.
        /// </summary>
        protected JSONObject GetObject(JSONObject jsonObject, string objectKey, bool isOptional = true)
        {
            if (jsonObject.ContainsKey(objectKey))
            {
                return jsonObject.GetObject(objectKey);
            }
            else
            {
                if (!isOptional)
                {
                    throw new Exception("JSONObject for " + Identifier + " does not contain object key " + objectKey + ", which is not optional.");
                }
            }

            return null;
        }

        /// <summary>
        /// Builds the list eagerly, parsing each string with GetEnum. A missing key and an empty
        /// array both give null rather than an empty sequence: for example, "rangeLandTypes": []
        /// leaves PowerDefinition.RangeLandTypes null.
        /// </summary>
        protected IEnumerable<T> GetArrayEnum<T>(JSONObject jsonObject, string key, bool isOptional = true)
        {
            List<T> result = new List<T>();
            IEnumerable<string> arrayStr = GetArrayStr(jsonObject, key, isOptional);
            if (arrayStr != null)
            {
                foreach (string enumString in arrayStr)
                {
                    T value = GetEnum<T>(enumString);
                    result.Add(value);
                }
            }

            if (result.Any())
            {
                return result;
            }
            return null;
        }

        /// <summary>
        /// A present key is parsed even when isOptional is true; valueIfNull applies only when the
        /// key is absent. Callers passing isOptional false cast the result straight to T, which
        /// works because a missing key has already thrown.
        /// </summary>
        protected T? GetEnum<T>(JSONObject jsonObject, string key, bool isOptional, T? valueIfNull = null) where T : struct
        {
            if (jsonObject == null)
            {
                throw new Exception(Identifier + "'s provided JSONObject was null! Could not get enum: " + key);
            }
            if (jsonObject.ContainsKey(key))
            {
                string enumString = GetString(jsonObject, key, isOptional);
                T value = GetEnum<T>(enumString);
                return value;
            }
            else if (isOptional == false)
            {
                throw new Exception("JSONObject for " + Identifier + " does not contain key " + key + ", which is not optional.");
            }

            return valueIfNull;
        }

        /// <summary>
        /// Enum.Parse matches names case-sensitively and throws ArgumentException for a name not
        /// defined in T, so a misspelt value in the JSON stops loading at that point.
        /// </summary>
        protected T GetEnum<T>(string enumValue)
        {
            var enumObj = Enum.Parse(typeof(T), enumValue);

            if (enumObj != null)
            {
                T value = (T)enumObj;
                return value;
            }
            else
            {
                throw new Exception(string.Format("{0}: Provided value of {1}, which could not be converted to a {2}.", Identifier, enumValue, typeof(T)));
            }
        }

        /// <summary>
        /// Each identifier is resolved through DefinitionCache, so repeated identifiers share one
        /// cached instance and the resource is read only on the first request per type and
        /// identifier. Results that come back null are logged and left out.
        /// </summary>
        protected IEnumerable<T> GetArrayDefinitionByIdentifier<T>(JSONObject jsonObject, string key) where T : BaseDefinition, new()
        {
            IEnumerable<string> arrayStr = GetArrayStr(jsonObject, key);
            List<T> arrayDef = new List<T>();
            foreach (string identifier in arrayStr)
            {
                T definition = DefinitionCache.FindDefinitionByIdentifier<T>(identifier);
                if (definition != null)
                {
                    arrayDef.Add(definition);
                }
                else
                {
                    Log.Error(string.Format("Could not find a {0} with identifier: {1}", typeof(T), identifier));
                }
            }
            return arrayDef;
        }

        /// <summary>
        /// Builds every nested definition at once into a list, unlike GetArrayDefinition, whose
        /// result is built lazily on each enumeration.
        /// </summary>
        protected IEnumerable<T> CreateArrayDefinition<T>(JSONObject jsonObject, string baseObjectName) where T : BaseDefinition, new()
        {
            IEnumerable<JSONObject> arrayObj = GetArrayObj(jsonObject, baseObjectName);
            List<T> arrayDef = new List<T>();
            foreach (JSONObject objectDef in arrayObj)
            {
                T definition = CreateDefinition<T>(objectDef);
                arrayDef.Add(definition);
            }
            return arrayDef;
        }

        /// <summary>
        /// The identifier is read as optional, so a nested object without one gets a null
        /// Identifier before its LoadJSON runs; some overrides replace it there.
        /// </summary>
        public T CreateDefinition<T>(JSONObject jsonObject) where T : BaseDefinition, new()
        {
            T defition = new T();
            defition.SetIdentifier(GetString(jsonObject, "identifier"));
            defition.LoadJSON(jsonObject);
            return defition;
        }

        /// <summary>
        /// The identifier comes from the outer jsonObject, while the fields come from the object
        /// under key. GetDefinition differs: it passes the nested object to CreateDefinition and so
        /// takes the identifier from there.
        /// </summary>
        public T CreateDefinition<T>(JSONObject jsonObject, string key, bool isOptional) where T : BaseDefinition, new()
        {
            var objDef = GetObject(jsonObject, key, isOptional);
            if (objDef != null)
            {
                T defition = new T();
                defition.SetIdentifier(GetString(jsonObject, "identifier"));
                defition.LoadJSON(objDef);
                return defition;
            }
            if (!isOptional)
            {
                Log.Error(string.Format("Could not find parse {0} with key \"{1}\", which is not optional.", typeof(T), key));
            }
            return null;
        }

        /// <summary>
        /// The error log is reached only when a required key exists but GetObject returns no object
        /// for it, since a missing required key already throws inside GetObject.
        /// </summary>
        public T GetDefinition<T>(JSONObject jsonObject, string key, bool isOptional) where T : BaseDefinition, new()
        {
            var objDef = GetObject(jsonObject, key, isOptional);
            if (objDef == null && !isOptional)
            {
                Log.Error(string.Format("Could not find a {0} with identifier: {1}", typeof(T), key));
            }
            if (objDef != null)
            {
                var def = CreateDefinition<T>(objDef);
                return def;
            }
            return null;
        }

        /// <summary>
        /// The result is a deferred Select: every enumeration calls CreateDefinition again and
        /// yields new instances. Copy it to a list when the same objects are needed more than once.
        /// </summary>
        public IEnumerable<T> GetArrayDefinition<T>(JSONObject jsonObject, string arrayKey, bool isOptional) where T : BaseDefinition, new()
        {
            var arrayObjs = GetArray(jsonObject, arrayKey, isOptional);
            if (arrayObjs != null)
            {
                return arrayObjs.Select(a => CreateDefinition<T>(a.Obj));
            }
            return null;
        }
    }
}
