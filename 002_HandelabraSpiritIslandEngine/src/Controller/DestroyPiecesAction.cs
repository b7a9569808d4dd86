/*
 * Destroys pieces by moving them out of the game, then generates fear for destroyed towns and
 * cities. The constructor records each piece's origin land before anything moves. Running picks a
 * destination per piece, writes one journal entry, and moves non-presence pieces in a single
 * nested action. Presence then moves through a series of actions. AfterAction uses the final piece
 * list to count fear. RemovePiecesFromDestroy can drop pieces before the action runs.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class DestroyPiecesAction : GameAction
    {
        public IEnumerable<PieceController> PiecesBeingDestroyed { get; protected set; }
        /// <summary>
        /// Filled in the constructor from each piece's OwnerLandController, so the origin land is
        /// still known after the pieces have moved.
        /// </summary>
        public Dictionary<PieceController, LandController> PieceFromLocations { get; private set; }
        /// <summary>
        /// Empty until DoActionCoroutine fills it with each piece's out-of-game destination.
        /// </summary>
        public Dictionary<PieceController, LocationController> PieceToLocations { get; private set; }
        public override bool ShouldCallAfterAction => true;

        /// <summary>
        /// Returns the source controller when it is a DealDamageAction, and null for any other
        /// source.
        /// </summary>
        public DealDamageAction DamageThatCausedDestroy
        {
            get
            {
                if (SourceController!=null && SourceController is DealDamageAction)
                    return SourceController as DealDamageAction;
                return null;
            }
        }


        /// <summary>
        /// Pieces must be distinct: a piece listed twice makes Dictionary.Add throw
        /// ArgumentException.
        /// </summary>
        public DestroyPiecesAction(GameController gameController, IEnumerable<BaseController> sources, IEnumerable<PieceController> piecesToDestroy)
            : base(gameController, sources)
        {
            PiecesBeingDestroyed = piecesToDestroy.ToList();
            PieceFromLocations = new Dictionary<PieceController, LandController>();
            foreach (var piece in piecesToDestroy)
                PieceFromLocations.Add(piece, piece.OwnerLandController);
            PieceToLocations = new Dictionary<PieceController, LocationController>();
        }

        public override IEnumerator DoActionCoroutine()
        {
            var journalData = new List<Tuple<Piece, Location>>();
            foreach (var piece in PiecesBeingDestroyed)
            {
                // Presence goes to its owning spirit's out-of-game location; every other piece
                // goes to the game-wide out-of-game location.
                if (piece.IsPresence)
                    PieceToLocations.Add(piece, piece.ToPresence().OwnerSpiritController.OutOfGame);
                else
                    PieceToLocations.Add(piece, GameController.OutOfGame);
                // Each piece is journaled with its current location, read before any move happens.
                journalData.Add(Tuple.Create(piece.Piece, piece.OwnerLocationController.Location));
            }
            // An empty piece list writes no journal entry and leaves JournalIndex as it was.
            if (journalData != null && journalData.Any())
                JournalIndex = Journal.RecordDestroyPieceJournalEntry(BaseModel, journalData);

            // The moves are split by kind: non-presence pieces move together in one MovePieces
            // action, and presence moves through MovePresence, which yields several actions.
            var presence = PieceToLocations.Where(p => p.Key.IsPresence).ToDictionary(d => d.Key.ToPresence(), d => d.Value);
            var bodies = PieceToLocations.Where(p => !p.Key.IsPresence).ToDictionary(d => d.Key, d => d.Value);
            if (bodies.Any())
            {
                var movePiecesAction = GameController.MovePieces(this, bodies, false);
                var coroutine = GameController.DoAction(movePiecesAction);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
            }
            // Presence moves only after all other pieces have finished moving.
            if (presence.Any())
            {
                var movePresenceAction = GameController.MovePresence(this, presence, false);
                // Each presence move runs to completion before the next one starts.
                foreach (var move in movePresenceAction)
                {
                    var coroutine = GameController.DoAction(move);
                    GameController.ExhaustCoroutine(coroutine);
                    yield return GameController.StartCoroutine(coroutine);
                }
            }
        }

        public override IEnumerator AfterAction()
        {
            int fear;
            // A town gives 1 fear and a city gives 2; for example, 2 towns and 1 city give 2 + 1 ×
            // 2 = 4. Pieces dropped by RemovePiecesFromDestroy are not counted.
            fear = PiecesBeingDestroyed.Where(p => p.IsTown).Count();
            fear += PiecesBeingDestroyed.Where(p => p.IsCity).Count() * 2;            
            if (fear > 0)
            {
                // All fear goes to the first origin land enumerated from PieceFromLocations, which
                // holds every piece given at construction, including any later removed.
                var land = PieceFromLocations.Values.First();
                var coroutine = GameController.GenerateFear(this, fear, land);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
            }
        }

        public override string ToString()
        {
            string toString = "[{0}: PiecesBeingDestroyed={1}]";

            return string.Format(toString, this.GetType().Name, PiecesBeingDestroyed?.Select(p => p.Identifier).ToCommaList());
        }

        public override string ToFriendlyString(bool past)
        {
            var done = past ? "were" : "are being";
            return $"{PiecesBeingDestroyed.Select(p => p.Title).ToCommaList()} {done} destroyed.";
        }

        /// <summary>
        /// Pieces not in the list are ignored, and PieceFromLocations is left unchanged.
        /// </summary>
        public void RemovePiecesFromDestroy(IEnumerable<PieceController> piecesToRemove)
        {
            var remainingPieces = PiecesBeingDestroyed.ToList();
            remainingPieces.RemoveAll(p => piecesToRemove.Contains(p));
            PiecesBeingDestroyed = remainingPieces;
        }

        /// <summary>
        /// Finds a destroy journal entry with the same source model whose pieces' identifier
        /// characters, flattened, match this action's under AreSame; returns null when none is
        /// found.
        /// </summary>
        public override JournalEntry FindMatchingMidCoroutineJournalEntries()
        {
            return Journal.FindMidCoroutineJournalEntries<DestroyPiecesJournalEntry>(e =>
                e.SourceModel == SourceController?.BaseModel &&
                e.Destroys.Select(d => d.Item1).SelectMany(p => p.Identifier).AreSame(PiecesBeingDestroyed.SelectMany(p => p.Identifier))
            ).FirstOrDefault();
        }
    }
}
