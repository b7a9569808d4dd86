/*
 * Memoizes definitions looked up by identifier, keeping one dictionary per definition type, so
 * later requests for the same type and identifier return the stored object instead of reloading
 * the embedded resource. The store is static and lasts for the whole process. AddDefinition lets
 * callers place an already built definition in it, replacing any entry with the same identifier.
 */
using System;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Model.Definitions
{
    public class DefinitionCache
    {
        /// <summary>
        /// Keyed by the generic type argument, so a definition stored under one T is not found when
        /// requested under another.
        /// </summary>
        private static Dictionary<Type, Dictionary<string, BaseDefinition>> _cache = new Dictionary<Type, Dictionary<string, BaseDefinition>>();

        public static T FindDefinitionByIdentifier<T>(string identifier) where T : BaseDefinition, new()
        {
            // A null identifier is logged and gives null without touching the dictionary, whose
            // lookups throw on a null key.
            if (identifier != null)
            {
                var subcache = GetSubcache<T>();
                if (subcache != null && subcache.ContainsKey(identifier))
                {
                    return subcache[identifier] as T;
                }

                T result = BaseDefinition.FindDefinitionByIdentifier<T>(identifier);
                if (result != null)
                {
                    subcache.Add(identifier, result);
                }
                return result;
            }
            Log.Error("DefinitionCache.FindDefinitionByIdentifier() was called with a null identifier!");
            return null;
        }

        /// <summary>
        /// Creates the inner dictionary on first request, so the returned subcache is never null.
        /// </summary>
        public static Dictionary<string, BaseDefinition> GetSubcache<T>() where T : BaseDefinition
        {
            if (!_cache.ContainsKey(typeof(T)))
            {
                _cache.Add(typeof(T), new Dictionary<string, BaseDefinition>());
            }
            return _cache[typeof(T)];
        }

        /// <summary>
        /// The indexer overwrites any existing entry with the same identifier. The subcache is
        /// chosen by the static type T, not by the object's runtime type.
        /// </summary>
        public static void AddDefinition<T>(T definition) where T : BaseDefinition
        {
            var subcache = GetSubcache<T>();
            var identifier = definition.Identifier;
            subcache[identifier] = definition;
        }
    }
}
