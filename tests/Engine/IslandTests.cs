using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Model;
using Xunit;

namespace Handelabra.SpiritIsland.Tests
{
    [Collection("Log")]
    public class IslandTests
    {
        private static Land FindLand(Island island, string board, int number)
        {
            return island.IslandBoards.First(b => b.Identifier == board).Lands.First(l => l.LandNumber == number);
        }

        /// <summary>
        /// The two-board layout the view makes joins side A2 to B2; facing edges run opposite
        /// ways, so A8 meets B3 and A3 meets B8. Rebuilding with null arguments (a loaded game)
        /// keeps the boards and the layout.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void LayoutJoinsFacingLandsAcrossBoards(bool rebuild)
        {
            Island island = IslandBoardFactory.CreateIsland(new List<string> { "A", "B" }, new[] { new KeyValuePair<string, string>("A2", "B2") });
            if (rebuild)
            {
                island.BuildAdjacencyMatrix(null, null);
            }

            Assert.False(island.IsUsingDefaultLayout());
            Assert.True(island.AreAdjacent(FindLand(island, "A", 8), FindLand(island, "B", 3)));
            Assert.True(island.AreAdjacent(FindLand(island, "B", 6), FindLand(island, "A", 6)));
            Assert.True(island.AreAdjacent(FindLand(island, "A", 3), FindLand(island, "B", 8)));
            Assert.False(island.AreAdjacent(FindLand(island, "A", 8), FindLand(island, "B", 8)));
            Assert.False(island.AreAdjacent(FindLand(island, "A", 1), FindLand(island, "B", 1)));
            // Within a board, as the board file lists: A0 lists 1, 2, 3.
            Assert.True(island.AreAdjacent(FindLand(island, "A", 0), FindLand(island, "A", 1)));
            Assert.True(island.AreAdjacent(FindLand(island, "A", 1), FindLand(island, "A", 0)));
            Assert.False(island.AreAdjacent(FindLand(island, "A", 0), FindLand(island, "A", 4)));
        }

        [Fact]
        public void BoardsWithoutLayoutAreNotJoined()
        {
            Island island = IslandBoardFactory.CreateIsland(new List<string> { "A", "B" }, null);

            Assert.True(island.IsUsingDefaultLayout());
            Assert.DoesNotContain(island.IslandBoards.First().Lands, a => island.IslandBoards.Last().Lands.Any(b => island.AreAdjacent(a, b)));
        }

        /// <summary>
        /// Thematic boards have a fixed placement: they name the edges they share by the same side
        /// identifier (East defines segments of West0), with the same marks.
        /// </summary>
        [Fact]
        public void ThematicBoardsJoinOnSharedSidesAndHaveCornerLands()
        {
            Island island = IslandBoardFactory.CreateIsland(new List<string> { "NorthEast", "East", "West", "NorthWest" }, null);

            Assert.True(island.AreAdjacent(FindLand(island, "East", 3), FindLand(island, "West", 1)));
            Assert.True(island.AreAdjacent(FindLand(island, "East", 8), FindLand(island, "West", 7)));
            Assert.False(island.AreAdjacent(FindLand(island, "East", 3), FindLand(island, "West", 7)));

            IslandBoard northEast = island.IslandBoards.First();
            Land corner = Assert.Single(island.GetCornerLands(northEast));
            Assert.Equal(new[] { "East", "West", "NorthWest" }, corner.CornerLandForBoards);
            Island alone = IslandBoardFactory.CreateIsland(new List<string> { "NorthEast" }, null);
            Assert.Empty(alone.GetCornerLands(alone.IslandBoards.First()));
        }
    }
}
