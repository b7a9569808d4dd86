using System;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Model.Definitions;

namespace Handelabra.SpiritIsland.Engine.Model
{
    /// <summary>
    /// The island: its boards, how they are laid out and which lands are adjacent.
    ///
    /// Lands are numbered board by board, in land order, for the adjacency matrix. Lands on one
    /// board are adjacent as their land definitions list (both ways). Across boards, each side
    /// definition is one segment of a board edge, from StartMark to EndMark, touched by the land
    /// named by its land identifier; the side identifier is the board identifier plus the edge number, e.g. "A1".
    /// - A layout pair {"A1", "B2"} joins edge A1 to edge B2. The edges face each other, so the
    ///   marks of the second edge run the other way: a mark m on it lies at L - m on the first,
    ///   where L is the highest end mark of the two edges.
    /// - Segments that boards define on the same side identifier lie on the same edge, with the
    ///   same marks; this is how boards with a fixed placement name the edges they share.
    /// Lands whose segments overlap by more than a point are adjacent.
    /// </summary>
    [Serializable]
    public class Island : BaseModel
    {
        private List<IslandBoard> _islandBoards;
        private List<KeyValuePair<string, string>> _boardLayout;
        private List<Land> _lands;

        public IEnumerable<IslandBoard> IslandBoards { get { return _islandBoards; } }

        /// <summary>
        /// Pairs of joined board edges, bottom edge first; null when the boards have their fixed
        /// placement.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> BoardLayout { get { return _boardLayout; } }

        public bool[,] LandAdjacencyMatrix { get; private set; }

        public int LandMatrixDimensionSize { get { return _lands.Count; } }

        public override string Title
        {
            get
            {
                return "Island";
            }
        }

        public Island(IEnumerable<IslandBoard> islandBoards, IEnumerable<KeyValuePair<string, string>> boardLayout)
        {
            Identifier = "Island";
            BuildAdjacencyMatrix(islandBoards, boardLayout);
        }

        /// <summary>
        /// A layout given by the players replaces the fixed placement of the boards.
        /// </summary>
        public bool IsUsingDefaultLayout()
        {
            return _boardLayout == null || !_boardLayout.Any();
        }

        public bool AreAdjacent(Land landA, Land landB)
        {
            return LandAdjacencyMatrix[GetLandMatrixIndex(landA), GetLandMatrixIndex(landB)];
        }

        /// <summary>
        /// -1 for a land that is not on the island.
        /// </summary>
        public int GetLandMatrixIndex(Land land)
        {
            return _lands.IndexOf(land);
        }

        public Land GetLandFromIndex(int index)
        {
            return _lands[index];
        }

        /// <summary>
        /// The board's lands that list every other board of the island in CornerLandForBoards;
        /// empty when the island has one board or the board has no such land.
        /// </summary>
        public IEnumerable<Land> GetCornerLands(IslandBoard islandBoard)
        {
            List<string> otherBoards = _islandBoards.Where(b => b != islandBoard).Select(b => b.Identifier).ToList();
            if (!otherBoards.Any())
            {
                return new List<Land>();
            }

            return islandBoard.Lands.Where(l => l.CornerLandForBoards != null && otherBoards.All(b => l.CornerLandForBoards.Contains(b))).ToList();
        }

        /// <summary>
        /// Sets the boards and layout and works out the adjacency of all lands. Null boards
        /// keep the island's own boards and layout, which rebuilds the matrix, e.g. for a loaded
        /// game.
        /// </summary>
        public void BuildAdjacencyMatrix(IEnumerable<IslandBoard> islandBoards, IEnumerable<KeyValuePair<string, string>> boardLayout)
        {
            if (islandBoards != null)
            {
                _islandBoards = islandBoards.ToList();
                foreach (IslandBoard board in _islandBoards)
                {
                    board.SetOwnerIsland(this);
                }
                _boardLayout = boardLayout?.ToList();
            }

            _lands = _islandBoards.SelectMany(b => b.Lands).ToList();
            int size = _lands.Count;
            bool[,] matrix = new bool[size, size];

            // Lands on the same board.
            foreach (IslandBoard board in _islandBoards)
            {
                foreach (Land land in board.Lands)
                {
                    foreach (int number in land.AdjacentLandNumbers)
                    {
                        Land other = board.Lands.FirstOrDefault(l => l.LandNumber == number);
                        if (other != null)
                        {
                            SetAdjacent(matrix, land, other);
                        }
                        else
                        {
                            Log.Warning($"Island: {land.Identifier} lists adjacent land {number}, which board {board.Identifier} does not have.");
                        }
                    }
                }
            }

            // Boards sharing an edge by side identifier.
            List<Tuple<IslandBoard, SideDefinition>> sides = _islandBoards
                .Where(b => b.BoardDefinition.SideDefinitions != null)
                .SelectMany(b => b.BoardDefinition.SideDefinitions.Select(s => Tuple.Create(b, s)))
                .ToList();
            foreach (var edge in sides.GroupBy(s => s.Item2.Identifier))
            {
                foreach (var segment in edge)
                {
                    foreach (var otherSegment in edge.Where(s => s.Item1 != segment.Item1))
                    {
                        if (Math.Max(segment.Item2.StartMark, otherSegment.Item2.StartMark) < Math.Min(segment.Item2.EndMark, otherSegment.Item2.EndMark))
                        {
                            JoinSegments(matrix, segment, otherSegment);
                        }
                    }
                }
            }

            // Edges joined by the layout.
            if (_boardLayout != null)
            {
                foreach (KeyValuePair<string, string> pair in _boardLayout)
                {
                    List<Tuple<IslandBoard, SideDefinition>> bottomEdge = sides.Where(s => s.Item2.Identifier == pair.Key).ToList();
                    List<Tuple<IslandBoard, SideDefinition>> topEdge = sides.Where(s => s.Item2.Identifier == pair.Value).ToList();
                    if (!bottomEdge.Any() || !topEdge.Any())
                    {
                        Log.Warning($"Island: no side definitions for the board layout pair {pair.Key}:{pair.Value}.");
                        continue;
                    }

                    int length = bottomEdge.Concat(topEdge).Max(s => s.Item2.EndMark);
                    foreach (var bottom in bottomEdge)
                    {
                        foreach (var top in topEdge)
                        {
                            int topStart = length - top.Item2.EndMark;
                            int topEnd = length - top.Item2.StartMark;
                            if (Math.Max(bottom.Item2.StartMark, topStart) < Math.Min(bottom.Item2.EndMark, topEnd))
                            {
                                JoinSegments(matrix, bottom, top);
                            }
                        }
                    }
                }
            }

            LandAdjacencyMatrix = matrix;
        }

        private void JoinSegments(bool[,] matrix, Tuple<IslandBoard, SideDefinition> segment, Tuple<IslandBoard, SideDefinition> otherSegment)
        {
            Land land = FindSideLand(segment.Item1, segment.Item2);
            Land otherLand = FindSideLand(otherSegment.Item1, otherSegment.Item2);
            if (land != null && otherLand != null && land != otherLand)
            {
                SetAdjacent(matrix, land, otherLand);
            }
        }

        /// <summary>
        /// The side's land on the board that defines the side.
        /// </summary>
        private Land FindSideLand(IslandBoard board, SideDefinition side)
        {
            Land land = board.Lands.FirstOrDefault(l => l.Identifier == side.LandIdenifier);
            if (land == null)
            {
                Log.Warning($"Island: side {side.Title} names land {side.LandIdenifier}, which board {board.Identifier} does not have.");
            }
            return land;
        }

        private void SetAdjacent(bool[,] matrix, Land landA, Land landB)
        {
            int indexA = GetLandMatrixIndex(landA);
            int indexB = GetLandMatrixIndex(landB);
            matrix[indexA, indexB] = true;
            matrix[indexB, indexA] = true;
        }
    }
}
