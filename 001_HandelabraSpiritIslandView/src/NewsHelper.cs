/*
 * Fetches news items with a Parse query, filters them against this build, platform, store and
 * date, and picks one at random by weight for display. UpdateNewsItems completes asynchronously:
 * LastUpdated is null while a query is pending and is set once it succeeds or fails, so callers
 * can poll it. ShouldUpdate throttles refreshes using a timestamp that only StoreUpdatedTime
 * writes. DisplayRelativeItem steps through the cached items, and the image helpers cache the
 * displayed item's picture as a file keyed by its URL. ReplaceURLTemplates fills URL placeholders,
 * including a per-install code kept in player prefs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Parse;
using UnityEngine;
using UnityEngine.Networking;

namespace Handelabra.SpiritIsland.View
{
    public static class NewsHelper
    {
        /// <summary>
        /// Minimum number of seconds between refreshes, as ShouldUpdate reads it.
        /// </summary>
        public static int RefreshInterval = 60;

        private static string UpdatedKey = "CachedNewsUpdated";
        private static string CodeKey = "NewsCodeKey";
        
        private static string ImageCachePrefix = "news-";
        
        private static string CodeTemplate = "{CODE}";
        private static string SourceTemplate = "{SOURCE}";

        /// <summary>
        /// Holds the deferred LINQ filter over the last query result. Each enumeration (Sum,
        /// foreach, Count, ElementAt) runs the filter again, including its date checks against the
        /// current time.
        /// </summary>
        private static IEnumerable<NewsItem> CachedNewsItems;

        public static DateTime? LastUpdated { get; private set; }
        
        public static NewsItem DisplayNewsItem { get; private set; }
        
        public static bool ShouldUpdate   
        {
            get
            {
                // If there is a cached listing, see if we should update them or not
                if (PlayerPrefsX.HasKey(UpdatedKey) && CachedNewsItems != null)
                {
                    // The stored value is DateTime.ToBinary written as a decimal string. Example:
                    // a stored time of 12:00:00 with RefreshInterval 60 gives false until 12:01:00
                    // and true after that. With no stored key or no cached items the result is
                    // true.
                    var updated = DateTime.FromBinary(Convert.ToInt64(PlayerPrefsX.GetString(UpdatedKey)));
                    Debug.Log("last updated was " + updated);
                    if (updated.AddSeconds(RefreshInterval) > DateTime.Now)
                    {
                        Debug.Log("too soon to update");
                        return false;
                    }
                }
                return true;
            }
        }

        public static void UpdateNewsItems()
        {
            // Cleared first so a caller polling LastUpdated sees the refresh as pending until the
            // continuation or a catch block sets it again.
            LastUpdated = null;
            try
            {
                var q  = new ParseQuery<NewsItem>("NewsItem")
                    .WhereGreaterThan("weight", 0);
                // Captured before the asynchronous call so the filter compares items against these
                // values.
                var build = CurrentBundleVersion.versionCode;
                var platform = BuildInfo.Platform;
                var store = BuildInfo.Store;
                // With this empty list, any item with a non-empty ownedExpansions list is dropped,
                // and missingExpansions never excludes an item.
                var expansions = new string[0];
                q.FindAsync()
                    .OnMainThread()
                    .ContinueWith(t =>
                    {
                        // Asynchronous failures arrive here. The catch blocks below only see
                        // exceptions thrown while the query is being started.
                        if (t.IsFaulted || t.IsCanceled)
                        {
                            Debug.LogError("PARSE: Exception querying for news items, Parse is probably not initialized.");
                            if (t.Exception != null)
                            {
                                Debug.LogException(t.Exception);
                            }
                            LastUpdated = DateTime.Now;
                            return;
                        }
                        CachedNewsItems = t.Result.Where(n =>
                        {
                            // Each field is tested only when the item has it, so a missing field
                            // never excludes an item, and every field that is present must pass.
                            // Dates are compared in UTC.
                            if (!n.ContainsKey("minBuild") || build >= n.MinBuild)
                            {
                                if (!n.ContainsKey("maxBuild") || build <= n.MaxBuild)
                                {
                                    if (!n.ContainsKey("platforms") || n.Platforms.Contains(platform))
                                    {
                                        if (!n.ContainsKey("stores") || n.Stores.Contains(store))
                                        {
                                            if (!n.ContainsKey("ownedExpansions") || n.OwnedExpansions.All(e=>expansions.Contains(e)))
                                            {
                                                if (!n.ContainsKey("missingExpansions") || !n.MissingExpansions.Any(e=>expansions.Contains(e)))
                                                {
                                                    if (!n.ContainsKey("startDate") || n.StartDate <= DateTime.UtcNow)
                                                    {
                                                        return !n.ContainsKey("endDate") || n.EndDate >= DateTime.UtcNow;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            return false;
                        });
                        // Weighted pick: the target is drawn from 1 to totalWeight inclusive,
                        // because Range's int maximum is exclusive, and is walked down the items.
                        // Example: weights 3, 1 and 2 give a total of 6. A target of 4 fails the
                        // first item (4 > 3), drops to 1, and matches the second item.
                        var totalWeight = CachedNewsItems.Sum(n => n.Weight);
                        var targetWeight = UnityEngine.Random.Range(1, totalWeight + 1);
                        foreach (var n in CachedNewsItems)
                        {
                            if (targetWeight <= n.Weight)
                            {
                                DisplayNewsItem = n;
                                break;
                            }
                            targetWeight -= n.Weight;
                        }

                        // Only when DisplayNewsItem is still null after the loop does it fall back
                        // to the last filtered item. If nothing passed the filter, that is null as
                        // well.
                        if (DisplayNewsItem == null)
                        {
                            Debug.LogWarning("Somehow didn't select a news item!");
                            DisplayNewsItem = CachedNewsItems.LastOrDefault();
                        }

                        LastUpdated = DateTime.Now;
                    });
            }
            catch (ParseAggregateException pae)
            {
                Debug.LogError("PARSE: Exception querying for news items, Parse is probably not initialized.");
                foreach (var ex in pae.InnerExceptions)
                {
                    Debug.LogException(ex);
                }
                LastUpdated = DateTime.Now;
            }
            catch (Exception e)
            {
                Debug.LogError("PARSE: Exception querying for news items, Parse is probably not initialized.");
                Debug.LogException(e);
                LastUpdated = DateTime.Now;
            }
        }

        public static void StoreUpdatedTime()
        {
            // Saves the current local time in the binary form ShouldUpdate parses and flushes
            // prefs immediately.
            var updatedString = Convert.ToString(DateTime.Now.ToBinary());
            PlayerPrefsX.SetString(UpdatedKey, updatedString);
            PlayerPrefsX.Save();
        }

        public static void DisplayRelativeItem(int offset)
        {
            if (DisplayNewsItem != null && CachedNewsItems != null)
            {
                // Locates the current item by ObjectId within the re-run filter rather than by
                // reference.
                var index = CachedNewsItems.Select(n => n.ObjectId).IndexOf(DisplayNewsItem.ObjectId);
                if (index != null)
                {
                    // Out-of-range results jump to the far end rather than wrapping modulo the
                    // count. From index 1 of 3, offset +5 gives 6, which becomes 0. Offset -1 from
                    // index 0 gives 2.
                    index += offset;
                    if (index >= CachedNewsItems.Count())
                    {
                        // Wrap to first index
                        index = 0;
                    }
                    else if (index < 0)
                    {
                        // Wrap into last index
                        index = CachedNewsItems.Count() - 1;
                    }
                    DisplayNewsItem = CachedNewsItems.ElementAt((int)index);
                }
            }
        }

        public static string CachedNewsImagePath
        {
            get
            {
                // DisplayNewsItem must be set before this is read. The file name is the prefix
                // plus the URL string's hash code, so items with the same URL share one cached
                // file.
                var url = DisplayNewsItem.ImageURL;
                if (url is var u && url != null)
                {
                    return Application.temporaryCachePath + "/" + ImageCachePrefix + u.GetHashCode();
                }
                return null;
            }
        }

        public static void SaveImage(string path, byte[] bytes)
        {
            // A null path, as CachedNewsImagePath returns for an item without an image URL, is
            // skipped. Write errors are logged, not thrown.
            if (path != null)
            {
                try
                {
                    System.IO.File.WriteAllBytes(path, bytes);
                }
                catch (Exception e)
                {
                    Debug.LogError("Error saving news image");
                    Debug.LogException(e);
                }
            }
        }

        public static Texture2D CachedNewsImageTexture
        {
            get
            {
                var path = CachedNewsImagePath;
                if (path != null && System.IO.File.Exists(path))
                {
                    try
                    {
                        var bytes = System.IO.File.ReadAllBytes(path);
                        // The 4x4 size is only a starting size, because LoadImage resizes the
                        // texture to the decoded image. The property returns null when there is no
                        // path, no file, or reading throws.
                        var t = new Texture2D(4, 4);
                        t.LoadImage(bytes);
                        return t;
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
                return null;
            }
        }

        public static string ReplaceURLTemplates(string url)
        {
            if (url != null)
            {
                // {SOURCE} always becomes Steam, since the second assignment overwrites the
                // Unknown default.
                if (url.Contains(SourceTemplate))
                {
                    var source = "Unknown";
                    source = "Steam";
                        
                    url = url.Replace(SourceTemplate, source);
                }
                if (url.Contains(CodeTemplate))
                {
                    // Reading PersistentCode here generates and stores the code on first use.
                    url = url.Replace(CodeTemplate, PersistentCode);
                }
            }
            return url;
        }

        public static string PersistentCode
        {
            get
            {
                // A missing or empty stored code triggers generation, so one code is created per
                // prefs store and reused afterwards.
                string code = PlayerPrefsX.GetString(CodeKey);
                if (String.IsNullOrEmpty(code))
                {
                    code = GenerateCode();
                    Debug.Log("Generated code " + code);
                    PlayerPrefsX.SetString(CodeKey, code);
                }
                return code;
            }    
        }

        private static string GenerateCode()
        {
            /* Generate a code of seven hex-encoded bytes: four random bytes (A, C, E, G) and three
             * derived from them (B, D, F). These are only meant to avoid collisions, not to be
             * cryptographically secure.
             */
            
            int X = 745;
            int Y = 106;
            int Z = 55;

            Debug.Log("now: " + (int)DateTime.Now.ToFileTimeUtc() + " tick: " + Environment.TickCount);
            
            // Reseeds Unity's global Random from the file time plus the tick count. This also
            // fixes the sequence that later Random calls anywhere in the game draw from, until
            // something reseeds it.
            UnityEngine.Random.InitState((int)DateTime.Now.ToFileTimeUtc() + Environment.TickCount);
            int A = UnityEngine.Random.Range(0, 256);
            int C = UnityEngine.Random.Range(0, 256);
            int E = UnityEngine.Random.Range(0, 256);
            int G = UnityEngine.Random.Range(0, 256);

            // Each derived value combines a pair of the random bytes with a fixed mask. Every
            // value is formatted as hex with at least two digits, and the whole string is
            // upper-cased.
            int B = ((A + G) % 256) ^ X;
            int D = ((C + G) % 256) ^ Y;
            int F = ((C*E) % 256) ^ Z;
            
            return ($"{A:x2}{B:x2}{C:x2}{D:x2}{E:x2}{F:x2}{G:x2}").ToUpper();
        }
    }
}
