/*
 * Runs the main menu. On its first start in a process it plays the intro, where ships land at each
 * button and symbols fade in; on later starts it places finished ships at once. The shared
 * _animationFinished flag is set at the end of either path and lets Update slide the news panel in
 * once it has loaded. Button handlers push other view controllers. New-game style actions pass
 * through InterruptNewGameIfNecessary, which first shows either a one-time experience-level intro
 * or an abandon-continue warning. Start also authenticates the social platform.
 */
using System.Collections;
using System.Linq;
using DG.Tweening;
using Handelabra.SpiritIsland.View;
using TMPro;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
using Coffee.UIExtensions;
using Handelabra.SpiritIsland.Engine;

namespace Handelabra.SpiritIsland.View
{
    public class MainMenuViewController : ViewController
    {
        /// <summary>
        /// Static, so it survives the menu being destroyed and reloaded; the full intro plays only
        /// the first time this controller starts in a process.
        /// </summary>
        private static bool StartupAnimationHasBeenShown = false;

        public NewsPanel NewsPanel;
        public Vector3 NewsOffScreen;
        public MainMenuButton ContinueButton;
        public CardViewPrefabs CardViewPrefabs;
        public GameObject QuitConfirmPopup;
        public GameObject AbandonContinuePanel;
        public TextMeshProUGUI AbandonLabel;
        public GameObject BetaPanel;
        public GameObject BlockingPanel;
        public GameObject IntroPanel;
        public GameObject IntroLevelPanel;
        public GameObject IntroProceedPanel;
        public TextMeshProUGUI[] IntroInstructionsLabels;
        public TextMeshProUGUI IntroProceedLabel;
        public GameObject IntroProceedButtonContainer;
        public QuickPlayMenu QuickPlayMenu;

        public float InitialShipDelay;
        public float InitialSymbolDelay;
        public MainMenuButton[] Buttons;
        public RectTransform ShipParent;
        public MainMenuShip ShipPrefab;
        public Image LogoImage;
        public float LogoFadeDuration;
        public Animator IntroAnimator;
        public UIShiny[] BoardShinies;

        private void Awake()
        {
            // Set in Awake so the card view factory has its prefabs before Start runs on objects
            // in the same scene.
            CardViewFactory.CardViewPrefabs = CardViewPrefabs;
        }

        private void Start()
        {
            MenuController.RegisterForBackButton(this);
            MenuController.SetRootViewController();

            if (EndGameDataContainer.Instance != null)
            {
                // Game-data containers left from an earlier game are destroyed whenever the menu
                // starts.
                Destroy(EndGameDataContainer.Instance);
            }

            if (NewGameDataContainer.Instance != null)
            {
                Destroy(NewGameDataContainer.Instance);
            }

            MusicHelper.EnsureStemsPlaying(GameConstants.MusicStemsDefault, 0f);

            // The Continue button shows only when a saved game exists; both intro paths also skip
            // its ship when there is none.
            ContinueButton.gameObject.SetActive(GameSerializer.HasContinue());

            // Move the News panel offscreen above until we can finish loading it
            NewsPanel.transform.localPosition += NewsOffScreen;

            if (!StartupAnimationHasBeenShown)
            {
                // Show the intro animation

                var clear = new Color(1f, 1f, 1f, 0f);

                // The logo starts transparent and fades in at the end of AnimateButtonShips; every
                // symbol, chained ones included, starts hidden for AnimateSymbols.
                LogoImage.color = clear;

                foreach (var button in Buttons)
                {
                    button.ShowSymbol(false, false);
                    if (button.NextButton != null)
                    {
                        button.NextButton.ShowSymbol(false, false);
                    }
                }

                // The two coroutines run side by side: the ship one sets _animationFinished, the
                // symbol one hides BlockingPanel.
                StartCoroutine(AnimateButtonShips());
                StartCoroutine(AnimateSymbols());

                IntroAnimator.gameObject.SetActive(true);

                StartupAnimationHasBeenShown = true;
            }
            else
            {
                // Don't show the intro animation

                IntroAnimator.gameObject.SetActive(false);

                // Without the intro, the blocking panel that AnimateSymbols would later hide is
                // hidden now, and the board shine effects are turned off.
                BlockingPanel.SetActive(false);

                foreach (var shiny in BoardShinies)
                {
                    shiny.enabled = false;
                }

                foreach (var button in Buttons)
                {
                    if (button == ContinueButton && !GameSerializer.HasContinue())
                    {
                        continue;
                    }

                    // Each visible button gets a ship already at its coast with the flag planted,
                    // which also sets the button's FlagPlanted.
                    var ship = Object.Instantiate(ShipPrefab, ShipParent);
                    ship.Configure(button);
                    ship.ShowFlagImmediate();
                }

                _animationFinished = true;
            }

            // Authenticate platform before social features.
            SocialHelper.SetInstanceIfNull(new SISocialHelper());
            SocialHelper.InitializeStuff();
            // The callback runs with the authentication result; the achievement is awarded only
            // when authentication succeeds and the post-tutorial hints key exists.
            SocialHelper.AuthenticateIfNecessary((success, error) =>
            {
                if (success)
                {
                    Debug.Log("Social user is " + Social.localUser.userName);

                    if (PlayerPrefsX.HasKey("EnablePostTutorialHintsKey"))
                    {
                        SocialHelper.AwardAchievement("FinishTutorial");
                    }
                }
            });
        }

        /// <summary>
        /// Keeps the news panel off screen until the intro, or its instant version, has finished.
        /// </summary>
        private bool _animationFinished = false;

        private void Update()
        {
            // When everything has loaded, animate the NewsPanel up into view
            if (_animationFinished && !_newsShown && NewsPanel.Loaded)
            {
                _newsShown = true;
                // Moving by -NewsOffScreen undoes the offset added in Start; _newsShown makes this
                // happen only once.
                NewsPanel.transform.DOBlendableLocalMoveBy(-NewsOffScreen, 1f);
            }
        }

        private IEnumerator AnimateButtonShips()
        {
            yield return new WaitForSeconds(InitialShipDelay);
            for (var i = 0; i < Buttons.Length; i++)
            {
                var button = Buttons[i];
                if (button == ContinueButton && !GameSerializer.HasContinue())
                {
                    continue;
                }

                // Each ship waits its button's ShipDelay plus or minus up to 0.2 s; a delay of 0.5
                // gives 0.3 to 0.7 s. The waits add up because the loop runs them one after
                // another.
                yield return new WaitForSeconds(button.ShipDelay + Random.Range(-0.2f, 0.2f));
                var coastPosition = button.CoastTarget.position;

                var ship = Object.Instantiate(ShipPrefab, ShipParent);
                ship.Configure(button);

                var shipPosition = ship.transform.position;
                // The ship keeps the prefab's spawn x but takes the coast's y, then moves up or
                // down by up to 100 local units so the ships don't line up.
                shipPosition.y = coastPosition.y;
                ship.transform.position = shipPosition;
                ship.transform.localPosition += Vector3.up * Random.Range(-100f, 100f); // Make it appear at a random height

                EffectsHelper.PlayEffect("Intro-ShipEnter", true);
                // Ship animations run concurrently; the loop launches the next ship without
                // waiting for this one to land.
                StartCoroutine(ship.Animate());

                // These cues depend on the array index, so a skipped Continue button at index 1 or
                // 2 also skips its cue.
                if (i == 1)
                {
                    EffectsHelper.PlayEffect("Intro-Water", true);
                }

                if (i == 2)
                {
                    EffectsHelper.PlayEffect("Intro-ShipsLanded", true);
                }
            }

            // The logo fades in once the last ship has launched, not landed, and one second later
            // the news panel may appear.
            LogoImage.DOFade(1, LogoFadeDuration);

            yield return new WaitForSeconds(1f);

            _animationFinished = true;
        }
        
        private IEnumerator AnimateSymbols()
        {
            yield return new WaitForSeconds(InitialSymbolDelay);
            // BlockingPanel is hidden after InitialSymbolDelay, whatever the ships are doing at
            // that point.
            BlockingPanel.SetActive(false);
            // Symbols are shown in reverse array order, each followed by its chained next button,
            // with random gaps of 0.1 to 0.3 s.
            for (var i = Buttons.Length - 1; i >= 0; i--)
            {
                var button = Buttons[i];

                button.ShowSymbol(true, true);
                yield return new WaitForSeconds(Random.Range(0.1f, 0.3f));
                if (button.NextButton != null)
                {
                    // Show next symbol
                    button.NextButton.ShowSymbol(true, true);
                    yield return new WaitForSeconds(Random.Range(0.1f, 0.3f));
                }
            }
        }

        public void NewGame()
        {
            // The push is deferred through the intro and abandon check, which may wait for a popup
            // to close first.
            StartCoroutine(InterruptNewGameIfNecessary(() => MenuController.PushViewController("NewGame")));
        }

        public void QuickPlay()
        {
            StartCoroutine(InterruptNewGameIfNecessary(() => QuickPlayMenu.Show()));
        }

        public void QuitClicked()
        {
            Debug.Log("Bye!");
            Application.Quit();
        }

        public void ContinueClicked()
        {
            // Continue pushes Loading without creating a NewGameDataContainer, unlike the tutorial
            // and quick-play paths.
            MenuController.PushViewController("Loading");
        }

        public void HelpClicked()
        {
            MenuController.PushViewController("Help");
        }

        public void OptionsClicked()
        {
            MenuController.PresentModalViewController("Options");
        }

        public void CreditsClicked()
        {
            MenuController.PushViewController("Credits");
        }

        public void CardLibraryClicked()
        {
            MenuController.PushViewController("CardBrowser");
        }

        public void AchievementsClicked()
        {
            // The achievements UI opens only after authentication succeeds; a failure does
            // nothing.
            SocialHelper.AuthenticateIfNecessary((success, error) =>
            {
                if (success)
                {
                    Social.ShowAchievementsUI();
                }
            });
        }

        public void StatisticsClicked()
        {
            MenuController.PushViewController("Statistics");
        }

        public void AbandonContinuePressed()
        {
            // The save is loaded only for the analytics record; it is removed whether or not it
            // loaded.
            var continueGame = GameSerializer.LoadContinueGame();
            if(continueGame != null)
            {
                // Record for analytics so we can look for outliers and bugs
                SISocialHelper.RecordAbandonedGame(continueGame);
            }

            GameSerializer.RemoveContinue();

            // Hiding the panel ends the wait loop in InterruptNewGameIfNecessary; by then
            // HasContinue is false, so the deferred action runs.
            AbandonContinuePanel.SetActive(false);
        }

        /// <summary>
        /// There are three cases: on a first visit the experience intro is shown, when a saved game
        /// exists the abandon warning is shown, and otherwise the action runs directly. Each popup
        /// is waited out by polling activeSelf once per frame.
        /// </summary>
        public IEnumerator InterruptNewGameIfNecessary(System.Action originalAction)
        {
            if (!PlayerPrefsX.GetBool("MainMenuIntroPopupHasBeenShown"))
            {
                // User hasn't seen Intro popup yet; show it, then run original action
                IntroPanel.SetActive(true);
                IntroLevelPanel.SetActive(true);
                IntroProceedPanel.SetActive(false);
                // Waits frame by frame until something hides IntroPanel; the action then runs
                // whatever the user chose.
                while (IntroPanel.activeSelf)
                {
                    yield return null;
                }
                if (originalAction != null)
                {
                    originalAction();
                }
            }
            else if (GameSerializer.HasContinue())
            {
                // There's a continue game in progress (that might even be completed) and the user has seen the Intro popup; interrupt the new game popup with continue game warning
                AbandonContinuePanel.SetActive(true);

                // Check to see if there's a continue game
                var continueGame = GameSerializer.LoadContinueGame();

                // Modify text for practice games and experimental practice game
                var abandonLabelText = "Are you sure you want to abandon your game in progress?";
                // Practice games, those with any PracticeModeTypes, leave out the loss warning,
                // and so does a save that fails to load.
                if (continueGame != null && !continueGame.PracticeModeTypes.Any())
                {
                    // Don't show the message on tutorial games
                    abandonLabelText += " It will count as a loss in your statistics.";
                }

                AbandonLabel.text = abandonLabelText;

                // If the panel is closed without abandoning, the save remains and the check below
                // skips the action.
                while (AbandonContinuePanel.activeSelf)
                {
                    yield return null;
                }
                if (originalAction != null
                        && !GameSerializer.HasContinue() // If user legitimately opted not to abandon continue (ie, there's a result from the abandon panel and they didn't confirm we should delete the continue)
                   )
                {
                    originalAction();
                }
            }
            else
            {
                // No continue game in progress, and the user has seen the intro popup. Proceed as normal.
                if (originalAction != null)
                {
                    originalAction();
                }
            }
        }

        public void ExperienceLevelClicked(int index)
        {
            // The integer from the UI is cast straight to a PlayerExperienceLevel value.
            var selectedExperienceLevel = (PlayerExperienceLevel)index;
            GameConstants.SetPlayerExperienceLevel(selectedExperienceLevel);

            IntroLevelPanel.SetActive(false);
            IntroProceedPanel.SetActive(true);

            SIAnalyticsHelper.LogExperienceLevelEvent("MainMenu Intro Experience Level", selectedExperienceLevel);

            var instructionsText = "";
            var hintsText = "";
            switch (selectedExperienceLevel)
            {
                case PlayerExperienceLevel.NotSet:
                    break;
                case PlayerExperienceLevel.Beginner:
                    instructionsText = "Click below to play an interactive tutorial and learn the game. If you prefer you can first read the digital rulebook in How to Play.";
                    hintsText = "";
                    IntroProceedLabel.text = "Play Game";
                    IntroProceedButtonContainer.SetActive(false); // Hide the "no" button
                    break;
                case PlayerExperienceLevel.Intermediate:
                    instructionsText = "Before playing, we recommend you play the interactive tutorial, or take a look at the digital rulebook under How to Play.";
                    hintsText = "Or you can jump right into playing the game by clicking below.";
                    break;
                case PlayerExperienceLevel.Expert:
                    instructionsText = "An interactive tutorial and digital rulebook are always available in case you need a refresher!";
                    hintsText = "Feel free to jump right into playing the game by clicking below.";
                    break;
            }
            // Index 0 holds the instructions and index 1 the hints; NotSet leaves both empty.
            IntroInstructionsLabels[0].text = instructionsText;
            IntroInstructionsLabels[1].text = hintsText;

            // Save MainMenu Intro popup has been shown, so it doesn't show again
            PlayerPrefsX.SetBool("MainMenuIntroPopupHasBeenShown", true);
        }

        public void PlayTutorialClicked()
        {
            // The tutorial creates its data container before Loading, so the next view has its
            // configuration.
            NewGameDataContainer.CreateInstance(true).ConfigureForTutorial();
            // Makes sure the tutorial is always done with the classic default map
            PlayerPrefsX.SetBool("UsingThematicMap", false);

            MenuController.PushViewController("Loading");
        }

        public void DebugClearPlayerPrefs()
        {
            // Wipes every stored preference, the intro-shown flag included, so the experience
            // popup appears again.
            PlayerPrefsX.DeleteAll();
            PlayerPrefsX.Save();
            Debug.Log("PlayerPrefs cleared!");
        }

        private bool _newsShown;
    }
}
