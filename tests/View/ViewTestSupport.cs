using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.Engine.Model;
using Handelabra.SpiritIsland.View;
using UnityEngine;
using Xunit;

namespace Handelabra.SpiritIsland.Tests.View
{
    /// <summary>
    /// The view's jobs share static state (PlayerPrefs, Application.persistentDataPath, the
    /// engine log, MenuController), so their tests run one at a time in this collection, with
    /// persistentDataPath pointed at a fresh temp folder.
    /// </summary>
    [CollectionDefinition("View")]
    public class ViewCollection : ICollectionFixture<PersistentDataFolder>
    {
    }

    /// <summary>
    /// Points persistentDataPath at a fresh temp folder for the collection; afterwards the
    /// setting is restored and the objects the view's tests made are destroyed, so that later
    /// tests do not meet them (MenuController.Instance, for one, tells a game it was launched
    /// through the menu).
    /// </summary>
    public sealed class PersistentDataFolder : IDisposable
    {
        private readonly string _previousSetting = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
        private readonly List<GameObject> _objectsBefore = StandInPlayerLoop.GameObjects.ToList();

        public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "viewtests-" + Guid.NewGuid().ToString("N"));

        public PersistentDataFolder()
        {
            Directory.CreateDirectory(Path);
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path);
            PlayerPrefsStandIn.Reload();
        }

        /// <summary>Empties the folder and the prefs, for a test that starts from a new install.</summary>
        public void Clear()
        {
            foreach (string entry in Directory.GetFileSystemEntries(Path))
            {
                if (Directory.Exists(entry))
                {
                    Directory.Delete(entry, true);
                }
                else
                {
                    File.Delete(entry);
                }
            }
            PlayerPrefsStandIn.Reload();
        }

        public void Dispose()
        {
            foreach (GameObject gameObject in StandInPlayerLoop.GameObjects.Except(_objectsBefore))
            {
                UnityEngine.Object.DestroyImmediate(gameObject);
            }
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", _previousSetting);
            PlayerPrefsStandIn.Reload();
            Directory.Delete(Path, true);
        }
    }

    public static class ViewGames
    {
        /// <summary>A game made the way the new-game screens make one (NewGameDataContainer).</summary>
        public static Game NewGame(Action<NewGameDataContainer> configure)
        {
            NewGameDataContainer container = NewGameDataContainer.CreateInstance();
            configure(container);
            Game game = container.CreateGame();
            UnityEngine.Object.DestroyImmediate(container.gameObject);
            return game;
        }

        /// <summary>Such a game, started by the engine with its coroutines run to the end at once.</summary>
        public static GameController NewStartedGame(Action<NewGameDataContainer> configure)
        {
            return Coroutines.Start(NewGame(configure));
        }

        /// <summary>
        /// What a continued game must carry on with: spirits and their energy, turn, state, the
        /// pieces in every land, the invader and fear decks and the next random number.
        /// </summary>
        public static string Snapshot(Game game)
        {
            IEnumerable<string> lands = game.Island.IslandBoards.SelectMany(b => b.Lands)
                .Select(l => l.Identifier + "=" + string.Join(",", l.Pieces.Select(p => p is IslandPiece ip ? ip.IslandPieceType.ToString() : p.GetType().Name)));
            return string.Join(" | ",
                string.Join(",", game.Spirits.Select(s => s.Identifier + ":" + s.Energy)),
                game.TurnIndex,
                game.State?.StateType,
                string.Join(" ", lands),
                string.Join(",", game.ExploreSlot.Cards.Select(c => c.Identifier)),
                string.Join(",", game.FearDeck.Cards.Select(c => c.Identifier)),
                game.RNG.Next());
        }
    }
}
