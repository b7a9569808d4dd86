/*
 * Moves one card, or a batch of cards, to new locations, and then handles power cards that left a
 * play area. Each action records every card's OwnerLocationController as its origin when it is
 * constructed. DoAction only adds the card to the destination's model location. AfterAction
 * compares the play-area flags of origin and destination, and for cards leaving play it runs a
 * ModifyPowers action with the flag set to true and then a LoseElements action. Each of these is
 * built, passed through ExhaustCoroutine and StartCoroutine, and only then is the next one
 * created.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    /// <summary>
    /// Moves a single card. The origin is fixed at construction, so the action should be created
    /// while the card is still where it starts.
    /// </summary>
    public class MoveCardAction : MoveAction
    {
        public CardController CardBeingMoved { get; protected set; }

        public LocationController ToLocationController { get; protected set; }

        public LocationController FromLocationController { get; protected set; }

        /// <summary>
        /// Stored for code that inspects the action; nothing in this class reads it when moving the
        /// card.
        /// </summary>
        public MoveCardReason MoveCardReason { get; private set; }

        public override bool ShouldUseCoroutines
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Returning true is what lets AfterAction run its follow-up for power cards that leave
        /// play.
        /// </summary>
        public override bool ShouldCallAfterAction
        {
            get
            {
                return true;
            }
        }
        public MoveCardAction(GameController gameController, BaseController source, CardController cardController, LocationController toLocationController, MoveCardReason reason) : base(gameController, source)
        {
            CardBeingMoved = cardController;
            ToLocationController = toLocationController;
            // The origin is read here, before DoAction places the card elsewhere; AfterAction
            // needs it to tell that the card left a play area.
            FromLocationController = cardController.OwnerLocationController;
            MoveCardReason = reason;
        }

        public override void DoAction()
        {
            Model.Card card = CardBeingMoved.Card;
            // A missing model card or destination controller ends the move without a log entry,
            // unlike the missing model location below.
            if (card == null || ToLocationController == null)
            {
                return;
            }

            Model.Location location = ToLocationController.Location;
            if (location == null)
            {
                Log.Warning("MoveCardAction could not find model ToLocationController: " + ToLocationController.Title);
                return;
            }
            // Only the destination is touched; the card's previous place survives only in
            // FromLocationController.
            location.AddCard(card);
        }

        public override IEnumerator AfterAction()
        {
            // Only a power card going from a play area to a location that is not a play area
            // qualifies. A move between two play areas, or into one, does nothing here.
            if (CardBeingMoved.IsPowerCard && FromLocationController.IsPlayArea && !ToLocationController.IsPlayArea)
            {
                PowerCardController powerCard = CardBeingMoved.ToPowerCard();
                // The flag change for the card's single power is run before elements are taken, so
                // the two steps happen in that order.
                ModifyPowersAction addFlag = GameController.ModifyPowers(this, powerCard.PowerController.ToEnumerable(), true);
                IEnumerator coroutine2 = GameController.DoAction(addFlag);
                GameController.ExhaustCoroutine(coroutine2);
                yield return GameController.StartCoroutine(coroutine2);

                IEnumerable<ElementType> elements = powerCard.ElementTypes;
                // Elements are taken from the spirit whose play area the card left; a card moved to
                // a shared discard no longer has an owning spirit.
                LoseElementsAction loseElementsAction = GameController.LoseElements(this, FromLocationController.Owner as SpiritController, elements);

                coroutine2 = GameController.DoAction(loseElementsAction);
                GameController.ExhaustCoroutine(coroutine2);
                yield return GameController.StartCoroutine(coroutine2);

                // A card that left play, e.g. forgotten during a power phase, has no owner left to
                // use its power, so a use still waiting for it is withdrawn.
                GameController.Deactivate(this, a => a is UsePowerActivation upa && upa.PowerCardWithPower == powerCard && !upa.IsProceeding);
            }

        }

        /// <summary>
        /// Tolerates nulls for logging: a missing location prints as "null", and a missing card
        /// leaves the identifier empty.
        /// </summary>
        public override string ToString()
        {
            string fromStr = (FromLocationController == null) ? "null" : FromLocationController.Title;
            string toStr = (ToLocationController == null) ? "null" : ToLocationController.Title;
            return "[" + GetType().Name + ": CardBeingMoved=" + CardBeingMoved?.Identifier
                 + ", To=" + toStr + ", From=" + fromStr + "]";
        }

        /// <summary>
        /// Unlike ToString, this needs ToLocationController and CardBeingMoved to be set; only a
        /// null Title falls back to empty. With past true it yields "Card moved to Place."
        /// </summary>
        public override string ToFriendlyString(bool past)
        {
            string to = ToLocationController.Title ?? "";
            string verbTense = past ? "moved" : "moves";
            return CardBeingMoved.Title + " " + verbTense + " to " + to + ".";
        }
    }

    /// <summary>
    /// Moves several cards in one action, each as a tuple of card, origin and destination built in
    /// the constructor.
    /// </summary>
    public class MoveCardsAction : MoveAction
    {

        /// <summary>
        /// These three projections keep the order of CardMovements, so the same position in each
        /// refers to the same movement.
        /// </summary>
        public IEnumerable<CardController> CardsBeingMoved => CardMovements.Select(c => c.Item1);
        public IEnumerable<LocationController> CardOrigins => CardMovements.Select((c) => { return c.Item2; });
        public IEnumerable<LocationController> CardDestinations => CardMovements.Select((c) => { return c.Item3; });
        public List<Tuple<CardController, LocationController, LocationController>> CardMovements
        {
            get; protected set;
        }

        public override bool ShouldUseCoroutines
        {
            get
            {
                return false;
            }
        }

        public override bool ShouldCallAfterAction
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Every card in cardsToMove needs an entry in destinations, or the dictionary indexer
        /// throws KeyNotFoundException; extra entries are ignored. A card listed twice gives two
        /// tuples, and the lookup helpers below return only the first.
        /// </summary>
        public MoveCardsAction(GameController gameController, BaseController source, IEnumerable<CardController> cardsToMove, Dictionary<CardController, LocationController> destinations) : base(gameController, source)
        {
            CardMovements = new List<Tuple<CardController, LocationController, LocationController>>();
            foreach (CardController cardController in cardsToMove)
            {
                CardMovements.Add(Tuple.Create(cardController, cardController.OwnerLocationController, destinations[cardController]));
            }
        }

        public override void DoAction()
        {
            // Cards are placed in the order they were given to the constructor.
            foreach (var movement in CardMovements)
            {
                movement.Item3.Location.AddCard(movement.Item1.Card);
            }
        }

        public override IEnumerator AfterAction()
        {
            // Work is grouped per spirit, so each spirit gets one ModifyPowers and one
            // LoseElements covering all of its cards. A card is matched to a spirit through its
            // OwnerSpiritController, not through the location it left.
            foreach (SpiritController spirit in SpiritControllers)
            {
                IEnumerable<PowerCardController> cardsMoved = (from c in CardsBeingMoved where c.IsPowerCard && c.ToPowerCard().OwnerSpiritController == spirit select c).Cast<PowerCardController>();
                // Origin and destination come from the first tuple for the card. If a spirit moves
                // two cards from play to a discard and one from hand to a discard, only the first
                // two qualify.
                IEnumerable<PowerCardController> movingOutOfPlay = cardsMoved.Where(p => GetCardOrigin(p).IsPlayArea && !GetCardDestination(p).IsPlayArea);
                if (movingOutOfPlay.Any())
                {
                    ModifyPowersAction addFlag = GameController.ModifyPowers(this, movingOutOfPlay.Select((pc) => pc.PowerController), true);
                    IEnumerator coroutine2 = GameController.DoAction(addFlag);
                    GameController.ExhaustCoroutine(coroutine2);
                    yield return GameController.StartCoroutine(coroutine2);

                    // Elements of all leaving cards are flattened without removing repeats, so two
                    // cards that each carry element E lose E twice.
                    IEnumerable<ElementType> elements = from p in movingOutOfPlay from e in p.ElementTypes select e;
                    LoseElementsAction loseElementsAction = GameController.LoseElements(this, spirit, elements);

                    coroutine2 = GameController.DoAction(loseElementsAction);
                    GameController.ExhaustCoroutine(coroutine2);
                    yield return GameController.StartCoroutine(coroutine2);
                }
            }
        }

        public override string ToString()
        {
            return "[" + GetType().Name + ": CardMovements=" + CardMovements.ToCommaList(false, false) + "]";
        }

        /// <summary>
        /// Produces one sentence per distinct destination. Two cards going to X give the comma list
        /// of their titles followed by "moves to X."
        /// </summary>
        public override string ToFriendlyString(bool pastTense)
        {
            string message = "";
            foreach (LocationController destination in CardDestinations.Distinct())
            {
                IEnumerable<string> cardNames = GetCardsWithDestination(destination).Select(c => c.Title);
                string cardList = cardNames.Any() ? cardNames.ToCommaList(true, false) : "No cards";
                string verb = cardNames.Count() > 0 ? "moves" : "move";
                message += cardList + " ";
                message += verb + " to " + destination.Title + ".";
            }
            return message;
        }
        /// <summary>
        /// Scans the list in order and returns the first destination recorded for the card, or null
        /// if the card is not part of this action.
        /// </summary>
        public LocationController GetCardDestination(CardController card)
        {
            LocationController result = null;
            Tuple<CardController, LocationController, LocationController> match = CardMovements.Where((t) => t.Item1 == card).FirstOrDefault();
            if (match != null)
            {
                result = match.Item3;
            }
            return result;
        }
        /// <summary>
        /// Like GetCardDestination, but returns the recorded origin, or null for a card not in this
        /// action.
        /// </summary>
        public LocationController GetCardOrigin(CardController card)
        {
            LocationController result = null;
            Tuple<CardController, LocationController, LocationController> match = CardMovements.Where((t) => t.Item1 == card).FirstOrDefault();
            if (match != null)
            {
                result = match.Item2;
            }
            return result;
        }

        /// <summary>
        /// Returns a new list, empty rather than null when no movement started at origin.
        /// </summary>
        public List<CardController> GetCardsWithOrigin(LocationController origin)
        {
            List<CardController> cards = new List<CardController>();
            IEnumerable<Tuple<CardController, LocationController, LocationController>> match = CardMovements.Where((t) => t.Item2 == origin);
            if (match != null && match.Any())
            {
                cards.AddRange(match.Select((p) => p.Item1));
            }
            return cards;
        }

        /// <summary>
        /// Returns a new list of the cards sent to destination, in movement order, and empty when
        /// none were.
        /// </summary>
        public List<CardController> GetCardsWithDestination(LocationController destination)
        {
            List<CardController> cards = new List<CardController>();
            IEnumerable<Tuple<CardController, LocationController, LocationController>> match = CardMovements.Where((t) => t.Item3 == destination);
            if (match != null && match.Any())
            {
                cards.AddRange(match.Select((p) => p.Item1));
            }
            return cards;
        }
    }
}
