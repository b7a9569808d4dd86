using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.Engine.Model;
using Handelabra.SpiritIsland.Host;
using Handelabra.SpiritIsland.View;

namespace Handelabra.SpiritIsland.Tests
{
    /// <summary>
    /// Plays the view's part on a game controller, at once and in order: activations are
    /// answered through the view's Intent and Proceed, exclusive groups as they come up and the
    /// others when the test steps the game. The test's Choose answers first (by default only
    /// continues: a player who plays no cards unless the test says so); what it leaves (null) is
    /// answered as the host's Clicks would.
    /// </summary>
    public sealed class Table
    {
        public GameController GC { get; }

        public List<Activation> Waiting { get; } = new List<Activation>();

        public Func<Activation, object[]> Choose = a => a is ContinueActivation ? new object[0] : null;

        private readonly System.Random _random = new System.Random(1);

        public Table(Game game)
        {
            GC = Coroutines.Hook(new GameController(game));
            GC.OnActivationInvoker += activations => Waiting.AddRange(activations);
            GC.OnDeactivationInvoker += activations => Waiting.RemoveAll(activations.Contains);
            GC.OnExclusiveActivationInvoker += Answer;
        }

        /// <summary>One board (A), one spirit, seed 1: the game the engine's rules are tried in.</summary>
        public static Game OneBoardGame()
        {
            return new Game(new List<string> { "A" }, null, new List<string> { "RiverSurgesInSunlight" }, randomSeed: 1);
        }

        public static Table Start(Game game)
        {
            Table table = new Table(game);
            table.Run(table.GC.StartGame(false));
            return table;
        }

        public void Run(IEnumerator coroutine) => Coroutines.Run(coroutine);

        /// <summary>The view's frame loop: next state when ready, else one click, until done.</summary>
        public void PlayUntil(Func<bool> done, int maxSteps = 2000)
        {
            for (int step = 0; step < maxSteps && !done() && !GC.IsGameOver; step++)
            {
                if (GC.IsReadyToEnterNextState)
                {
                    Run(GC.EnterNextState());
                }
                else
                {
                    Click(Waiting.Where(a => a.IsEnabled).ToList());
                }
            }
        }

        /// <summary>One click on this activation, with the info the view's Intent hands it.</summary>
        public void Use(Activation activation, params object[] info)
        {
            new Intent(activation, true, info).GiveInfo();
            Run(activation.Proceed());
        }

        private IEnumerator Answer(IEnumerable<Activation> activations, ActivationGroup group)
        {
            List<Activation> list = activations.ToList();
            while (!group.IsFinished)
            {
                Click(list.Where(a => a.IsActivated && a.IsEnabled).ToList());
            }
            yield break;
        }

        private void Click(List<Activation> activations)
        {
            Activation activation = activations.FirstOrDefault(a => Choose(a) != null);
            object[] info = activation != null ? Choose(activation) : null;
            if (activation == null)
            {
                Tuple<Activation, object[]> click = Clicks.Next(activations, _random);
                if (click == null)
                {
                    throw new InvalidOperationException("No click for " + string.Join(", ", activations));
                }
                activation = click.Item1;
                info = click.Item2;
            }
            Use(activation, info);
        }
    }
}
