/*
 * Represents moving a set of pieces as one game action, with each piece paired with the location
 * it started from and the location it goes to. Both constructors read each piece's current owner
 * location as its origin, so the action must be built before any piece has moved. DoAction places
 * every piece at its destination and flags it for the rule-action ask list. AfterAction then
 * applies any max-health changes the move causes and asks the player to relocate island pieces
 * that the move left out of play. The query methods let other code inspect the movement list or
 * trim it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class MovePiecesAction : MoveAction
    {
        public IEnumerable<PieceController> PiecesBeingMoved => PieceMovements.Select(t => t.Item1);

        public IEnumerable<LocationController> PieceOrigins => PieceMovements.Select(t => t.Item2);

        public IEnumerable<LocationController> PieceDestinations => PieceMovements.Select(t => t.Item3);

        /// <summary>
        /// Each tuple is (piece, origin, destination). The three projection properties above read
        /// from it lazily, so they always reflect the current list, including after
        /// RemovePiecesFromMove replaces it.
        /// </summary>
        public IEnumerable<Tuple<PieceController, LocationController, LocationController>> PieceMovements { get; protected set; }

        public bool IsGather { get; protected set; }

        public bool IsPush { get; protected set; }

        public override bool ShouldUseCoroutines => false;

        /// <summary>
        /// Only the list constructor takes this snapshot. The dictionary constructor leaves it
        /// null, and AfterAction then treats every out-of-play island piece in the affected lands
        /// as newly out of play.
        /// </summary>
        private List<IslandPieceController> IslandPiecesOutOfPlayAtStartOfAction;

        public override bool ShouldCallAfterAction => true;

        public MovePiecesAction(GameController gameController, BaseController source, IEnumerable<PieceController> piecesToMove, LocationController destination, bool isGather = false, bool isPush = false) : base(gameController, source)
        {
            var tuples = new List<Tuple<PieceController, LocationController, LocationController>>();
            foreach (var pieceController in piecesToMove)
            {
                // The origin is the piece's owner location at construction time, so later moves of
                // the piece do not change it.
                tuples.Add(Tuple.Create(pieceController, pieceController.OwnerLocationController, destination));
            }

            PieceMovements = tuples;
            IsGather = isGather;
            IsPush = isPush;

            // This is taken after PieceMovements is set because the search walks the origins and
            // destinations of those tuples.
            IslandPiecesOutOfPlayAtStartOfAction = FindOutOfPlayIslandPiecesInAffectedLands();
        }

        /// <summary>
        /// This overload lets each piece have its own destination. A dictionary key appears only
        /// once, so no piece is listed twice.
        /// </summary>
        public MovePiecesAction(GameController gameController, BaseController source, Dictionary<PieceController, LocationController> pieceDestinations, bool isGather = false, bool isPush = false) : base(gameController, source)
        {
            var tuples = new List<Tuple<PieceController, LocationController, LocationController>>();
            foreach (var kvp in pieceDestinations)
            {
                tuples.Add(Tuple.Create(kvp.Key, kvp.Key.OwnerLocationController, kvp.Value));
            }

            PieceMovements = tuples;
            IsGather = isGather;
            IsPush = isPush;
        }

        public override void DoAction()
        {
            foreach (var movement in PieceMovements)
            {
                var pieceController = movement.Item1;
                // Only the destination is told to add the piece. The origin kept in the tuple
                // stays available for GetPieceOrigin and the other queries.
                movement.Item3.Location.AddPiece(pieceController.Piece);
                pieceController.SetPieceMovedThisRuleAction();
                GameController.AddToAskList(AskType.HasRuleActionFlag, pieceController);
            }
        }

        public override string ToString()
        {
            var list = new List<string>();
            if (PieceMovements != null && PieceMovements.Any())
            {
                foreach (var movement in PieceMovements)
                {
                    list.Add($"{movement.Item1.Identifier} ( {movement.Item2} => {movement.Item3.Identifier})");
                }
            }

            return $"[{GetType().Name}: PieceMovements=[{list.ToCommaList()}]";
        }

        public override string ToFriendlyString(bool past)
		{
            var list = new List<string>();
            foreach (var movement in PieceMovements)
            {
                list.Add($"{movement.Item1.Title} moves to {movement.Item3.Title}");
            }
            return $"[{list.ToCommaList()}]";
        }

        public void RemovePiecesFromMove(IEnumerable<PieceController> piecesToRemove)
        {
            var movements = PieceMovements.ToList();
            // The list is rebuilt rather than edited in place. piecesToRemove is searched once per
            // movement, and pieces that are not in the move are ignored.
            movements.RemoveAll(t => piecesToRemove.Contains(t.Item1));

            PieceMovements = movements;
        }

        public LocationController GetPieceDestination(PieceController piece)
        {
            LocationController destination = null;
            // Returns the destination of the first tuple for this piece, or null if the piece is
            // not part of the move.
            var movement = PieceMovements.Where(t => t.Item1 == piece).FirstOrDefault();
            if (movement != null)
            {
                destination = movement.Item3;
            }
            return destination;
        }

        public LocationController GetPieceOrigin(PieceController piece)
        {
            LocationController origin = null;
            var movement = PieceMovements.Where(t => t.Item1 == piece).FirstOrDefault();
            if (movement != null)
            {
                origin = movement.Item2;
            }
            return origin;
        }

        public List<PieceController> GetPiecesWithOrigin(LocationController origin)
        {
            // Always returns a new list, which is empty when no movement starts at origin.
            var pieces = new List<PieceController>();
            var tuples = PieceMovements.Where(t => t.Item2 == origin);
            if (tuples != null && tuples.Any())
            {
                pieces.AddRange(tuples.Select(p => p.Item1));
            }
            return pieces;
        }

        public IEnumerable<PieceController> GetPiecesWithOriginAndDestination(LocationController origin, LocationController destination)
        {
            return PieceMovements.Where(t => t.Item2 == origin && t.Item3 == destination).Select(p => p.Item1);
        }

        public List<PieceController> GetPiecesWithDestination(LocationController destination)
        {
            var pieces = new List<PieceController>();
            var tuples = PieceMovements.Where(t => t.Item3 == destination);
            if (tuples != null && tuples.Any())
            {
                pieces.AddRange(tuples.Select(p => p.Item1));
            }
            return pieces;
        }

        public override bool ShouldSaveAfterAction()
        {
            // During the spirit phase a push or gather forces a save. Every other case defers to
            // the base rule.
            if (IsCurrentState(StateType.SpiritPhase))
            {
                if (IsPush || IsGather)
                {
                    return true;
                }
            }

            return base.ShouldSaveAfterAction();
        }

        public override bool DoesMovePieces(Func<PieceController, bool> criteria)
        {
            // True when at least one moved piece meets criteria, and false for an empty move.
            return PiecesBeingMoved.Where(criteria).Any();
        }

        public List<IslandPieceController> FindOutOfPlayIslandPiecesInAffectedLands()
        {
            // Origins and destinations that are out of the game are skipped. Union merges the two
            // results without duplicates, so a piece in a land that is both an origin and a
            // destination is listed once.
            var outOfPlayFromOrigins = PieceOrigins
                .Where(l => !l.IsOutOfGame)
                .SelectMany(l => l.AllIslandPieceControllers
                                  .Where(ip => !ip.IsInPlay));

            var outOfPlayFromDestinations = PieceDestinations
                .Where(l => !l.IsOutOfGame)
                .SelectMany(l => l.AllIslandPieceControllers
                                  .Where(ip => !ip.IsInPlay));

            return outOfPlayFromOrigins.Union(outOfPlayFromDestinations).ToList();
        }

        public override IEnumerator AfterAction()
        {
            // Cast is apparently needed
            var islandPiecesToCheck = PiecesBeingMoved.Where(p => p.IsIslandPiece).Cast<IslandPieceController>();
            // Island pieces are grouped by the max-health change their move causes, so each
            // distinct amount becomes one ModifyMaxHealth action. For example, adjustments of +1,
            // +1 and -1 for pieces a, b and c give {+1: [a, b], -1: [c]} and two actions.
            var pieceToHealthAdjust = new Dictionary<int, List<IslandPieceController>>();
            foreach (var islandPiece in islandPiecesToCheck)
            {
                var maxHealthAdjustment = GameController.GetIslandPieceHealthAdjustmentsForMove(islandPiece, GetPieceOrigin(islandPiece), GetPieceDestination(islandPiece));

                // A null or zero adjustment leaves the piece out of every group.
                if (maxHealthAdjustment != null && maxHealthAdjustment != 0)
                {
                    if (!pieceToHealthAdjust.ContainsKey(maxHealthAdjustment.Value))
                    {
                        var pieces = new List<IslandPieceController>();
                        pieceToHealthAdjust.Add(maxHealthAdjustment.Value, pieces);
                    }
                    pieceToHealthAdjust[maxHealthAdjustment.Value].Add(islandPiece);
                }
            }

            // We need to do these separately, so the game can pause to ask the user 
            // about Waterfall Playground, whose trigger goes off in the window of waiting for Madtopus's choice of destination
            // and so gets put on the stack between this movement after action and the next one that hasn't been resolved yet
            foreach (var kvp in pieceToHealthAdjust)
            {
                var maxHealthAdjustment = kvp.Key;
                var pieces = kvp.Value;
                var increaseAction = GameController.ModifyMaxHealth(null, pieces, maxHealthAdjustment);
                var modifyMaxHealthCoroutine = GameController.DoAction(increaseAction);
                GameController.ExhaustCoroutine(modifyMaxHealthCoroutine);
                yield return GameController.StartCoroutine(modifyMaxHealthCoroutine);
            }


            // This is computed after the health changes have run, so it sees the state they leave
            // behind.
            var islandPiecesOutOfPlayAtEndOfAction = FindOutOfPlayIslandPiecesInAffectedLands();

            // find only the ones that just went out of play
            if (IslandPiecesOutOfPlayAtStartOfAction != null)
                islandPiecesOutOfPlayAtEndOfAction.RemoveAll(ip => IslandPiecesOutOfPlayAtStartOfAction.Contains(ip));

            // Each piece is handled in turn: the nearest legal lands are found, the player picks
            // one, and the pick triggers a MovePiece for that piece. The exclusive activation
            // finishes before the next piece is asked about.
            foreach (var piece in islandPiecesOutOfPlayAtEndOfAction)
            {
                // Find the nearest land to where the old land was where they can legally be.
                int distance;
                var possibleLands = GameController.FindNearestLands(this, piece.OwnerLandController, l => piece.IsLandLegalForIslandPiece(l), out distance);

                // Ask the player to select one of those lands nearby.
                var selectDestination = GameController.CreateSelectLocationActivation(this, null, possibleLands, SelectLocationReason.MovePieceToLegalPosition,
                    a => GameController.DoAction(GameController.MovePiece(this, piece, a.SelectedLocation)),
                    false,
                    piece.ToEnumerable());

                var selectAndMovePieceCoroutine = GameController.ActivateExclusive(this, new Activation[] { selectDestination });
                GameController.ExhaustCoroutine(selectAndMovePieceCoroutine);
                yield return GameController.StartCoroutine(selectAndMovePieceCoroutine);
            }
        }
    }
}
