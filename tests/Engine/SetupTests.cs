/*
 * Builds a table of named game setups once. Each entry is a Setup whose fields feed the Game
 * constructor, with defaults of board A, one spirit and a progression deck. SetupNames hands each
 * key to the theory as its own test case. The theory builds the Game and a GameController while
 * capturing the log. It then checks that the spirits, boards, adversary, level and scenario came
 * through as given, that their definitions exist, and that nothing was logged.
 */
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.Engine.Model;
using Handelabra.SpiritIsland.Engine.Model.Definitions;
using Handelabra.SpiritIsland.View;
using Xunit;

namespace Handelabra.SpiritIsland.Tests
{
    /// <summary>
    /// Every setup the view offers builds a game the way the view's NewGameDataContainer.CreateGame
    /// does, from the view's option lists (GameConstants) and board layouts.
    /// </summary>
    [Collection("Log")]
    public class SetupTests
    {
        /// <summary>
        /// A null field means the setup does not give that value. For example, a null Layout means
        /// no board layout and a null AdversaryLevel means no level.
        /// </summary>
        private class Setup
        {
            public string[] Boards = { "A" };
            public List<KeyValuePair<string, string>> Layout;
            public string[] Spirits = { "RiverSurgesInSunlight" };
            /// <summary>
            /// When true, the spirits that appear in AvailableProgressionSpirits get their
            /// progression deck.
            /// </summary>
            public bool Progression = true;
            public string Blight;
            public string Adversary;
            public int? AdversaryLevel;
            public string Scenario;
            public string[] InvaderCards;
            public string[] FearCards;
            public PracticeModeType[] PracticeModes = { };
        }

        /// <summary>
        /// The table is built once and is shared by SetupNames and the theory, so both see the same
        /// keys.
        /// </summary>
        private static readonly Dictionary<string, Setup> Setups = MakeSetups();

        public static IEnumerable<object[]> SetupNames => Setups.Keys.Select(k => new object[] { k });

        private static Dictionary<string, Setup> MakeSetups()
        {
            var setups = new Dictionary<string, Setup>();
            string[] spirits = GameConstants.AvailableSpirits;
            string[] balanced = GameConstants.AvailableBalancedBoards;
            for (int i = 0; i < spirits.Length; i++)
            {
                // i % 4 cycles through the first four balanced boards, so the fifth spirit (i = 4)
                // plays on balanced[0]. This needs at least four balanced boards.
                setups["Spirit " + spirits[i]] = new Setup { Boards = new[] { balanced[i % 4] }, Spirits = new[] { spirits[i] } };
            }
            for (int count = 2; count <= 4; count++)
            {
                // GetDefaultBoardLayout joins the boards and, for four, puts them in its order.
                List<string> boards = balanced.Take(count).ToList();
                List<KeyValuePair<string, string>> layout = NewGameDataContainer.GetDefaultBoardLayout(null, boards).ToList();
                // Skip(2 * (count - 2)) varies the spirits: two boards take spirits 0–1, three
                // take 2–4 and four take 4–7.
                setups["Balanced " + count] = new Setup { Boards = boards.ToArray(), Layout = layout, Spirits = spirits.Skip(2 * (count - 2)).Take(count).ToArray(), Progression = false };
            }
            string[] thematic = GameConstants.AvailableThematicBoards;
            foreach (string board in thematic)
            {
                setups["Thematic " + board] = new Setup { Boards = new[] { board } };
            }
            // No layout is given for the four thematic boards.
            setups["Thematic 4"] = new Setup { Boards = thematic, Spirits = spirits.Take(4).ToArray(), Progression = false };
            foreach (string adversary in GameConstants.AvailableAdversaries)
            {
                setups[$"Adversary {adversary}"] = new Setup { Adversary = adversary };
                for (int level = GameConstants.MinAdversaryLevel; level <= GameConstants.MaxAdversaryLevel; level++)
                {
                    // Levels run from MinAdversaryLevel to MaxAdversaryLevel inclusive, and each
                    // level gets a key such as "Adversary X 3".
                    setups[$"Adversary {adversary} {level}"] = new Setup { Adversary = adversary, AdversaryLevel = level };
                }
            }
            foreach (string scenario in GameConstants.AvailableScenarios)
            {
                setups["Scenario " + scenario] = new Setup { Scenario = scenario };
            }
            foreach (string blight in Constants.AvailableBlightCardIdentifiers)
            {
                // Blight cards are listed from the engine's Constants, not from the view's
                // GameConstants.
                setups["Blight " + blight] = new Setup { Blight = blight };
            }
            foreach (PracticeModeType mode in System.Enum.GetValues(typeof(PracticeModeType)))
            {
                setups["Practice " + mode] = new Setup { PracticeModes = new[] { mode } };
            }
            // ConfigureForTutorial, with the view's tutorial invader and fear orders.
            setups["Tutorial"] = new Setup { Boards = new[] { "C" }, InvaderCards = GameConstants.TutorialInvaderDeckOrder, FearCards = GameConstants.TutorialFearDeckOrder };
            // The indexer overwrites, so a repeated key would keep only its last setup.
            return setups;
        }

        [Theory]
        [MemberData(nameof(SetupNames))]
        public void GameSetsUpWithoutLoggedProblems(string name)
        {
            Setup s = Setups[name];
            // Intersect keeps the order of s.Spirits and drops any spirit that has no progression
            // deck.
            List<string> progression = s.Progression ? s.Spirits.Intersect(GameConstants.AvailableProgressionSpirits).ToList() : new List<string>();
            using (LogCapture log = new LogCapture())
            {
                Game game = new Game(s.Boards.ToList(), s.Layout, s.Spirits.ToList(), s.Blight, progression, s.Adversary, s.AdversaryLevel, s.Scenario, s.InvaderCards, s.FearCards, null, s.PracticeModes.ToList(), null, GameConstants.AvailableMinorPowerCards, GameConstants.AvailableMajorPowerCards);
                // The controller is not used afterwards; it is built so that anything its
                // constructor logs is captured.
                new GameController(game);

                Assert.Equal(s.Spirits, game.Spirits.Select(x => x.Identifier));
                Assert.Equal(s.Boards, game.Island.IslandBoards.Select(b => b.Identifier));
                Assert.True(s.Spirits.All(x => DefinitionCache.FindDefinitionByIdentifier<SpiritDefinition>(x).WasDefinitionFound));
                Assert.True(s.Boards.All(x => DefinitionCache.FindDefinitionByIdentifier<IslandBoardDefinition>(x).WasDefinitionFound));
                // With a null Blight the game must still hold a blight card, or this line throws.
                Assert.True(DefinitionCache.FindDefinitionByIdentifier<BlightCardDefinition>(game.BlightCard.Identifier).WasDefinitionFound);
                Assert.Equal(s.Adversary, game.Adversary?.Identifier);
                // The null-conditional gives null when there is no adversary, which matches a
                // Setup with no level.
                Assert.Equal(s.AdversaryLevel, game.Adversary?.Level);
                Assert.Equal(s.Scenario, game.Scenario?.Identifier);
                // A game with a scenario must also list that scenario among its modifiers.
                Assert.True(game.Scenario == null || game.GameModifiers.Contains(game.Scenario));
                Assert.Empty(log.Messages);
            }
        }
    }
}
