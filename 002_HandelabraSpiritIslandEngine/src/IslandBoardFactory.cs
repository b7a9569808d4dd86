using Handelabra.SpiritIsland.Engine.Model;
using Handelabra.SpiritIsland.Engine.Model.Definitions;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine
{
    public static class IslandBoardFactory
    {
        /// <summary>
        /// Create an Island from the enumerable instances passed. The layout must be specified separately so that its ordering is preserved.
        /// </summary>
        /// <param name="boardIdentifiers"></param>
        /// <param name="boardLayout"></param>
        /// <returns></returns>
        public static Island CreateIsland(IEnumerable<string> boardIdentifiers, IEnumerable<KeyValuePair<string, string>> boardLayout)
        {
            List<IslandBoard> islandBoards = new List<IslandBoard>();
            // Board numbers follow the enumeration order, starting at 0. Count and ElementAt
            // re-enumerate the sequence on each pass, so it should be a materialized list.
            for (int i = 0; i < boardIdentifiers.Count(); i++)
            {
                IslandBoard board = CreateIslandBoard(boardIdentifiers.ElementAt(i), i);
                islandBoards.Add(board);
            }
            return new Island(islandBoards, boardLayout);
        }

        /// <summary>
        /// boardNumber is passed through unchanged; CreateIsland supplies values from 0 upward.
        /// </summary>
        public static IslandBoard CreateIslandBoard(string boardIdentifier, int boardNumber)
        {
            return new IslandBoard(new IslandBoardDefinition(boardIdentifier), boardNumber);
        }
    }
}
