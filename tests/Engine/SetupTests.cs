using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.Engine.Model;
using Handelabra.SpiritIsland.Engine.Model.Definitions;
using Xunit;

namespace Handelabra.SpiritIsland.Tests
{
    /// <summary>
    /// Every setup the view offers builds a game the way the view's NewGameDataContainer.CreateGame
    /// does. The option lists are the view's (GameConstants), which hold the same identifiers as
    /// the engine's Constants.
    /// </summary>
    [Collection("Log")]
    public class SetupTests
    {
        private class Setup
        {
            public string[] Boards = { "A" };
            public List<KeyValuePair<string, string>> Layout;
            public string[] Spirits = { "RiverSurgesInSunlight" };
            public bool Progression = true;
            public string Blight;
            public string Adversary;
            public int? AdversaryLevel;
            public string Scenario;
            public string[] InvaderCards;
            public string[] FearCards;
            public PracticeModeType[] PracticeModes = { };
        }

        private static readonly string[] ProgressionSpirits = { "LightningsSwiftStrike", "RiverSurgesInSunlight", "ShadowsFlickerLikeFlame", "VitalStrengthOfTheEarth" };

        private static readonly Dictionary<string, Setup> Setups = MakeSetups();

        public static IEnumerable<object[]> SetupNames => Setups.Keys.Select(k => new object[] { k });

        private static List<KeyValuePair<string, string>> Layout(params string[] sides)
        {
            return Enumerable.Range(0, sides.Length / 2).Select(i => new KeyValuePair<string, string>(sides[2 * i], sides[2 * i + 1])).ToList();
        }

        private static Dictionary<string, Setup> MakeSetups()
        {
            var setups = new Dictionary<string, Setup>();
            string[] spirits = Constants.AvailableSpiritIdentifiers;
            string[] balanced = { "A", "B", "C", "D" };
            for (int i = 0; i < spirits.Length; i++)
            {
                setups["Spirit " + spirits[i]] = new Setup { Boards = new[] { balanced[i % 4] }, Spirits = new[] { spirits[i] } };
            }
            // The view's default layouts for two to four balanced boards (GetDefaultBoardLayout).
            setups["Balanced 2"] = new Setup { Boards = new[] { "A", "B" }, Layout = Layout("A2", "B2"), Spirits = spirits.Take(2).ToArray(), Progression = false };
            setups["Balanced 3"] = new Setup { Boards = new[] { "A", "B", "C" }, Layout = Layout("A1", "B2", "B1", "C2", "C1", "A2"), Spirits = spirits.Skip(2).Take(3).ToArray(), Progression = false };
            setups["Balanced 4"] = new Setup { Boards = new[] { "D", "B", "C", "A" }, Layout = Layout("A1", "B1", "B2", "C0", "C1", "D1", "D2", "A0"), Spirits = spirits.Skip(4).ToArray(), Progression = false };
            string[] thematic = { "NorthEast", "East", "West", "NorthWest" };
            foreach (string board in thematic)
            {
                setups["Thematic " + board] = new Setup { Boards = new[] { board } };
            }
            setups["Thematic 4"] = new Setup { Boards = thematic, Spirits = spirits.Take(4).ToArray(), Progression = false };
            foreach (string adversary in Constants.AvailableAdversaryIdentifiers)
            {
                foreach (int? level in new int?[] { null, 1, 2, 3, 4, 5, 6 })
                {
                    setups[$"Adversary {adversary} {level}"] = new Setup { Adversary = adversary, AdversaryLevel = level };
                }
            }
            foreach (string scenario in Constants.AvailableScenarioIdentifiers)
            {
                setups["Scenario " + scenario] = new Setup { Scenario = scenario };
            }
            foreach (string blight in Constants.AvailableBlightCardIdentifiers)
            {
                setups["Blight " + blight] = new Setup { Blight = blight };
            }
            foreach (PracticeModeType mode in System.Enum.GetValues(typeof(PracticeModeType)))
            {
                setups["Practice " + mode] = new Setup { PracticeModes = new[] { mode } };
            }
            // ConfigureForTutorial, with the view's tutorial invader and fear orders.
            setups["Tutorial"] = new Setup { Boards = new[] { "C" }, InvaderCards = new[] { "Jungle1", "Mountain1", "Wetland1", "Mountain2", "Sands2", "Coastal2" }, FearCards = new[] { "WaryOfTheInterior", "Isolation" } };
            return setups;
        }

        [Theory]
        [MemberData(nameof(SetupNames))]
        public void GameSetsUpWithoutLoggedProblems(string name)
        {
            Setup s = Setups[name];
            List<string> progression = s.Progression ? s.Spirits.Intersect(ProgressionSpirits).ToList() : new List<string>();
            using (LogCapture log = new LogCapture())
            {
                Game game = new Game(s.Boards.ToList(), s.Layout, s.Spirits.ToList(), s.Blight, progression, s.Adversary, s.AdversaryLevel, s.Scenario, s.InvaderCards, s.FearCards, null, s.PracticeModes.ToList(), null, Constants.AvailableMinorPowerCardIdentifiers, Constants.AvailableMajorPowerCardIdentifiers);
                new GameController(game);

                Assert.Equal(s.Spirits, game.Spirits.Select(x => x.Identifier));
                Assert.Equal(s.Boards, game.Island.IslandBoards.Select(b => b.Identifier));
                Assert.True(s.Spirits.All(x => DefinitionCache.FindDefinitionByIdentifier<SpiritDefinition>(x).WasDefinitionFound));
                Assert.True(s.Boards.All(x => DefinitionCache.FindDefinitionByIdentifier<IslandBoardDefinition>(x).WasDefinitionFound));
                Assert.True(DefinitionCache.FindDefinitionByIdentifier<BlightCardDefinition>(game.BlightCard.Identifier).WasDefinitionFound);
                Assert.Equal(s.Adversary, game.Adversary?.Identifier);
                Assert.Equal(s.AdversaryLevel, game.Adversary?.Level);
                Assert.Equal(s.Scenario, game.Scenario?.Identifier);
                Assert.Empty(log.Messages);
            }
        }
    }
}
