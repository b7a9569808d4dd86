using System;
using System.Collections;
using System.Collections.Generic;
using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Tests
{
    /// <summary>
    /// Runs the engine's coroutines to the end at once, in place of the view's coroutine runner.
    /// </summary>
    public static class Coroutines
    {
        public static GameController Hook(GameController gameController)
        {
            gameController.StartCoroutine = Run;
            gameController.ExhaustCoroutine = e => { };
            return gameController;
        }

        public static object Run(IEnumerator coroutine)
        {
            while (coroutine != null && coroutine.MoveNext())
            {
                if (coroutine.Current is IEnumerator inner)
                {
                    Run(inner);
                }
            }
            return null;
        }

        /// <summary>A game controller for the game, hooked and started (or continued).</summary>
        public static GameController Start(Game game, bool continuing = false)
        {
            GameController gameController = Hook(new GameController(game));
            Run(gameController.StartGame(continuing));
            return gameController;
        }

        /// <summary>A trigger's response that only does the action.</summary>
        public static IEnumerator Do(Action action)
        {
            action();
            yield break;
        }
    }

    /// <summary>
    /// Collects what the engine logs as warnings and errors while it is alive. The log's events
    /// are static, so the engine test classes share the "Log" collection and do not run in
    /// parallel.
    /// </summary>
    public sealed class LogCapture : IDisposable
    {
        public List<string> Messages { get; } = new List<string>();

        public LogCapture()
        {
            Log.WarningDelegate += OnWarning;
            Log.ErrorDelegate += OnError;
        }

        private void OnWarning(string message) => Messages.Add("WARNING: " + message);

        private void OnError(string message) => Messages.Add("ERROR: " + message);

        public void Dispose()
        {
            Log.WarningDelegate -= OnWarning;
            Log.ErrorDelegate -= OnError;
        }
    }
}
