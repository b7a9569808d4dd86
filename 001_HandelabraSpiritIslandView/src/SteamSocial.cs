using System;
using System.Collections.Generic;
using System.Linq;
using Steamworks;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace Handelabra
{
    /// <summary>
    /// Unity's social platform over Steamworks: achievements and stats of the Steam user, and the
    /// global stat totals of all players. Steam delivers results through callbacks, which the
    /// running SteamManager pumps.
    /// </summary>
    public class SteamSocial : ISocialPlatform
    {
        private static SteamSocial _instance;

        public static SteamSocial Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SteamSocial();
                }
                return _instance;
            }
        }

        private SteamSocialLocalUser _localUser = new SteamSocialLocalUser();
        private CallResult<GlobalStatsReceived_t> _globalStatsReceived;
        private int _globalStatsDays;

        public ILocalUser localUser
        {
            get
            {
                return _localUser;
            }
        }

        /// <summary>
        /// Steam achievements are either locked or unlocked, so only full progress unlocks one.
        /// </summary>
        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            bool success = true;
            if (progress >= 100.0)
            {
                success = SteamUserStats.SetAchievement(achievementID) && SteamUserStats.StoreStats();
            }

            if (callback != null)
            {
                callback(success);
            }
        }

        /// <summary>
        /// The game keeps no Steam leaderboards, so no score is posted.
        /// </summary>
        public void ReportScore(long score, string board, Action<bool> callback)
        {
            Debug.LogWarning("SteamSocial.ReportScore: no leaderboard " + board);
            if (callback != null)
            {
                callback(false);
            }
        }

        public void ShowAchievementsUI()
        {
            SteamFriends.ActivateGameOverlay("Achievements");
        }

        public void IncrementStat(string statID, int amount)
        {
            int value;
            if (SteamUserStats.GetStat(statID, out value))
            {
                SteamUserStats.SetStat(statID, value + amount);
            }
        }

        public void StoreStats()
        {
            SteamUserStats.StoreStats();
        }

        /// <summary>
        /// Asks Steam for the global stat totals with the given number of days of history; the
        /// callback gets whether they arrived.
        /// </summary>
        public void LoadGlobalStats(int days, Action<bool> callback)
        {
            _globalStatsDays = days;
            _globalStatsReceived = CallResult<GlobalStatsReceived_t>.Create((result, ioFailure) =>
            {
                bool success = !ioFailure && result.m_eResult == EResult.k_EResultOK;
                if (callback != null)
                {
                    callback(success);
                }
            });
            _globalStatsReceived.Set(SteamUserStats.RequestGlobalStats(days));
        }

        /// <summary>
        /// The global total, or null when Steam has none loaded for the stat.
        /// </summary>
        public long? GetGlobalStat(string statID)
        {
            long value;
            if (SteamUserStats.GetGlobalStat(statID, out value))
            {
                return value;
            }
            return null;
        }

        /// <summary>
        /// The daily global totals loaded by LoadGlobalStats, most recent day first, or null.
        /// </summary>
        public long[] GetGlobalStatHistory(string statID)
        {
            if (_globalStatsDays <= 0)
            {
                return null;
            }

            long[] history = new long[_globalStatsDays];
            int count = SteamUserStats.GetGlobalStatHistory(statID, history, (uint)(history.Length * sizeof(long)));
            if (count <= 0)
            {
                return null;
            }
            return history.Take(count).ToArray();
        }
    }
}
