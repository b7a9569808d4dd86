/*
 * Swaps one piece for a group of others in the same location. A single MovePieces action sends the
 * old piece out of the game and brings each replacement into the old piece's location. Afterwards,
 * any damage the old island piece carried is spread over the replacements that are island pieces,
 * through DistributeDamage.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class ReplacePieceAction : GameAction
    {
        public PieceController PieceBeingReplaced { get; private set; }

        public IEnumerable<PieceController> ReplacementPieces { get; private set; }

        public ReplacePieceAction(GameController gameController, BaseController source, PieceController pieceToReplace, IEnumerable<PieceController> replacementPieces)
            : base(gameController, source)
        {
            PieceBeingReplaced = pieceToReplace;
            // Kept as given rather than copied, so the sequence is enumerated again at each use.
            ReplacementPieces = replacementPieces;
        }

        public override IEnumerator DoActionCoroutine()
        {
            var moves = new Dictionary<PieceController, LocationController>();
            moves.Add(PieceBeingReplaced, GameController.OutOfGame);
            // Damage is read before the move; a piece that is not an island piece counts as 0
            // damage.
            var damageTaken = PieceBeingReplaced.IsIslandPiece? PieceBeingReplaced.ToIslandPiece().DamageTaken : 0;
            foreach (var replacement in ReplacementPieces)
                moves.Add(replacement, PieceBeingReplaced.OwnerLocationController);
            var movePiecesAction = GameController.MovePieces(this, moves);
            var coroutine = GameController.DoAction(movePiecesAction);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
            // For example, a piece with 2 damage replaced by two island pieces passes 2 damage to
            // DistributeDamage over those two; with no damage this step is skipped.
            if (damageTaken > 0)
            {
                var targets = ReplacementPieces.Where(p => p.IsIslandPiece).Cast<IslandPieceController>();
                coroutine = GameController.DistributeDamage(this, null, damageTaken, null, null, targets);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
            }
        }

        public override string ToFriendlyString(bool pastTense = true)
        {
            var done = pastTense ? "replaced" : "replacing";
            var commaList = ReplacementPieces.Select(p => p.Title).ToCommaList();
            return $"{PieceBeingReplaced.Title} is {done} by {commaList}.";
        }
    }
}
