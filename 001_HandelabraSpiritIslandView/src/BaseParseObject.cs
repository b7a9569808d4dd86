/*
 * Typed read helpers for Parse objects that fall back to a default value, or to an empty list,
 * when a key is absent or can't be read.
 */
using Parse;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.View
{
    public class BaseParseObject : ParseObject
    {
        protected IEnumerable<string> GetStringList(string key)
        {
            IEnumerable<string> list = null;
            List<object> rawList;
            if (TryGetValue(key, out rawList))
            {
                list = rawList.Select(o => o.ToString());
            }
            else
            {
                list = new List<string>();
            }
            return list;
        }

        protected T GetValue<T>(string key, T defaultValue = default(T))
        {
            T value = defaultValue;
            if (!TryGetValue(key, out value))
            {
                // An out parameter is always assigned, so a failed lookup has overwritten the
                // default by now and it has to be restored here.
                value = defaultValue;
            }
            return value;
        }
    }
}
