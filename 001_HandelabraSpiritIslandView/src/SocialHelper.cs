using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Handelabra
{
    /// <summary>
    /// Achievements and stats. Stats, achievement progress and awarded achievements are kept
    /// locally in prefs; achievements are also reported to Steam when the player is signed in there,
    /// and stats go to Steam too, where the global totals come from.
    /// Games derive their own helper with their achievement and stat ids.
    /// </summary>
    public class SocialHelper
    {
        private const string StatKeyPrefix = "Stat_";
        private const string ProgressKeyPrefix = "AchievementProgress_";
        private const string AwardedAchievementsKey = "AwardedAchievements";
        private const char ListSeparator = '\n';

        private static SocialHelper _instance;

        protected static bool _initialized;

        public static void SetInstanceIfNull(SocialHelper helper)
        {
            if (_instance == null)
            {
                _instance = helper;
            }
        }

        /// <summary>
        /// Uses Steam as the social platform when it is running.
        /// </summary>
        public static void InitializeStuff()
        {
            if (SteamManager.Initialized)
            {
                Social.Active = SteamSocial.Instance;
            }
            _initialized = true;
        }

        public static bool IsAuthenticated()
        {
            return Social.localUser.authenticated;
        }

        public static void AuthenticateIfNecessary(Action<bool, string> callback)
        {
            if (IsAuthenticated())
            {
                callback(true, null);
            }
            else
            {
                Social.localUser.Authenticate(callback);
            }
        }

        public static void AwardAchievement(string achievementID)
        {
            List<string> awarded = GetList(AwardedAchievementsKey);
            if (!awarded.Contains(achievementID))
            {
                awarded.Add(achievementID);
                SetList(AwardedAchievementsKey, awarded);
                PlayerPrefsX.Save();
            }

            if (IsAuthenticated() && Social.Active is SteamSocial)
            {
                SteamSocial.Instance.ReportProgress(achievementID, 100.0, success => Debug.Log("AwardAchievement " + achievementID + ": " + success));
            }
        }

        /// <summary>
        /// Adds the value to the achievement's set of items done. Every reportInterval items the
        /// progress is reported to the platform, and with total items the achievement is awarded.
        /// </summary>
        public static void ReportHashsetProgress(string achievementID, string value, int total, int reportInterval)
        {
            HashSet<string> progress = GetProgressHashset(achievementID);
            if (!progress.Add(value))
            {
                return;
            }

            SetList(ProgressKeyPrefix + achievementID, progress.ToList());
            PlayerPrefsX.Save();

            if (progress.Count >= total)
            {
                AwardAchievement(achievementID);
            }
            else if (reportInterval > 0 && progress.Count % reportInterval == 0 && IsAuthenticated() && Social.Active is SteamSocial)
            {
                double percent = 100.0 * progress.Count / total;
                SteamSocial.Instance.ReportProgress(achievementID, percent, success => Debug.Log("ReportProgress " + achievementID + ": " + success));
            }
        }

        public static HashSet<string> GetProgressHashset(string achievementID)
        {
            return new HashSet<string>(GetList(ProgressKeyPrefix + achievementID));
        }

        /// <summary>
        /// Adds to the local stat, and under Steam to the Steam stat; SaveStats stores both.
        /// </summary>
        public static void IncrementStat(string statID, int amount)
        {
            int value = (GetStat(statID) ?? 0) + amount;
            PlayerPrefsX.SetInt(StatKeyPrefix + statID, value);

            if (Social.Active is SteamSocial)
            {
                SteamSocial.Instance.IncrementStat(statID, amount);
            }
        }

        /// <summary>
        /// The local stat, or null when it was never recorded.
        /// </summary>
        public static int? GetStat(string statID)
        {
            string key = StatKeyPrefix + statID;
            if (!PlayerPrefsX.HasKey(key))
            {
                return null;
            }
            return PlayerPrefsX.GetInt(key);
        }

        /// <summary>
        /// The all-time total of every player, or null when it has not been loaded.
        /// </summary>
        public static long? GetGlobalStat(string statID)
        {
            if (Social.Active is SteamSocial)
            {
                return SteamSocial.Instance.GetGlobalStat(statID);
            }
            return null;
        }

        /// <summary>
        /// Daily totals of every player, most recent day first, or null when not loaded.
        /// </summary>
        public static long[] GetGlobalStatHistory(string statID)
        {
            if (Social.Active is SteamSocial)
            {
                return SteamSocial.Instance.GetGlobalStatHistory(statID);
            }
            return null;
        }

        public static void SaveStats()
        {
            PlayerPrefsX.Save();

            if (Social.Active is SteamSocial)
            {
                SteamSocial.Instance.StoreStats();
            }
        }

        public static void DebugClearStat(string statID)
        {
            PlayerPrefsX.DeleteKey(StatKeyPrefix + statID);
        }

        public static void DebugClearAchievementHashsetProgress(string achievementID)
        {
            PlayerPrefsX.DeleteKey(ProgressKeyPrefix + achievementID);
        }

        /// <summary>
        /// Forgets the locally awarded achievements.
        /// </summary>
        public static void DebugClearAllAchievements()
        {
            PlayerPrefsX.DeleteKey(AwardedAchievementsKey);
        }

        private static List<string> GetList(string key)
        {
            string stored = PlayerPrefsX.GetString(key);
            if (string.IsNullOrEmpty(stored))
            {
                return new List<string>();
            }
            return stored.Split(ListSeparator).ToList();
        }

        private static void SetList(string key, List<string> values)
        {
            PlayerPrefsX.SetString(key, string.Join(ListSeparator.ToString(), values));
        }
    }
}
