/*
 * Drives the options screen: board style, land numbers, the Quick Play experience level,
 * fullscreen and screen resolution. Choices are saved through PlayerPrefsX. When the active scene
 * is "GameView", the running GameViewController that FindGVC locates is updated at once.
 * Resolution stepping builds a deduplicated list of sizes at least 1024 wide, finds the current
 * size in it, moves one step with wraparound, then saves and applies the new size. Update runs
 * every frame to refresh the resolution label and mirror Screen.fullScreen into its toggle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Handelabra.SpiritIsland.View
{
    public class OptionsViewController : ViewController
    {
        public Toggle EnableHintsToggle;

        public Toggle FullScreenToggle;
        public TextMeshProUGUI ResolutionLabel;

        public TextMeshProUGUI ExperienceLevelButtonLabel;
        public TextMeshProUGUI ExperienceLevelDescriptionLabel;

        public Toggle[] BoardStyleToggles;
        public Toggle ShowLandNumbersToggle;

        /// <summary>
        /// Set only around the assignment in Update, so FullScreenToggled can tell that change
        /// apart from a player's click.
        /// </summary>
        private bool _changingToggleFromUpdate;

        private void Start()
        {
            var currentResolution = GetCurrentResolution();
            var availableResolutions = AvailableResolutions();

            Debug.Log("Current resolution: " + currentResolution);
            Debug.Log("Available resolutions: " + availableResolutions.ToRecursiveString(", "));

            UpdateExperienceLevelDisplay();

            var gvc = FindGVC();

            // "Use3DBoard" holds the index of the selected toggle and defaults to 1;
            // BoardStyleClicked writes the same index and also casts it to BoardStyle.
            var boardStyle = PlayerPrefsX.GetInt("Use3DBoard", 1);
            for(var i = 0; i < BoardStyleToggles.Length; ++i)
            {
                var toggle = BoardStyleToggles[i];
                // Set without notify, so restoring the saved selection raises no change event.
                toggle.SetIsOnWithoutNotify(i == boardStyle);
                
                if (gvc != null && gvc.IsTutorialEnabled)
                {
                    // we do not allow changing board styles during the tutorial
                    // since the tutorial text / arrows are dependent upon
                    // elements in the 3D board
                    toggle.interactable = false;
                }
            }
        }

        private void Update()
        {
            var currentResolution = GetCurrentResolution();
            // Shows the saved size when one exists, which is not necessarily the actual screen
            // size, e.g. "1920*1080".
            ResolutionLabel.text = $"{currentResolution.width}*{currentResolution.height}";

            // when the fullscreen toggle is changed to ON, Unity sets
            // Screen.fullScreen = true, but at some indeterminate later time,
            // and sometimes with a brief pause in the game, Unity will
            // set Screen.fullScreen = false, warp to a new aspect ratio,
            // then return to fullscreen at the new aspect ratio.

            _changingToggleFromUpdate = true;
            // Assigning isOn raises the toggle's change event when the value differs. The flag
            // makes FullScreenToggled skip that event, so the late switches described above are
            // not written back to Screen.fullScreen.
            FullScreenToggle.isOn = Screen.fullScreen;
            _changingToggleFromUpdate = false;
        }

        public void BoardStyleClicked(int index)
        {
            var toggle = BoardStyleToggles[index];
            // A click that turns a toggle off is ignored, so only the newly selected style is
            // saved and applied.
            if (toggle.isOn)
            {
                EffectsHelper.PlayEffect("Click-Light");
                Debug.Log($"BoardStyleClicked: {toggle.name} - {toggle.isOn}");

                PlayerPrefsX.SetInt("Use3DBoard", index);
                PlayerPrefsX.Save();

                GameViewController gvc = FindGVC();
                if (gvc != null)
                {
                    var style = (BoardStyle)index;
                    gvc.UpdateBoardStyle(style);
                }
            }
        }

        private void UpdateExperienceLevelDisplay()
        {
            var level = GameConstants.GetPlayerExperienceLevel();
            ExperienceLevelButtonLabel.text = level.ToString();

            // All three tables are indexed by the level's integer value, so each one needs an
            // entry for every level.
            var maxSpirits = GameConstants.MaxSpiritsByExperienceLevel[(int)level];
            var minDifficulty = GameConstants.MinDifficultyByExperienceLevel[(int)level];
            var maxDifficulty = GameConstants.MaxDifficultyByExperienceLevel[(int)level];

            var description = "";
            // Any level outside these three cases leaves the description empty.
            switch (level)
            {
                case PlayerExperienceLevel.Beginner:
                    description = $"<b>Quick Play</b> chooses 1-{maxSpirits} low complexity Spirits, no Blight card, no Adversary, and no Scenario. Power progression is enabled.";
                    break;
                case PlayerExperienceLevel.Intermediate:
                    description = $"<b>Quick Play</b> chooses 1-{maxSpirits} low/medium complexity Spirits and a difficulty rating between {minDifficulty} and {maxDifficulty} (inclusive).";
                    break;
                case PlayerExperienceLevel.Expert:
                    description = $"<b>Quick Play</b> chooses 1-{maxSpirits} Spirits and a difficulty rating between {minDifficulty} and {maxDifficulty} (inclusive).";
                    break;
            }

            ExperienceLevelDescriptionLabel.text = description;
        }

        public void ExperienceLevelClicked()
        {
            var level = GameConstants.GetPlayerExperienceLevel();
            // Cycles Beginner, Intermediate, Expert and back to Beginner; level++ steps to the
            // next enum value.
            if (level == PlayerExperienceLevel.Expert)
            {
                level = PlayerExperienceLevel.Beginner;
            }
            else
            {
                level++;
            }

            GameConstants.SetPlayerExperienceLevel(level);

            UpdateExperienceLevelDisplay();

            SIAnalyticsHelper.LogExperienceLevelEvent("Options Toggle Experience Level", level);
        }

        public void ShowLandNumbersToggled()
        {
            var gvc = FindGVC();
            if (gvc != null)
            {
                gvc.IslandView.ShowLandNumbers(ShowLandNumbersToggle.isOn);
            }
        }

        public void EnableHintsToggled()
        {
        }

        public void ResetHintsClicked()
        {
        }

        /// <summary>
        /// Returns null outside the "GameView" scene, or when no root object there is named
        /// "GameViewController", so callers check the result before using it.
        /// </summary>
        private GameViewController FindGVC()
        {
            var scene = SceneManager.GetActiveScene();
            if (scene.name == "GameView")
            {
                var gvcGameObject = scene.GetRootGameObjects()
                    .FirstOrDefault(g => g.name == "GameViewController");

                if (gvcGameObject != null)
                {
                    return gvcGameObject.GetComponent<GameViewController>();
                }
            }
            return null;
        }

        // get a list of supported screen resolutions that are at least 1024px wide
        // since the UI is coded for a minimum of 1024x768.
        private IEnumerable<Resolution> AvailableResolutions()
        {
            // Sizes stay in the order of Screen.resolutions. The first entry for each width and
            // height wins, which drops repeats that differ only in refresh rate.
            var list = new List<Resolution>();

            foreach (Resolution res in Screen.resolutions)
            {
                if (res.width >= 1024 && !list.Any(r => r.width == res.width && r.height == res.height))
                {
                    list.Add(res);
                }
            }

            return list;
        }

        private int? IndexOfCurrentResolution(IEnumerable<Resolution> availableResolutions)
        {
            int? index = null;

            // The comparison uses GetCurrentResolution, so a saved size that is not in the list,
            // such as one narrower than 1024, gives null.
            var current = GetCurrentResolution();
            for (int i = 0; i < availableResolutions.Count(); ++i)
            {
                var res = availableResolutions.ElementAt(i);
                if (res.width == current.width && res.height == current.height) { 
                    index = i;
                    break;
                }
            }

            return index;
        }

        private void SaveResolution(Resolution res)
        {
            Debug.Log($"Saving resolution {res.width} x {res.height}");
            PlayerPrefsX.SetInt("ScreenResolutionWidth", res.width);
            PlayerPrefsX.SetInt("ScreenResolutionHeight", res.height);
            PlayerPrefsX.Save();

            // Only the size changes; the current fullscreen state is kept.
            Screen.SetResolution(res.width, res.height, Screen.fullScreen);
        }

        private Resolution GetCurrentResolution()
        {
            // A saved width and height take precedence over the live Screen size, and both keys
            // must exist for them to be used.
            var res = new Resolution();

            if (PlayerPrefsX.HasKey("ScreenResolutionWidth") && PlayerPrefsX.HasKey("ScreenResolutionHeight")) {
                res.width = PlayerPrefsX.GetInt("ScreenResolutionWidth");
                res.height = PlayerPrefsX.GetInt("ScreenResolutionHeight");
            }
            else
            {
                res.width = Screen.width;
                res.height = Screen.height;
            }

            return res;
        }

        public void PreviousResolutionClicked()
        {
            var available = AvailableResolutions();

            var index = IndexOfCurrentResolution(available);

            Debug.LogFormat("Previous clicked: index = {0}", index);

            Resolution selected;
            if (index.HasValue)
            {
                // Example: with four sizes and the current one at index 0, nextIndex is -1 and
                // wraps to 3.
                int nextIndex = index.Value - 1;
                if(nextIndex < 0)
                {
                    Debug.Log("Wrapping around to last available resolution");
                    nextIndex = available.Count() - 1;
                }

                selected = available.ElementAt(nextIndex);
            }
            else
            {
                // When the current size is not in the list, Previous jumps to the first entry,
                // while Next jumps to the last.
                selected = available.First();
            }

            Debug.Log("Changing to previous resolution: " + selected);

            SaveResolution(selected);
        }

        public void NextResolutionClicked()
        {
            var available = AvailableResolutions();

            var index = IndexOfCurrentResolution(available);

            Debug.LogFormat("Next clicked: index = {0}", index);

            Resolution selected;
            if (index.HasValue)
            {
                int nextIndex = index.Value + 1;
                // Example: with four sizes and the current one at index 3, nextIndex is 4 and
                // wraps to 0.
                if (nextIndex >= available.Count())
                {
                    Debug.Log("Wrapping around to first available resolution");
                    nextIndex = 0;
                }

                selected = available.ElementAt(nextIndex);
            }
            else
            {
                selected = available.Last();
            }

            Debug.Log("Changing to next resolution: " + selected);

            SaveResolution(selected);
        }

        public void FullScreenToggled()
        { 
            if (!_changingToggleFromUpdate)
            {
                if (FullScreenToggle.isOn)
                {
                    // The click sound plays only when switching fullscreen on.
                    EffectsHelper.PlayEffect("Click-Light");
                }

                Screen.fullScreen = FullScreenToggle.isOn;
            }
        }
    }
}
