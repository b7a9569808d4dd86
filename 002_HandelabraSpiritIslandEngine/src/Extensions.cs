using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Handelabra
{
    /// <summary>
    /// Extension methods that apply to any object.
    /// </summary>
    public static class GenericObjectExtensions
    {
        /// <summary>
        /// Wraps a single object in an enumerable of one item.
        /// </summary>
        public static IEnumerable<T> ToEnumerable<T>(this T item)
        {
            yield return item;
        }
    }

    /// <summary>
    /// Extension methods for sequences.
    /// </summary>
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Joins the items with commas, for example "a, b, c". With useAnd the last two are joined by "and" ("a, b and c"),
        /// with includeOr by "or". A null separator means ", "; a null toString uses each item's ToString().
        /// </summary>
        public static string ToCommaList<T>(this IEnumerable<T> items, bool useAnd = false, bool includeOr = false, string separator = null, Func<T, string> toString = null)
        {
            if (items == null)
            {
                return string.Empty;
            }

            if (separator == null)
            {
                separator = ", ";
            }

            List<string> strings = items.Select(i => toString != null ? toString(i) : i?.ToString()).ToList();
            if (strings.Count > 1 && (useAnd || includeOr))
            {
                string lastJoin = useAnd ? " and " : " or ";
                return string.Join(separator, strings.Take(strings.Count - 1)) + lastJoin + strings.Last();
            }
            return string.Join(separator, strings);
        }

        /// <summary>
        /// The position of the item in the sequence, or -1 when it is not there.
        /// </summary>
        public static int? IndexOf<T>(this IEnumerable<T> items, T item)
        {
            int index = 0;
            foreach (T current in items)
            {
                if (EqualityComparer<T>.Default.Equals(current, item))
                {
                    return index;
                }
                index++;
            }
            return -1;
        }

        /// <summary>
        /// True when every item of other is also in items.
        /// </summary>
        public static bool ContainsAll<T>(this IEnumerable<T> items, IEnumerable<T> other)
        {
            return other.All(o => items.Contains(o));
        }

        /// <summary>
        /// True when both sequences hold the same items the same number of times, in any order.
        /// </summary>
        public static bool AreSame<T>(this IEnumerable<T> items, IEnumerable<T> other)
        {
            if (items == null || other == null)
            {
                return items == null && other == null;
            }

            List<T> remaining = other.ToList();
            foreach (T item in items)
            {
                if (!remaining.Remove(item))
                {
                    return false;
                }
            }
            return remaining.Count == 0;
        }

        /// <summary>
        /// Joins the items' strings with the separator. Items that are themselves sequences (other than strings) are
        /// written the same way inside brackets.
        /// </summary>
        public static string ToRecursiveString<T>(this IEnumerable<T> items, string separator = ", ")
        {
            if (items == null)
            {
                return string.Empty;
            }

            StringBuilder result = new StringBuilder();
            bool first = true;
            foreach (T item in items)
            {
                if (!first)
                {
                    result.Append(separator);
                }
                first = false;

                if (item is IEnumerable enumerable && !(item is string))
                {
                    result.Append("[" + enumerable.Cast<object>().ToRecursiveString(separator) + "]");
                }
                else
                {
                    result.Append(item?.ToString());
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// Up to count different items of the sequence, chosen at random with the given generator.
        /// </summary>
        public static IEnumerable<T> TakeRandom<T>(this IEnumerable<T> items, int count, Random random)
        {
            List<T> remaining = items.ToList();
            List<T> result = new List<T>();
            while (result.Count < count && remaining.Count > 0)
            {
                int index = random.Next(remaining.Count);
                result.Add(remaining[index]);
                remaining.RemoveAt(index);
            }
            return result;
        }

        /// <summary>
        /// Shuffles the list in place with the given generator (Fisher-Yates).
        /// </summary>
        public static void Shuffle<T>(this IList<T> list, Random random)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = random.Next(i + 1);
                T temp = list[i];
                list[i] = list[j];
                list[j] = temp;
            }
        }
    }

    /// <summary>
    /// Extension methods for characters and strings.
    /// </summary>
    public static class StringExtensions
    {
        public static bool IsCapitalLetter(this char c)
        {
            return c >= 'A' && c <= 'Z';
        }

        /// <summary>
        /// The whole number in the string, or defaultValue when it is not one.
        /// </summary>
        public static int ToInt(this string s, int defaultValue = 0)
        {
            int result;
            if (int.TryParse(s, out result))
            {
                return result;
            }
            return defaultValue;
        }
    }

    /// <summary>
    /// Extension methods for numbers.
    /// </summary>
    public static class NumberExtensions
    {
        /// <summary>
        /// The singular word for exactly 1, otherwise the plural.
        /// </summary>
        public static string ToString_SingularOrPlural(this int number, string singular, string plural)
        {
            return number == 1 ? singular : plural;
        }

        public static bool HasValueGreaterThan(this int? number, int value)
        {
            return number.HasValue && number.Value > value;
        }

        public static bool HasValueLessThan(this int? number, int value)
        {
            return number.HasValue && number.Value < value;
        }
    }
}
