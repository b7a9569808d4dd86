/*
 * Runs a setup screen where the player builds an island from board tiles, pairs each board with a
 * spirit, and picks an adversary, an adversary level, a scenario and reduced difficulty options.
 * Each choice is written into the shared NewGameDataContainer singleton. The methods then build
 * short-lived Game and GameController objects from that container to redraw the island, the card
 * previews and the difficulty label. Boards and spirits are added and removed in pairs, and the
 * code relies on Boards and Spirits staying index-aligned. StartGame reorders both lists by where
 * each board sits on screen, saves the map-side preference and pushes the loading screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Random = System.Random;
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Model;
using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.Engine.Model.Definitions;
using TMPro;
using DG.Tweening;
using UnityEngine.U2D;

namespace Handelabra.SpiritIsland.View
{
    /// <summary>
    /// Fields under the inspector heading are set in the scene. IslandView is replaced at runtime
    /// by AnimateChanges, so code that needs the current island view should read the field again
    /// rather than keep a copy.
    /// </summary>
    public class NewGameViewController : ViewController
    {
        //  In Inspector
        public GraphicRaycaster GraphicRaycaster;
        public NewGameStoryPanel StoryPanel;
        public NewGameSpiritContainer SpiritContainer;
        public NewGameBoardContainer BoardContainer;
        public NewGameIslandView IslandView;
        public FullCardPanel FullCardPanel;
        public TMP_Dropdown AdversaryDropdown;
        public Button AdversaryLevelButton;
        public TextMeshProUGUI AdversaryLevelLabel;
        public Transform AdversaryCardParent;
        public TMP_Dropdown ScenarioDropdown;
        public Transform ScenarioCardParent;
        public SpriteAtlas SpriteAtlas;
        public float ModifierCardScale;
        public Transform BoardHint;
        public Transform SpiritHint;
        public GameObject DifficultyContainer;
        public TextMeshProUGUI DifficultyLabel;
        public TextMeshProUGUI ReducedDifficultyButtonLabel;
        public TextMeshProUGUI BoardSideLabel;
        public Button ToggleBoardSideButton;
        public Sprite BalancedSideSprite;
        public Sprite ThematicSideSprite;
        public Image BalancedBackgroundImage;
        public Image ThematicBackgroundImage;

        //  In Code
        private Random _rng;
        /// <summary>
        /// Preview card for the chosen adversary. It is destroyed and rebuilt on every change, and
        /// is null while no adversary is chosen.
        /// </summary>
        private CardView _adversaryCardView;
        /// <summary>
        /// Preview card for the chosen scenario. It is managed the same way as the adversary
        /// preview.
        /// </summary>
        private CardView _scenarioCardView;
        /// <summary>
        /// Island view that RefreshIslandView builds for an animated refresh. AnimateChanges then
        /// promotes it to IslandView.
        /// </summary>
        private NewGameIslandView _temporaryIslandView;

        /// <summary>
        /// Tracks which map side the board catalog shows; false means the balanced side.
        /// ToggleBoardSide flips it, UpdateDifficulty uses it when no boards are chosen, and
        /// StartGame saves it to preferences.
        /// </summary>
        private bool _usingThematicMap;

        #region Main

        private void Start()
        {
            // ToFileTimeUtc returns a 64-bit tick count. The cast keeps only its low 32 bits,
            // which change quickly, so each run gets a different seed.
            _rng = new Random((int)DateTime.Now.ToFileTimeUtc());

            // An existing container is reused as is, so whatever it already holds stays. A new one
            // is created only when none exists.
            if (NewGameDataContainer.Instance == null)
            {
                NewGameDataContainer.CreateInstance(true);
            }

            MusicHelper.EnsureStemsPlaying(GameConstants.MusicStemsDefault);

            // Runs before anything else reads the container, so its practice modes match the
            // stored preferences. It also performs the first difficulty update.
            UpdateReducedDifficulty();

            //  We need an island and spirit containers to start with
            Game game = new Game(GameConstants.AvailableBalancedBoards, null, GameConstants.AvailableSpirits);
            // This game uses every balanced board and every available spirit. It gives both
            // catalog containers a controller to build their items from, and it lives only in
            // these locals.
            GameController gameController = new GameController(game);

            SpiritContainer.Configure(gameController);
            BoardContainer.Configure(gameController);

            AdversaryDropdown.ClearOptions();
            var adversaryOptions = new List<TMP_Dropdown.OptionData>();

            // Option 0 is the "no adversary" entry, so adversary i in AvailableAdversaries sits at
            // dropdown index i + 1. AdversaryChanged and SetAdversary both depend on this offset
            // of one.
            adversaryOptions.Add(new TMP_Dropdown.OptionData("No Adversary"));

            foreach (var identifier in GameConstants.AvailableAdversaries)
            {
                AdversaryDefinition definition = DefinitionCache.FindDefinitionByIdentifier<AdversaryDefinition>(identifier);
                // The icon is looked up in the atlas under the adversary's identifier.
                TMP_Dropdown.OptionData option = new TMP_Dropdown.OptionData(definition.ShortTitle, SpriteAtlas.GetSprite(identifier));
                adversaryOptions.Add(option);
            }

            AdversaryDropdown.AddOptions(adversaryOptions);

            AdversaryDropdown.onValueChanged.AddListener(AdversaryChanged);

            // AdversaryChanged shows the level button again once a nonzero option is picked.
            AdversaryLevelButton.gameObject.SetActive(false);

            ScenarioDropdown.ClearOptions();
            var scenarioOptions = new List<TMP_Dropdown.OptionData>();

            // The scenario list uses the same offset of one as the adversary list, with "No
            // Scenario" at index 0.
            scenarioOptions.Add(new TMP_Dropdown.OptionData("No Scenario"));

            foreach (var identifier in GameConstants.AvailableScenarios)
            {
                ScenarioDefinition definition = DefinitionCache.FindDefinitionByIdentifier<ScenarioDefinition>(identifier);
                TMP_Dropdown.OptionData option = new TMP_Dropdown.OptionData(definition.Title);
                scenarioOptions.Add(option);
            }

            ScenarioDropdown.AddOptions(scenarioOptions);

            ScenarioDropdown.onValueChanged.AddListener(ScenarioChanged);

            // The story panel shows by default. Only a stored false value suppresses it.
            if (PlayerPrefsX.GetBool("UseNewGameStory", true))
            {
                StoryPanel.Show();
            }

            // Runs again once both dropdowns are filled and wired, so the label reflects the
            // container's current boards, adversary and scenario.
            UpdateDifficulty();
        }

        /// <summary>
        /// Starting with no boards is refused: the board hint bounces and nothing else happens.
        /// Otherwise the on-screen layout decides the final board order, and Spirits is reordered
        /// to match so each spirit keeps its board.
        /// </summary>
        public void StartGame()
        {
            NewGameDataContainer container = NewGameDataContainer.Instance;

            bool okay = true;
            if (!container.Boards.Any())
            {
                BounceView(this.BoardHint);
                okay = false;
            }

            if (okay)
            {
                Debug.Log("Spirits: " + container.Spirits.ToRecursiveString());

                List<string> orderedBoards = new List<string>();
                List<string> orderedSpirits = new List<string>();
                // Each island board view is named with its board identifier. The IndexOf lookup
                // below matches on that name.
                List<RectTransform> views = this.IslandView.IslandBoardParent.GetComponentsInChildren<NewGameBoardItemView>().Select(v => v.RectTransform).ToList();
                // Reading order: highest row first (larger local y), then left to right. Positions
                // are rounded to whole units so small float differences don't split boards that
                // share a row.
                IOrderedEnumerable<RectTransform> orderedViews = views.OrderByDescending(t => Mathf.RoundToInt(t.localPosition.y)).ThenBy(t => Mathf.RoundToInt(t.localPosition.x));

                // With one or two boards, reading order is used unchanged.
                if (views.Count <= 2)
                {
                    orderedBoards.AddRange(orderedViews.Select(v => v.name));
                }
                else if (views.Count == 3)
                {
                    // Three boards: the two highest, held in bottomBoards, are sorted left to
                    // right. The order becomes left high board, remaining board, right high board.
                    // Example: boards at (0,100), (200,100) and (100,0) give the order (0,100),
                    // (100,0), (200,100).
                    var bottomBoards = orderedViews.Take(2).OrderBy(t => Mathf.RoundToInt(t.localPosition.x));
                    orderedBoards.Add(bottomBoards.First().name);
                    orderedBoards.Add(orderedViews.Last().name);
                    orderedBoards.Add(bottomBoards.Last().name);
                }
                else if (views.Count == 4)
                {
                    // Four boards: the two highest go left to right, and the next two go right to
                    // left. The two rows are interleaved. Example: highs L1 and R1, lows L2 and
                    // R2, give the order L1, R2, R1, L2.
                    var bottomBoards = orderedViews.Take(2).OrderBy(t => Mathf.RoundToInt(t.localPosition.x));
                    var otherBoards = orderedViews.Skip(2).Take(2).OrderByDescending(t => Mathf.RoundToInt(t.localPosition.x));
                    orderedBoards.Add(bottomBoards.First().name);
                    orderedBoards.Add(otherBoards.First().name);
                    orderedBoards.Add(bottomBoards.Last().name);
                    orderedBoards.Add(otherBoards.Last().name);
                }

                // Each board's spirit is found by that board's position in the old Boards list,
                // which relies on Boards and Spirits being index-aligned. Example: Boards [A, B],
                // Spirits [x, y] and order [B, A] give Spirits [y, x].
                for (int i = 0; i < orderedBoards.Count; i++)
                {
                    string board = orderedBoards[i];
                    int index = container.Boards.IndexOf(board);
                    string spirit = container.Spirits.ElementAt(index);
                    orderedSpirits.Add(spirit);
                }

                // Both lists are replaced together so the index pairing still holds after
                // reordering.
                container.Boards = orderedBoards;
                container.Spirits = orderedSpirits;

                Debug.Log("Ordered Spirits: " + container.Spirits.ToRecursiveString());

                // The map side is saved before the screen is left.
                PlayerPrefsX.SetBool("UsingThematicMap", _usingThematicMap);

                MenuController.PushViewController("Loading");
            }
        }

        private void BounceView(Transform t)
        {
            // Passing true completes any running tween on the transform before killing it. A
            // repeated bounce therefore starts from the finished scale instead of stacking. The
            // two yoyo loops scale up to 1.2 and back once.
            t.DOKill(true);
            t.DOScale(1.2f, GameConstants.ControlBounceDuration).SetLoops(2, LoopType.Yoyo);
        }

        /// <summary>
        /// Rebuilds the island display from the container's boards, layout and spirits. Without
        /// animation, the existing IslandView is reconfigured in place. With animation, a fresh
        /// copy is built and AnimateChanges swaps it in, using addedBoardView as the board that was
        /// just dropped.
        /// </summary>
        public void RefreshIslandView(bool animated, NewGameBoardItemView addedBoardView)
        {
            NewGameDataContainer container = NewGameDataContainer.Instance;

            Game game = new Game(container.Boards, container.BoardLayout, container.Spirits);
            GameController gameController = new GameController(game);

            Debug.Log("RefreshIslandView: boards = " + game.Island.IslandBoards.Select(b => b.Identifier).ToRecursiveString(", ") + " layout = " + game.Island.BoardLayout?.ToRecursiveString(", "));

            if (animated)
            {
                // The clone is placed under the same parent as the current view. The board
                // children copied with it are destroyed so that Configure fills it only from the
                // new controller.
                _temporaryIslandView = Instantiate(this.IslandView, this.IslandView.transform.parent);
                _temporaryIslandView.name = "Temporary Island View";
                _temporaryIslandView.IslandBoardParent.DestroyAllChildren();
                _temporaryIslandView.Configure(gameController.IslandController);
                _temporaryIslandView.FinishConfiguration();
                // Stays inactive until AnimateChanges activates it. StartCoroutine runs that
                // method up to its first yield before returning.
                _temporaryIslandView.gameObject.SetActive(false);

                StartCoroutine(AnimateChanges(addedBoardView));
            }
            else
            {
                this.IslandView.Configure(gameController.IslandController);
                this.IslandView.FinishConfiguration();
                // Called after FinishConfiguration, the same order AnimateChanges uses.
                this.IslandView.SetFullCardPanel(this.FullCardPanel);
            }
        }

        private IEnumerator AnimateChanges(NewGameBoardItemView addedBoardView)
        {
            // The raycaster is turned off so the UI ignores clicks and drags while the old island
            // is replaced. It is switched back on only after the fixed wait below.
            this.GraphicRaycaster.enabled = false;

            _temporaryIslandView.gameObject.SetActive(true);
            _temporaryIslandView.AnimateFromIsland(this.IslandView, addedBoardView);

            // AnimateFromIsland has already been given the old view. From the next line on, the
            // field points at the new view.
            Destroy(this.IslandView.gameObject);

            this.IslandView = _temporaryIslandView;
            this.IslandView.name = "Island View";
            this.IslandView.SetFullCardPanel(this.FullCardPanel);

            // Input stays blocked for a fixed 0.5 seconds.
            yield return new WaitForSeconds(0.5f);

            this.GraphicRaycaster.enabled = true;
        }

        /// <summary>
        /// Records a board and its spirit in the container, removes both from their catalogs, and
        /// can refresh the island. boardSidePairs lists the new side-to-side joins; null adds the
        /// board with no joins. If any join touches a side that is already joined, nothing changes
        /// and a warning is logged.
        /// </summary>
        public void AddBoardToIsland(string identifier, Dictionary<string, string> boardSidePairs, string spiritIdentifier, NewGameBoardItemView droppedView = null, bool refreshIsland = true)
        {
            Debug.Log("AddBoardToIsland: " + identifier + " " + spiritIdentifier);

            if (boardSidePairs != null)
            {
                // The drop sound plays before the legality check, so it also plays when the drop
                // is rejected.
                EffectsHelper.PlayEffect("Piece-EndDrag");
            }

            NewGameDataContainer container = NewGameDataContainer.Instance;

            if (IsBoardLayoutLegal(boardSidePairs))
            {
                container.AddBoard(identifier, null, null);

                if (boardSidePairs != null)
                {
                    foreach (KeyValuePair<string, string> pair in boardSidePairs)
                    {
                        container.AddSide(pair.Key, pair.Value);
                    }
                }

                // The board's catalog item, if one exists, is destroyed now that the island holds
                // the board.
                var boardView = BoardContainer.GetBoardView(identifier);

                if (boardView != null)
                {
                    Destroy(boardView.gameObject);
                }

                if (spiritIdentifier == null)
                {
                    // With no spirit given, a random catalog item is picked, and its name is used
                    // as the spirit identifier. The integer form of Random.Range excludes the
                    // upper bound, so the index runs from 0 to childCount - 1. With no children,
                    // GetChild(0) throws.
                    int childIndex = UnityEngine.Random.Range(0, SpiritContainer.transform.childCount);
                    var child = SpiritContainer.transform.GetChild(childIndex);
                    spiritIdentifier = child.name;
                }

                container.AddSpirit(spiritIdentifier);

                // The chosen spirit's catalog item is destroyed in the same way as the board's.
                var spiritView = SpiritContainer.GetSpiritView(spiritIdentifier);

                if (spiritView != null)
                {
                    Destroy(spiritView.gameObject);
                }

                if (refreshIsland)
                {
                    // The island animates only when a dropped view is passed, and that view is
                    // forwarded as the added board.
                    RefreshIslandView(droppedView != null, droppedView);
                }
            }
            else
            {
                Debug.LogWarning("IsBoardLayoutLegal returned false, doing nothing!");
            }
        }

        /// <summary>
        /// Joins two sides without calling IsBoardLayoutLegal, then redraws without animation.
        /// </summary>
        public void AddSideToIsland(string bottomSide, string topSide)
        {
            NewGameDataContainer container = NewGameDataContainer.Instance;

            container.AddSide(bottomSide, topSide);

            RefreshIslandView(false, null);
        }

        /// <summary>
        /// Removes a board and its spirit and returns the spirit item to the spirit catalog. It
        /// then sends back any other board that the layout no longer joins, and redraws the island
        /// with animation.
        /// </summary>
        public void RemoveBoardFromIsland(NewGameBoardItemView boardView)
        {
            Debug.Log("RemoveBoardFromIsland: " + boardView.name);

            NewGameDataContainer container = NewGameDataContainer.Instance;

            container.RemoveBoard(boardView.name);
            container.RemoveSpirit(boardView.SpiritItemView.name);

            // The spirit item is set upright and its title is shown again; ReplaceSpiritOnBoard
            // hides the title while a spirit sits on a board.
            boardView.SpiritItemView.transform.SetParent(this.SpiritContainer.ItemParent);
            boardView.SpiritItemView.transform.rotation = Quaternion.identity;
            boardView.SpiritItemView.TitleLabel.gameObject.SetActive(true);
            // Cleared so the board no longer refers to an item that now lives in the catalog.
            boardView.SpiritItemView = null;

            this.SpiritContainer.Sort();

            // Views are collected once, before the loop. FindObjectsOfType returns only active
            // objects, and the matching below is by name.
            var boardViews = FindObjectsOfType<NewGameBoardItemView>();
            // The loop walks a copy because RemoveBoard changes Boards inside it.
            foreach (var extraBoard in container.Boards.ToList())
            {
                // Checked on every pass, so once removals leave a single board, the layout is
                // dropped and the loop stops.
                if (container.Boards.Count == 1)
                {
                    // If we only have one board now, no need to cling to the island layout!
                    container.BoardLayout = null;
                    break;
                }
                else if (container.BoardLayout != null && container.BoardLayout.All(kvp => kvp.Key.TrimEnd('0', '1', '2') != extraBoard && kvp.Value.TrimEnd('0', '1', '2') != extraBoard))
                {

                    // Reached when no join names this board. Side names are a board identifier
                    // followed by a digit from 0 to 2 (RotateBoard builds them that way), so
                    // TrimEnd recovers the board: "East2" becomes "East". A board with no joins
                    // goes back to the catalog together with its spirit. First throws if no view
                    // has that name.
                    var board = boardViews.Where(b => b.name == extraBoard).First();

                    Debug.Log("RemoveBoardFromIsland removing extra board: " + board.name);
                    container.RemoveBoard(extraBoard);
                    board.transform.SetParent(this.BoardContainer.ItemParent);
                    board.Clear();

                    this.BoardContainer.Sort();

                    container.RemoveSpirit(board.SpiritItemView.name);
                    board.SpiritItemView.transform.SetParent(this.SpiritContainer.ItemParent);
                    board.SpiritItemView.transform.rotation = Quaternion.identity;
                    board.SpiritItemView.TitleLabel.gameObject.SetActive(true);
                    board.SpiritItemView = null;

                    this.SpiritContainer.Sort();
                }
            }

            // Always redrawn with animation, with no added board view.
            RefreshIslandView(true, null);
        }

        /// <summary>
        /// Puts spiritView on boardView. If the dragged spirit came from another board, the two
        /// spirits trade boards. Otherwise the board's current spirit returns to the catalog. In
        /// both cases the container is updated before the views are reparented.
        /// </summary>
        public void ReplaceSpiritOnBoard(NewGameBoardItemView boardView, NewGameSpiritItemView spiritView)
        {
            NewGameDataContainer container = NewGameDataContainer.Instance;

            // GetComponentInParent finds the board holding the dragged spirit. A null result means
            // the spirit came from the catalog.
            var spiritBoardView = spiritView.GetComponentInParent<NewGameBoardItemView>();

            if (spiritBoardView != null)
            {
                // The swap is recorded by item names, which are the spirit identifiers.
                container.SwapSpirits(boardView.SpiritItemView.name, spiritView.name);
                boardView.SpiritItemView.transform.SetParent(spiritBoardView.SpiritParent);
                spiritBoardView.SpiritItemView = boardView.SpiritItemView;
            }
            else
            {
                // The board's old spirit returns to the catalog with its title visible, and the
                // catalog is re-sorted.
                container.ReplaceSpirit(boardView.SpiritItemView.name, spiritView.name);
                boardView.SpiritItemView.transform.SetParent(this.SpiritContainer.ItemParent);
                boardView.SpiritItemView.TitleLabel.gameObject.SetActive(true);
                this.SpiritContainer.Sort();
            }

            // In both branches, the dragged spirit moves onto the target board with its title
            // hidden.
            spiritView.transform.SetParent(boardView.SpiritParent);
            boardView.SpiritItemView = spiritView;
            spiritView.TitleLabel.gameObject.SetActive(false);
        }

        /// <summary>
        /// Selects an adversary by setting the dropdown value. TMP_Dropdown raises onValueChanged,
        /// which runs AdversaryChanged, only when the value actually changes. A null or empty
        /// identifier selects "No Adversary".
        /// </summary>
        public void SetAdversary(string identifier)
        {
            Debug.Log("SetAdversary: " + identifier);
            int value = 0;
            if (!string.IsNullOrEmpty(identifier))
            {
                // IndexOf returns a nullable int here, and .Value throws if the identifier is not
                // listed. Adding one skips the "No Adversary" slot, so list index 2 becomes
                // dropdown value 3.
                value = GameConstants.AvailableAdversaries.IndexOf(identifier).Value + 1;
            }
            AdversaryDropdown.value = value;
        }

        private void AdversaryChanged(int value)
        {
            Debug.Log("AdversaryChanged: " + value);

            NewGameDataContainer container = NewGameDataContainer.Instance;

            // Value 0 clears the adversary and hides the level button. Any other value maps back
            // through the offset of one. The stored AdversaryLevel is not touched by a change of
            // adversary.
            if (value == 0)
            {
                container.Adversary = null;
                AdversaryLevelButton.gameObject.SetActive(false);
            }
            else
            {
                container.Adversary = GameConstants.AvailableAdversaries[value - 1];
                AdversaryLevelButton.gameObject.SetActive(true);
            }

            UpdateAdversaryCardView();
        }

        public void AdversaryLevelClicked()
        {
            NewGameDataContainer container = NewGameDataContainer.Instance;

            // Cycles the level through base (null), 1, 2 and so on up to MaxAdversaryLevel, then
            // back to base. GetValueOrDefault turns base into 0, so the first click gives level 1.
            int? level = container.AdversaryLevel.GetValueOrDefault(0) + 1;

            // At MaxAdversaryLevel the next value is one past it, so it wraps back to null.
            if (level > GameConstants.MaxAdversaryLevel)
            {
                level = null;
            }

            container.AdversaryLevel = level;

            if (level == null)
            {
                AdversaryLevelLabel.text = "Base Level";
            }
            else
            {
                AdversaryLevelLabel.text = string.Format("Level {0}", level);
            }

            UpdateAdversaryCardView();
        }

        private void UpdateAdversaryCardView()
        {
            // The old preview is destroyed before the new one is built, so at most one adversary
            // card exists.
            if (_adversaryCardView != null)
            {
                Destroy(_adversaryCardView.gameObject);
                _adversaryCardView = null;
            }

            // UpdateDifficulty builds its game with the current adversary and level. The card is
            // therefore built from a controller that matches the current choices.
            GameController gameController = UpdateDifficulty(); ;

            if (NewGameDataContainer.Instance.Adversary != null)
            {
                _adversaryCardView = CardViewFactory.CreateCardView(gameController.AdversaryController, CardViewFactory.CardViewType.FullCardFront, AdversaryCardParent);
                // Shrinks the full-size card to fit the preview slot.
                _adversaryCardView.transform.localScale = Vector3.one * ModifierCardScale;
                _adversaryCardView.SetupShowFull(FullCardPanel, null);
                // The preview also opens the full card panel on a left click.
                _adversaryCardView.ShowFullCard.AllowLeftClick = true;
            }
        }

        private void ScenarioChanged(int value)
        {
            NewGameDataContainer container = NewGameDataContainer.Instance;

            // Value 0 clears the scenario; other values map back through the offset of one.
            if (value == 0)
            {
                container.Scenario = null;
            }
            else
            {
                container.Scenario = GameConstants.AvailableScenarios[value - 1];
            }

            if (_scenarioCardView != null)
            {
                Destroy(_scenarioCardView.gameObject);
                _scenarioCardView = null;
            }

            // As with the adversary preview, the difficulty game supplies the ScenarioController
            // the card is built from.
            GameController gameController = UpdateDifficulty();

            if (container.Scenario != null)
            {
                _scenarioCardView = CardViewFactory.CreateCardView(gameController.ScenarioController, CardViewFactory.CardViewType.FullCardFront, ScenarioCardParent);
                _scenarioCardView.transform.localScale = Vector3.one * ModifierCardScale;
                _scenarioCardView.SetupShowFull(FullCardPanel, null);
                _scenarioCardView.ShowFullCard.AllowLeftClick = true;
            }
        }

        /// <summary>
        /// Builds a game from the current choices only to read its difficulty rating. It shows the
        /// rating and returns the controller so callers can build card previews from it. With no
        /// boards chosen, the game uses the first board of the current map side and the first
        /// available spirit. The rating still reflects the adversary, scenario and practice modes.
        /// </summary>
        private GameController UpdateDifficulty()
        {
            GameController gameController = null;
            NewGameDataContainer container = NewGameDataContainer.Instance;

            if (container.Boards.Any())
            {
                gameController = new GameController(new Game(container.Boards, container.BoardLayout, container.Spirits, null, container.ProgressionSpirits, container.Adversary, container.AdversaryLevel, container.Scenario, null, null, null, container.PracticeModes));
            }
            else
            {
                gameController = new GameController(new Game(_usingThematicMap ? GameConstants.AvailableThematicBoards.Take(1) : GameConstants.AvailableBalancedBoards.Take(1), null, GameConstants.AvailableSpirits.Take(1), null, null, container.Adversary, container.AdversaryLevel, container.Scenario, null, null, null, container.PracticeModes));
            }

            DifficultyContainer.SetActive(true);

            // A trailing asterisk marks a rating that reduced difficulty options affect, for
            // example "Difficulty: 3*".
            string suffix = gameController.UsingReducedDifficulty ? "*" : "";

            DifficultyLabel.text = string.Format("Difficulty: {0}{1}", gameController.GetDifficultyRating(), suffix);

            return gameController;
        }

        public void UpdateReducedDifficulty()
        {
            NewGameDataContainer container = NewGameDataContainer.Instance;
            // NoBlightCard defaults to on for beginners when no preference is stored. The other
            // three options come straight from their stored preferences.
            bool noBlightCard = PlayerPrefsX.GetBool("NoBlightCard", GameConstants.GetPlayerExperienceLevel() == PlayerExperienceLevel.Beginner);
            container.SetPracticeMode(PracticeModeType.NoBlightCard, noBlightCard);
            container.SetPracticeMode(PracticeModeType.StartOfGameGrowth, PlayerPrefsX.GetBool("BonusGrowth"));
            container.SetPracticeMode(PracticeModeType.SkipInitialInvaderActions, PlayerPrefsX.GetBool("OmitInitialExplore"));
            container.SetPracticeMode(PracticeModeType.UnlimitedUndo, PlayerPrefsX.GetBool("UnlimitedUndo"));

            // The size of PracticeModes is shown on the button when it is above zero; for example,
            // 2 gives "Reduced Difficulty Options (2)".
            int option = container.PracticeModes.Count;

            string text = "Reduced Difficulty Options";

            if (option > 0)
            {
                text += string.Format(" ({0})", option);
            }

            ReducedDifficultyButtonLabel.text = text;

            // Recalculates the rating so the new practice modes are reflected right away.
            UpdateDifficulty();
        }

        /// <summary>
        /// Replaces the island with the given boards. Any spirits missing are filled in at random,
        /// optionally limited by complexity. A default layout is computed, each board is added
        /// without a redraw, and the island is redrawn once at the end. Passing null for spirits
        /// keeps the container's current spirits.
        /// </summary>
        public void SetupDefaultIsland(bool animated, List<string> boards, List<string> spirits, Complexity? complexity = null, NewGameBoardItemView droppedView = null)
        {
            Debug.Log(string.Format("SetupDefaultIsland: {0} boards {1} spirits", boards?.Count, spirits?.Count));

            Random rng = new Random((int)DateTime.Now.ToFileTimeUtc());
            NewGameDataContainer container = NewGameDataContainer.Instance;

            if (spirits == null)
            {
                // Copied into a list before the container is cleared below.
                spirits = container.Spirits.ToList();
            }

            container.ClearBoardsAndSpirits();

            // This value is negative when there are more spirits than boards. The extra spirits
            // are then unused, because the loop reads only the first boards.Count spirits.
            int missingSpirits = boards.Count() - spirits.Count();

            if (missingSpirits > 0)
            {
                Debug.Log(string.Format("Adding {0} more random spirits", missingSpirits));

                // Candidates leave out spirits already chosen. The query is deferred, so each
                // later Where or ToList re-evaluates it against the current spirits list.
                var randomSpirits = GameConstants.AvailableSpirits.Select(s => DefinitionCache.FindDefinitionByIdentifier<SpiritDefinition>(s)).Where(s => !spirits.Contains(s.Identifier));
                var randomSpiritsList = randomSpirits.ToList();

                if (complexity != null)
                {
                    // With a complexity given, only spirits of exactly that complexity qualify at
                    // first. If there are too few, spirits whose Complexity value is one lower are
                    // added from the same candidates.
                    randomSpiritsList = randomSpirits.Where(s => s.Complexity == complexity.Value).ToList();

                    if (randomSpiritsList.Count() < missingSpirits)
                    {
                        // The count taken here is boards.Count minus the matches, not
                        // missingSpirits minus the matches. Example: four boards, one given spirit
                        // and one match take up to three lower-complexity spirits, although only
                        // two more are needed.
                        var requestedSpirits = randomSpirits.Where(s => s.Complexity == complexity - 1).TakeRandom(boards.Count() - randomSpiritsList.Count(), rng).ToList();
                        randomSpiritsList.AddRange(requestedSpirits);
                    }
                }

                // The final random pick of missingSpirits candidates fills out the list, which is
                // then matched to boards by index.
                var identifiers = randomSpiritsList.TakeRandom(missingSpirits, rng).Select(s => s.Identifier).ToList();

                spirits.AddRange(identifiers);
            }

            Debug.Log("Spirits: " + spirits.ToRecursiveString());

            var boardLayout = NewGameDataContainer.GetDefaultBoardLayout(spirits, boards);

            for (int i = 0; i < boards.Count; i++)
            {
                string board = boards.ElementAt(i);
                string spirit = spirits.ElementAt(i);

                // Only the last board carries the layout joins; the earlier boards are added with
                // none. Passing false skips each per-board refresh, so the island is rebuilt once
                // below.
                AddBoardToIsland(board, i == boards.Count - 1 ? boardLayout : null, spirit, null, false);
            }

            RefreshIslandView(animated, droppedView);
        }

        /// <summary>
        /// Rejects new joins if any side they name already appears in an existing join, at either
        /// end. A missing container, no current layout or no new pairs all count as legal. Example:
        /// with "East0"-"West2" already joined, adding "West2"-"NorthEast1" fails because "West2"
        /// is in use.
        /// </summary>
        public bool IsBoardLayoutLegal(Dictionary<string, string> sidePairs)
        {
            NewGameDataContainer container = NewGameDataContainer.Instance;

            if (container != null && container.BoardLayout != null && sidePairs != null)
            {
                var existingPairs = container.BoardLayout;

                foreach (var pair in sidePairs)
                {
                    if (existingPairs.Any(kvp => kvp.Key == pair.Key || kvp.Key == pair.Value || kvp.Value == pair.Key || kvp.Value == pair.Value))
                    {
                        Debug.LogWarning("Cannot add a board to a side that already has a board touching it");
                        return false;
                    }
                }
            }


            return true;
        }

        /// <summary>
        /// Moves the board's join to its next side, trying at most the two other sides, numbered 0
        /// to 2 with wraparound. Each candidate is built into a temporary island view and checked
        /// with ValidateLayout. The first valid result is stored and the island redraws with
        /// animation; if none is valid, nothing changes.
        /// </summary>
        public void RotateBoard(NewGameBoardItemView view)
        {
            NewGameDataContainer container = NewGameDataContainer.Instance;

            // The first non-null entry in AdjacentBoards is used, and its index is the side number
            // that carries the join. First throws if every entry is null.
            var adjacentBoard = view.AdjacentBoards.First(v => v != null);
            int originalIndex = view.AdjacentBoards.IndexOf(adjacentBoard).Value;

            string originalSide = view.name + originalIndex;
            int index = originalIndex;
            List<KeyValuePair<string, string>> layout = null;
            bool isLayoutValid = false;

            // Example: a join on side 2 tries side 0 first, then side 1.
            for (int i = 0; i < 2; i++)
            {
                index++;

                if (index >= 3)
                {
                    index = 0;
                }

                string newSide = view.name + index;

                List<KeyValuePair<string, string>> pairs = new List<KeyValuePair<string, string>>();

                // Every pair that names the old side, as key or value, is rewritten to the new
                // side. All other pairs are copied unchanged.
                foreach (var pair in container.BoardLayout)
                {
                    if (pair.Key == originalSide)
                    {
                        var kvp = new KeyValuePair<string, string>(newSide, pair.Value);
                        Debug.Log(string.Format("Replacing pair {0} with {1}", pair, kvp));
                        pairs.Add(kvp);
                    }
                    else if (pair.Value == originalSide)
                    {
                        var kvp = new KeyValuePair<string, string>(pair.Key, newSide);
                        Debug.Log(string.Format("Replacing pair {0} with {1}", pair, kvp));
                        pairs.Add(kvp);
                    }
                    else
                    {
                        pairs.Add(pair);
                    }
                }

                Game game = new Game(container.Boards, pairs, container.Spirits);
                GameController gameController = new GameController(game);

                var temporaryIslandView = Instantiate(IslandView, IslandView.transform.parent);
                temporaryIslandView.IslandBoardParent.DestroyAllChildren();
                temporaryIslandView.Configure(gameController.IslandController);
                temporaryIslandView.FinishConfiguration();
                // The live view is inactive only while ValidateLayout runs, and is switched back
                // on right after.
                IslandView.gameObject.SetActive(false);

                // What gets stored on success is ValidateLayout's output layout, not the candidate
                // pairs built above.
                isLayoutValid = temporaryIslandView.ValidateLayout(out layout);

                IslandView.gameObject.SetActive(true);

                // Each attempt's temporary view is destroyed whether it passed or not.
                Destroy(temporaryIslandView.gameObject);

                if (isLayoutValid)
                {
                    break;
                }
            }

            if (isLayoutValid)
            {
                Debug.Log("RotateBoard found a good layout: " + layout.ToRecursiveString());

                container.BoardLayout = layout;

                RefreshIslandView(true, null);
            }
            else
            {
                Debug.LogWarning("RotateBoard could not find a valid layout, doing nothing.");
            }
        }

        public void ToggleBoardSide()
        {
            // The flag flips at once. The button is disabled and its label cleared so no second
            // toggle can start until ChangeBoardSide turns it back on.
            _usingThematicMap = !_usingThematicMap;
            ToggleBoardSideButton.interactable = false;
            BoardSideLabel.text = "";

            StartCoroutine(ChangeBoardSide());
        }

        /// <summary>
        /// Plays a card flip. Every board view turns 90 degrees about Y over half the flip time,
        /// which leaves it edge-on. At that midpoint the data and the views are swapped to the
        /// other side. The new views start at -90 degrees and turn back to their rest rotation.
        /// </summary>
        private IEnumerator ChangeBoardSide()
        {
            var availableBoards = _usingThematicMap ? GameConstants.AvailableThematicBoards : GameConstants.AvailableBalancedBoards;

            float duration = GameConstants.CardFlipDuration;
            float halfDuration = duration / 2;

            var views = FindAllBoardViews();

            foreach (var view in views)
            {
                view.transform.DOBlendableRotateBy(new Vector3(0, 90, 0), halfDuration).SetEase(Ease.Linear);
            }

            // The thematic background fades in or out over the full flip time while the boards
            // turn.
            ThematicBackgroundImage.DOFade((_usingThematicMap ? 1 : 0), duration);

            yield return new WaitForSeconds(halfDuration);

            var container = NewGameDataContainer.Instance;

            if (container.Boards.Any())
            {
                // Each chosen board is replaced by its FlipSide in the same order, so Spirits
                // stays aligned. The layout is cleared because its side names refer to the old
                // boards.
                var boards = container.Boards.ToList();
                container.Boards.Clear();
                container.BoardLayout = null;

                foreach (string board in boards)
                {
                    IslandBoardDefinition definition = DefinitionCache.FindDefinitionByIdentifier<IslandBoardDefinition>(board);
                    container.Boards.Add(definition.FlipSide);
                }

                if (!_usingThematicMap)
                {
                    // Going back to balanced computes a default layout. Going to thematic leaves
                    // no layout.
                    var boardLayout = NewGameDataContainer.GetDefaultBoardLayout(container.Spirits, container.Boards);

                    if (boardLayout != null)
                    {
                        container.BoardLayout = boardLayout.ToList();
                    }
                }
                else if (container.Boards.Count == 2)
                {
                    // With two thematic boards, the pair NorthEast and West, or East and
                    // NorthWest, becomes East and West. One board is swapped out, and the
                    // replacement is appended at the end of the list.
                    if (container.Boards.All(b => b == "NorthEast" || b == "West"))
                    {
                        container.Boards.Remove("NorthEast");
                        container.Boards.Add("East");
                    }
                    else if (container.Boards.All(b => b == "East" || b == "NorthWest"))
                    {
                        container.Boards.Remove("NorthWest");
                        container.Boards.Add("West");
                    }
                }

                // Redrawn without animation while the boards are edge-on.
                RefreshIslandView(false, null);
            }

            // The catalog gets every board of the new side that is not already on the island.
            // Except is deferred and reads container.Boards when enumerated.
            var boardsToAdd = availableBoards.Except(container.Boards);

            BoardContainer.Clear();

            if (boardsToAdd.Any())
            {
                // The game pairs each catalog board with one of the first available spirits, so
                // the counts match.
                Game game = new Game(boardsToAdd, null, GameConstants.AvailableSpirits.Take(boardsToAdd.Count()));
                var gameController = new GameController(game);

                BoardContainer.Configure(gameController);
            }

            // Looked up again because the catalog and the island were rebuilt. The rotations
            // captured next are the rest poses the new views turn back to.
            views = FindAllBoardViews();

            var rotations = views.Select(v => v.transform.rotation).ToList();

            foreach (var view in views)
            {
                // Starting the new views at -90 degrees makes them appear edge-on, completing the
                // first half of the flip.
                view.transform.Rotate(Vector3.up, -90);
            }

            BoardSideLabel.text = _usingThematicMap ? "Thematic Map" : "Balanced Map";
            ToggleBoardSideButton.image.sprite = (_usingThematicMap ? ThematicSideSprite : BalancedSideSprite);

            UpdateDifficulty();

            // The views are arrays joined by Concat, so ElementAt walks the same fixed order that
            // produced the rotations list.
            for (int i = 0; i < views.Count(); i++)
            {
                views.ElementAt(i).transform.DORotateQuaternion(rotations.ElementAt(i), halfDuration).SetEase(Ease.Linear);
            }

            yield return new WaitForSeconds(halfDuration);

            // Turned back on only after the second half of the flip has had time to finish.
            ToggleBoardSideButton.interactable = true;
        }

        /// <summary>
        /// Returns catalog board views first, then island board views. GetComponentsInChildren
        /// skips inactive objects by default.
        /// </summary>
        private IEnumerable<NewGameBoardItemView> FindAllBoardViews()
        {
            var boardContainerBoardViews = BoardContainer.GetComponentsInChildren<NewGameBoardItemView>();
            var islandViewBoardViews = IslandView.IslandBoardParent.GetComponentsInChildren<NewGameBoardItemView>();
            return boardContainerBoardViews.Concat(islandViewBoardViews);
        }

        #endregion

    }
}
