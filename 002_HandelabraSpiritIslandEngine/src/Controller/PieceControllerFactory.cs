/*
 * Maps piece models to controllers by runtime type, checking island pieces, then blight pieces,
 * then presence. Any other piece gets null. The plural method calls the single one per piece, so
 * its list has one entry per input piece, in input order, nulls included.
 */
using System.Collections;
using System.Collections.Generic;
using Handelabra.SpiritIsland.Engine.Model;

// A factory class which instantiates the correct PieceController given a specific Piece.
namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class PieceControllerFactory
    {
        public static IEnumerable<PieceController> CreatePieceControllers(GameController gameController, IEnumerable<Piece> pieces)
        {
            List<PieceController> pieceControllers = new List<PieceController>();
            foreach (Piece piece in pieces)
            {
                pieceControllers.Add(CreatePieceController(gameController, piece));
            }

            return pieceControllers;
        }

        /// <summary>
        /// The first matching check wins. A null piece matches none of them and yields null rather
        /// than throwing.
        /// </summary>
        public static PieceController CreatePieceController(GameController gameController, Piece piece)
        {
            if (piece is IslandPiece)
                return CreateIslandPieceController(gameController, piece as IslandPiece);

            if (piece is BlightPiece)
                return CreateBlightPieceController(gameController, piece as BlightPiece);

            if (piece is Presence)
                return CreatePresenceController(gameController, piece as Presence);

            return null;
        }

        public static IslandPieceController CreateIslandPieceController(GameController gameController, IslandPiece islandPiece)
        {
            return new IslandPieceController(gameController, islandPiece);
        }

        public static BlightPieceController CreateBlightPieceController(GameController gameController, BlightPiece blightPiece)
        {
            return new BlightPieceController(gameController, blightPiece);
        }

        /// <summary>
        /// Builds a single controller exactly as CreateBlightPieceController does.
        /// </summary>
        public static BlightPieceController CreateBlightPieceControllers(GameController gameController, BlightPiece blightPiece)
        {
            return new BlightPieceController(gameController, blightPiece);
        }

        public static PresenceController CreatePresenceController(GameController gameController, Presence presence)
        {
            return new PresenceController(gameController, presence);
        }
    }
}
