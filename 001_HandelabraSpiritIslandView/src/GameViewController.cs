/*
 * Runs the game scene: it loads a saved game or builds a new one, creates a GameController, hooks
 * its activation, action and save callbacks into view handlers, and then builds the island, HUD
 * and spirit views. Each frame, Update either enters the next engine state or handles one queued
 * intent, unless a second loaded scene or a blocking panel holds it back. Activations go through
 * ProcessActivation, where the tutorial can hold them in _preventedActivations until a later
 * action or AllowActivations releases them. A save writes the continue file. Undo copies are taken
 * before activations proceed. Undo and 2D board changes reload from a file and replay DisplayGame.
 */
using DG.Tweening;
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.Engine.Controller.Scenarios;
using Handelabra.SpiritIsland.Engine.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Handelabra.SpiritIsland.View
{
    /// <summary>
    /// Start, SetupGame and DisplayGame use the inspector references below without null checks, so
    /// each must be assigned in the scene for setup to get through.
    /// </summary>
    public class GameViewController : MonoBehaviour
    {
        /// <summary>
        /// SetupIslandView uses the 2D prefab only for BoardStyle.Fantasy2D and the 3D prefab for
        /// every other style.
        /// </summary>
        [SerializeField]
        private IslandView IslandView2DPrefab;
        [SerializeField]
        private IslandView IslandView3DPrefab;

        // Inspector options
        public CanvasGroup RootCanvasGroup;
        /// <summary>
        /// Shown again after the tutorial pregame so the reload happens behind it, and hidden by
        /// StartGame before the root canvas fades in.
        /// </summary>
        public DimmingPanel TopDimmingPanel;
        /// <summary>
        /// Replaced at runtime by the instance SetupIslandView creates; ReloadFromFile destroys
        /// that instance and leaves this null until DisplayGame builds a new one.
        /// </summary>
        public IslandView IslandView;
        public Transform SpiritViewParent;
        /// <summary>
        /// DisplayGame picks the prefab by the spirit's position in SpiritControllers, so there
        /// must be an entry for each position that does not reuse an existing view.
        /// </summary>
        public SpiritView[] SpiritViewPrefabs;
        /// <summary>
        /// One shared enlarged view that is reconfigured for whichever spirit has focus; its active
        /// state is what ToggleSpiritFocus and DisplayGame use to tell whether any spirit is
        /// focused.
        /// </summary>
        public SpiritView FocusSpiritView;
        /// <summary>
        /// Start adds this to push the focus view off screen, focusing moves it by the negated
        /// offset, and unfocusing moves it back by the offset, so the three moves must stay
        /// balanced.
        /// </summary>
        public Vector3 FocusAnimationOffset;
        public HUDView HUDView;
        /// <summary>
        /// Works like FocusAnimationOffset for the HUD: Start adds it, and StartGame subtracts it
        /// over 0.5 seconds the first time the HUD appears.
        /// </summary>
        public Vector3 HUDOffSceenOffset;
        public Camera UICamera;
        public RevealAreaView RevealedCardsArea;
        public LocationInspectorView InspectorPanel;
        public FullCardPanel FullCardPanel;
        public TemporaryFullCardPanel TemporaryFullCardPanel;
        public DimmingPanel DimmingPanel;
        public StatePanel StatePanel;
        public GameActionViewFactory GameActionViewFactory;
        public ActivationViewFactory ActivationViewFactory;
        public IntentManager IntentManager;
        /// <summary>
        /// If any one of these panels asks to block, game actions, intents and state changes all
        /// wait; the same array is also given to the island view.
        /// </summary>
        public BlockingPanel[] BlockingPanels;
        public HintPanel HintPanel;
        public MenuPanel MenuPanel;
        public DebugPanel DebugPanel;
        /// <summary>
        /// Visibility is set by DisplayGame and by the guided tutorial finishing, while
        /// interactability is only ever set in UpdateUndoButton.
        /// </summary>
        public Button UndoButton;
        public Canvas UndoButtonCanvas;
        /// <summary>
        /// ReloadFromFile clears and hides every one of these before the game is rebuilt.
        /// </summary>
        public ActivationButton[] ActivationButtons;
        public MusicSwitchPoints MusicSwitchPoints;

        public TutorialManager TutorialManager;
        /// <summary>
        /// These read straight from TutorialManager, so they reflect whatever EnableTutorial and
        /// EnablePostTutorialHints last set.
        /// </summary>
        public bool IsTutorialEnabled => TutorialManager.IsTutorialEnabled;
        public bool ArePostTutorialHintsEnabled => TutorialManager.ArePostTutorialHintsEnabled;

        // Runtime state
        [NonSerialized]
        private GameController GameController;
        /// <summary>
        /// Null until SetupGameController runs and again between CleanupGameController and the next
        /// DisplayGame, hence the null-conditional.
        /// </summary>
        public StateController StateController => GameController?.StateController;
        /// <summary>
        /// Gates Update's state stepping and Undo; set true only once GameController.StartGame has
        /// finished, and set false at game over and at the start of a reload.
        /// </summary>
        private bool _canRunGame;
        private bool _isRegisteredForBackButton;
        /// <summary>
        /// True when an undo file is known to exist, either found on disk after startup or just
        /// copied by CreateUndoIfNecessary.
        /// </summary>
        private bool _hasUndo;
        /// <summary>
        /// Starts true so the first proceeding activation makes an undo copy; saves and
        /// ClearUndoFiles set it, and a copy clears it, so at most one copy is taken per save.
        /// </summary>
        private bool _hasSavedSinceLastUndoCopy = true;
        /// <summary>
        /// Read in DisplayGame from PlayerPrefs or DebugHelper, and compared in UpdateBoardStyle to
        /// choose between a material swap and a full rebuild.
        /// </summary>
        private BoardStyle _boardStyle;

        // Runtime data structures
        [NonSerialized]
        private Dictionary<SpiritController, SpiritView> _spiritViews = new Dictionary<SpiritController, SpiritView>();
        /// <summary>
        /// _spiritViews above maps each spirit to the view that currently shows it (the focus view
        /// while that spirit is focused), and FindSpiritView reads it; the map below only ever
        /// holds each spirit's own row view, which focus handling restores.
        /// </summary>
        [NonSerialized]
        private Dictionary<SpiritController, SpiritView> _regularSpiritViews = new Dictionary<SpiritController, SpiritView>();

        /// <summary>
        /// Holds the actions whose did-perform views are still running; while it is not empty,
        /// UpdateUndoButton keeps undo disabled, and a reload stops those views' coroutines.
        /// </summary>
        [NonSerialized]
        private Stack<GameAction> _processingGameActions = new Stack<GameAction>();
        /// <summary>
        /// Every activation that has been activated and not yet deactivated, including prevented
        /// ones, so that lookups, display refreshes and reload cleanup all see it.
        /// </summary>
        [NonSerialized]
        private HashSet<Activation> _processingActivations = new HashSet<Activation>();
        /// <summary>
        /// Activations the tutorial is holding back; the value is the allowProceed flag to pass
        /// when the activation is finally processed.
        /// </summary>
        [NonSerialized]
        private Dictionary<Activation, bool> _preventedActivations = new Dictionary<Activation, bool>();
        /// <summary>
        /// Records the lands each shown status effect was drawn on, so UpdateStatusEffects can diff
        /// it against the effect's current lands.
        /// </summary>
        [NonSerialized]
        private Dictionary<StatusEffectController, HashSet<LandController>> _statusEffectLands = new Dictionary<StatusEffectController, HashSet<LandController>>();

        private Vector3 _focusOnScreenPosition;
        public float AnimationSpeedFactor = 1.0f;


        /// <summary>
        /// Registering here lets Update's ShouldGoBack see the back button; the flag tracks whether
        /// this object is registered, for OnDestroy and WaitForMenuToClose.
        /// </summary>
        private void Awake()
        {
            MenuController.RegisterForBackButton(this);
            _isRegisteredForBackButton = true;
        }

        /// <summary>
        /// The engine log delegates are static, so without these removals they would keep calling
        /// into this object after it is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            Debug.Log("OnDestroy");

            if (_isRegisteredForBackButton)
            {
                MenuController.UnregisterForBackButton(this);
                _isRegisteredForBackButton = false;
            }

            Engine.Model.Log.DebugDelegate -= EngineLogDebugHandler;
            Engine.Model.Log.WarningDelegate -= EngineLogWarningHandler;
            Engine.Model.Log.ErrorDelegate -= EngineLogErrorHandler;

            // Closes the friendly log file that Start opened.
            LogRecorder.CloseFriendlyLogFileOutput();
        }

        /// <summary>
        /// Subscribes to engine logging, hides the HUD, focus view and root canvas, then starts the
        /// setup coroutine that loads and shows the game.
        /// </summary>
        private void Start()
        {
            AnalyticsHelper.LogScreenVisit("GameView");

            Engine.Model.Log.DebugDelegate += EngineLogDebugHandler;
            Engine.Model.Log.WarningDelegate += EngineLogWarningHandler;
            Engine.Model.Log.ErrorDelegate += EngineLogErrorHandler;
            // Every engine message level reaches the handlers at the bottom of the class, and from
            // there the console and the friendly log.
            Engine.Model.Log.Level = LogLevel.All;

            LogRecorder.InitializeFriendlyLog(GameSerializer.GetLogFilePath());
            LogRecorder.WriteFriendlyLogFileOutput("GameView Start");

            // With _canRunGame still false, this leaves the undo button non-interactable until the
            // game is running.
            UpdateUndoButton();

            // Both views start offset and inactive so StartGame and ToggleSpiritFocus can slide
            // them in by the negated offsets.
            HUDView.transform.localPosition += HUDOffSceenOffset;
            HUDView.gameObject.SetActive(false);
            FocusSpiritView.transform.localPosition += FocusAnimationOffset;
            FocusSpiritView.gameObject.SetActive(false);

            // The whole UI stays invisible and ignores clicks until StartGame fades the root
            // canvas in.
            RootCanvasGroup.alpha = 0.0f;
            RootCanvasGroup.blocksRaycasts = false;

            StartCoroutine(SetupGame());
        }

        /// <summary>
        /// Chooses where the game comes from: a NewGameDataContainer from the menu gives a fresh
        /// game, and otherwise an existing continue file is loaded. Either way it then sets up the
        /// tutorial and hands off to DisplayGame. Nothing is loaded unless a MenuController exists
        /// or DebugHelper asks to continue.
        /// </summary>
        private IEnumerator SetupGame()
        {
            Debug.Log("SetupGame");
            // Waiting one frame lets the rest of the scene's Start methods run before loading
            // begins.
            yield return null;
            Game loadedGame = null;
            bool loadFailed = false;

            string overrideLoadGameFilename = null;

            NewGameDataContainer newGameDataContainer = NewGameDataContainer.Instance;
            bool gameTypeChosen = MenuController.Instance != null;
            // overrideLoadGameFilename is null at this point, so the second check is passed null.
            bool continueFileExists = GameSerializer.HasContinue() || GameSerializer.DoesSaveFilenameExist(overrideLoadGameFilename);
            bool isTutorial = false;
            if (gameTypeChosen || DebugHelper.Instance.ContinueGame)
            {
                if (newGameDataContainer != null)
                {

                    Debug.Log("Found new game data container");
                    // A fresh game from the menu takes priority over any continue file; the old
                    // continue is removed and the container object is destroyed once its game has
                    // been created.
                    loadedGame = newGameDataContainer.CreateGame();
                    isTutorial = newGameDataContainer.IsTutorial;

                    GameSerializer.RemoveContinue(false);
                    Destroy(newGameDataContainer.gameObject);
                    newGameDataContainer = null;
                }
                else if (continueFileExists)
                {
                    if (string.IsNullOrEmpty(overrideLoadGameFilename))
                    {
                        Debug.Log("Loading continue file!");
                        // The override branch below only runs when overrideLoadGameFilename is
                        // set, and if that file fails it falls back to the regular continue file.
                        loadedGame = GameSerializer.LoadContinueGame(TutorialManager);
                    }
                    else
                    {
                        Debug.Log("DEV: Trying to load " + overrideLoadGameFilename);
                        loadedGame = GameSerializer.LoadGame(overrideLoadGameFilename, TutorialManager);
                        if (loadedGame == null)
                        {
                            Debug.LogWarning("DEV: Override file failed to load, trying regular continue instead.");
                            loadedGame = GameSerializer.LoadContinueGame(TutorialManager);
                        }
                    }

                    if (loadedGame != null)
                    {
                        LogRecorder.WriteFriendlyLogFileOutput("***** LOADED CONTINUE FILE *****");
                        // loadFailed marks a resumed game here: it is passed on to DisplayGame as
                        // continuingGame and skips the tutorial card stacking below.
                        loadFailed = true;
                        // The tutorial flag for a resumed game comes from the TutorialManager
                        // state left by the loader, which received it as an argument.
                        isTutorial = TutorialManager.IsTutorialEnabled;
                    }
                    else
                    {
                        // Debug.Break pauses the editor player; after this, loadedGame stays null,
                        // so the else branch below also logs and pops to the root menu.
                        Debug.LogError("Failed to load continue file.");
                        Debug.Break();
                        MenuController.PopToRootViewController();
                    }
                }
            }

            // Because this is false here, the DebugStackLocation block in DisplayGame does not run
            // for games started this way.
            bool useDeveloperSetup = false;

            if (loadedGame != null)
            {
                // Post-tutorial hints follow the saved preference only for non-tutorial games;
                // tutorial games leave that setting untouched.
                TutorialManager.EnableTutorial(isTutorial);
                if (!isTutorial)
                {
                    // Set up post-tutorial hints accordingly.
                    TutorialManager.EnablePostTutorialHints(PlayerPrefsX.GetBool("EnablePostTutorialHintsKey"));
                }

                // Card stacking happens only for a fresh tutorial; a resumed tutorial keeps
                // whatever card order its continue file holds.
                if (isTutorial && !loadFailed)
                {
                    AnalyticsHelper.LogTutorialStart();
                    // Enable drums for tutorial games.
                    MusicSwitchPoints.ConfigureForTutorial();

                    // Adjust cards and save file.
                    Debug.Log($"Invader cards: {loadedGame.ExploreSlot.Cards.Select(c => c.Identifier).Reverse().ToRecursiveString()}");
                    // Puts the invader and fear decks into the fixed tutorial orders, then saves,
                    // so the continue file holds the guided-game order.
                    ReorderLocation(loadedGame, loadedGame.ExploreSlot, GameConstants.TutorialInvaderDeckOrder);
                    Debug.Log($"Invader cards after stacking: {loadedGame.ExploreSlot.Cards.Select(c => c.Identifier).Reverse().ToRecursiveString()}");

                    Debug.Log($"Fear cards: {loadedGame.FearDeck.Cards.Select(c => c.Identifier).Reverse().ToRecursiveString()}");
                    ReorderLocation(loadedGame, loadedGame.FearDeck, GameConstants.TutorialFearDeckOrder);
                    Debug.Log($"Fear cards after stacking: {loadedGame.FearDeck.Cards.Select(c => c.Identifier).Reverse().ToRecursiveString()}");

                    // The save comes before the pregame reorder below, so the file keeps the
                    // guided order; after the pregame sequence, StartGame reloads exactly this
                    // file.
                    GameSerializer.SaveForContinue(loadedGame, this.TutorialManager);

                    // Now re-save the same continue game but with the pregame invader cards.
                    ReorderLocation(loadedGame, loadedGame.ExploreSlot, GameConstants.TutorialPregameInvaderDeckOrder);
                    Debug.Log($"Invader cards for pregame: {loadedGame.ExploreSlot.Cards.Select(c => c.Identifier).Reverse().ToRecursiveString()}");
                    // Only the in-memory game gets the pregame invader order and pregame changes;
                    // these are never saved over the guided version.
                    TutorialManager.ApplyPregameChanges(loadedGame);
                }

                Debug.Log("Random seed: " + loadedGame.RandomSeed);

                // Log game start analytics.
                SIAnalyticsHelper.LogGameStart(loadedGame, loadFailed);

                // SetupGame finishes only after DisplayGame and its nested StartGame have
                // finished.
                yield return StartCoroutine(DisplayGame(loadedGame, loadFailed, useDeveloperSetup));
            }
            else
            {
                // Reached when no container and no loadable continue file were found, or when no
                // menu and no debug continue were present.
                Debug.LogError("Could not start game!");
                MenuController.PopToRootViewController();
            }
        }

        /// <summary>
        /// Creates the engine controller and connects its hooks to this view. Because the engine
        /// receives this MonoBehaviour's StartCoroutine, its coroutines run on this object, and the
        /// StopAllCoroutines in ReloadFromFile halts them too.
        /// </summary>
        private GameController SetupGameController(Game game)
        {
            GameController gc = new GameController(game);

            gc.StartCoroutine = StartCoroutine;
            gc.ExhaustCoroutine = ExhaustCoroutine;

            // Activation callbacks route into ProcessActivation, HandleExclusiveActivation,
            // ProcessDeactivation and the enabled-changed refresh.
            gc.OnActivationInvoker += HandleActivation;
            gc.OnExclusiveActivationInvoker += HandleExclusiveActivation;
            gc.OnDeactivationInvoker += HandleDeactivation;
            gc.OnActivationsEnabledChangedInvoker += HandleActivationsEnabledChanged;

            // Each Should handler decides whether the engine invokes the matching coroutine
            // handler for an action.
            gc.OnShouldNotifyWillPerformActionInvoker += ShouldHandleWillPerformAction;
            gc.OnWillPerformActionInvoker += HandleWillPerformAction;
            gc.OnShouldNotifyDidPerformActionInvoker += ShouldHandleDidPerformAction;
            gc.OnDidPerformActionInvoker += HandleDidPerformAction;

            // The engine asks for saves and undo clears through these two, which map to
            // SaveIfNecessary and ClearUndoFiles.
            gc.OnSuggestSaveInvoker += HandleSuggestSave;
            gc.OnClearSaveInvoker += HandleClearSave;

            // The field is set before returning because DisplayGame and StartGame read
            // GameController and StateController through it, not through the local.
            this.GameController = gc;

            return gc;
        }

        /// <summary>
        /// Builds every view for a game, whether it is new, resumed or reloaded, then runs
        /// StartGame. ReloadFromFile calls it with continuingGame true, so the tutorial pregame and
        /// developer stacking are skipped on reloads. Spirit row views that already exist are
        /// reused by identifier, and any previous focus is restored.
        /// </summary>
        private IEnumerator DisplayGame(Game game, bool continuingGame, bool useDeveloperSetup)
        {
            Debug.Log($"DisplayGame: {continuingGame}");
            GameController gc = SetupGameController(game);

            // Choose visual style of island.
            if (MenuController.Instance != null)
            {
                // Launched from main menu, use PlayerPrefs.
                _boardStyle = (BoardStyle)PlayerPrefsX.GetInt("Use3DBoard", 1);
            }
            else
            {
                // Debug launched, use DebugHelper.
                _boardStyle = DebugHelper.Instance.BoardStyle;
            }

            // Developer deck stacking and resource tweaks apply only to fresh, non-tutorial games
            // started with developer setup.
            if (useDeveloperSetup && !continuingGame && !IsTutorialEnabled)
            {
                DebugStackLocation(DebugHelper.Instance.StackedInvaderCards, game.ExploreSlot);
                DebugStackLocation(DebugHelper.Instance.StackedMinorPowers, game.MinorPowerDeck);
                DebugStackLocation(DebugHelper.Instance.StackedMajorPowers, game.MajorPowerDeck);
                DebugStackLocation(DebugHelper.Instance.PowersInHand, game.Spirits.First().Hand);
                // The fear deck passes true so that each requested card trades places with a card
                // already in the deck instead of being moved in from elsewhere.
                DebugStackLocation(DebugHelper.Instance.StackedFearCards, game.FearDeck, true);
                DebugStackLocation(DebugHelper.Instance.EarnedFearCards, game.FearEarned);


                if (DebugHelper.Instance.DiscardAllMinorPowers)
                {
                    // ToList takes a snapshot of the deck's cards before they are handed to
                    // AddCards.
                    game.MinorPowerDiscard.AddCards(game.MinorPowerDeck.Cards.ToList());
                }

                foreach (Spirit spirit in game.Spirits)
                {
                    foreach (var elementType in DebugHelper.Instance.InitialElements)
                    {
                        spirit.AdjustElement(elementType, 1);
                    }
                    spirit.AdjustEnergy(DebugHelper.Instance.InitialEnergy);
                }

                // Fear is only overwritten for positive values, so zero leaves the game's own
                // count.
                if (DebugHelper.Instance.InitialFear > 0)
                {
                    game.FearGenerated = DebugHelper.Instance.InitialFear;
                }

                if (DebugHelper.Instance.InitialTerrorLevel != null)
                {
                    // The first terror level card with the requested level is used; if none
                    // matches, a warning is logged and the level stays as it was.
                    var card = game.FearDeck.TerrorLevelCards.Where(c => c.TerrorLevel == DebugHelper.Instance.InitialTerrorLevel.Value).FirstOrDefault();
                    if (card != null)
                    {
                        game.SetTerrorLevelCard(card);
                    }
                    else
                    {
                        Log.Warning($"Debug settings wanted to set the game to Terror Level {DebugHelper.Instance.InitialTerrorLevel.Value}, but a terror level card of that value could not be found.");
                    }
                }

            }

            if (IsTutorialEnabled)
            {
                // On a tutorial reload, the tutorial manager is re-run for the restored state so
                // its guidance matches where the game resumed.
                if (continuingGame && StateController != null)
                {
                    this.TutorialManager.RunState(gc.StateController);
                }

                TutorialManager.CheckGuidedComplete(game);
                // During the guided part of the tutorial, both the undo button and intra-state
                // saving stay off; HandleDidPerformAction turns them on once the guided portion
                // completes.
                bool showUndoButtons = TutorialManager.IsGuidedPortionComplete;
                gc.AllowIntraStateSaving = showUndoButtons;
                UndoButton.gameObject.SetActive(showUndoButtons);
            }
            else
            {
                gc.AllowIntraStateSaving = true;
                UndoButton.gameObject.SetActive(true);
            }

            // Setup debug panel.
            this.DebugPanel.Configure(gc);

            // Setup 2D or 3D board.
            SetupIslandView(_boardStyle);

            // Setup HUD.
            this.HUDView.Configure(gc);

            // Deal with focus reset.
            SpiritController resetFocus = null;
            // On a reload, the focus view is still active and still shows the old controller. Its
            // spirit is remembered and the view is turned off so ToggleSpiritFocus later takes its
            // focusing path with the new controller.
            if (FocusSpiritView.gameObject.activeSelf)
            {
                resetFocus = FocusSpiritView.SpiritController;
                FocusSpiritView.gameObject.SetActive(false);
            }

            // Setup spirit view(s).
            int count = 0;
            foreach (SpiritController spirit in gc.SpiritControllers)
            {
                SpiritView spiritView = null;
                // Keep focus spirit view if possible.
                spiritView = _regularSpiritViews.Values.FirstOrDefault(s => s.SpiritController.Identifier == spirit.Identifier);
                if (spiritView != null)
                {
                    _spiritViews.Remove(spiritView.SpiritController);
                    _regularSpiritViews.Remove(spiritView.SpiritController);
                }
                else
                {
                    // A new view is created only when no row view with this identifier exists, and
                    // it uses the prefab at this spirit's position.
                    spiritView = Instantiate(SpiritViewPrefabs[count], SpiritViewParent);
                }

                ConfigureSpiritView(spiritView, spirit, gc, false);
                // From the third spirit on, each view is paired with the view of the spirit two
                // places earlier; for example, index 2 pairs with 0 and index 3 with 1. Those
                // earlier views are already registered in this loop.
                if (count > 1)
                {
                    SpiritView sisterView = _regularSpiritViews[gc.SpiritControllers.ElementAt(count - 2)];
                    spiritView.SetSisterView(sisterView);
                }
                count++;
            }


            if (resetFocus != null)
            {
                // resetFocus belongs to the discarded controller, so the matching new controller
                // is found by identifier.
                SpiritController originalSpiritController = gc.FindSpiritController(resetFocus.Identifier);
                // No animation and no status-effect refresh here, because StartGame shows all
                // status effects right afterwards.
                yield return StartCoroutine(ToggleSpiritFocus(originalSpiritController, false, false));
            }
            else
            {
                // A single spirit is focused straight away, and in the tutorial its row view is
                // then hidden, leaving only the focus view.
                if (gc.NumberOfSpirits == 1)
                {
                    //  When there is only a single spirit, focus it immediately.
                    yield return StartCoroutine(ToggleSpiritFocus(gc.SpiritControllers.First(), false, false));
                    if (IsTutorialEnabled)
                    {
                        _regularSpiritViews.First().Value.gameObject.SetActive(false);
                    }
                }
            }

            // Music gets the new spirit list and current state on each DisplayGame run, since a
            // reload replaces the controller.
            this.MusicSwitchPoints.SetSpirits(GameController.SpiritControllers.Select(s => s.Identifier));
            this.MusicSwitchPoints.ConfigureForState(GameController.StateController);

            Debug.Log($"Starting game: {continuingGame}");
            yield return StartCoroutine(StartGame(continuingGame));
        }

        /// <summary>
        /// Handles three cases: unfocusing the focused spirit, switching focus to another spirit,
        /// and focusing when nothing is focused. In each case it keeps _spiritViews pointing at the
        /// view that shows each spirit and moves activation buttons with that view. The spirit must
        /// already have a row view in _regularSpiritViews.
        /// </summary>
        public IEnumerator ToggleSpiritFocus(SpiritController spirit, bool animated, bool updateStatusEffects = true)
        {
            Debug.Log($"ToggleSpiritFocus: {spirit.Identifier}");
            SpiritView regularView = _regularSpiritViews[spirit];

            // A zero duration makes the moves and fades happen at once, which DisplayGame relies
            // on when restoring focus.
            float duration = animated ? GameConstants.SpiritFocusDuration : 0;

            if (FocusSpiritView.gameObject.activeSelf)
            {
                //  Already focused, we are either turning off focus on the same spirit, or
                //  we are focusing a different spirit.
                if (FocusSpiritView.SpiritController == spirit)
                {
                    //  The focus spirit is currently focused, and we want to remove focus from it.
                    Debug.Log($"ToggleSpiritFocus removing focus from {spirit.Identifier}");

                    //  Restore status panels to what they were before the focus.  
                    foreach (SpiritView spiritView in _regularSpiritViews.Values)
                    {
                        // Every row view is restored, not only the focused spirit's, because
                        // focusing minimized them all.
                        spiritView.SetMinimized(false, false, animated);
                    }
                    if (regularView.SisterView != null)
                    {
                        Debug.Log($"Minimizing panels on {regularView.SisterView.name}");
                        regularView.SisterView.MinimizePanels(false);
                    }
                    // The spirit's mapping goes back to its row view before reconfiguring, so
                    // later lookups and activations target the row view again.
                    _spiritViews[spirit] = regularView;
                    //  If we have swapped view controllers, swap them back.
                    ConfigureSpiritView(regularView, spirit, GameController, false);
                    // Transfer any activation buttons to original view.
                    FocusSpiritView.TransferActivations(regularView);

                    // Waits for the slide off screen to finish before deactivating, so the view
                    // disappears only once it has left the screen.
                    yield return FocusSpiritView.transform.DOBlendableLocalMoveBy(FocusAnimationOffset, duration)
                        .SetEase(Ease.InCubic).WaitForCompletion();

                    FocusSpiritView.gameObject.SetActive(false);
                }
                else
                {
                    // We are switching the focus spirit to another spirit.
                    Debug.Log($"ToggleSpiritFocus switching focus to {spirit.Identifier}");
                    // The spirit being replaced in the focus view has to be handed back to its own
                    // row view first.
                    SpiritController currentlyFocusedSpirit = FocusSpiritView.SpiritController;
                    SpiritView currentlyFocusedRegularView = _regularSpiritViews[currentlyFocusedSpirit];

                    // Maybe already minimized, like if this is a sister view
                    currentlyFocusedRegularView.SetMinimized(true, false, animated);
                    _spiritViews[currentlyFocusedSpirit] = currentlyFocusedRegularView;

                    Debug.Log($"ToggleSpiritFocus previous focus was on {currentlyFocusedSpirit.Identifier}");
                    ConfigureSpiritView(currentlyFocusedRegularView, currentlyFocusedSpirit, GameController, false);

                    // Transfer any activation buttons to original view.
                    FocusSpiritView.TransferActivations(currentlyFocusedRegularView);
                    // Fade old focus spirit to zero.
                    FocusSpiritView.Fade(0.0f, duration / 2.0f, 0.0f);

                    yield return new WaitForSeconds(duration / 2.0f);
                    // Actually swap the spirit controller for the new spirit.
                    ConfigureSpiritView(FocusSpiritView, spirit, GameController, true);
                    // Transfer any activation buttons to focus view.
                    regularView.TransferActivations(FocusSpiritView);
                    // Maybe will already be minimized because this spirit is in line with the spirit we are focusing
                    regularView.SetMinimized(true, true, animated);
                    FocusSpiritView.Fade(1.0f, duration / 2.0f, 0.0f);
                }
            }
            else
            {
                //  Not focused, let's focus.
                Debug.Log($"ToggleSpiritFocus focusing on {spirit.Identifier}");
                foreach (SpiritView spiritView in _regularSpiritViews.Values)
                {
                    // All row views are minimized; the second argument is true only for the spirit
                    // that is gaining focus.
                    spiritView.SetMinimized(true, spiritView.SpiritController == spirit, animated);
                }

                // The view is activated before it is configured. The slide below is not awaited,
                // so the coroutine goes on to the status-effect refresh while the view is still
                // moving in.
                FocusSpiritView.gameObject.SetActive(true);
                ConfigureSpiritView(FocusSpiritView, spirit, GameController, true);
                // Transfer any activation buttons to focus view.
                _regularSpiritViews[spirit].TransferActivations(FocusSpiritView);

                //  -FocusAnimationOffset because we are moving away from the offset and to the default position.
                FocusSpiritView.transform.DOBlendableLocalMoveBy(-FocusAnimationOffset, duration)
                    .SetEase(Ease.OutCubic);
            }

            // Update status effects after swap.
            if (updateStatusEffects)
            {
                // Status effects are redrawn because the view that shows a spirit may have just
                // changed.
                foreach (var effectController in GameController.StatusEffectControllers)
                {
                    ShowStatusEffect(effectController);
                }
            }
        }

        /// <summary>
        /// Points a spirit view at a spirit and registers it in the lookup maps; only row views,
        /// not the focus view, go into _regularSpiritViews and get a focus button. Existing button
        /// listeners are removed first, so reconfiguring on a reload or focus change does not stack
        /// extra handlers.
        /// </summary>
        private void ConfigureSpiritView(SpiritView spiritView, SpiritController spirit, GameController gc, bool isFocus)
        {
            spiritView.Configure(spirit, FullCardPanel, s => gc.SpiritControllers, true);
            _spiritViews[spirit] = spiritView;
            if (!isFocus)
            {
                _regularSpiritViews[spirit] = spiritView;

                // The regular spirit's focus toggle button and zoomed in panel for its discard card stack.
                spiritView.FocusToggleButton.onClick.RemoveAllListeners();
                spiritView.FocusToggleButton.onClick.AddListener(() =>
                {
                    // The button is disabled as soon as it is clicked, so repeated taps cannot
                    // start overlapping toggle coroutines.
                    spiritView.FocusToggleButton.interactable = false;
                    StartCoroutine(ToggleSpiritFocus(spirit, true));
                });
            }


            // The name is overwritten below for the focus view, so in the hierarchy the two views
            // for one spirit can be told apart.
            spiritView.name = spirit.Identifier;
            spiritView.DiscardView.InspectorPanel = InspectorPanel;
            spiritView.ProgressionDeckView.InspectorPanel = InspectorPanel;

            spiritView.RestoreRevealedCardsButton.onClick.RemoveAllListeners();
            spiritView.RestoreRevealedCardsButton.onClick.AddListener(() =>
            {
                RevealedCardsArea.ShowForSpiritView(spiritView);
            });
            // The restore button is visible only while the reveal area is showing cards for this
            // spirit.
            spiritView.RestoreRevealedCardsButton.gameObject.SetActive(RevealedCardsArea.IsShowingForSpirit(spirit));

            if (isFocus)
            {
                //  Name the focus view distinctly to tell it apart while debugging.
                spiritView.name = "Focus " + spirit.Identifier;
            }
        }

        /// <summary>
        /// Finishes the island and shows status effects, then either runs the tutorial pregame and
        /// reloads, or fades the game in and starts the engine. Once the engine's StartGame
        /// returns, _canRunGame is set and Update begins stepping states.
        /// </summary>
        private IEnumerator StartGame(bool continuingGame)
        {
            Debug.Log("StartGame: " + continuingGame);

            // Finish island visual.
            IslandView.FinishConfiguration();
            // Land numbers follow the saved preference, which is read each time the island is
            // built.
            IslandView.ShowLandNumbers(PlayerPrefsX.GetBool("ShowLandNumbers"));

            // Switch music based on initial game state.
            this.MusicSwitchPoints.ConfigureForState(GameController.StateController);

            // Show status effects for Location Controllers that have them.
            foreach (var effectController in GameController.StatusEffectControllers)
            {
                ShowStatusEffect(effectController);
            }

            // Show scenario-specific views.
            if (continuingGame && GameController.ScenarioController is GuardTheIslesHeartScenarioController scenarioController)
            {
                // Scenario effects on inner lands are restored only for resumed games.
                foreach (var landController in scenarioController.InnerLands)
                {
                    IslandView.FindLandView(landController).ShowScenarioEffect(scenarioController);
                }
            }

            // Check spirit starting setups for disabled progression that could influence init-on-board achievements.
            SISocialHelper.CheckForDisabledProgression(GameController.SpiritControllers);

            // For aesthetics, wait for the game to show.
            yield return new WaitForSeconds(0.5f);

            // The tutorial pregame runs on the in-memory pregame deck order; afterwards the saved
            // guided version replaces it.
            if (!continuingGame && IsTutorialEnabled)
            {
                // Run pregame sequence.
                Debug.Log("Running tutorial pregame sequence");
                yield return StartCoroutine(TutorialManager.RunPregameSequence(GameController));

                // Wait for any undo buttons or such to be clicked. 
                while (ShouldBlockNextState())
                {
                    // The reload waits, a frame at a time, until no blocking panel or extra scene
                    // is holding the next state.
                    yield return null;
                }

                // Turn dimming panel back up.
                TopDimmingPanel.Show(true, false);

                yield return new WaitForSeconds(1);

                // Reload game file and start guided sequence.
                Debug.Log("Pregame complete, reloading start of game file");
                // ReloadFromFile stops every coroutine, this one included, and runs DisplayGame
                // with continuingGame true, so this branch is not taken again.
                ReloadFromFile(GameSerializer.GetContinueGameFileName(), true);
            }
            else
            {
                // A continue file is written before the engine starts, unless the game is already
                // over.
                SaveIfNecessary();

                // Hide the dimming panel on top of everything if it is showing.
                if (TopDimmingPanel.gameObject.activeSelf)
                {
                    // Waiting the fade duration lets the top dimming panel finish hiding before
                    // the root canvas fades in.
                    TopDimmingPanel.Hide(true);
                    yield return new WaitForSeconds(GameConstants.FadeDuration);
                }

                // Show the game if it has not yet appeared.
                if (RootCanvasGroup.alpha < 1)
                {
                    // Only the first start fades in; after a reload the canvas is already at full
                    // alpha and this is skipped.
                    RootCanvasGroup.DOFade(1, 1.0f);
                    RootCanvasGroup.blocksRaycasts = true;
                    yield return new WaitForSeconds(1.0f);
                }

                // Show HUD.
                if (!HUDView.gameObject.activeSelf)
                {
                    // Slides the HUD back on screen by the negated offset that Start added.
                    HUDView.gameObject.SetActive(true);
                    HUDView.transform.DOBlendableLocalMoveBy(-HUDOffSceenOffset, 0.5f);
                    yield return new WaitForSeconds(0.5f);
                }

                // Run the game itself.
                yield return StartCoroutine(GameController.StartGame(continuingGame, false));

                // Yay!
                _canRunGame = true;

                // Undo availability is read from the files on disk, so a resumed or reloaded game
                // keeps any undo files saved earlier.
                var fileName = GameSerializer.GetLastUndoFileName();
                _hasUndo = fileName != null;
                UpdateUndoButton();


                // If the menu was opened during setup, this waits for it to close so the back
                // button gets registered again.
                if (MenuPanel.gameObject.activeSelf)
                {
                    yield return StartCoroutine(WaitForMenuToClose());
                }
            }

        }

        /// <summary>
        /// Detaches the engine from this view before a reload, so the old controller no longer
        /// starts coroutines on this object or calls its handlers; the field is then cleared for
        /// DisplayGame to refill.
        /// </summary>
        private void CleanupGameController()
        {
            Debug.Log("CleanupGameController");
            var gc = GameController;
            if (gc != null)
            {
                // Clearing the coroutine delegates leaves the old controller no way to start more
                // coroutines on this object.
                gc.StartCoroutine = null;
                gc.ExhaustCoroutine = null;

                gc.OnActivationInvoker -= HandleActivation;
                gc.OnDeactivationInvoker -= HandleDeactivation;

                gc.OnShouldNotifyWillPerformActionInvoker -= ShouldHandleWillPerformAction;
                gc.OnWillPerformActionInvoker -= HandleWillPerformAction;
                gc.OnShouldNotifyDidPerformActionInvoker -= ShouldHandleDidPerformAction;
                gc.OnDidPerformActionInvoker -= HandleDidPerformAction;

                gc.OnSuggestSaveInvoker -= HandleSuggestSave;
                gc.OnClearSaveInvoker -= HandleClearSave;

                this.GameController = null;
            }
        }

        /// <summary>
        /// Draws an effect that has a source onto its lands and spirits, attaching the view of the
        /// power that caused it when one can be found. A repeat-power effect with a specific power
        /// is skipped. The lands it was drawn on are recorded for UpdateStatusEffects.
        /// </summary>
        public void ShowStatusEffect(StatusEffectController effect)
        {
            Debug.Log("Show status effect: " + effect);
            // Power that started the status.
            if (effect.SourceController != null && (!(effect is RepeatPowerStatusEffectController repeatPower) || repeatPower.SpecificPower == null))
            {
                Debug.Log("Status effect has a source: " + effect.SourceController);
                PowerView powerView = null;
                // The source power's view is used first, then the power view inside the source
                // card's view; if neither is found, the effect is shown with no power view.
                if (effect.SourcePowerController != null)
                {
                    Debug.Log("Source power: " + effect.SourcePowerController);
                    powerView = FindPowerView(effect.SourcePowerController);
                }
                else if (effect.SourceCardController != null)
                {
                    Debug.Log("Source card: " + effect.SourceCardController);
                    if (FindCardView(effect.SourceCardController) is PowerCardView powerCardView)
                    {
                        powerView = powerCardView.PowerView;
                    }
                }

                var lands = effect.Lands;
                if (lands != null)
                {
                    // The lands are recorded even when the list is empty, so lands added later
                    // still get drawn; effects with null lands are never recorded and never
                    // diffed.
                    _statusEffectLands[effect] = new HashSet<LandController>(lands);
                    if (lands.Any())
                    {
                        Debug.Log($"Lands: {lands.ToRecursiveString()}");
                        foreach (LandController land in lands)
                        {
                            IslandView.FindLandView(land).ShowStatusEffect(effect, powerView);
                        }
                    }
                }

                var spirits = effect.Spirits;
                if (spirits != null && spirits.Any())
                {
                    Debug.Log($"Spirits: {spirits.ToRecursiveString()}");
                    foreach (SpiritController spirit in spirits)
                    {
                        // FindSpiritView reads _spiritViews, so a focused spirit's effect is drawn
                        // on the focus view.
                        FindSpiritView(spirit).ShowStatusEffect(effect, powerView);
                    }
                }
            }
        }

        /// <summary>
        /// Removes an effect from every land and spirit view it lists now, then drops its recorded
        /// lands. Lands that UpdateStatusEffects drew are covered only if they are still in the
        /// effect's current list.
        /// </summary>
        public void HideStatusEffect(StatusEffectController effect)
        {
            if (effect.SourceController != null)
            {
                var lands = effect.Lands;
                if (lands != null && lands.Any())
                {
                    Debug.Log($"Lands: {lands.ToRecursiveString()}");
                    foreach (LandController land in lands)
                    {
                        IslandView.FindLandView(land).HideStatusEffect(effect);
                    }
                }

                var spirits = effect.Spirits;
                if (spirits != null && spirits.Any())
                {
                    Debug.Log($"Spirits: {spirits.ToRecursiveString()}");
                    foreach (SpiritController spirit in spirits)
                    {
                        FindSpiritView(spirit).HideStatusEffect(effect);
                    }
                }
            }

            if (_statusEffectLands.ContainsKey(effect))
            {
                _statusEffectLands.Remove(effect);
            }
        }

        /// <summary>
        /// Runs after each performed action. For every recorded effect, it shows the effect on
        /// lands that were added and hides it on lands that are gone, updating the record. For
        /// example, recorded {A,B} and current {B,C} shows C, hides A, and leaves {B,C}. Newly
        /// added lands get no power view.
        /// </summary>
        private void UpdateStatusEffects()
        {
            foreach (var effect in GameController.StatusEffectControllers)
            {
                if (_statusEffectLands.ContainsKey(effect))
                {
                    var oldLands = _statusEffectLands[effect];
                    var lands = effect.Lands;
                    // ToList fixes both differences before the loops change oldLands; the removal
                    // loop would otherwise be enumerating oldLands while removing from it, which
                    // throws.
                    var addedLands = lands.Except(oldLands).ToList();
                    var removedLands = oldLands.Except(lands).ToList();

                    if (addedLands.Count > 0)
                    {
                        Debug.Log($"UpdateStatusEffects: added lands {addedLands.ToRecursiveString()}");
                        foreach (LandController land in addedLands)
                        {
                            IslandView.FindLandView(land).ShowStatusEffect(effect, null);
                            oldLands.Add(land);
                        }
                    }

                    if (removedLands.Count > 0)
                    {
                        Debug.Log($"UpdateStatusEffects: removed lands {removedLands.ToRecursiveString()}");
                        foreach (LandController land in removedLands)
                        {
                            IslandView.FindLandView(land).HideStatusEffect(effect);
                            oldLands.Remove(land);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reorders a location's cards so the named ones come first in the reversed card list. Each
        /// identifier's card is swapped into slot i, and then every card is passed to SetBottomCard
        /// in list order. For example, reversed [X,Y,Z] with identifiers [Z] becomes [Z,Y,X]. An
        /// identifier with no matching card makes First throw.
        /// </summary>
        private void ReorderLocation(Game game, Location location, IEnumerable<string> identifiers)
        {
            var identifiersToMove = location.Cards.Reverse().ToList();
            // identifiers is enumerated again by Count and ElementAt on each pass, so it should be
            // a list or array.
            for (var i = 0; i < identifiers.Count(); i++)
            {
                var id = identifiers.ElementAt(i);
                var cardToMove = identifiersToMove.First(c => c.Identifier == id);
                var position = identifiersToMove.IndexOf(cardToMove);
                identifiersToMove.Swap(position, i);
            }
            foreach (Card card in identifiersToMove)
            {
                location.SetBottomCard(card);
            }
        }

        /// <summary>
        /// Developer stacking. It does nothing when identifiers is null and skips empty entries.
        /// Cards are handled in reverse order, so the first identifier is the last one placed on
        /// top. With replacingFear, each named card trades places with one of the cards currently
        /// on top instead of being moved in from another location.
        /// </summary>
        private void DebugStackLocation(IEnumerable<string> identifiers, Location location, bool replacingFear = false)
        {
            if (identifiers != null)
            {
                // The count includes empty entries, so there is at least one candidate card for
                // each non-empty identifier, provided the location holds that many cards.
                List<Card> cardsToMove = location.Cards.Reverse().Take(identifiers.Count()).ToList();
                var filteredIdentifiers = identifiers.Where(i => !string.IsNullOrEmpty(i));
                foreach (var identifier in filteredIdentifiers.Reverse())
                {
                    var cardController = GameController.FindCardController(identifier);
                    if (cardController != null)
                    {
                        if (replacingFear)
                        {
                            var cardToForceReorder = cardsToMove.First();
                            cardsToMove.RemoveAt(0);
                            location.RemoveCard(cardToForceReorder);
                            // IndexOf is evaluated after the removal, so the displaced card goes
                            // into the named card's current slot, and the named card is then put
                            // on top.
                            location.AddCard(cardToForceReorder, toIndex: location.Cards.IndexOf(cardController.Card));
                            location.SetTopCard(cardController.Card);
                        }
                        else
                        {
                            // A card with no owner location is left where it is, though a power
                            // card still gets its owning spirit set below.
                            if (cardController.OwnerLocationController != null)
                            {
                                // Remove from current spot.
                                cardController.OwnerLocationController.Location.RemoveCard(cardController.Card);

                                // Add to new spot.
                                location.AddCard(cardController.Card);
                                location.SetTopCard(cardController.Card);
                            }
                        }

                        // If it is a power card in a spirit's hand, also set its owning spirit.
                        if (cardController is PowerCardController && location.LocationType == LocationType.Hand)
                        {
                            (cardController as PowerCardController).PowerCard.SetOwnerSpirit(location.Owner as Spirit);
                        }
                    }
                    else
                    {
                        // A missing identifier logs an error and pauses the editor; the remaining
                        // identifiers are still processed.
                        Debug.LogError("DEBUG: Could not find card: " + identifier);
                        Debug.Break();
                    }
                }
            }
        }

        /// <summary>
        /// Handles the back and Android menu buttons, then advances the game. Once running, each
        /// frame either enters the next engine state or processes at most one intent, and nothing
        /// runs after game over.
        /// </summary>
        private void Update()
        {
            if (MenuController.ShouldGoBack(this))
            {
                // Unregistering while the menu is open keeps further back presses from reopening
                // it; WaitForMenuToClose registers again once the panel closes.
                MenuController.UnregisterForBackButton(this);
                _isRegisteredForBackButton = false;

                ShowMenu();
                StartCoroutine(WaitForMenuToClose());
            }
            else if (AndroidHelper.IsMenuButtonPressed())
            {
                if (MenuPanel.gameObject.activeSelf)
                {
                    HideMenu();
                }
                else
                {
                    ShowMenu();
                }
            }

            // _canRunGame stays false until StartGame finishes and during reloads, so no state or
            // intent runs against a half-built view.
            if (_canRunGame && GameController != null)
            {
                if (GameController.IsGameOver)
                {
                    Debug.Log("Game over!");
                    _canRunGame = false;
                    return;
                }

                // Entering the next state has priority; intents are only looked at on frames when
                // no state change is ready or allowed.
                if (GameController.IsReadyToEnterNextState && !ShouldBlockNextState())
                {
                    Debug.Log("Update calling EnterNextState. Current is " + (StateController?.ToShortString() ?? "null"));
                    StartCoroutine(GameController.EnterNextState());
                }
                else
                {
                    var nextIntent = IntentManager.GetNextIntent();
                    // An intent is handed to ProcessNextIntent only when no blocker objects to it.
                    if (nextIntent != null && !ShouldBlockIntent(nextIntent))
                    {
                        IntentManager.ProcessNextIntent();
                    }
                }
            }
        }

        /// <summary>
        /// While a second scene is loaded, every action waits; otherwise any one blocking panel can
        /// hold it. HandleWillPerformAction polls this every frame.
        /// </summary>
        private bool ShouldBlockGameAction(GameAction action)
        {
            bool result = false;

            if (SceneManager.sceneCount > 1)
            {
                result = true;
            }
            else
            {
                result = BlockingPanels.Any(p => p.ShouldBlockGameAction(action));
            }

            return result;
        }

        private bool ShouldBlockIntent(Intent intent)
        {
            bool result = false;
            // Intents from a StartOfGameActivation are never blocked, not even by an extra scene
            // or a blocking panel.
            if (!(intent.Activation is StartOfGameActivation))
            {
                if (SceneManager.sceneCount > 1)
                {
                    result = true;
                }
                else
                {
                    result = BlockingPanels.Any(p => p.ShouldBlockIntent(intent));
                }
            }
            return result;
        }

        /// <summary>
        /// Checked both by Update before entering the next state and by the tutorial pregame wait
        /// in StartGame.
        /// </summary>
        private bool ShouldBlockNextState()
        {
            bool result = false;

            if (SceneManager.sceneCount > 1)
            {
                result = true;
            }
            else
            {
                result = BlockingPanels.Any(p => p.ShouldBlockNextState(GameController));
            }

            return result;
        }

        public void ShowMenu()
        {
            MenuPanel.gameObject.SetActive(true);
        }

        public void HideMenu()
        {
            MenuPanel.gameObject.SetActive(false);
        }

        /// <summary>
        /// Polls every frame until the menu panel is inactive. It registers again only if the
        /// back-button path unregistered, so opening the menu with the Android button does not
        /// register twice.
        /// </summary>
        private IEnumerator WaitForMenuToClose()
        {
            while (MenuPanel.gameObject.activeSelf)
            {
                yield return null;
            }

            if (!_isRegisteredForBackButton)
            {
                MenuController.RegisterForBackButton(this);
                _isRegisteredForBackButton = true;
            }
        }



        public SpiritView FindSpiritView(SpiritController spirit)
        {
            // The dictionary indexer throws KeyNotFoundException for a spirit without a view; for
            // a focused spirit it returns the focus view.
            return _spiritViews[spirit];
        }

        public IEnumerable<SpiritView> FindSpiritViews(SpiritController spirit)
        {
            // When a spirit is not focused, both maps hold the same row view and the set has one
            // element; when it is focused, it also holds the focus view.
            return new HashSet<SpiritView>{ _spiritViews[spirit], _regularSpiritViews[spirit] };
        }

        /// <summary>
        /// Finds a location's view in a fixed order: reveal locations from the reveal area first,
        /// then spirit-owned locations from the spirit's current view, then lands from the island,
        /// and anything else from the HUD.
        /// </summary>
        public LocationView FindLocationView(LocationController location)
        {
            LocationView locationView;

            if (location.LocationType == LocationType.Reveal)
            {
                locationView = RevealedCardsArea.FindLocationView(location);
            }
            else if (location.Owner is SpiritController spirit)
            {
                locationView = FindSpiritView(spirit).FindLocationView(location);
            }
            else if (location is LandController landController)
            {
                locationView = IslandView.FindLandView(landController);
            }
            else
            {
                locationView = HUDView.FindLocationView(location);
            }

            return locationView;
        }

        /// <summary>
        /// Looks in the reveal area, then the inspector panel, then the view of the card's owning
        /// location, and finally the HUD fear inspector for fear cards. Only active panels are
        /// searched, and allowInspectorView=false skips the inspector. A null card logs an error,
        /// pauses the editor and returns null; a card that cannot be found logs a warning and
        /// returns null.
        /// </summary>
        public CardView FindCardView(CardController card, bool allowInspectorView = true)
        {
            CardView result = null;
            if (card == null)
            {
                Debug.LogError("FindCardView called with null card!");
                Debug.Break();
                return null;
            }

            if (result == null && RevealedCardsArea.isActiveAndEnabled)
            {
                result = RevealedCardsArea.FindCardView(card);
            }

            if (result == null && allowInspectorView && InspectorPanel.isActiveAndEnabled)
            {
                result = InspectorPanel.LocationView.FindCardView(card);
            }

            if (result == null && card.OwnerLocationController != null)
            {
                var locationView = FindLocationView(card.OwnerLocationController);
                if (locationView != null)
                {
                    result = locationView.FindCardView(card);
                }
            }

            if (result == null && card.IsFearCard)
            {
                result = HUDView.FindCardViewInFearInspector(card);
            }

            if (result == null)
            {
                Debug.LogWarning($"FindCardView could not find card: {card} owner location: {card.OwnerLocationController}");
            }

            return result;
        }

        /// <summary>
        /// Looks in the same order as FindCardView for the first two panels, then in the owning
        /// spirit's current view, searching its play area before its hand. A power with no owner
        /// spirit is found only in the reveal area or inspector.
        /// </summary>
        public PowerView FindPowerView(PowerController power, bool allowInspectorView = true)
        {
            PowerView result = null;
            if (power == null)
            {
                Debug.LogError("FindPowerView called with null power!");
                Debug.Break();
                return null;
            }

            if (result == null && RevealedCardsArea.isActiveAndEnabled)
            {
                result = RevealedCardsArea.FindPowerView(power);
            }

            if (result == null && allowInspectorView && InspectorPanel.isActiveAndEnabled)
            {
                result = InspectorPanel.LocationView.FindPowerView(power);
            }

            if (result == null && power.OwnerSpiritController != null)
            {
                var spirit = FindSpiritView(power.OwnerSpiritController);

                // Search in play area first.
                result = spirit.PlayAreaView.FindPowerView(power);

                // Then look in hand.
                if (result == null)
                {
                    result = spirit.HandView.FindPowerView(power);
                }
            }

            if (result == null)
            {
                Debug.LogWarning($"FindPowerView could not find power: {power}");
            }

            return result;
        }

        /// <summary>
        /// In the tutorial, every action is routed to HandleWillPerformAction, so even actions
        /// without a will-perform view wait for blocking panels.
        /// </summary>
        private bool ShouldHandleWillPerformAction(GameAction action)
        {
            if (IsTutorialEnabled)
            {
                return true;
            }

            var view = this.GameActionViewFactory.GetViewForAction(action, this);
            return view != null && view.ImplementsWillPerformAction;
        }

        /// <summary>
        /// Waits while the action is blocked, and only then asks the factory for a view, so the
        /// view is built after the blockers have cleared.
        /// </summary>
        private IEnumerator HandleWillPerformAction(GameAction action)
        {
            Debug.Log($"HandleWillPerformAction start: {action} (Source: {action.SourceController}) (SourceActivation: {action.SourceActivation})");

            //  Block here if we need to before getting coroutine for action.
            while (ShouldBlockGameAction(action))
            {
                yield return null;
            }

            var view = this.GameActionViewFactory.GetViewForAction(action, this);
            if (view != null && view.ImplementsWillPerformAction)
            {
                yield return StartCoroutine(view.WillPerformAction(action));
            }
        }

        /// <summary>
        /// In the tutorial, every action is routed to HandleDidPerformAction so the tutorial
        /// manager sees them all.
        /// </summary>
        private bool ShouldHandleDidPerformAction(GameAction action)
        {
            if (IsTutorialEnabled)
            {
                return true;
            }

            GameActionView view = this.GameActionViewFactory.GetViewForAction(action, this);
            return view != null && view.ImplementsDidPerformAction;
        }

        /// <summary>
        /// Plays the action's view while the action is on _processingGameActions, which keeps undo
        /// disabled. Afterwards it updates status-effect lands and music activity, and in the
        /// tutorial releases activations that are no longer prevented, and enables undo once the
        /// guided portion is done.
        /// </summary>
        private IEnumerator HandleDidPerformAction(GameAction action)
        {
            Debug.Log($"HandleDidPerformAction start: {action}");
            LogRecorder.WriteFriendlyLogFileOutput($"DidPerformAction: {action}");

            _processingGameActions.Push(action);
            UpdateUndoButton();

            var view = this.GameActionViewFactory.GetViewForAction(action, this);
            if (view != null && view.ImplementsDidPerformAction)
            {
                yield return StartCoroutine(view.DidPerformAction(action));
            }

            // The Count check keeps Pop from throwing if the stack was cleared meanwhile, as
            // ReloadFromFile does.
            if (_processingGameActions.Count > 0)
            {
                _processingGameActions.Pop();
            }
            UpdateUndoButton();

            UpdateStatusEffects();

            // Tell music player this spirit is inactive, if it is.
            if (action.SourceSpiritController != null)
            {
                // Each action with a source spirit lowers that spirit's music activity by 1.
                MusicSwitchPoints.DecreaseSpiritActivity(new string[] { action.SourceSpiritController.Identifier }, 1);
            }

            // Tutorial manager may have something to say about this.
            if (IsTutorialEnabled || ArePostTutorialHintsEnabled)
            {
                bool tutorialHintShown = TutorialManager.HandleDidPerformGameAction(action);

                // Handle subtle tutorial interactions.
                if (IsTutorialEnabled)
                {
                    // ToList snapshots the keys because the loop removes entries. Each released
                    // activation is replayed with its stored allowProceed flag and checkPrevent
                    // false, so it is not caught again.
                    foreach (Activation activation in _preventedActivations.Keys.ToList())
                    {
                        if (!TutorialManager.ShouldPreventActivation(activation))
                        {
                            // Unprevent it.
                            Debug.Log("Processing " + activation.Identifier);
                            bool allowedProceed = _preventedActivations[activation];
                            _preventedActivations.Remove(activation);
                            ProcessActivation(activation, allowedProceed, false);
                        }
                    }
                    if (tutorialHintShown)
                    {
                        // After the tutorial shows a hint, one frame is yielded before the
                        // guided-complete check.
                        yield return null;
                    }
                    // Finishing the guided portion turns on the undo button and intra-state
                    // saving, which DisplayGame kept off.
                    if (TutorialManager.IsGuidedPortionComplete)
                    {
                        UndoButton.gameObject.SetActive(true);
                        GameController.AllowIntraStateSaving = true;
                    }
                }
            }
        }

        /// <summary>
        /// Releases every prevented activation whose identifier contains the given text, replaying
        /// each with its stored allowProceed flag and without checking prevention again.
        /// </summary>
        public void AllowActivations(string partialIdentifier)
        {
            //  Unprevent them.
            foreach (Activation activation in _preventedActivations.Keys.ToList())
            {
                if (activation.Identifier.Contains(partialIdentifier))
                {
                    // Unprevent it.
                    Debug.Log("Allowing activation " + activation.Identifier);
                    bool allowedProceed = _preventedActivations[activation];
                    _preventedActivations.Remove(activation);
                    ProcessActivation(activation, allowedProceed, false);
                }
            }
        }

        /// <summary>
        /// The Will step runs synchronously, so any undo copy is made before the activation's
        /// Proceed coroutine starts.
        /// </summary>
        public void ProceedWithActivation(Activation activation)
        {
            Debug.Log($"ProceedWithActivation: {activation}");
            WillProceedWithActivation(activation);
            StartCoroutine(ProceedWithActivationCoroutine(activation));
        }

        IEnumerator ProceedWithActivationCoroutine(Activation activation)
        {
            LogRecorder.WriteFriendlyLogFileOutput($"GameViewController calling Proceed: {activation}");
            yield return StartCoroutine(activation.Proceed());
            ProceededWithActivation(activation);
        }

        /// <summary>
        /// Marks the activation as about to proceed and refreshes the views. Before anything other
        /// than a start-of-game activation, it takes an undo copy if a save has happened since the
        /// last copy.
        /// </summary>
        public void WillProceedWithActivation(Activation activation)
        {
            activation.ViewWillCallProceed = true;

            UpdateActivationDisplays();

            // Create undo copy of game state before this activation happens.
            if (!(activation is StartOfGameActivation))
            {
                CreateUndoIfNecessary();
            }
        }

        /// <summary>
        /// Clears the flag set in WillProceedWithActivation and refreshes the displays; the
        /// exclusive and normal paths both call it after Proceed finishes.
        /// </summary>
        public void ProceededWithActivation(Activation activation)
        {
            activation.ViewWillCallProceed = false;
            UpdateActivationDisplays();
        }

        /// <summary>
        /// Prevented activations are skipped, because their views were never activated.
        /// </summary>
        private void UpdateActivationDisplays()
        {
            foreach (Activation activation in _processingActivations)
            {
                if (!IsActivationPrevented(activation))
                {
                    var view = this.ActivationViewFactory.GetViewForActivation(activation, this);
                    if (view != null)
                    {
                        view.UpdateDisplay(activation);
                    }
                }
            }
        }

        /// <summary>
        /// Every activation is added to _processingActivations, even a prevented one, so cleanup
        /// and lookups see it. A prevented activation keeps its allowProceed flag and goes to the
        /// tutorial. Any other activation gets its view activated, music switched and tutorial
        /// notified. Activations with no view are still tracked.
        /// </summary>
        public void ProcessActivation(Activation activation, bool allowProceed, bool checkPrevent = true)
        {
            _processingActivations.Add(activation);

            if (checkPrevent && IsTutorialEnabled && this.TutorialManager.ShouldPreventActivation(activation))
            {
                Debug.Log("Preventing activation: " + activation.Identifier);
                // The stored flag is what AllowActivations and HandleDidPerformAction pass to
                // ProcessActivation when they release the activation.
                _preventedActivations[activation] = allowProceed;
                this.TutorialManager.HandlePreventedActivation(activation);
            }
            else
            {
                ActivationView view = this.ActivationViewFactory.GetViewForActivation(activation, this);
                if (view != null)
                {
                    // Switch music for activation.
                    this.MusicSwitchPoints.HandleActivation(activation);

                    view.Activate(activation, allowProceed);
                    if (IsTutorialEnabled || ArePostTutorialHintsEnabled)
                    {
                        this.TutorialManager.HandleDidProcessActivation(activation, view);
                    }
                }
            }
        }

        /// <summary>
        /// Deactivates the view and music for an activation and stops tracking it, including any
        /// prevented entry, so a prevented activation that ends is never released later.
        /// </summary>
        public void ProcessDeactivation(Activation activation)
        {
            var view = this.ActivationViewFactory.GetViewForActivation(activation, this);
            if (view != null)
            {
                view.Deactivate(activation);
            }

            // Switch music for activation deactivation.
            this.MusicSwitchPoints.HandleDeactivation(activation);

            _processingActivations.Remove(activation);
            if (_preventedActivations.ContainsKey(activation))
            {
                _preventedActivations.Remove(activation);
            }
        }

        public bool IsActivationPrevented(Activation activation)
        {
            return _preventedActivations.ContainsKey(activation);
        }

        /// <summary>
        /// Activates every choice in the group with allowProceed false, then loops until the group
        /// is finished. Each time, it waits for any enabled activation whose view has given the
        /// needed information, proceeds with the first one found, and waits for it to finish.
        /// </summary>
        private IEnumerator HandleExclusiveActivation(IEnumerable<Activation> activations, ActivationGroup group)
        {
            Debug.Log($"HandleExclusiveActivation: {activations.ToRecursiveString()}");

            //  First, make sure all activations are activated.
            foreach (var activation in activations)
            {
                // allowProceed is false, so the views only gather input and this coroutine calls
                // Proceed itself.
                ProcessActivation(activation, false);
            }

            //  Until the group is finished, proceed with whichever activation
            //  a view has given the required information.
            while (!group.IsFinished)
            {
                while (!activations.Any(a => a.HasViewGivenInfo && a.IsEnabled))
                {
                    yield return null;
                }

                // If several activations are ready at once, only the first in the group's order
                // proceeds on this pass; the others are checked again on the next pass.
                Activation activationWithInfo = activations.FirstOrDefault(a => a.HasViewGivenInfo && a.IsEnabled);
                Debug.Log($"HandleExclusiveActivation proceeding with: {activationWithInfo}");

                WillProceedWithActivation(activationWithInfo);
                LogRecorder.WriteFriendlyLogFileOutput($"GameViewController calling exclusive Proceed: {activationWithInfo}");
                yield return StartCoroutine(activationWithInfo.Proceed());
                ProceededWithActivation(activationWithInfo);
            }
            Debug.Log("HandleExclusiveActivation finished");
        }

        /// <summary>
        /// The tutorial manager sees the whole batch before any activation is processed, so it can
        /// set up prevention or its own activations first.
        /// </summary>
        private void HandleActivation(IEnumerable<Activation> activations)
        {
            Debug.Log($"HandleActivation: {activations.ToRecursiveString()}");

            if (IsTutorialEnabled)
            {
                // Call tutorial manager first to give it chance to do its own activations.
                foreach (Activation activation in activations)
                {
                    TutorialManager.HandleActivation(activation);
                }
            }

            foreach (Activation activation in activations)
            {
                ProcessActivation(activation, true);
            }
        }

        private void HandleDeactivation(IEnumerable<Activation> activations)
        {
            foreach (Activation activation in activations)
            {
                ProcessDeactivation(activation);
            }
        }

        /// <summary>
        /// Refreshes the views of activations whose enabled state changed, skipping prevented ones,
        /// and lets the tutorial react again to each refreshed view.
        /// </summary>
        private void HandleActivationsEnabledChanged(IEnumerable<Activation> activations)
        {
            foreach (Activation activation in activations)
            {
                if (!IsActivationPrevented(activation))
                {
                    var view = this.ActivationViewFactory.GetViewForActivation(activation, this);
                    if (view != null)
                    {
                        view.UpdateDisplay(activation);
                        if (IsTutorialEnabled || ArePostTutorialHintsEnabled)
                        {
                            this.TutorialManager.HandleDidProcessActivation(activation, view);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// These three lookups ignore prevented activations and return the first match in the set,
        /// or null when none matches.
        /// </summary>
        public UsePowerActivation GetUsePowerActivation(PowerController power)
        {
            return _processingActivations.FirstOrDefault(a => !IsActivationPrevented(a) && a is UsePowerActivation upa && upa.PowerToUse == power) as UsePowerActivation;
        }

        public PlayPowerCardActivation GetPlayCardActivation(CardController card)
        {
            return _processingActivations.FirstOrDefault(a => !IsActivationPrevented(a) && a is PlayPowerCardActivation paf && paf.PowerCardToPlay == card) as PlayPowerCardActivation;
        }

        public SelectCardActivation GetSelectCardActivation(CardController card)
        {
            return _processingActivations.FirstOrDefault(a => !IsActivationPrevented(a) && a is SelectCardActivation sfa && sfa.CardChoices.Contains(card)) as SelectCardActivation;
        }

        private void HandleSuggestSave()
        {
            SaveIfNecessary();
        }

        private void HandleClearSave()
        {
            ClearUndoFiles();
        }

        /// <summary>
        /// Writes the continue file unless the game is over. Setting _hasSavedSinceLastUndoCopy
        /// lets the next proceeding activation take a fresh undo copy.
        /// </summary>
        private void SaveIfNecessary()
        {
            bool readyToSave = true;

            if (GameController.IsGameOver)
            {
                Debug.Log("SaveIfNecessary: not saving because the game is over.");
                readyToSave = false;
            }

            if (readyToSave)
            {
                Debug.Log($"SaveIfNecessary: saving a continue file.");
                LogRecorder.WriteFriendlyLogFileOutput("***** SAVING *****");
                _hasSavedSinceLastUndoCopy = true;
                GameSerializer.SaveForContinue(this.GameController.Game, this.TutorialManager);
            }
        }

        /// <summary>
        /// A copy is taken only once per save. For example, a save, then activation A (copy taken),
        /// then activation B (no copy) leaves undo returning to the state from before A.
        /// </summary>
        private void CreateUndoIfNecessary()
        {
            if (_hasSavedSinceLastUndoCopy)
            {
                GameSerializer.CopyNextUndoFile();
                _hasSavedSinceLastUndoCopy = false;
                _hasUndo = true;
                UpdateUndoButton();
            }
        }

        /// <summary>
        /// Removing the undo files also resets the flag, so the next activation after the clear
        /// takes a new copy.
        /// </summary>
        private void ClearUndoFiles()
        {
            Debug.Log("ClearUndoFiles");
            LogRecorder.WriteFriendlyLogFileOutput("***** CLEARING UNDO FILES *****");
            GameSerializer.RemoveUndoFiles();
            _hasUndo = false;
            _hasSavedSinceLastUndoCopy = true;
            UpdateUndoButton();
        }

        /// <summary>
        /// Undo is usable only while the game is running, an undo file exists, and no action view
        /// is still playing.
        /// </summary>
        private void UpdateUndoButton()
        {
            UndoButton.interactable = _canRunGame && _hasUndo && !(_processingGameActions.Any());
        }

        /// <summary>
        /// A tap before StartGame finishes, or during a reload, is ignored.
        /// </summary>
        public void Undo()
        {
            if (!_canRunGame)
            {
                Debug.LogWarning("Undo cancelled because it was tapped too quickly.");
                return;
            }

            string undoFilename = GameSerializer.GetLastUndoFileName();
            Debug.Log("Last undo filename: " + undoFilename);
            ReloadFromFile(undoFilename, false);
        }

        /// <summary>
        /// Replaces the running game with one loaded from a file. A null name or a failed load does
        /// nothing beyond the undo sound. Otherwise it reads and deletes the file, stops action
        /// views and activations, clears every tracking structure and panel, destroys the island,
        /// writes the bytes back as the continue file, stops all coroutines, detaches the old
        /// controller, and runs DisplayGame again.
        /// </summary>
        private void ReloadFromFile(string filename, bool allowCloudSave)
        {
            Debug.Log($"ReloadFromFile: {filename} allowCloudSave: {allowCloudSave}");
            if (filename != null)
            {
                EffectsHelper.PlayEffect("Undo");

                Game gameFromFile = GameSerializer.LoadGame(filename, TutorialManager, allowCloudSave);

                if (gameFromFile != null)
                {
                    LogRecorder.WriteFriendlyLogFileOutput("***** LOADED FILE: " + filename + " *****");
                    Debug.Log($"ReloadFromFile loaded game successfully");
                    //  We should hang onto the old bytes, in case we need them in the future to do an undo.
                    //  We want to basically set this as the new "continue" file, but it already has all
                    //  relevant undo files from before (sans skipping the first one).
                    var bytes = GameSerializer.ReadBytes(filename, allowCloudSave);
                    // The file's bytes are already in memory, so the file can be deleted here; the
                    // bytes are written back later as the continue file.
                    GameSerializer.DeleteSaveFilename(filename, allowCloudSave);
                    Debug.Log($"ReloadFromFile deleted continue file successfully");

                    // Cleared first so neither Update nor Undo acts while the old views are torn
                    // down.
                    _canRunGame = false;
                    //  Abort processing actions, because we are changing what we are processing.
                    foreach (GameAction gameAction in _processingGameActions)
                    {
                        // The views' coroutines are stopped before the stack is cleared, so their
                        // later Pop and refresh steps never run.
                        GameActionView gav = this.GameActionViewFactory.GetViewForAction(gameAction, this);
                        if (gav != null)
                        {
                            gav.StopAllCoroutines();
                        }
                    }
                    _processingGameActions.Clear();
                    //  Hide all status panels and remove any media.
                    IEnumerable<SpiritView> spiritViews = _regularSpiritViews.Values.Concat(_spiritViews.Values);
                    // Subpanel animation is switched off around the deactivations below and
                    // switched back on afterwards.
                    foreach (SpiritView spiritView in spiritViews)
                    {
                        spiritView.AllowSubpanelAnimation(false);
                    }
                    foreach (Activation activation in _processingActivations)
                    {
                        var view = this.ActivationViewFactory.GetViewForActivation(activation, this);
                        if (view != null)
                        {
                            view.Deactivate(activation);
                        }
                    }
                    foreach (SpiritView spiritView in spiritViews)
                    {
                        spiritView.AllowSubpanelAnimation(true);
                    }
                    _processingActivations.Clear();
                    _preventedActivations.Clear();
                    foreach (ActivationButton button in ActivationButtons)
                    {
                        button.ClearAndHide();
                    }
                    _statusEffectLands.Clear();
                    //  Reset misc panels that may affect the game at all.
                    RevealedCardsArea.ResetAndClear();
                    TemporaryFullCardPanel.HideCard();
                    IntentManager.StopAndClearQueue();
                    StatePanel.Cancel();
                    DimmingPanel.Hide(false);

                    //  KILL THE ENTIRE ISLAND
                    foreach (Collider collider in IslandView.GetComponentsInChildren<Collider>())
                    {
                        // Destroy only takes effect at the end of the frame, so the colliders are
                        // disabled first to stop the island taking input in the meantime.
                        collider.enabled = false;
                    }
                    GameObject.Destroy(IslandView.gameObject);
                    IslandView = null;

                    // This pushes the focus view off screen again, so the refocus in DisplayGame,
                    // which moves it by the negated offset, brings it back to the same place.
                    if (FocusSpiritView.gameObject.activeSelf)
                    {
                        FocusSpiritView.transform.localPosition += FocusAnimationOffset;
                    }

                    //  Save this new game to the continue file.
                    _hasSavedSinceLastUndoCopy = true;
                    Debug.Log("Overwriting continue file with undo file: " + filename);
                    // The restored bytes become the continue file, and the flag set above lets the
                    // next activation take a fresh undo copy from it.
                    GameSerializer.WriteBytes("ContinueGame", bytes, true, true);

                    //  Do all those stop flags that *should've* been enough to get this far...
                    StopAllCoroutines();
                    // StopAllCoroutines has already halted this object's coroutines, including
                    // engine coroutines started through the delegate; the old controller is then
                    // detached before the rebuild.
                    CleanupGameController();
                    this.MusicSwitchPoints.ResetSpiritActivity();

                    StartCoroutine(DisplayGame(gameFromFile, true, false));
                }
            }
        }

        /// <summary>
        /// Changing between the two 3D styles only swaps the island's material. Any change to or
        /// from the 2D style reloads the continue file to rebuild the island with the other prefab.
        /// DisplayGame runs as far as SetupIslandView before _boardStyle is set here, so the
        /// rebuilt island takes its style from PlayerPrefs or DebugHelper, and the new style must
        /// already be stored there.
        /// </summary>
        public void UpdateBoardStyle(BoardStyle newBoardStyle)
        {
            if (newBoardStyle != _boardStyle)
            {
                //  Switching to or from the 2D board needs a different island prefab.
                if (newBoardStyle != BoardStyle.Fantasy2D && _boardStyle != BoardStyle.Fantasy2D)
                {
                    //  Just switch between textures.
                    IslandView.SetFlatMaterial(newBoardStyle == BoardStyle.Classic3D);
                }
                else
                {
                    //  A full rebuild is required.
                    string continueGameFileName = GameSerializer.GetContinueGameFileName();
                    ReloadFromFile(continueGameFileName, true);
                }

                _boardStyle = newBoardStyle;
            }
        }

        /// <summary>
        /// Creates a new island instance for the given style and connects it to the current
        /// controller's island and to the blocking panels; GameController must already be set.
        /// </summary>
        private void SetupIslandView(BoardStyle style)
        {
            IslandView prefab = IslandView3DPrefab;
            if (style == BoardStyle.Fantasy2D)
            {
                prefab = IslandView2DPrefab;
            }

            this.IslandView = Instantiate(prefab);
            this.IslandView.Configure(GameController.IslandController, style);
            this.IslandView.SetBlockingPanels(BlockingPanels);
        }

        /// <summary>
        /// An identifier that matches no land ends the coroutine without zooming.
        /// </summary>
        public IEnumerator ZoomToLand(string identifier)
        {
            LandController landController = GameController.FindLandController(identifier, false);
            if (landController != null)
            {
                yield return StartCoroutine(IslandView.ZoomToLand(landController));
            }
        }

        /// <summary>
        /// Returns null when no land matches the identifier.
        /// </summary>
        public LandView FindLandView(string identifier)
        {
            LandView landView = null;
            LandController landController = GameController.FindLandController(identifier, true);
            if (landController != null)
            {
                landView = IslandView.FindLandView(landController);
            }
            return landView;
        }

        /// <summary>
        /// Logs a warning and returns null when no piece controller matches the identifier.
        /// </summary>
        public PieceView FindPieceView(string identifier)
        {
            PieceView pieceView = null;
            PieceController pieceController = GameController.FindPieceController(identifier);
            if (pieceController != null)
            {
                pieceView = IslandView.FindPieceView(pieceController);
            }
            else
            {
                Debug.LogWarning($"FindPieceView could not find controller for piece: {identifier}");
            }
            return pieceView;
        }

        /// <summary>
        /// Turns tutorial highlighting on or off for a named part of the interface. It uses the
        /// first entry in _spiritViews, which in a one-spirit tutorial is that spirit's current
        /// view. "Hand" highlights every card view in the hand, and an unknown name does nothing.
        /// </summary>
        public void HighlightInterfaceForTutorial(string thing, bool highlighted)
        {
            BaseView baseView = null;
            IEnumerable<BaseView> baseViews = null;
            var spiritView = _spiritViews.Values.First();
            switch (thing)
            {
                case "CardPlaysPerTurn":
                    baseView = spiritView.CardPlaysPerTurnView;
                    break;
                case "Discard":
                    baseView = spiritView.DiscardView;
                    break;
                case "Energy":
                    baseView = spiritView.EnergyView;
                    break;
                case "EnergyPerTurn":
                    baseView = spiritView.EnergyPerTurnView;
                    break;
                case "ExploreDeck":
                    baseView = HUDView.ExploreSlotView.FindCardView(GameController.ExploreSlot.TopCard);
                    break;
                case "Fear":
                    baseView = HUDView.EarnedFearView;
                    break;
                case "Hand":
                    baseViews = spiritView.HandView.CardParent.GetComponentsInChildren<CardView>();
                    break;
                case "Innate":
                    baseView = spiritView.FindInnatePowerView(spiritView.SpiritController.InnatePowerControllers.First(), true);
                    break;
            }

            if (baseView != null)
            {
                Debug.Log("Highlighting UI for tutorial: " + baseView.name, baseView);
                baseView.ShowTutorialEffects(highlighted);
            }
            else if (baseViews != null)
            {
                foreach (BaseView theView in baseViews)
                {
                    Debug.Log("Highlighting UI for tutorial: " + theView.name, theView);
                    theView.ShowTutorialEffects(highlighted);
                }
            }
        }

        #region Unused Callbacks

        /// <summary>
        /// Given to the engine as its ExhaustCoroutine callback in SetupGameController; it does
        /// nothing with the enumerator.
        /// </summary>
        private void ExhaustCoroutine(IEnumerator e)
        {
        }

        #endregion

        /// <summary>
        /// The three engine log handlers echo messages to the Unity console with a level prefix and
        /// to the friendly log; in the log file, debug messages carry no prefix while warnings and
        /// errors do.
        /// </summary>
        private void EngineLogDebugHandler(string message)
        {
            Debug.Log($"ENGINE DEBUG: {message}");
            LogRecorder.WriteFriendlyLogFileOutput(message);
        }

        private void EngineLogWarningHandler(string message)
        {
            Debug.LogWarning($"ENGINE WARNING: {message}");
            LogRecorder.WriteFriendlyLogFileOutput($"WARNING: {message}");
        }

        private void EngineLogErrorHandler(string message)
        {
            Debug.LogError($"ENGINE ERROR: {message}");
            LogRecorder.WriteFriendlyLogFileOutput($"ERROR: {message}");
        }
    }
}
