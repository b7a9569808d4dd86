using System.Linq;
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.Engine.Model;
using Handelabra.SpiritIsland.View;
using Xunit;

namespace Handelabra.SpiritIsland.Tests.View
{
    /// <summary>
    /// Continue and undo files, written and read the way GameViewController does.
    /// </summary>
    [Collection("View")]
    public class GameSerializerTests
    {
        private readonly PersistentDataFolder _folder;

        public GameSerializerTests(PersistentDataFolder folder)
        {
            _folder = folder;
            _folder.Clear();
        }

        private static GameController NewGame()
        {
            return ViewGames.NewStartedGame(c =>
            {
                c.Spirits.Add("RiverSurgesInSunlight");
                c.Boards.Add("A");
                c.Adversary = "TheKingdomOfEngland";
                c.AdversaryLevel = 1;
            });
        }

        private static void GainEnergy(GameController gc, int amount)
        {
            SpiritController spirit = gc.SpiritControllers.First();
            Coroutines.Run(gc.DoAction(gc.GainEnergy(spirit, spirit, amount)));
        }

        /// <summary>
        /// A game saved for continue is found and loads back equal to what was saved, and the
        /// engine carries on with it as a continued game.
        /// </summary>
        [Fact]
        public void ContinueLoadsWhatWasSaved()
        {
            GameController gc = NewGame();
            GainEnergy(gc, 3);

            GameSerializer.SaveForContinue(gc.Game, null);
            Assert.True(GameSerializer.HasContinue());
            Game loaded = GameSerializer.LoadContinueGame();

            Assert.Equal(ViewGames.Snapshot(gc.Game), ViewGames.Snapshot(loaded));
            GameController continued = Coroutines.Start(loaded, true);
            Assert.Equal(gc.StateController.StateType, continued.StateController.StateType);
        }

        /// <summary>
        /// A game saved as the spirit chooses its growth group continues with that group: the
        /// spirit is still growing and is not offered the choice again.
        /// </summary>
        [Fact]
        public void ContinueAfterAGrowthGroupIsChosenResumesIt()
        {
            Table t = Table.Start(ViewGames.NewGame(c =>
            {
                c.Spirits.Add("RiverSurgesInSunlight");
                c.Boards.Add("A");
            }));
            GameController gc = t.GC;
            t.PlayUntil(() => gc.TurnIndex > 0 && t.Waiting.OfType<SelectGrowthGroupActivation>().Any());
            SelectGrowthGroupActivation select = t.Waiting.OfType<SelectGrowthGroupActivation>().Single();
            gc.OnSuggestSaveInvoker += () => GameSerializer.SaveForContinue(gc.Game, null);
            t.Use(select, select.GrowthGroupChoices.First());

            Table continued = new Table(GameSerializer.LoadContinueGame());
            continued.Run(continued.GC.StartGame(true));
            continued.Use(continued.Waiting.OfType<StartOfGameActivation>().Single());

            Assert.Equal(SpiritPhaseStatus.Grow, continued.GC.SpiritControllers.First().SpiritPhaseStatus);
            Assert.DoesNotContain(continued.Waiting, a => a is SelectGrowthGroupActivation);
        }

        /// <summary>
        /// Without a continue file there is nothing to continue.
        /// </summary>
        [Fact]
        public void NoContinueFile()
        {
            Assert.False(GameSerializer.HasContinue());
            Assert.Null(GameSerializer.LoadContinueGame());
        }

        /// <summary>
        /// Each player step copies the last save to the next undo file before the step is saved:
        /// undo loads the newest undo file, the state before the last save, and using it up
        /// leaves the one before it next.
        /// </summary>
        [Fact]
        public void UndoFilesReadBackNewestFirst()
        {
            GameController gc = NewGame();
            GameSerializer.SaveForContinue(gc.Game, null);
            string first = ViewGames.Snapshot(gc.Game);

            GameSerializer.CopyNextUndoFile();
            GainEnergy(gc, 1);
            GameSerializer.SaveForContinue(gc.Game, null);
            string second = ViewGames.Snapshot(gc.Game);

            GameSerializer.CopyNextUndoFile();
            GainEnergy(gc, 1);
            GameSerializer.SaveForContinue(gc.Game, null);

            string newest = GameSerializer.GetLastUndoFileName();
            Assert.Equal(second, ViewGames.Snapshot(GameSerializer.LoadGame(newest, null)));
            GameSerializer.DeleteSaveFilename(newest, false);
            Assert.Equal(first, ViewGames.Snapshot(GameSerializer.LoadGame(GameSerializer.GetLastUndoFileName(), null)));
        }
    }
}
