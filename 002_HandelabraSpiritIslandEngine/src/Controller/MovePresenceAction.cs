/*
 * Moves presence pieces to one destination as a MovePiecesAction, then handles what uncovering
 * presence-track spaces gives a spirit. The constructor records each moving spirit's highest
 * uncovered card-plays number. AfterAction reveals elements on any track nodes the presence left,
 * and then grants extra card plays if that number went up. It replaces the base AfterAction, so
 * the base island-piece steps are not run for presence moves.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class MovePresenceAction : MovePiecesAction
    {
        public Dictionary<SpiritController, int> NumberOfCardPlaysBeforeMovingPresence { get; private set; }

        public IEnumerable<SpiritController> SpiritsMovingPresence => PresenceControllers.Select(p => p.OwnerSpiritController).Distinct();

        /// <summary>
        /// Every moved piece is cast to PresenceController, which holds because the constructor
        /// accepts only presences.
        /// </summary>
        public IEnumerable<PresenceController> PresenceControllers => PiecesBeingMoved.Cast<PresenceController>();

        public override bool ShouldCallAfterAction => true;

        public MovePresenceAction(GameController gameController, BaseController source, IEnumerable<PresenceController> presences, LocationController destination) : base(gameController, source, presences, destination)
        {
            // Store how many card plays each spirit has
            NumberOfCardPlaysBeforeMovingPresence = new Dictionary<SpiritController, int>();
            foreach (var spirit in SpiritsMovingPresence)
            {
                // This is recorded before any presence moves. SpiritsMovingPresence is distinct,
                // so Add never sees the same spirit twice.
                NumberOfCardPlaysBeforeMovingPresence.Add(spirit, spirit.GetHighestUncoveredNumberOnCardPlaysTrack());
            }
        }

        public override string ToFriendlyString(bool past)
        {
            // All presences are in the same movement, so just take first tuple
            var destination = PieceMovements.First().Item3;
            return $"{PiecesBeingMoved.Select(p => p.Identifier).ToCommaList()} moves to {destination.Title}.";
        }

        public override IEnumerator AfterAction()
        {
            if (PieceOrigins.Any(o => o.IsPresenceTrackNode))
            {
                // Reveal presence
                var revealElementsCoroutine = GameController.CheckPresenceTrackNodesForElements(this, PieceOrigins.Where(p => p.IsPresenceTrackNode).Cast<PresenceTrackNodeController>(), true);
                GameController.ExhaustCoroutine(revealElementsCoroutine);
                yield return GameController.StartCoroutine(revealElementsCoroutine);
            }

            // Update card play number if a spirit has uncovered a new card plays number
            foreach (var spirit in SpiritsMovingPresence)
            {
                var oldHighestNumber = NumberOfCardPlaysBeforeMovingPresence[spirit];
                var newHighestNumber = spirit.GetHighestUncoveredNumberOnCardPlaysTrack();
                // Adjust card plays only when this number is increasing - should never decrease from a presence move
                if (newHighestNumber > oldHighestNumber)
                {
                    var adjustCardPlaysAction = GameController.AdjustCardPlays(this, spirit, newHighestNumber - oldHighestNumber);
                    var increasePlaysCoroutine = GameController.DoAction(adjustCardPlaysAction);
                    GameController.ExhaustCoroutine(increasePlaysCoroutine);
                    yield return GameController.StartCoroutine(increasePlaysCoroutine);
                }
            }
        }
    }
}
