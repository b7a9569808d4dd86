/*
 * Creates island, board and land controllers from their models with plain constructor calls, using
 * no reflection and registering no triggers. The plural methods walk the input once and return a
 * filled List, so each call yields fresh controller instances in input order.
 */
using System.Collections;
using System.Collections.Generic;

using Handelabra.SpiritIsland.Engine.Model;


namespace Handelabra.SpiritIsland.Engine.Controller
{
    // A factory class which instantiates controllers for the island, its boards and its lands.
    public class IslandControllerFactory
    {
        public static IslandController CreateIslandController(GameController gameController, Island island)
        {
            return new IslandController(gameController, island);
        }

        public static IslandBoardController CreateIslandBoardController(GameController gameController, IslandBoard islandBoard)
        {
            return new IslandBoardController(gameController, islandBoard);
        }

        /// <summary>
        /// Builds each board controller directly, and each board controller in turn builds its land
        /// controllers through CreateLandControllers. An empty input gives an empty list, and a
        /// null input throws on the foreach.
        /// </summary>
        public static IEnumerable<IslandBoardController> CreateIslandBoardControllers(GameController gameController, IEnumerable<IslandBoard> islandBoards)
        {
            List<IslandBoardController> results = new List<IslandBoardController>();

            foreach (IslandBoard island in islandBoards)
            {
                results.Add(new IslandBoardController(gameController, island));
            }

            return results;
        }

        public static LandController CreateLandController(GameController gameController, Land land)
        {
            return new LandController(gameController, land);
        }

        /// <summary>
        /// The list is complete before it is returned, so later changes to lands do not change it.
        /// </summary>
        public static IEnumerable<LandController> CreateLandControllers(GameController gameController, IEnumerable<Land> lands)
        {
            List<LandController> results = new List<LandController>();

            foreach (Land land in lands)
            {
                results.Add(new LandController(gameController, land));
            }

            return results;
        }
    }
}
