/*
 * Moves invader cards to new locations synchronously, using the move list that the MoveCardsAction
 * base builds from the given destinations. Each CardMovements entry is a tuple of card, origin and
 * destination. DoAction reads only the card and destination. SetInvaderCardDestination lets a
 * caller retarget one card before the action runs.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class AdvanceInvaderCardsAction : MoveCardsAction
    {
        public AdvanceInvaderCardsAction(GameController gameController, BaseController source, List<InvaderCardController> cardsToMove,
            Dictionary<CardController, LocationController> destinations) : base(gameController, source, cardsToMove, destinations)
        {
        }

        /// <summary>
        /// Cards are placed directly in DoAction, so this action does not go through the coroutine
        /// path.
        /// </summary>
        public override bool ShouldUseCoroutines => false;

        public override void DoAction()
        {
            foreach (Tuple<CardController, LocationController, LocationController> move in this.CardMovements)
            {
                CardController cardToMove = move.Item1;

                LocationController destination = move.Item3;

                // A null destination skips the card and leaves it where it is, with no error.
                if (destination != null)
                {
                    destination.Location.AddCard(cardToMove.Card, false);
                }
            }
        }

        public void SetInvaderCardDestination(InvaderCardController invaderCard, LocationController destination)
        {
            // Matches the card by equality on Item1; a card not in the move list leaves
            // CardMovements unchanged.
            Tuple<CardController, LocationController, LocationController> invaderMovement = CardMovements.Where(t => t.Item1 == invaderCard).FirstOrDefault();
            if (invaderMovement != null)
            {
                // Tuples are immutable, so a new one is built that keeps the card and origin and
                // swaps in the new destination.
                Tuple<CardController, LocationController, LocationController> newInvaderMovement = new Tuple<CardController, LocationController, LocationController>(invaderMovement.Item1, invaderMovement.Item2, destination);
                // The index is taken before removal so the new tuple goes back into the same slot;
                // for example, the second of three moves stays second, and cards still move in
                // their original order.
                var idx = this.CardMovements.IndexOf(invaderMovement);
                this.CardMovements.Remove(invaderMovement);
                this.CardMovements.Insert(idx, newInvaderMovement);
            }
        }
    }
}
