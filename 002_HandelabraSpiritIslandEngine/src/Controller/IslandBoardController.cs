/*
 * Wraps one island board model and exposes its thematic flag, ordering and short title. When
 * constructed, it builds a land controller for each of the board's lands and can then answer
 * whether a given land controller is among them.
 */
using System;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Model;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    // Represents the controller for an island board.
    public class IslandBoardController : BaseController
    {
        public override BaseModel BaseModel
        {
            get
            {
                return this.IslandBoard;
            }
        }

        public IslandBoard IslandBoard { get; private set; }
        /// <summary>
        /// Every board reports the game's IslandController, read from GameController on each access
        /// rather than stored.
        /// </summary>
        public IslandController OwnerIsland
        {
            get {
                return this.GameController.IslandController;
            }
        }
        public IEnumerable<LandController> LandControllers { get; private set; }
        public bool IsThematic { get { return this.IslandBoard.IsThematic; } }
        public int? ThematicBoardOrdering { get { return this.IslandBoard.ThematicBoardOrdering; } }
        public string ShortTitle { get
            {
                return this.IslandBoard.ShortTitle;
            }
        }

        /// <summary>
        /// Land controllers are created once here, in the order of IslandBoard.Lands. Later calls
        /// to the island factory make new instances that this board does not hold.
        /// </summary>
        public IslandBoardController(GameController gameController, IslandBoard board) : base(gameController)
        {
            this.IslandBoard = board;
            this.LandControllers = IslandControllerFactory.CreateLandControllers(gameController, this.IslandBoard.Lands);
        }

        /**************************************
        * 
        * Methods
        * 
        **************************************/

        public bool HasLandController(LandController landController)
        {
            // Contains uses the default equality comparer, so a match depends on how
            // LandController defines equality.
            return this.LandControllers.Contains(landController);
        }
    }
}
