/*
 * Hosts the all-time statistics screen. It configures the panel with no game and with both local
 * and global columns, and lets the navigation bar's right button cycle the global history window.
 * The chosen window is stored as an index into the parallel HistoryValues and HistoryLabels arrays
 * under the "StatisticsHistoryAmountIndex" preference, and the button is disabled while the panel
 * is loading. Debug methods clear stored stats, achievements and achievement progress.
 */
using System;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.Engine.Model;
using Handelabra.SpiritIsland.Engine.Model.Definitions;
using Handelabra.SpiritIsland.Engine;

using Steamworks;
using TMPro;

using UnityEngine.Audio;
using UnityEngine.Assertions;


namespace Handelabra.SpiritIsland.View
{
    public class StatisticsViewController : ViewController
    {
        public StatisticsPanel StatisticsPanel;

        /// <summary>
        /// These arrays are parallel: HistoryValues[i] is the globalHistory passed to the panel,
        /// and HistoryLabels[i] is the button text for it, so both need the same length.
        /// </summary>
        public int[] HistoryValues;
        public string[] HistoryLabels;

        void Start()
        {
            StatisticsPanel.gameObject.SetActive(true);

            // The stored index must be within both arrays.
            var index = PlayerPrefsX.GetInt("StatisticsHistoryAmountIndex");

            UpdateTable(HistoryValues[index]);
            UpdateRightButton();
        }

        void Update()
        {
            // Blocks cycling the history window while the panel is still loading.
            NavigationBar.RightButton.interactable = !StatisticsPanel.IsLoading;
        }

        public void ToggleGlobalHistory()
        {
            var index = PlayerPrefsX.GetInt("StatisticsHistoryAmountIndex");

            index++;

            // Wraps around; for example, with three values, index 2 goes to 3 and then back to 0.
            if(index >= HistoryValues.Length)
                index = 0;

            PlayerPrefsX.SetInt("StatisticsHistoryAmountIndex", index);

            UpdateRightButton();
            UpdateTable(HistoryValues[index]);
        }

        public void UpdateRightButton()
        {
            var index = PlayerPrefsX.GetInt("StatisticsHistoryAmountIndex");

            var label = HistoryLabels[index];

            // The button appears only on Steam, the only platform where the panel shows global
            // values.
            NavigationBar.SetRightButtonVisible(UnityEngine.Social.Active is SteamSocial, label);
        }

        public void UpdateTable(int globalHistoryAmount)
        {
            // Passing true for the global column is harmless off Steam, where the panel drops it.
            StatisticsPanel.Configure(null, true, true, globalHistoryAmount);
        }

        public void DebugResetStats()
        {
            Debug.Log("DebugResetStats");
            
            foreach(var stat in SISocialHelper.StatTitles.Keys)
            {
                SocialHelper.DebugClearStat(stat);
            }

            foreach(var id in Constants.AvailableSpiritIdentifiers.Concat(Constants.AvailableAdversaryIdentifiers).Concat(Constants.AvailableScenarioIdentifiers))
            {
                SocialHelper.DebugClearStat("Wins_" + id);
                SocialHelper.DebugClearStat("Losses_" + id);
            }

            foreach(ElementType element in Enum.GetValues(typeof(ElementType)))
            {
                SocialHelper.DebugClearStat(element + "ElementGained");
            }

            PlayerPrefsX.Save();

            // Passing false resets stats on Steam without also resetting achievements.
            Steamworks.SteamUserStats.ResetAllStats(false);
        }

        public void DebugResetAchievements()
        {
            Debug.Log("DebugResetAchievements");
            
            SocialHelper.DebugClearAllAchievements();

            SocialHelper.DebugClearAchievementHashsetProgress("DisableProgression");
            SocialHelper.DebugClearAchievementHashsetProgress("ReachAllThresholds");
            SocialHelper.DebugClearAchievementHashsetProgress("UseAllPowers");
            SocialHelper.DebugClearAchievementHashsetProgress("WinCoreAdversaries");
            SocialHelper.DebugClearAchievementHashsetProgress("WinCoreAdversariesMax");
            SocialHelper.DebugClearAchievementHashsetProgress("WinCoreScenarios");
            SocialHelper.DebugClearAchievementHashsetProgress("WinCoreSpirits");
            SocialHelper.DebugClearAchievementHashsetProgress("MainMenuNoText");

            PlayerPrefsX.Save();
        }

    }

}
