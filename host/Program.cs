/*
 * Runs a whole game from the command line without views. Main parses the options and goes through
 * the main menu's start. It builds the Game from the continue file, or from a NewGameDataContainer
 * filled from the options or by quick play. Play then drives a GameController frame by frame, with
 * Clicks supplying the player's choices. Activations reach the loop through the controller's
 * events, as a waiting list and a stack of exclusive groups that Exclusive drains once clicks give
 * them info. The exit code is 0 for an ended or stopped game, 2 for refused options and 3 for a
 * stall.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.Engine.Model;
using Handelabra.SpiritIsland.View;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Handelabra.SpiritIsland.Host
{
    /// <summary>
    /// Plays the Unity player's part on the stand-ins: the main menu's start (behind the splash's
    /// integrity check, which stays in force), a new game set up through NewGameDataContainer (or
    /// the continue file), the GameView scene's frame loop, with Clicks standing in for the player,
    /// and the EndGame scene. Holds no game rule.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Printed by Refuse after each reason for refusing.
        /// </summary>
        private const string Usage = "usage: host [--spirits A,B] [--boards A,B] [--adversary NAME] [--level N] [--scenario NAME]\n"
            + "            [--practice MODE,MODE] [--progression SPIRIT,SPIRIT] [--quick-play [PLAYERS]] [--continue] [--seed N] [--stop-at-turn N] [--verbose]";

        /// <summary>The game controller of the last run, for tests.</summary>
        public static GameController GameController;

        /// <summary>A game that has not ended after this many frames has stalled.</summary>
        private const int MaxFrames = 1000000;

        /// <summary>
        /// Set once in Main from --verbose and read by Verbose.
        /// </summary>
        private static bool _verbose;

        public static int Main(string[] args)
        {
            var options = new Dictionary<string, string>();
            for (int i = 0; i < args.Length; i++)
            {
                // An option takes the next argument as its value unless that argument starts with
                // "--". A bare option maps to "", which Option tells apart from an absent one
                // (null). E.g. "--quick-play --seed 4" gives --quick-play "" and --seed "4"; a
                // repeated option keeps its last value.
                bool hasValue = i + 1 < args.Length && !args[i + 1].StartsWith("--");
                options[args[i]] = hasValue ? args[++i] : "";
            }
            string Option(string name) => options.TryGetValue(name, out var v) ? v : null;
            // Null both when the option is absent and when it is not an integer, so "--seed x"
            // falls back to seed 1.
            int? Number(string name) => int.TryParse(Option(name), out int n) ? n : (int?)null;
            _verbose = Option("--verbose") != null;
            int seed = Number("--seed") ?? 1;
            // Any key outside this list is refused before anything is loaded.
            var unknown = options.Keys.Except(new[] { "--spirits", "--boards", "--adversary", "--level", "--scenario", "--practice", "--progression", "--quick-play", "--continue", "--seed", "--stop-at-turn", "--verbose" }).ToList();
            if (unknown.Any())
            {
                return Refuse("unknown option " + unknown.First());
            }

            // Begins behind the splash's integrity check, at the main menu: the part of
            // MainMenuViewController.Start that the game needs.
            UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenu");
            // In Unity, LoadScene takes effect on the next frame, so a tick follows each load
            // before the code that needs the scene.
            StandInPlayerLoop.Tick();
            MenuController.SetRootViewController();
            SocialHelper.SetInstanceIfNull(new SISocialHelper());
            SocialHelper.InitializeStuff();

            Game game;
            if (Option("--continue") != null)
            {
                // GameViewController.SetupGame with no new-game container.
                if (!GameSerializer.HasContinue())
                {
                    return Refuse("no continue file in " + Application.persistentDataPath);
                }
                // Passing null means no new-game container, the same call SetupGame makes.
                game = GameSerializer.LoadContinueGame(null);
                if (game == null)
                {
                    return Refuse("the continue file could not be loaded");
                }
            }
            else
            {
                // The new-game screen or quick play fill the container that outlives the scene change.
                var container = NewGameDataContainer.CreateInstance(true);
                if (Option("--quick-play") != null)
                {
                    bool configured = false;
                    // ConfigureForQuickPlay is a coroutine. Then sets the flag when it ends, and
                    // RunUntil ticks until the flag is set, with 1000 as its limit. Without a
                    // player count, 0 is passed.
                    container.StartCoroutine(Then(container.ConfigureForQuickPlay(Number("--quick-play") ?? 0, -1, -1), () => configured = true));
                    StandInPlayerLoop.RunUntil(() => configured, 1000);
                }
                else
                {
                    foreach (string spirit in (Option("--spirits") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
                    {
                        // The first unknown spirit refuses the whole run.
                        if (!GameConstants.AvailableSpirits.Contains(spirit))
                        {
                            return Refuse($"unknown spirit '{spirit}' (known: {string.Join(", ", GameConstants.AvailableSpirits)})");
                        }
                        container.AddSpirit(spirit);
                    }
                    if (!container.Spirits.Any())
                    {
                        return Refuse("no spirits given");
                    }
                    // Without --boards, the first balanced boards are taken, one per spirit.
                    var boards = Option("--boards")?.Split(',', StringSplitOptions.RemoveEmptyEntries).ToList() ?? GameConstants.AvailableBalancedBoards.Take(container.Spirits.Count).ToList();
                    string badBoard = boards.FirstOrDefault(b => !GameConstants.AvailableBalancedBoards.Contains(b) && !GameConstants.AvailableThematicBoards.Contains(b));
                    if (badBoard != null)
                    {
                        return Refuse($"unknown board '{badBoard}' (known: {string.Join(", ", GameConstants.AvailableBalancedBoards.Concat(GameConstants.AvailableThematicBoards))})");
                    }
                    container.Boards.AddRange(boards);
                    // A default layout is only asked for when every board is balanced; with any
                    // thematic board BoardLayout is not set here.
                    if (boards.All(b => GameConstants.AvailableBalancedBoards.Contains(b)))
                    {
                        container.BoardLayout = NewGameDataContainer.GetDefaultBoardLayout(container.Spirits, container.Boards)?.ToList();
                    }
                    container.Adversary = Option("--adversary");
                    if (container.Adversary != null && !GameConstants.AvailableAdversaries.Contains(container.Adversary))
                    {
                        return Refuse($"unknown adversary '{container.Adversary}' (known: {string.Join(", ", GameConstants.AvailableAdversaries)})");
                    }
                    // Null when --level is absent. In C#, comparing null with < or > gives false,
                    // so a missing level passes the range check.
                    container.AdversaryLevel = Number("--level");
                    if (container.AdversaryLevel < GameConstants.MinAdversaryLevel || container.AdversaryLevel > GameConstants.MaxAdversaryLevel)
                    {
                        return Refuse($"level {container.AdversaryLevel} outside {GameConstants.MinAdversaryLevel}..{GameConstants.MaxAdversaryLevel}");
                    }
                    container.Scenario = Option("--scenario");
                    if (container.Scenario != null && !GameConstants.AvailableScenarios.Contains(container.Scenario))
                    {
                        return Refuse($"unknown scenario '{container.Scenario}' (known: {string.Join(", ", GameConstants.AvailableScenarios)})");
                    }
                    // The reduced-difficulty and power-progression toggles of the new-game screen.
                    foreach (string mode in (Option("--practice") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
                    {
                        // Enum.TryParse also accepts numbers, so IsDefined is what rejects a
                        // number outside the enum.
                        if (!Enum.TryParse(mode, out PracticeModeType practiceMode) || !Enum.IsDefined(practiceMode))
                        {
                            return Refuse($"unknown practice mode '{mode}' (known: {string.Join(", ", Enum.GetNames<PracticeModeType>())})");
                        }
                        container.SetPracticeMode(practiceMode, true);
                    }
                    foreach (string spirit in (Option("--progression") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
                    {
                        // Progression is only accepted for spirits already added above.
                        if (!container.Spirits.Contains(spirit))
                        {
                            return Refuse($"progression for '{spirit}', not a spirit of this game");
                        }
                        container.AddProgression(spirit, false);
                    }
                }
                // Set on both paths, quick play and options, so the seed printed below is the one
                // the game uses.
                container.RandomSeed = seed;
                Console.WriteLine($"New game: spirits {string.Join(", ", container.Spirits)}; boards {string.Join(", ", container.Boards)}; adversary {container.Adversary ?? "none"} {container.AdversaryLevel}; scenario {container.Scenario ?? "none"}; seed {seed}");
                game = container.CreateGame();
                // As SetupGame does: a fresh game removes the old continue file.
                GameSerializer.RemoveContinue(false);
                // The container is destroyed only after CreateGame has read it.
                UnityEngine.Object.Destroy(container.gameObject);
            }

            UnityEngine.SceneManagement.SceneManager.LoadScene("GameView");
            StandInPlayerLoop.Tick();
            // The same seed also seeds the Random behind every click, so two runs with equal
            // options and seed make the same choices.
            return Play(game, Option("--continue") != null, new System.Random(seed), Number("--stop-at-turn"));
        }

        /// <summary>
        /// The GameView scene: a GameController wired as GameViewController.SetupGameController
        /// does, run by the frame loop of GameViewController.Update, with Clicks for the player.
        /// </summary>
        private static int Play(Game game, bool continuingGame, System.Random random, int? stopAtTurn)
        {
            var scene = new GameObject("GameView");
            // Only the fields that WillProceedWithActivation and ProceededWithActivation touch; disabled
            // so that its own Start (the scene's views) does not run.
            var view = scene.AddComponent<GameViewController>();
            view.enabled = false;
            view.UndoButton = scene.AddComponent<UnityEngine.UI.Button>();
            var intents = scene.AddComponent<IntentManager>();
            intents.GameViewController = view;

            // Every message goes to the friendly log file. Debug reaches the console only with
            // --verbose, while warnings and errors always do.
            LogDelegate debug = m => { LogRecorder.WriteFriendlyLogFileOutput(m); Verbose("ENGINE DEBUG: " + m); };
            LogDelegate warning = m => { LogRecorder.WriteFriendlyLogFileOutput("WARNING: " + m); Console.WriteLine("ENGINE WARNING: " + m); };
            LogDelegate error = m => { LogRecorder.WriteFriendlyLogFileOutput("ERROR: " + m); Console.WriteLine("ENGINE ERROR: " + m); };
            Log.DebugDelegate += debug;
            Log.WarningDelegate += warning;
            Log.ErrorDelegate += error;
            // Level All lets Log.Debug through, so debug lines reach the file as well.
            Log.Level = LogLevel.All;
            LogRecorder.InitializeFriendlyLog(GameSerializer.GetLogFilePath());

            var gc = new GameController(game);
            GameController = gc;
            var waiting = new List<Activation>();
            var groups = new List<List<Activation>>();
            // Controller coroutines run on the view's MonoBehaviour, so they advance with the
            // ticks of the loop below.
            gc.StartCoroutine = view.StartCoroutine;
            gc.ExhaustCoroutine = e => { };
            // Plain activations collect in waiting and leave it on deactivation. Exclusive ones
            // are handed to Exclusive, which keeps them in groups.
            gc.OnActivationInvoker += activations => waiting.AddRange(activations);
            gc.OnExclusiveActivationInvoker += (activations, group) => Exclusive(view, groups, activations.ToList(), group);
            gc.OnDeactivationInvoker += activations => waiting.RemoveAll(activations.Contains);
            // A save is skipped once the game is over, so an ended game is not written back as a
            // continue file.
            gc.OnSuggestSaveInvoker += () => { if (!gc.IsGameOver) GameSerializer.SaveForContinue(gc.Game, null); };
            gc.OnClearSaveInvoker += GameSerializer.RemoveUndoFiles;
            GameOverAction gameOver = null;
            // Only GameOverAction asks to be notified, which keeps the cast below valid. The
            // handler stores the action for after the loop and returns an empty enumerator, since
            // no view plays it.
            gc.OnShouldNotifyDidPerformActionInvoker += a => a is GameOverAction;
            gc.OnDidPerformActionInvoker += a => { gameOver = (GameOverAction)a; return Enumerable.Empty<object>().GetEnumerator(); };

            // GameViewController.StartGame: save, then run the game itself.
            GameSerializer.SaveForContinue(game, null);
            bool started = false;
            // Nothing is clicked until StartGame's coroutine has finished.
            view.StartCoroutine(Then(gc.StartGame(continuingGame, false), () => started = true));

            int turn = -1;
            int frame = 0;
            string outcome = null;
            for (; frame < MaxFrames && outcome == null; frame++)
            {
                StandInPlayerLoop.Tick();
                if (!started)
                {
                    continue;
                }
                if (gc.TurnIndex != turn)
                {
                    turn = gc.TurnIndex;
                    Console.WriteLine($"Turn {turn}: {Status(gc)}");
                    // With no --stop-at-turn the comparison with null is false, so the run never
                    // stops here. A stopped game can be resumed from the continue save made when
                    // the controller suggested one.
                    if (turn >= stopAtTurn)
                    {
                        outcome = $"Stopped at turn {turn}; the continue file carries on with --continue.";
                    }
                }
                // The order of these branches matters: game over, then moving to the next state,
                // then a queued intent, then the newest exclusive group, and ordinary clicks only
                // when no intent is queued. So each frame does at most one of these.
                if (gc.IsGameOver)
                {
                    outcome = $"Result: {gc.EndingResult}; turn {gc.TurnIndex}; {Status(gc)}";
                }
                else if (gc.IsReadyToEnterNextState)
                {
                    view.StartCoroutine(gc.EnterNextState());
                }
                else if (intents.GetNextIntent() != null)
                {
                    intents.ProcessNextIntent();
                }
                else if (groups.Any())
                {
                    // The newest exclusive group waits for a click unless one has been given.
                    var group = groups.Last();
                    // An activation that already has info is waiting for Exclusive to proceed with
                    // it, so no second click is given.
                    if (!group.Any(a => a.HasViewGivenInfo && a.IsEnabled))
                    {
                        var click = Clicks.Next(group.Where(a => a.IsEnabled), random);
                        if (click != null)
                        {
                            Verbose("Click: " + click.Item1);
                            intents.AddIntent(click.Item1, false, click.Item2);
                        }
                    }
                }
                else if (intents.GetIntentCount() == 0)
                {
                    var click = Clicks.Next(waiting.Where(a => a.IsEnabled).ToList(), random);
                    if (click != null)
                    {
                        Verbose("Click: " + click.Item1);
                        intents.AddIntent(click.Item1, true, click.Item2);
                    }
                }
            }

            // Leaving the loop without an outcome means MaxFrames ran out.
            Console.WriteLine(outcome ?? $"Stalled: no end after {frame} frames (turn {gc.TurnIndex}, state {gc.StateController?.ToShortString()}).");
            // The delegates are removed so that a later run in the same process does not log every
            // line twice.
            Log.DebugDelegate -= debug;
            Log.WarningDelegate -= warning;
            Log.ErrorDelegate -= error;
            UnityEngine.Object.DestroyImmediate(scene);
            LogRecorder.CloseFriendlyLogFileOutput();
            // Only a game that performed a GameOverAction reaches the end screen; a stop at a turn
            // or a stall skips it.
            if (gameOver != null)
            {
                GameOver(gameOver);
                EndGame();
            }
            // A stall returns 3; an ended or stopped game returns 0.
            return outcome == null ? 3 : 0;
        }

        /// <summary>GameOverActionView.DidPerformAction without its views: the same calls, in that order.</summary>
        private static void GameOver(GameOverAction gameover)
        {
            SIAnalyticsHelper.LogGameOver(gameover.GameController.Game, gameover.EndingResult);
            GameSerializer.SaveForFutureStatistics(gameover.GameController.Game, null);
            // Removing the continue file keeps a finished game from being continued.
            GameSerializer.RemoveContinue(false, true);
            EndGameDataContainer carrier = EndGameDataContainer.CreateInstance(true);
            carrier.GameOverAction = gameover;
            // The host plays no tutorial.
            carrier.IsTutorialEnabled = false;
            // The end-game data sits in the carrier before the EndGame view controller is pushed,
            // so it is there when that scene starts.
            MenuController.PushViewController("EndGame");
        }

        /// <summary>
        /// The EndGame scene: its screen with a statistics panel on the stand-ins, as the scene
        /// holds them; after its frames have run, the panel's rows are printed.
        /// </summary>
        private static void EndGame()
        {
            // This tick lets the pushed EndGame scene load before its objects are made.
            StandInPlayerLoop.Tick();
            var panel = NewStatisticsPanel();
            // The panel is set before the next tick, so it is in place when that frame runs the
            // controller.
            new GameObject("EndGame").AddComponent<EndGameViewController>().StatisticsPanel = panel;
            StandInPlayerLoop.Tick();

            foreach (var grid in new[] { panel.HeaderGrid, panel.Grid })
            {
                var texts = grid.GetComponentsInChildren<StatisticsCell>().Select(c => c.Label.text).ToList();
                // Each printed line takes constraintCount labels, one grid row, joined with " | ".
                for (int i = 0; i < texts.Count; i += grid.constraintCount)
                {
                    Console.WriteLine(string.Join(" | ", texts.Skip(i).Take(grid.constraintCount)));
                }
            }
        }

        /// <summary>GameViewController.HandleExclusiveActivation without its views.</summary>
        private static IEnumerator Exclusive(GameViewController view, List<List<Activation>> groups, List<Activation> activations, ActivationGroup group)
        {
            // Registering the group lets Play click for it; it is removed once the group is
            // finished.
            groups.Add(activations);
            while (!group.IsFinished)
            {
                // Waits frame by frame until a click has given info to an enabled activation.
                while (!activations.Any(a => a.HasViewGivenInfo && a.IsEnabled))
                {
                    yield return null;
                }
                Activation activation = activations.First(a => a.HasViewGivenInfo && a.IsEnabled);
                view.WillProceedWithActivation(activation);
                LogRecorder.WriteFriendlyLogFileOutput($"Host calling exclusive Proceed: {activation}");
                // Each Proceed runs to its end before the group is checked again, so one group can
                // proceed with several activations in turn.
                yield return view.StartCoroutine(activation.Proceed());
                view.ProceededWithActivation(activation);
            }
            groups.Remove(activations);
        }

        /// <summary>A statistics panel with its grids and cell prefab, as a scene holds them.</summary>
        public static StatisticsPanel NewStatisticsPanel()
        {
            // One cell with a TextMeshProUGUI label serves as the prefab for all three cell kinds.
            var cell = new GameObject("Cell").AddComponent<StatisticsCell>();
            cell.Label = cell.gameObject.AddComponent<TextMeshProUGUI>();
            var panel = new GameObject("StatisticsPanel").AddComponent<StatisticsPanel>();
            panel.Grid = new GameObject("Grid").AddComponent<GridLayoutGroup>();
            panel.HeaderGrid = new GameObject("HeaderGrid").AddComponent<GridLayoutGroup>();
            panel.ColumnHeaderCellPrefab = panel.RowHeaderCellPrefab = panel.ValueCellPrefab = cell;
            panel.ColumnWidths = new[] { 400, 300, 200, 150 };
            return panel;
        }

        private static string Status(GameController gc)
        {
            // A null BlightCardController makes the whole ?. chain null, which prints as an empty
            // value.
            return $"fear {gc.FearGenerated}/{gc.Game.FearRequiredForFearCard}, terror level {gc.TerrorLevel}, blight on card {gc.BlightCardController?.BlightLocation.NumberOfBlight}";
        }

        private static void Verbose(string line)
        {
            if (_verbose)
            {
                Console.WriteLine(line);
            }
        }

        /// <summary>
        /// In a Unity coroutine, yielding an IEnumerator runs it as a nested routine, so then runs
        /// only after routine has finished.
        /// </summary>
        private static IEnumerator Then(IEnumerator routine, Action then)
        {
            yield return routine;
            then();
        }

        /// <summary>
        /// Reasons go to standard error, followed by the usage text, and the exit code is 2.
        /// </summary>
        private static int Refuse(string why)
        {
            Console.Error.WriteLine("host: " + why);
            Console.Error.WriteLine(Usage);
            return 2;
        }
    }
}
