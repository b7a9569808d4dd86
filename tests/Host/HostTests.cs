using System.IO;
using Handelabra.SpiritIsland.Tests.View;
using Handelabra.SpiritIsland.View;
using Xunit;
using HostProgram = Handelabra.SpiritIsland.Host.Program;

namespace Handelabra.SpiritIsland.Tests
{
    /// <summary>
    /// The host example: the player's part played on the stand-ins, from the first scene to the
    /// game's end.
    /// </summary>
    [Collection("View")]
    public class HostTests
    {
        private static readonly string[] TwoSpiritsWithAdversary = { "--spirits", "LightningsSwiftStrike,RiverSurgesInSunlight", "--adversary", "TheKingdomOfEngland", "--level", "2", "--seed", "3" };

        private readonly PersistentDataFolder _folder;

        public HostTests(PersistentDataFolder folder)
        {
            _folder = folder;
            folder.Clear();
        }

        /// <summary>
        /// The finished game is kept in its own file, its record is in the stats, and
        /// no continue file is left behind.
        /// </summary>
        [Fact]
        public void SeededGamePlaysToItsEnd()
        {
            Assert.Equal(0, HostProgram.Main(TwoSpiritsWithAdversary));
            Assert.NotNull(HostProgram.GameController.EndingResult);
            Assert.Single(Directory.GetFiles(_folder.Path, GameConstants.EndGameFilenamePrefix + "*"));
            Assert.Equal(1, (SocialHelper.GetStat("Wins_LightningsSwiftStrike") ?? 0) + (SocialHelper.GetStat("Losses_LightningsSwiftStrike") ?? 0));
            Assert.Equal(2, HostProgram.Main(new[] { "--continue" }));
        }

        [Fact]
        public void UnknownNameOrLevelOutOfRangeIsRefused()
        {
            Assert.Equal(2, HostProgram.Main(new[] { "--spirits", "NoSuchSpirit" }));
            Assert.Equal(2, HostProgram.Main(new[] { "--spirits", "RiverSurgesInSunlight", "--adversary", "TheKingdomOfSweden", "--level", "9" }));
        }

        /// <summary>A game stopped part-way goes on from the continue file to its end.</summary>
        [Fact]
        public void StoppedGameContinuesToItsEnd()
        {
            Assert.Equal(0, HostProgram.Main(new[] { "--spirits", "Thunderspeaker,OceansHungryGrasp", "--adversary", "TheKingdomOfEngland", "--level", "1", "--seed", "4", "--stop-at-turn", "2" }));
            Assert.Null(HostProgram.GameController.EndingResult);
            Assert.True(GameSerializer.HasContinue());

            Assert.Equal(0, HostProgram.Main(new[] { "--continue" }));
            Assert.True(HostProgram.GameController.TurnIndex >= 2);
            Assert.NotNull(HostProgram.GameController.EndingResult);
        }
    }
}
