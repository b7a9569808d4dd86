/*
 * Builds analytics events for the game UI. Small events for power progression, experience level,
 * quick play and other game moments go through the inherited LogEvent. Game start and game over
 * use Unity Analytics' standard events, only when UnityEnabled is set, and log a warning on any
 * result other than Ok. Game-related events share one parameter map from GetGameParameters, which
 * describes spirits, boards, blight card, scenario, adversary and practice modes, so the same keys
 * appear on all of them.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine;

namespace Handelabra.SpiritIsland.View
{
    public class SIAnalyticsHelper : AnalyticsHelper
    {

        public static void LogPowerProgressionToggle(string spirit, bool isOn)
        {
            var parameters = new Dictionary<string, object>();
            parameters["spirit"] = spirit;
            parameters["on"] = isOn;
            LogEvent("Toggle Power Progression", parameters);
        }

        /// <summary>
        /// The level enum is sent by its name under the key "level".
        /// </summary>
        public static void LogExperienceLevelEvent(string name, PlayerExperienceLevel level)
        {
            var parameters = new Dictionary<string, object>();
            parameters["level"] = level.ToString();
            LogEvent(name, parameters);
        }

        public static void LogGameStart(Engine.Model.Game game, bool isContinued)
        {
            if (UnityEnabled)
            {
                UnityEngine.Debug.Log("Analytics LogGameStart: " + isContinued);
                UnityEngine.Analytics.AnalyticsResult result = UnityEngine.Analytics.AnalyticsEvent.GameStart(GetGameParameters(game, isContinued));
                if (result != UnityEngine.Analytics.AnalyticsResult.Ok)
                {
                    UnityEngine.Debug.LogWarningFormat("Unity Analytics error: {0}", result);
                }
            }
        }

        /// <summary>
        /// Adds the ending result by name to the shared game parameters; the continued flag keeps
        /// its default of false here.
        /// </summary>
        public static void LogGameOver(Engine.Model.Game game, EndingResult endingResult)
        {
            if (UnityEnabled)
            {
                UnityEngine.Debug.Log("Analytics LogGameOver");
                Dictionary<string, object> parameters = GetGameParameters(game);
                parameters["EndingResult"] = endingResult.ToString();
                // The first argument is null, so all detail travels in the parameter map.
                UnityEngine.Analytics.AnalyticsResult result = UnityEngine.Analytics.AnalyticsEvent.GameOver(null, parameters);
                if (result != UnityEngine.Analytics.AnalyticsResult.Ok)
                {
                    UnityEngine.Debug.LogWarningFormat("Unity Analytics error: {0}", result);
                }
            }

        }

        public static void LogOtherGameEvent(string name, Engine.Model.Game game, bool isContinued = false)
        {
            Dictionary<string, object> parameters = GetGameParameters(game, isContinued);

            LogEvent(name, parameters);
        }

        /// <summary>
        /// A null player count or minimum difficulty is left out of the map rather than sent empty.
        /// For example, count 3 with no difficulty sends players = "3" plus the current experience
        /// level.
        /// </summary>
        public static void LogQuickPlayEvent(string name, int? count, int? difficultyMin)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            if (count != null) {
                parameters["players"] = count.ToString();
            }
            if (difficultyMin != null)
            {
                parameters["difficultyMin"] = difficultyMin.ToString();
            }
            parameters["level"] = GameConstants.GetPlayerExperienceLevel().ToString();

            LogEvent(name, parameters);
        }

        /// <summary>
        /// Adds one key per spirit, indexed from 0 in game order. "Spirit" + i maps to the spirit
        /// identifier, then ":PP" when it uses power progression, then ":" and its starting board
        /// identifier; for example, spirit X on board B with progression gives Spirit0 = "X:PP:B".
        /// Spirits must hold at least NumberOfSpirits entries or ElementAt throws.
        /// </summary>
        private static Dictionary<string, object> GetGameParameters(Engine.Model.Game game, bool isContinued = false)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();

            for (int i = 0; i < game.NumberOfSpirits; i++)
            {
                Spirit spirit = game.Spirits.ElementAt(i);
                string powerProgression = spirit.SpiritUsesPowerProgression ? ":PP" : "";
                IslandBoard board = spirit.StartingIslandBoard;
                parameters["Spirit" + i] = spirit.Identifier + powerProgression + ":" + board.Identifier;
            }

            parameters["BlightCard"] = game.BlightCard.Identifier;
            if (game.Scenario != null)
            {
                parameters["Scenario"] = game.Scenario.Identifier;
            }

            // AdversaryLevel is sent only when an adversary is present and its level is set, and
            // it is sent as a string.
            if (game.Adversary != null)
            {
                parameters["Adversary"] = game.Adversary.Identifier;
                if (game.Adversary.Level != null)
                {
                    parameters["AdversaryLevel"] = game.Adversary.Level.ToString();
                }
            }
            // Active practice modes are joined with commas under ReducedDifficulty; the key is
            // absent when none are active.
            if (game.PracticeModeTypes.Any())
            {
                parameters["ReducedDifficulty"] = game.PracticeModeTypes.ToRecursiveString(",");
            }
            // IsContinued is stored as a bool, unlike the string values above.
            parameters["IsContinued"] = isContinued;

            return parameters;
        }
    }
}
