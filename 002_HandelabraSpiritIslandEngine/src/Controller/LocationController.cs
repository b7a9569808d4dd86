using System;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller
{

    /// <summary>
    /// A wrapper for the engine Location class that implements game-specific logic and provides a simpler, more user-friendly interface.
    /// </summary>
    public class LocationController : BaseController
    {
        /// <inheritdoc/>
        public override BaseModel BaseModel => Location;

        /// <summary>
        /// Gets the underlying Location class wrapped by the controller.
        /// </summary>
        public Location Location { get; private set; }

        /// <summary>
        /// Gets the owner of the location, if any (otherwise null).
        /// </summary>
        public BaseController Owner => Location.Owner is Game ? null :
            Location.Owner is Card ? FindCardController(Location.Owner as Card) :
            Location.Owner is Piece ? (BaseController)FindPieceController(Location.Owner as Piece) :
            Location.Owner is Spirit ? FindSpiritController(Location.Owner as Spirit) :
            default;

        /// <summary>
        /// Gets the location type.
        /// </summary>
        public LocationType LocationType => Location.LocationType;

        #region Piece helpers

        /// <summary>
        /// Gets all pieces in play at this location.
        /// </summary>
        public IEnumerable<PieceController> PieceControllersInPlay => FindPieceControllers(Location.Pieces, true);
        /// <summary>
        /// Gets all pieces at this location.
        /// </summary>
        public IEnumerable<PieceController> AllPieceControllers => FindPieceControllers(Location.Pieces, false);
        /// <summary>
        /// Gets all cards at this location.
        /// </summary>
        public IEnumerable<CardController> CardControllers => FindCardControllers(Location.Cards);

        /// <summary>
        /// Gets all presence pieces in play at this location.
        /// </summary>
        public IEnumerable<PresenceController> PresenceControllersInPlay => FindPieceControllers(Location.Presence, true).Cast<PresenceController>();
        /// <summary>
        /// Gets all presence pieces at this location.
        /// </summary>
        public IEnumerable<PresenceController> AllPresenceControllers => FindPieceControllers(Location.Presence, false).Cast<PresenceController>();

        /// <summary>
        /// Gets all island pieces in play at this location.
        /// </summary>
        public IEnumerable<IslandPieceController> IslandPieceControllersInPlay => FindPieceControllers(Location.IslandPieces, true).Cast<IslandPieceController>();
        /// <summary>
        /// Gets all island pieces at this location.
        /// </summary>
        public IEnumerable<IslandPieceController> AllIslandPieceControllers => FindPieceControllers(Location.IslandPieces, false).Cast<IslandPieceController>();

        /// <summary>
        /// Gets all blight pieces in play at this location.
        /// </summary>
        public IEnumerable<BlightPieceController> BlightPieceControllersInPlay => FindPieceControllers(Location.Blight, true).Cast<BlightPieceController>();
        /// <summary>
        /// Gets all blight pieces at this location.
        /// </summary>
        public IEnumerable<BlightPieceController> AllBlightPieceControllers => FindPieceControllers(Location.Blight, false).Cast<BlightPieceController>();

        /// <summary>
        /// Gets all explorer pieces in play at this location.
        /// </summary>
        public IEnumerable<IslandPieceController> Explorers => FindPieceControllers(Location.Explorers, true).Cast<IslandPieceController>();
        /// <summary>
        /// Gets all town pieces in play at this location.
        /// </summary>
        public IEnumerable<IslandPieceController> Towns => FindPieceControllers(Location.Towns, true).Cast<IslandPieceController>();
        /// <summary>
        /// Gets all city pieces in play at this location.
        /// </summary>
        public IEnumerable<IslandPieceController> Cities => FindPieceControllers(Location.Cities, true).Cast<IslandPieceController>();
        /// <summary>
        /// Gets all dahan pieces in play at this location.
        /// </summary>
        public IEnumerable<IslandPieceController> Dahan => FindPieceControllers(Location.Dahan, true).Cast<IslandPieceController>();

        #endregion

        #region Card helpers

        /// <summary>
        /// Gets the number of times the location has been shuffled.
        /// </summary>
        public int ShuffleCount => Location.ShuffleCount;

        /// <summary>
        /// Gets the number of cards at the location.
        /// </summary>
        public int NumberOfCards => CardControllers.Count();
        /// <summary>
        /// Gets the number of pieces in play at this location.
        /// </summary>
        public int NumberOfPieces => PieceControllersInPlay.Count();
        /// <summary>
        /// Gets the number of presence pieces in play at this location.
        /// </summary>
        public int NumberOfPresence => PresenceControllersInPlay.Count();
        /// <summary>
        /// Gets the number of explorers in play at this location.
        /// </summary>
        public int NumberOfExplorers => Explorers.Count();
        /// <summary>
        /// Gets the number of towns in play at this location.
        /// </summary>
        public int NumberOfTowns => Towns.Count();
        /// <summary>
        /// Gets the number of cities in play at this location.
        /// </summary>
        public int NumberOfCities => Cities.Count();
        /// <summary>
        /// Gets the number of towns and cities in play at this location.
        /// </summary>
        public int NumberOfTownsAndCities => NumberOfTowns + NumberOfCities;
        /// <summary>
        /// Gets the number of dahan in play at this location.
        /// </summary>
        public int NumberOfDahan => Dahan.Count();
        /// <summary>
        /// Gets the number of blight in play at this location.
        /// </summary>
        public int NumberOfBlight => BlightPieceControllersInPlay.Count();
        /// <summary>
        /// Gets the number of invaders (explorers, towns or cities) in play at this location.
        /// </summary>
        public int NumberOfInvaders => Invaders.Count();
        /// <summary>
        /// Gets the card on the top of this location's deck.
        /// </summary>
        public CardController TopCard => FindCardController(Location.TopCard);

        /// <summary>
        /// Gets the card on the bottom of this location's deck.
        /// </summary>
        public CardController BottomCard => FindCardController(Location.BottomCard);

        /// <summary>
        /// Gets all terror level cards at this location.
        /// </summary>
        public IEnumerable<TerrorLevelCardController> TerrorLevelCardControllers => CardControllers.Where(cc => cc is TerrorLevelCardController).Cast<TerrorLevelCardController>();

        /// <summary>
        /// Gets all fear cards at this location.
        /// </summary>
        public IEnumerable<FearCardController> FearCardControllers => CardControllers.Where(cc => cc is FearCardController).Cast<FearCardController>();

        /// <summary>
        /// Gets all invader cards at this location.
        /// </summary>
        public IEnumerable<InvaderCardController> InvaderCardControllers => CardControllers.Where(cc => cc is InvaderCardController).Cast<InvaderCardController>();

        #endregion

        #region Type helpers

        /// <summary>
        /// Gets a value indicator whether this location is a land.
        /// </summary>
        public bool IsLand => this is LandController;

        /// <summary>
        /// Gets a value indicator whether this location is the hand zone, which is only applicable to spirits.
        /// </summary>
        public bool IsHand => LocationType == LocationType.Hand;

        /// <summary>
        /// Gets a value indicator whether this location is the out of game zone.
        /// </summary>
        public bool IsOutOfGame => LocationType == LocationType.OutOfGame;

        #endregion

        #region Power Card Helpers

        /// <summary>
        /// Gets all power cards.
        /// </summary>
        public IEnumerable<PowerCardController> PowerCardControllers => CardControllers.Where(cc => cc is PowerCardController).Cast<PowerCardController>();

        #endregion

        #region Other helpers

        /// <summary>
        /// Gets the shortened name of the location.
        /// </summary>
        public string ShortTitle => IsLand ? ToLand().Identifier.Replace("Jungle", "").Replace("Mountain", "").Replace("Sands", "").Replace("Wetland", "") : Title;

        /// <summary>
        /// Gets a value indicator whether this location is a discard pile.
        /// </summary>
        public bool IsDiscard => LocationType == LocationType.Discard || LocationType == LocationType.MinorPowerDiscard || LocationType == LocationType.MajorPowerDiscard;

        /// <summary>
        /// Gets a value indicator whether this location is a deck pile.
        /// </summary>
        public bool IsDeck => LocationType == LocationType.Deck || LocationType == LocationType.MinorPowerDeck || LocationType == LocationType.MajorPowerDeck || LocationType == LocationType.ProgressionDeck;

        /// <summary>
        /// Gets a value indicator whether this location is the major power deck.
        /// </summary>
        public bool IsMajorPowerDeck => LocationType == LocationType.MajorPowerDeck;

        /// <summary>
        /// Gets a value indicator whether this location is the minor power deck.
        /// </summary>
        public bool IsMinorPowerDeck => LocationType == LocationType.MinorPowerDeck;

        /// <summary>
        /// Gets a value indicator whether this location is the major power discard.
        /// </summary>
        public bool IsMajorPowerDiscard => LocationType == LocationType.MajorPowerDiscard;

        /// <summary>
        /// Gets a value indicator whether this location is the minor power discard.
        /// </summary>
        public bool IsMinorPowerDiscard => LocationType == LocationType.MinorPowerDiscard;

        /// <summary>
        /// Gets a value indicator whether this location is the progression deck.
        /// </summary>
        public bool IsProgressionDeck => LocationType == LocationType.ProgressionDeck;

        /// <summary>
        /// Gets a value indicator whether this location is a play area.
        /// </summary>
        public bool IsPlayArea => LocationType == LocationType.PlayArea;

        /// <summary>
        /// Gets a value indicator whether this location is a presence track node.
        /// </summary>
        public bool IsPresenceTrackNode => LocationType == LocationType.PresenceTrackNode;

        /// <summary>
        /// Gets all invader islands pieces (explorers, towns or cities) in play at this location.
        /// </summary>
        public IEnumerable<IslandPieceController> Invaders => IslandPieceControllersInPlay.Where(p => p.IsInvader);

        /// <summary>
        /// Gets a value indicator whether this location has Blight in play.
        /// </summary>
        public bool HasBlight => BlightPieceControllersInPlay.Any();

        /// <summary>
        /// Gets a value indicator whether this location has Dahan.
        /// </summary>
        public bool HasDahan => Dahan.Any();

        /// <summary>
        /// Gets a value indicator whether this location has Explorers.
        /// </summary>
        public bool HasExplorers => Explorers.Any();

        /// <summary>
        /// Gets a value indicator whether this location has Towns.
        /// </summary>
        public bool HasTowns => Towns.Any();

        /// <summary>
        /// Gets a value indicator whether this location has Cities.
        /// </summary>
        public bool HasCities => Cities.Any();

        #endregion

        /// <summary>
        /// Wraps the given model location; the controller adds no state of its own beyond it, so
        /// every query reads the model live.
        /// </summary>
        public LocationController(GameController gameController, Location location)
            : base(gameController)
        {
            Location = location;
        }

        /// <summary>
        /// Returns null when this location is not a land, so callers must check the result before
        /// use.
        /// </summary>
        public LandController ToLand()
        {
            return this as LandController;
        }

        /// <summary>
        /// Counts only pieces in play, so pieces held here but out of play do not make this true.
        /// </summary>
        public bool HasPieces()
        {
            return PieceControllersInPlay.Any();
        }

        /// <summary>
        /// With all three flags left null, any explorer, town or city counts. Once any flag is
        /// given, only types passed as true are checked, so passing only false values yields an
        /// empty list and the answer is always false.
        /// </summary>
        public bool HasInvaders(bool? explorers = null, bool? towns = null, bool? cities = null)
        {
            List<IslandPieceType> types = new List<IslandPieceType>();

            if (!explorers.HasValue && !towns.HasValue && !cities.HasValue)
            {
                types.Add(IslandPieceType.Explorer);
                types.Add(IslandPieceType.Town);
                types.Add(IslandPieceType.City);
            }
            else
            {
                if (explorers.HasValue && explorers.Value)
                {
                    types.Add(IslandPieceType.Explorer);
                }
                if (towns.HasValue && towns.Value)
                {
                    types.Add(IslandPieceType.Town);
                }
                if (cities.HasValue && cities.Value)
                {
                    types.Add(IslandPieceType.City);
                }
            }

            // An empty list is passed on rather than null, so it matches nothing instead of
            // falling back to the invader check.
            return HasInvaders(types);
        }
        
        /// <summary>
        /// A null list means "any invader"; a non-null list matches only the listed types, even if
        /// it is empty.
        /// </summary>
        public bool HasInvaders(List<IslandPieceType> types)
        {
            Func<IslandPieceController, bool> criteria = (IslandPieceController p) => p.IsInvader;

            if (types != null)
            {
                // This replaces the invader test rather than adding to it, so a type listed here
                // matches whether or not it counts as an invader.
                criteria = (IslandPieceController p) => types.Contains(p.IslandPieceType);
            }

            return IslandPieceControllersInPlay.Where(criteria).Any();
        }

        /// <summary>
        /// With no spirit, this counts every presence here. With a spirit, ownership is decided by
        /// the game controller, and the power-targeting flag is passed through to that check.
        /// </summary>
        public int PresenceOfSpirit(SpiritController spirit = null, bool forPowerTargeting = false, bool inPlayOnly = true)
        {
            List<PresenceController> list;
            if (inPlayOnly)
            {
                list = PresenceControllersInPlay.ToList();
            }
            else
            {
                list = AllPresenceControllers.ToList();
            }
            return list.Where(p => spirit == null || GameController.DoesSpiritOwnPresence(spirit, p, forPowerTargeting)).Count();
        }

        /// <summary>
        /// Cards are taken from the end of the location's list, so the last card in the list is
        /// treated as the top. For example, with five cards and a request for three, this returns
        /// the fifth, fourth and third in that order.
        /// </summary>
        public IEnumerable<CardController> GetTopCards(int numberOfCards)
        {
            // Clamping keeps a request larger than the deck from asking for more than exists; a
            // zero or negative request gives an empty result.
            numberOfCards = Math.Min(numberOfCards, NumberOfCards);

            return CardControllers.Reverse().Take(numberOfCards);
        }

        #region Debug Helpers

        public void DebugSetTopCard(CardController cardController)
        {
            Location.SetTopCard(cardController.Card);
        }

        /// <summary>
        /// Cards are placed in reverse, so the first card given ends up on top and the given order
        /// reads top to bottom.
        /// </summary>
        public void DebugSetTopCards(IEnumerable<CardController> cardControllers)
        {
            foreach (var cardController in cardControllers.Reverse())
            {
                DebugSetTopCard(cardController);
            }
        }

        #endregion

        #region UI Helpers

        /// <summary>
        /// Lists only explorers, towns and cities; gives "No Pieces" when there are none.
        /// </summary>
        public string GetInvadersString()
        {
            return GetPiecesString(explorers: true, towns: true, cities: true, dahan: false, blight: false, presence: false);
        }

        /// <summary>
        /// Each shown kind with at least one piece in play becomes a "count name" entry in a fixed
        /// order: explorers, towns, cities, dahan, blight, then presence. For example, this might
        /// give "2 Explorers, 1 Town".
        /// </summary>
        public string GetPiecesString(bool explorers = true, bool towns = true, bool cities = true, bool dahan = true, bool blight = true, bool presence = true)
        {
            List<string> list = new List<string>();

            if (explorers && Explorers.Any())
            {
                list.Add(NumberOfExplorers + " " + NumberOfExplorers.ToString_SingularOrPlural("Explorer", "Explorers"));
            }
            if (towns && Towns.Any())
            {
                list.Add(NumberOfTowns + " " + NumberOfTowns.ToString_SingularOrPlural("Town", "Towns"));
            }
            if (cities && Cities.Any())
            {
                list.Add(NumberOfCities + " " + NumberOfCities.ToString_SingularOrPlural("City", "Cities"));
            }
            if (dahan && Dahan.Any())
            {
                list.Add(NumberOfDahan + " " + NumberOfDahan.ToString_SingularOrPlural("Dahan", "Dahan"));
            }
            if (blight && BlightPieceControllersInPlay.Any())
            {
                list.Add(NumberOfBlight + " " + NumberOfBlight.ToString_SingularOrPlural("Blight", "Blight"));
            }
            if (presence && PresenceControllersInPlay.Any())
            {
                // Presence is grouped per owning spirit, so two spirits here give two separate
                // entries.
                foreach (var spirit in PresenceControllersInPlay.Select(p => p.OwnerSpiritController).Distinct())
                {
                    IEnumerable<PresenceController> presence2 = PresenceControllersInPlay.Where(p => p.OwnerSpiritController == spirit);
                    list.Add(presence2.Count() + " " + spirit.ShortTitle + " Presence");
                }
            }
            // The empty case still returns a readable entry, and it also applies when every kind
            // is filtered out.
            if (!list.Any())
            {
                list.Add("No Pieces");
            }

            return list.ToCommaList();
        }

        #endregion

        /// <summary>
        /// Returns null when this location is not a presence track node.
        /// </summary>
        public PresenceTrackNodeController ToPresenceTrackNode()
        {
            return this as PresenceTrackNodeController;
        }

        /// <summary>
        /// The position is reckoned by the model from the top, which is the end of the card list.
        /// </summary>
        public int GetCountFromTopOfLocation(CardController cardController)
        {
            return Location.GetCountFromTopOfLocation(cardController.Card);
        }
    }
}
