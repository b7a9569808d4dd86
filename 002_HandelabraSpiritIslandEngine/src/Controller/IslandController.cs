/*
 * Wraps the Island model and builds its board controllers once, in the constructor. It exposes
 * flattened views of lands, invaders, dahan and presence across all boards, and answers adjacency
 * and lookup questions from the Island's land matrix.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class IslandController : BaseController
    {
        public override BaseModel BaseModel => Island;

        public Island Island { get; private set; }

        public IEnumerable<IslandBoardController> IslandBoardControllers { get; private set; }

        /// <summary>
        /// The flattened views are recomputed on each access, so they reflect current land
        /// contents.
        /// </summary>
        public IEnumerable<LandController> LandControllers => IslandBoardControllers.SelectMany(b => b.LandControllers);

        public IEnumerable<IslandPieceController> Invaders => LandControllers.SelectMany(l => l.Invaders);

        public IEnumerable<PresenceController> PresenceControllers => LandControllers.SelectMany(l => l.PresenceControllersInPlay);

        public IEnumerable<IslandPieceController> Dahan => LandControllers.SelectMany(l => l.Dahan);

        public bool IsUsingDefaultLayout => Island.IsUsingDefaultLayout();

        public IslandController(GameController gameController, Island island) : base(gameController)
        {
            Island = island;
            IslandBoardControllers = IslandControllerFactory.CreateIslandBoardControllers(gameController, Island.IslandBoards);
        }

        public bool AreAdjacent(LandController landA, LandController landB)
        {
            return Island.AreAdjacent(landA.Land, landB.Land);
        }

        /// <summary>
        /// Walks row lIndex of the n-by-n adjacency matrix and maps each true cell back to a land
        /// and its controller, keeping only lands that are in play for source. Example: if the row
        /// is true at indexes 3 and 5 and land 5 is not in play, the result holds only land 3's
        /// controller.
        /// </summary>
        public List<LandController> GetAdjacentLands(BaseController source, LandController landController)
        {
            var adjacentLands = new List<LandController>();
            int n = Island.LandMatrixDimensionSize;
            int lIndex = Island.GetLandMatrixIndex(landController.Land);
            for (int i = 0; i < n; i++)
            {
                if (Island.LandAdjacencyMatrix[lIndex, i])
                {
                    var land = Island.GetLandFromIndex(i);
                    var lc = GameController.FindLandController(land);
                    if (GameController.IsLandInPlay(source, lc))
                        adjacentLands.Add(lc);
                }
            }
            return adjacentLands;
        }

        public List<IslandBoardController> GetAdjacentIslandBoards(IslandBoardController boardController)
        {
            List<IslandBoardController> boardControllers = new List<IslandBoardController>();
            return boardControllers;
        }

        /// <summary>
        /// Returns the first land whose identifier matches exactly, or null if none does.
        /// </summary>
        public LandController GetLandByIdentifier(string landIdentifier)
        {
            return LandControllers.Where(l => l.Identifier == landIdentifier).FirstOrDefault();
        }

        /// <summary>
        /// Returns null, not an empty list, when the Island reports no corner lands for the board.
        /// </summary>
        public List<LandController> GetCornerLands(IslandBoardController board)
        {
            var cornerLands = this.Island.GetCornerLands(board.IslandBoard);
            if(cornerLands != null)
                return this.GameController.FindLandControllers(cornerLands).ToList();
            return null;
        }
    }
}
