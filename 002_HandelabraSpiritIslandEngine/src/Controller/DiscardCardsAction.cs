/*
 * Discards cards by moving each one to the discard location the caller gives for it; only the
 * description differs from the MoveCardsAction base.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class DiscardCardsAction : MoveCardsAction
    {
        public DiscardCardsAction(GameController gameController, BaseController source, IEnumerable<CardController> cardsToDiscard, Dictionary<CardController, LocationController> discardLocations)
            : base(gameController, source, cardsToDiscard, discardLocations)
        {
        }

        public override string ToFriendlyString(bool pastTense = true)
        {
            var done = pastTense ? "Discarded" : "Discarding";
            // Lists the titles of the cards still in the base's CardsBeingMoved.
            return $"{done} cards {this.CardsBeingMoved.Select(c => c.Title).ToCommaList()}.";
        }
    }
}
