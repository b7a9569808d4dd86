/*
 * Guides the user through quick play. Show either asks for a player count and then a difficulty
 * band or, for beginners, starts a game at once. _players carries the first choice into the second
 * step. Go configures a NewGameDataContainer that persists and then pushes the Loading view.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Handelabra.SpiritIsland.View
{
    public class QuickPlayMenu : MonoBehaviour
    {
        public RectTransform ButtonParent;
        public GameObject PlayersPanel;
        public GameObject DifficultyPanel;
        public Button[] DifficultyButtons;
        public HideOnClick HideOnClick;
        public TextMeshProUGUI DefaultPlayersLabel;
        public TextMeshProUGUI DefaultDifficultyLabel;

        private int _players;

        public void Show()
        {
            gameObject.SetActive(true);
            PlayersPanel.SetActive(false);
            DifficultyPanel.SetActive(false);

            // Log attempt to use quick play, as the user will otherwise interact only with the QuickPlayMenu.
            SIAnalyticsHelper.LogQuickPlayEvent("Quick Play Clicked", null, null);

            var playerExperienceLevel = GameConstants.GetPlayerExperienceLevel();
            // Levels above Beginner get the two-step picker; the labels show the allowed range, so
            // a maxSpirits of 4 gives "1-4", and equal min and max difficulty show a single
            // number.
            if (playerExperienceLevel > PlayerExperienceLevel.Beginner)
            {
                // Intermediate and Experienced players show Setup screen

                PlayersPanel.SetActive(true);

                // These tables are indexed by the level's integer value.
                var maxSpirits = GameConstants.MaxSpiritsByExperienceLevel[(int)playerExperienceLevel];
                var minDifficulty = GameConstants.MinDifficultyByExperienceLevel[(int)playerExperienceLevel];
                var maxDifficulty = GameConstants.MaxDifficultyByExperienceLevel[(int)playerExperienceLevel];

                DefaultPlayersLabel.text = $"1-{maxSpirits}";
                if (minDifficulty != maxDifficulty)
                {
                    DefaultDifficultyLabel.text = $"{minDifficulty}-{maxDifficulty}";
                }
                else
                {
                    DefaultDifficultyLabel.text = minDifficulty.ToString();
                }
            }
            else
            {
                // Beginner (where playerExperienceLevel == 0) don't show quickplaymenu

                // HideOnClick was getting user stuck on trying to quick play as beginner if they followed auto path.
                HideOnClick.enabled = false;
                HideOnClick.GetComponent<Button>().interactable = false;

                // All three arguments are -1 because the user made no choice.
                StartCoroutine(Go(-1, -1, -1));
            }
        }

        public void PlayersClicked(int number)
        {
            _players = number;

            PlayersPanel.SetActive(false);
            DifficultyPanel.SetActive(true);

            SIAnalyticsHelper.LogQuickPlayEvent("Quick Play Players Clicked", number, null);
        }

        public void DifficultyClicked(int min)
        {
            // Maps each button's lower bound to the upper bound of its band: 0 to 3, 4 to 5, 6 to
            // 7, 8 to 10, 11 to 13; any other value leaves max at -1.
            var max = -1;
            switch (min)
            {
                case 0:
                    max = 3;
                    break;
                case 4:
                    max = 5;
                    break;
                case 6:
                    max = 7;
                    break;
                case 8:
                    max = 10;
                    break;
                case 11:
                    max = 13;
                    break;
            }

            SIAnalyticsHelper.LogQuickPlayEvent("Quick Play Difficulty Clicked", _players, min);

            // Disabling every difficulty button and the hide control stops a second Go or closing
            // the menu while configuration runs.
            foreach (var button in DifficultyButtons)
            {
                button.interactable = false;
            }
            HideOnClick.enabled = false;
            HideOnClick.GetComponent<Button>().interactable = false;

            StartCoroutine(Go(_players, min, max));
        }

        private IEnumerator Go(int players, int min, int max)
        {
            // Created to outlive the scene change, just as the tutorial path does.
            var ndc = NewGameDataContainer.CreateInstance(true);
            // Waits for the configuration coroutine to finish before switching to Loading.
            yield return StartCoroutine(ndc.ConfigureForQuickPlay(players, min, max));

            MenuController.PushViewController("Loading");
        }

    }
}
