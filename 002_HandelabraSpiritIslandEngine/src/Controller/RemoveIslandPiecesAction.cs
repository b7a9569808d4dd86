/*
 * Removes island pieces by moving all of them to the game-wide out-of-game location in one nested
 * move action. Unlike DestroyPiecesAction, it writes no journal entry and generates no fear.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;


namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class RemoveIslandPiecesAction : GameAction
    {
        public IEnumerable<PieceController> IslandPiecesBeingRemoved { get; private set; }

        public RemoveIslandPiecesAction(GameController gameController, BaseController source, IEnumerable<PieceController> islandPiecesBeingRemoved)
            : base(gameController, source)
        {
            // Snapshots the pieces so later changes to the caller's sequence do not alter what is
            // removed.
            IslandPiecesBeingRemoved = islandPiecesBeingRemoved.ToList();
        }

        public override IEnumerator DoActionCoroutine()
        {
            var movePiecesAction = GameController.MovePieces(this, IslandPiecesBeingRemoved, GameController.OutOfGame);
            var coroutine = GameController.DoAction(movePiecesAction);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
        }

        public override string ToFriendlyString(bool pastTense = true)
        {
            var done = pastTense ? "are removed" : "are being removed";
            // Names pieces by Identifier rather than Title.
            return $"{IslandPiecesBeingRemoved.Select(p => p.Identifier).ToCommaList()} {done}.";
        }
    }
}
