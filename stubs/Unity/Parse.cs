// Stand-in for the Parse SDK (namespace Parse). There is no server: ParseQuery.FindAsync answers from a
// local in-memory store (ParseStandIn) that a test fills through ParseStandIn.Add, or that the setting
// PARSE_STANDIN_STORE (path of a JSON file in Parse's REST format, {"ClassName": [ {...}, ... ]}) fills
// on first use. No network access; no records exist unless put there.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;

namespace Parse
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class ParseClassNameAttribute : Attribute
    {
        public ParseClassNameAttribute(string className)
        {
            ClassName = className;
        }

        public string ClassName { get; private set; }
    }

    public class ParseAggregateException : AggregateException
    {
    }

    public class ParseFile
    {
        public ParseFile(Uri url)
        {
            Url = url;
        }

        public Uri Url { get; private set; }
    }

    public class ParseObject
    {
        private readonly Dictionary<string, object> _data = new Dictionary<string, object>();

        /// <summary>For subclasses: the class name comes from their [ParseClassName].</summary>
        public ParseObject()
        {
            ClassName = GetType().GetCustomAttribute<ParseClassNameAttribute>()?.ClassName ?? GetType().Name;
        }

        public ParseObject(string className)
        {
            ClassName = className;
        }

        public string ClassName { get; private set; }
        public string ObjectId { get; set; }

        public object this[string key]
        {
            get { return _data[key]; }
            set { _data[key] = value; }
        }

        public bool ContainsKey(string key)
        {
            return _data.ContainsKey(key);
        }

        /// <summary>Converts numbers between types and lists to List&lt;object&gt;, as the SDK does.</summary>
        public bool TryGetValue<T>(string key, out T result)
        {
            result = default(T);
            if (!_data.TryGetValue(key, out var value))
            {
                return false;
            }
            if (value is T t)
            {
                result = t;
                return true;
            }
            if (value == null)
            {
                return !typeof(T).IsValueType || Nullable.GetUnderlyingType(typeof(T)) != null;
            }
            if (typeof(T) == typeof(List<object>) && value is IEnumerable list && !(value is string))
            {
                result = (T)(object)list.Cast<object>().ToList();
                return true;
            }
            Type target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
            {
                try
                {
                    result = (T)Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
                    return true;
                }
                catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException)
                {
                }
            }
            return false;
        }

        internal void CopyFrom(ParseObject other)
        {
            ObjectId = other.ObjectId;
            foreach (var pair in other._data)
            {
                _data[pair.Key] = pair.Value;
            }
        }
    }

    public class ParseQuery<T> where T : ParseObject
    {
        private readonly string _className;
        private readonly List<Func<ParseObject, bool>> _constraints;

        public ParseQuery(string className) : this(className, new List<Func<ParseObject, bool>>())
        {
        }

        private ParseQuery(string className, List<Func<ParseObject, bool>> constraints)
        {
            _className = className;
            _constraints = constraints;
        }

        /// <summary>Keeps objects whose value under key is a number greater than the given one.</summary>
        public ParseQuery<T> WhereGreaterThan(string key, object value)
        {
            double limit = Convert.ToDouble(value, CultureInfo.InvariantCulture);
            var constraints = new List<Func<ParseObject, bool>>(_constraints)
            {
                o => o.TryGetValue(key, out double d) && d > limit
            };
            return new ParseQuery<T>(_className, constraints);
        }

        public Task<IEnumerable<T>> FindAsync()
        {
            // Returns every match in store order with no cap, while a Parse server returns at most
            // 100 results unless a limit is set.
            var results = ParseStandIn.Snapshot()
                .Where(o => o.ClassName == _className && _constraints.All(c => c(o)))
                .Select(Materialize)
                .ToList();
            // The task is already complete when returned, so continuations run at once instead of
            // after a server round trip.
            return Task.FromResult<IEnumerable<T>>(results);
        }

        private static T Materialize(ParseObject stored)
        {
            // When the stored record already is a T, that same instance is returned, so a caller's
            // edits change the store. The SDK gives a fresh object for each query result.
            if (stored is T typed)
            {
                return typed;
            }
            var result = (T)Activator.CreateInstance(typeof(T), true);
            result.CopyFrom(stored);
            return result;
        }
    }

    public static class ParseTaskExtensions
    {
        /// <summary>Results are already on the caller's thread here.</summary>
        public static Task<T> OnMainThread<T>(this Task<T> task)
        {
            return task;
        }
    }

    /// <summary>
    /// Stand-in machinery (not an SDK API): the local store queries answer from.
    /// </summary>
    public static class ParseStandIn
    {
        private static readonly List<ParseObject> _store = new List<ParseObject>();
        private static bool _settingRead;

        /// <summary>Adds a record: class name, field values (numbers, strings, bools, DateTime, lists, ParseFile).</summary>
        public static ParseObject Add(string className, IDictionary<string, object> fields, string objectId = null)
        {
            var o = new ParseObject(className) { ObjectId = objectId ?? Guid.NewGuid().ToString("N").Substring(0, 10) };
            foreach (var pair in fields)
            {
                o[pair.Key] = pair.Value;
            }
            lock (_store)
            {
                _store.Add(o);
            }
            return o;
        }

        public static void Clear()
        {
            lock (_store)
            {
                _store.Clear();
                _settingRead = true;
            }
        }

        internal static List<ParseObject> Snapshot()
        {
            lock (_store)
            {
                if (!_settingRead)
                {
                    _settingRead = true;
                    string path = Environment.GetEnvironmentVariable("PARSE_STANDIN_STORE");
                    if (!string.IsNullOrEmpty(path) && File.Exists(path))
                    {
                        _store.AddRange(ReadFile(path));
                    }
                }
                return _store.ToList();
            }
        }

        private static IEnumerable<ParseObject> ReadFile(string path)
        {
            var list = new List<ParseObject>();
            using (var doc = JsonDocument.Parse(File.ReadAllText(path)))
            {
                foreach (var cls in doc.RootElement.EnumerateObject())
                {
                    foreach (var item in cls.Value.EnumerateArray())
                    {
                        var o = new ParseObject(cls.Name);
                        foreach (var field in item.EnumerateObject())
                        {
                            if (field.Name == "objectId")
                            {
                                o.ObjectId = field.Value.GetString();
                            }
                            else
                            {
                                o[field.Name] = FromJson(field.Value);
                            }
                        }
                        list.Add(o);
                    }
                }
            }
            return list;
        }

        private static object FromJson(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.String:
                    return e.GetString();
                case JsonValueKind.Number:
                    return e.TryGetInt64(out long l) ? (object)l : e.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                case JsonValueKind.Array:
                    return e.EnumerateArray().Select(FromJson).ToList();
                case JsonValueKind.Object:
                    string type = e.TryGetProperty("__type", out var t) ? t.GetString() : null;
                    if (type == "Date")
                    {
                        return DateTime.Parse(e.GetProperty("iso").GetString(), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
                    }
                    if (type == "File")
                    {
                        string url = e.TryGetProperty("url", out var u) ? u.GetString() : null;
                        return new ParseFile(url != null ? new Uri(url) : null);
                    }
                    return e.EnumerateObject().ToDictionary(p => p.Name, p => FromJson(p.Value));
                default:
                    return null;
            }
        }
    }
}
