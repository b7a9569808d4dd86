/*
 * Resolves game model objects, identifiers and predicates to the controllers that wrap them, and
 * builds gather and push activations from the board's adjacency. Some lookups go straight to keyed
 * maps (_cardControllers, _locationControllers, _pieceControllers, StateControllers,
 * _spiritControllers, IslandBoardControllers). The rest scan controller collections with a
 * predicate and take the first hit. Many methods return deferred LINQ queries that re-run on each
 * enumeration, and most return null on a miss. Piece lookups are limited to IsInPlay pieces, and
 * land lookups to IsLandInPlay lands unless told otherwise. Short string identifiers for lands and
 * island pieces can fall back to a board letter plus a single land digit.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public partial class GameController
    {
        /// <summary>
        /// Collects the candidate pieces up front and hands them to the activation together with
        /// the min/max counts, which are passed through unchanged. The candidates are every in-play
        /// piece in each land adjacent to the destination, as adjacency is reported for source.
        /// </summary>
        public GatherPiecesActivation CreateGatherPiecesActivation(BaseController source, IEnumerable<SpiritController> decisionMakers, LandController landToGatherInto, int? minNumberToGather, int? maxNumberToGather, Func<PieceController, bool> gatherCriteria = null, List<PieceController> piecesThatCanBeGathered = null)
        {
            // A caller-supplied list is used as is, so gatherCriteria is ignored and no adjacency
            // is computed in that case.
            if (piecesThatCanBeGathered == null)
            {
                if (gatherCriteria == null)
                {
                    gatherCriteria = (p) => true;
                }

                piecesThatCanBeGathered = new List<PieceController>();
                foreach (var adjacentLand in landToGatherInto.GetAdjacentLands(source))
                {
                    // A piece reachable through more than one adjacent land would be added once
                    // per land, because nothing here removes repeats.
                    piecesThatCanBeGathered.AddRange(adjacentLand.PieceControllersInPlay.Where(p => gatherCriteria(p)));
                }
            }

            return new GatherPiecesActivation(this, source, decisionMakers, landToGatherInto, piecesThatCanBeGathered, minNumberToGather, maxNumberToGather);
        }

        /// <summary>
        /// Candidate pieces come only from landToPushFrom, filtered by pushCriteria. Destinations
        /// are that land's neighbours as seen by source, filtered by pushToLandCriteria. A null
        /// criterion accepts everything.
        /// </summary>
        public PushPiecesActivation CreatePushPiecesActivation(BaseController source, IEnumerable<SpiritController> decisionMakers, LandController landToPushFrom, int? minNumberToPush, int? maxNumberToPush, Func<PieceController, bool> pushCriteria = null, Func<LandController, bool> pushToLandCriteria = null)
        {

            if (pushCriteria == null)
            {
                pushCriteria = (p) => true;
            }

            if (pushToLandCriteria == null)
            {
                pushToLandCriteria = (p) => true;
            }

            List<PieceController> piecesThatCanBePushed = new List<PieceController>();
            var pieces = landToPushFrom.PieceControllersInPlay.Where(p => pushCriteria(p));
            piecesThatCanBePushed = pieces.ToList();

            // Where is deferred, so the activation receives a query that reads adjacency again
            // each time it is enumerated, not a fixed list.
            var adjacentLandsThatCanPushTo = landToPushFrom.GetAdjacentLands(source).Where(pushToLandCriteria);
            return new PushPiecesActivation(this, source, decisionMakers, landToPushFrom, piecesThatCanBePushed, minNumberToPush, maxNumberToPush, adjacentLandsThatCanPushTo);
        }

        public ScenarioActivation CreateScenarioActivation()
        {
            return new ScenarioActivation(this);
        }

        /// <summary>
        /// Deferred and one-to-one with the input: a model with no controller yields null in place,
        /// with a warning logged by FindBaseController.
        /// </summary>
        public IEnumerable<BaseController> FindBaseControllers(IEnumerable<BaseModel> models)
        {
            return models.Select(m => FindBaseController(m));
        }

        /// <summary>
        /// The type tests run in this order and the first match wins. A model that satisfies more
        /// than one test, such as a Spirit that is also some later type, is resolved by the earlier
        /// finder.
        /// </summary>
        public BaseController FindBaseController(BaseModel model)
        {
            if (model is Power)
            {
                return FindPowerController(model as Power);
            }
            else if (model is Spirit)
            {
                return FindSpiritController(model as Spirit);
            }
            else if (model is Card)
            {
                return FindCardController(model as Card);
            }
            else if (model is Location)
            {
                return FindLocationController(model as Location);
            }
            else if (model is State)
            {
                return FindStateController(model as State);
            }
            else if (model is StatusEffect)
            {
                return FindStatusEffectController(model as StatusEffect);
            }
            else if (model is Piece)
            {
                return FindPieceController(model as Piece);
            }

            // Reached only when no type test matches. The warning uses model?.Identifier so that a
            // null model still logs.
            Log.Warning("Could not find controller for model object: " + model?.Identifier);
            return null;
        }

        /// <summary>
        /// Tries the identifier as a land first, and only when no land matches does it try a
        /// spirit.
        /// </summary>
        public PowerTargetController FindPowerTargetController(string powerTargetIdentifier)
        {
            var land = FindLandController(powerTargetIdentifier);
            // The cast gives both operands of ?? the common PowerTargetController type, since the
            // two finders return different controller types.
            return (PowerTargetController)land ?? FindSpiritController(powerTargetIdentifier);
        }

        /// <summary>
        /// Only Land and Spirit targets are mapped. Any other PowerTarget subtype, or null, yields
        /// null.
        /// </summary>
        public PowerTargetController FindPowerTargetController(PowerTarget target)
        {
            if (target != null)
            {
                if (target is Land)
                {
                    return FindLandController(target as Land);
                }
                else if (target is Spirit)
                {
                    return FindSpiritController(target as Spirit);
                }
            }

            return null;
        }

        /// <summary>
        /// Unlike FindPowerControllers(IEnumerable&lt;Power&gt;), unresolved targets are dropped,
        /// so the result may be shorter than the input and is not index-aligned with it.
        /// </summary>
        public List<PowerTargetController> FindPowerTargetControllers(IEnumerable<PowerTarget> targets)
        {
            List<PowerTargetController> controllers = new List<PowerTargetController>();
            foreach (var target in targets)
            {
                var controller = FindPowerTargetController(target);
                if (controller != null)
                {
                    controllers.Add(controller);
                }
            }

            return controllers;
        }

        /// <summary>
        /// Linear scan over PowerControllers that returns the first controller whose Identifier
        /// matches, or null.
        /// </summary>
        public PowerController FindPowerController(string powerIdentifier)
        {
            return FindPowerControllers(p => p.Identifier == powerIdentifier).FirstOrDefault();
        }

        public PowerController FindPowerController(Power power)
        {
            return FindPowerControllers(p => p.Power == power).FirstOrDefault();
        }

        public IEnumerable<PowerController> FindPowerControllers(Func<PowerController, bool> criteria)
        {
            return PowerControllers.Where(criteria);
        }

        /// <summary>
        /// Every input adds exactly one entry, including a null when no controller wraps that
        /// power. The result therefore stays index-aligned with powers.
        /// </summary>
        public IEnumerable<PowerController> FindPowerControllers(IEnumerable<Power> powers)
        {
            List<PowerController> controllers = new List<PowerController>();
            foreach (var power in powers)
            {
                controllers.Add(FindPowerController(power));
            }

            return controllers;
        }

        public FearCardController FindFearCardController(FearCard fearCard)
        {
            // Compares FearCard by reference or by an overridden Equals, whichever the type
            // supplies, and returns null when none matches.
            return FearCardControllers.Where(fcc => fcc.FearCard == fearCard).FirstOrDefault();
        }

        public InvaderCardController FindInvaderCardController(string identifier)
        {
            return FindInvaderCardControllers(c => c.Identifier == identifier).FirstOrDefault();
        }

        public IEnumerable<InvaderCardController> FindInvaderCardControllers(Func<InvaderCardController, bool> criteria)
        {
            // Cast throws for any element that is not really an InvaderCardController, so it
            // depends on IsInvaderCard being true only for that type. The criteria runs after the
            // cast.
            return CardControllers.Where(c => c.IsInvaderCard).Cast<InvaderCardController>().Where(criteria);
        }

        /// <summary>
        /// Dictionary-style lookup keyed by the model. A null card skips the lookup, and a missing
        /// key leaves controller at its null default.
        /// </summary>
        public CardController FindCardController(Card card)
        {
            CardController controller = null;
            if (card != null)
            {
                _cardControllers.TryGetValue(card, out controller);
            }

            return controller;
        }

        public CardController FindCardController(Func<CardController, bool> criteria)
        {
            return FindCardControllers(criteria).FirstOrDefault();
        }

        /// <summary>
        /// Scans CardControllers by Identifier instead of using the keyed map, so it costs time
        /// proportional to the number of cards.
        /// </summary>
        public CardController FindCardController(string cardIdentifier)
        {
            return FindCardControllers(c => c.Identifier == cardIdentifier).FirstOrDefault();
        }

        /// <summary>
        /// Deferred and index-aligned: unknown cards yield null entries.
        /// </summary>
        public IEnumerable<CardController> FindCardControllers(IEnumerable<Card> cards)
        {
            return cards.Select(c => FindCardController(c));
        }

        public PowerCardController FindPowerCardController(string powerCardIdentifier)
        {
            return FindPowerCardControllers(pc => pc.Identifier == powerCardIdentifier).FirstOrDefault();
        }

        public IEnumerable<PowerCardController> FindPowerCardControllers(Func<PowerCardController, bool> criteria)
        {
            // && short-circuits, so criteria only ever sees cards with IsPowerCard set. The
            // as-cast inside the lambda is therefore expected to be non-null there.
            return CardControllers.Where(cc => cc.IsPowerCard && criteria(cc as PowerCardController)).Cast<PowerCardController>();
        }

        public IEnumerable<CardController> FindCardControllers(Func<CardController, bool> criteria)
        {
            return CardControllers.Where(criteria);
        }

        /// <summary>
        /// Each identifier maps to the first matching card or null, in input order. The query is
        /// deferred.
        /// </summary>
        public IEnumerable<CardController> FindCardControllers(IEnumerable<string> cardIdentifiers)
        {
            return cardIdentifiers.Select(c => FindCardController(c));
        }

        /// <summary>
        /// Returns the first activation of type T that passes criteria, or null. The type is tested
        /// before criteria is called.
        /// </summary>
        public T FindActivation<T>(Func<T, bool> criteria = null) where T : Activation
        {
            return FindActivations(criteria).FirstOrDefault();
        }

        public IEnumerable<T> FindActivations<T>(Func<T, bool> criteria = null) where T : Activation
        {
            if (criteria == null)
            {
                criteria = (a) => true;
            }

            // The is-test both filters by type and guarantees the as-cast handed to criteria is
            // non-null.
            return Activations.Where(a => a is T && criteria(a as T)).Cast<T>();
        }

        /// <summary>
        /// Only lands that are in play for source are considered. OrderByDescending is stable, so
        /// equal LandNumbers keep collection order. The result is null when the board has no land
        /// of that type.
        /// </summary>
        public LandController FindHighestNumberedLandOnBoard(BaseController source, LandType landType, IslandBoardController islandBoard)
        {
            return FindLandControllers(source, l => l.OwnerBoard == islandBoard && l.LandType == landType).OrderByDescending(l => l.LandNumber).FirstOrDefault();
        }

        /// <summary>
        /// Widens the search one adjacency ring per pass and returns the in-range lands that match.
        /// For example, if the origin fails but a neighbour matches, distance comes back 1. A null
        /// origin returns empty with distance 0.
        /// </summary>
        public IEnumerable<LandController> FindNearestLands(BaseController source, LandController originLand, Func<LandController, bool> landCriteria, out int distance)
        {
            distance = 0;
            if (originLand != null)
            {
                List<LandController> searchRange = new List<LandController> { originLand };
                int searchRangeCount = 1;
                do
                {
                    // Records the range size before expanding. If the next expansion adds nothing,
                    // the loop ends because the whole reachable area has been checked.
                    searchRangeCount = searchRange.Count();

                    // Each pass re-tests the whole accumulated range, not just the newest ring.
                    // The first non-empty result is returned, so all matches at the nearest
                    // distance come back together.
                    var matchingLands = searchRange.Where(landCriteria);
                    if (matchingLands.Any())
                    {
                        return matchingLands;
                    }

                    // Neighbours are taken as source sees adjacency, and lands already in range
                    // are excluded. ToList fixes the new ring before searchRange is changed.
                    var adjacentLands = searchRange.SelectMany(l => l.GetAdjacentLands(source)).Where(l => !searchRange.Contains(l)).ToList();
                    searchRange.AddRange(adjacentLands);
                    // distance is raised even on a pass that adds nothing, so on a failed search
                    // it counts expansion attempts. For an isolated origin that fails, it ends at
                    // 1 with an empty result.
                    distance++;
                } while (searchRange.Count() != searchRangeCount);
            }

            // An empty array instead of null, so callers can enumerate the result without a null
            // check.
            return new LandController[] { };
        }

        /// <summary>
        /// Keyed lookup in StateControllers. A null state or a missing key returns null.
        /// </summary>
        public StateController FindStateController(State state)
        {
            StateController controller = null;
            if (state != null)
            {
                StateControllers.TryGetValue(state, out controller);
            }

            return controller;
        }

        /// <summary>
        /// Returns the first state controller of that type, or null.
        /// </summary>
        public StateController FindStateController(StateType stateType)
        {
            return FindStateController(s => s.StateType == stateType);
        }

        public StateController FindStateController(Func<StateController, bool> stateCriteria)
        {
            return FindStateControllers(stateCriteria).FirstOrDefault();
        }

        public IEnumerable<StateController> FindStateControllers(Func<StateController, bool> stateCriteria)
        {
            return StateControllers.Values.Where(stateCriteria);
        }
        
        public LocationController FindLocationController(string identifier)
        {
            // Exact identifier match only, with no board-letter fallback unlike
            // FindLandController(string). A miss logs a warning and returns null.
            var controller = FindLocationControllers(l => l.Identifier == identifier).FirstOrDefault();
            if(controller == null)
            {
                Log.Warning("FindLocationController could not find LocationController with identifier " + identifier + ".");
            }

            return controller;
        }

        public IEnumerable<LocationController> FindLocationControllers(Func<LocationController, bool> criteria)
        {
            return LocationControllers.Where(criteria);
        }

        /// <summary>
        /// Same scan as the identifier overload but without a warning on a miss.
        /// </summary>
        public LocationController FindLocationController(Func<LocationController, bool> criteria)
        {
            return LocationControllers.Where(criteria).FirstOrDefault();
        }

        /// <summary>
        /// This map is also where FindLandController(Land) looks, so it holds land controllers too.
        /// </summary>
        public LocationController FindLocationController(Location location)
        {
            LocationController controller = null;
            if (location != null)
            {
                _locationControllers.TryGetValue(location, out controller);
            }

            return controller;
        }

        /// <summary>
        /// Deferred and limited to in-play pieces. Contains is re-evaluated against
        /// pieceIdentifiers each time the result is enumerated.
        /// </summary>
        public IEnumerable<PieceController> FindPieceControllersInPlay(IEnumerable<string> pieceIdentifiers)
        {
            return GetAllPieceControllersInPlay(p => pieceIdentifiers.Contains(p.Identifier));
        }

        public IEnumerable<PieceController> FindPieceControllersInPlay(Func<PieceController, bool> pieceCriteria)
        {
            // ToList takes a snapshot, so pieces that later leave play or move still appear in the
            // returned list.
            return GetAllPieceControllersInPlay(pieceCriteria).ToList();
        }

        public IEnumerable<PieceController> FindPieceControllers(IEnumerable<Piece> pieces)
        {
            // Deferred and index-aligned with pieces. Unknown pieces yield null.
            return pieces.Select(c => FindPieceController(c));
        }

        public PieceController FindPieceController(Piece piece)
        {
            PieceController controller = null;
            if (piece != null)
            {
                _pieceControllers.TryGetValue(piece, out controller);
            }

            return controller;
        }

        public PieceController FindPieceController(string identifier)
        {
            // Searches all PieceControllers, in play or not, unlike the FindPieceControllersInPlay
            // overloads.
            return PieceControllers.Where(p => p.Identifier == identifier).FirstOrDefault();
        }

        public PieceController FindPieceControllerInPlay(Func<PieceController, bool> pieceCriteria)
        {
            return GetAllPieceControllersInPlay(pieceCriteria).FirstOrDefault();
        }

        /// <summary>
        /// A null criteria accepts every piece. IsInPlay is tested first, so criteria only sees
        /// pieces in play.
        /// </summary>
        public IEnumerable<PieceController> GetAllPieceControllersInPlay(Func<PieceController, bool> pieceCriteria = null)
        {
            if (pieceCriteria == null)
            {
                pieceCriteria = (p) => true;
            }

            return PieceControllers.Where(p => p.IsInPlay && pieceCriteria(p));
        }

        public IEnumerable<IslandPieceController> FindIslandPieceControllers(IEnumerable<string> pieceIdentifiers)
        {
            // In-play island pieces whose Identifier is in the given set, as a snapshot list.
            return FindIslandPieceControllers(p => pieceIdentifiers.Contains(p.Identifier));
        }

        public IEnumerable<IslandPieceController> FindIslandPieceControllers(Func<IslandPieceController, bool> pieceCriteria)
        {
            return GetAllIslandPieceControllersInPlay(pieceCriteria).ToList();
        }

        /// <summary>
        /// Deferred and index-aligned: each input is looked up on its own, so results follow the
        /// input order.
        /// </summary>
        public IEnumerable<IslandPieceController> FindIslandPieceControllers(IEnumerable<IslandPiece> pieces)
        {
            return pieces.Select(c => FindIslandPieceController(c));
        }

        public IslandPieceController FindIslandPieceController(IslandPiece piece)
        {
            if (piece != null)
            {
                // The as-cast yields null when the stored controller is not an
                // IslandPieceController. A null piece skips the lookup.
                return _pieceControllers[piece] as IslandPieceController;
            }

            return null;
        }

        /// <summary>
        /// Tries an exact identifier first. Otherwise it reads the last two characters as a board
        /// letter and one land digit, and the leading text as an IslandPieceType name. For
        /// "&lt;TypeName&gt;B3" it looks up land B3 and returns the first in-play piece of that
        /// type there.
        /// </summary>
        public IslandPieceController FindIslandPieceController(string identifier)
        {
            var controller = IslandPieceControllers.Where(p => p.Identifier == identifier).FirstOrDefault();
            if (controller == null)
            {
                var characters = identifier.ToCharArray();
                // Only the final character is read as the land number, so the fallback can reach
                // land digits 0 to 9 only.
                var letter = characters.ElementAt(characters.Count() - 2);
                var number = characters.Last();
                if(letter.IsCapitalLetter() && Char.IsDigit(number))
                {
                    int landNumber = 0;
                    Int32.TryParse(number.ToString(), out landNumber);
                    // Goes through FindLandController(string), so "B3" matches by land Identifier
                    // first and then by board B with LandNumber 3. Out-of-play lands are excluded.
                    var land = FindLandController(string.Format("{0}{1}", letter, landNumber));
                    if(land != null)
                    {
                        var typeIdentifier = identifier.Substring(0, identifier.Count() - 2);
                        // pieceType is null when the leading text is not an IslandPieceType name,
                        // so the null check below skips a bad name.
                        IslandPieceType parsedType;
                        IslandPieceType? pieceType = Enum.TryParse(typeIdentifier, out parsedType) ? parsedType : (IslandPieceType?)null;
                        if(pieceType != null)
                        {
                            // Any piece of that type in the land satisfies the lookup, so with
                            // several of the same type the first in-play one is returned, not a
                            // particular instance.
                            controller = land.IslandPieceControllersInPlay.Where(p => p.IslandPieceType == pieceType).FirstOrDefault();
                        }
                    }
                }
            }

            return controller;
        }

        public IslandPieceController FindIslandPieceControllerInPlay(Func<IslandPieceController, bool> pieceCriteria)
        {
            return GetAllIslandPieceControllersInPlay(pieceCriteria).FirstOrDefault();
        }

        public IEnumerable<IslandPieceController> GetAllIslandPieceControllersInPlay(Func<IslandPieceController, bool> islandPieceCriteria = null)
        {
            if (islandPieceCriteria == null)
            {
                islandPieceCriteria = (p) => true;
            }

            // IsIslandPiece guards the ToIslandPiece conversion, so the caller's criteria never
            // receives a non-island piece.
            Func<PieceController, bool> criteria = p => p.IsIslandPiece && islandPieceCriteria(p.ToIslandPiece());

            // Cast then assumes every piece with IsIslandPiece set is an IslandPieceController.
            return GetAllPieceControllersInPlay(criteria).Cast<IslandPieceController>();
        }

        /// <summary>
        /// One entry per input presence, kept in order. The as-cast gives null for a stored
        /// controller that is not a PresenceController.
        /// </summary>
        public IEnumerable<PresenceController> FindPresenceControllers(IEnumerable<Presence> presences)
        {
            List<PresenceController> controllers = new List<PresenceController>();
            foreach (var presence in presences)
            {
                controllers.Add(_pieceControllers[presence] as PresenceController);
            }

            return controllers;
        }

        /// <summary>
        /// Uses the unfiltered identifier scan, so out-of-play presence is found too. Any
        /// non-presence match yields null.
        /// </summary>
        public PresenceController FindPresenceController(string identifier)
        {
            var controller = FindPieceController(identifier);
            if (controller != null)
            {
                if (controller is PresenceController)
                {
                    return controller as PresenceController;
                }
            }

            return null;
        }

        public IEnumerable<PresenceController> FindPresenceControllers(Func<PresenceController, bool> criteria)
        {
            // Limited to presence in play, materialised as a list by FindPieceControllersInPlay
            // before the cast.
            return FindPieceControllersInPlay((p) => p.IsPresence && criteria(p as PresenceController)).Cast<PresenceController>();
        }

        public PresenceController FindPresenceController(SpiritController spirit, int presenceNumber)
        {
            // Matches the owning spirit controller and the presence's InstanceIdentifier, and
            // returns null if that numbered presence is not in play.
            return FindPresenceControllers(p => p.OwnerSpiritController == spirit && p.Presence.InstanceIdentifier == presenceNumber).FirstOrDefault();
        }

        public PresenceTrackNodeController FindPresenceTrackNodeController(PresenceTrackNode node)
        {
            // Searches the track nodes of every spirit, so the node need not belong to any
            // particular spirit given here.
            return SpiritControllers.SelectMany(s => s.PresenceTrackNodeControllers).Where(p => p.PresenceTrackNode == node).FirstOrDefault();
        }

        public IEnumerable<LandController> FindLandControllers(IEnumerable<Land> lands)
        {
            // Deferred and index-aligned with lands. Lands without a controller yield null.
            return lands.Select(l => FindLandController(l));
        }

        public IEnumerable<LandController> FindLandControllers(BaseController source, Func<LandController, bool> landCriteria, bool includeOutOfPlay = false)
        {
            // Unless includeOutOfPlay is set, IsLandInPlay is checked first for source, and
            // short-circuiting means landCriteria then only sees lands in play.
            return IslandController.LandControllers.Where(lc => (includeOutOfPlay || IsLandInPlay(source, lc)) && landCriteria(lc));
        }

        public LandController FindLandController(Land land)
        {
            // Lands share the location map, so the as-cast returns null when the stored controller
            // is a non-land location.
            _locationControllers.TryGetValue(land, out LocationController controller);
            return controller as LandController;
        }

        /// <summary>
        /// A null identifier returns null straight away. Otherwise the method tries an exact
        /// Identifier match first, then a two-character "letter digit" form.
        /// </summary>
        public LandController FindLandController(string identifier, bool includeOutOfPlay = false)
        {
            if (identifier != null)
            {
                // Passes a null source to the in-play check, so this lookup does not depend on
                // which controller is asking.
                LandController controller = FindLandController(null, l => l.Identifier == identifier, includeOutOfPlay);
                if(controller == null)
                {
                    if (identifier.Length == 2)
                    {
                        int landNumber;
                        char letter = identifier.FirstOrDefault();
                        char number = identifier.LastOrDefault();
                        if(letter.IsCapitalLetter() && Char.IsDigit(number))
                        {
                            landNumber = 0;
                            Int32.TryParse(number.ToString(), out landNumber);
                            // "A7" becomes board identifier "A" and LandNumber 7. Only
                            // single-digit land numbers can be reached this way.
                            var match = FindLandController(null, l => l.OwnerBoard.Identifier == letter.ToString() && l.LandNumber == landNumber, includeOutOfPlay);
                            if (match != null)
                            {
                                return match;
                            }
                        }
                    }
                }

                return controller;
            }

            return null;
        }

        public LandController FindLandController(BaseController source, Func<LandController, bool> landCriteria, bool includeOutOfPlay = false)
        {
            // Returns the first land passing the in-play filter and landCriteria, in
            // IslandController.LandControllers order, or null.
            return FindLandControllers(source, landCriteria, includeOutOfPlay)?.FirstOrDefault();
        }

        /// <summary>
        /// The null case only adds a log warning before the same map lookup runs.
        /// </summary>
        public IslandBoardController FindIslandBoardController(IslandBoard board)
        {
            if (board == null)
            {
                Log.Warning("FindIslandBoardController cannot lookup a null IslandBoard.");
            }

            return IslandBoardControllers[board];
        }

        public SpiritController FindSpiritController(Spirit spirit)
        {
            if (spirit != null)
            {
                // Reads the spirit map with its indexer, not TryGetValue as the card, piece and
                // location lookups do. A null spirit returns null.
                return _spiritControllers[spirit];
            }

            return null;
        }

        public SpiritController FindSpiritController(string identifier)
        {
            // Scans SpiritControllers by Identifier and returns the first match or null.
            return FindSpiritController(s => s.Identifier == identifier);
        }

        public SpiritController FindSpiritController(Func<SpiritController, bool> criteria)
        {
            return FindSpiritControllers(criteria).FirstOrDefault();
        }

        public IEnumerable<SpiritController> FindSpiritControllers(Func<SpiritController, bool> criteria)
        {
            return SpiritControllers.Where(criteria);
        }

        public IEnumerable<StatusEffectController> FindStatusEffectControllers(Func<StatusEffectController, bool> criteria)
        {
            return StatusEffectControllers.Where(criteria);
        }

        public StatusEffectController FindStatusEffectController(StatusEffect effect)
        {
            // Linear scan comparing each controller's StatusEffect to effect, returning the first
            // match or null.
            return FindStatusEffectControllers(se => se.StatusEffect == effect).FirstOrDefault();
        }

        /// <summary>
        /// Looks for an unfinished UseActivationJournalEntry for this activation on the current
        /// turn, so a resumed activation can find its own earlier entry.
        /// </summary>
        public UseActivationJournalEntry FindUseActivationJournalEntryForConfiguration(Activation activation, bool checkOnlyMidCoroutineEntries)
        {
            // An entry matches only if it has not completed, was logged this TurnIndex, and
            // records the same unqualified class name and ActivationString as the activation.
            Func<UseActivationJournalEntry, bool> midCoroutineEntryCriteria = (e) => { return !e.HasCompleted && e.TurnIndex == TurnIndex && e.ActivationType == activation.GetType().Name && e.ActivationInstanceIdentifier == activation.ActivationString; };
            if (checkOnlyMidCoroutineEntries)
            {
                // Restricts the search to the journal's mid-coroutine entries. The other branch
                // scans all entries but still applies the same incomplete-entry test.
                return Journal.FindMidCoroutineJournalEntries<UseActivationJournalEntry>(e => midCoroutineEntryCriteria(e)).FirstOrDefault();
            }

            return Journal.FindJournalEntries<UseActivationJournalEntry>(e => midCoroutineEntryCriteria(e)).FirstOrDefault();
        }

        /// <summary>
        /// An empty sequence returns false, not true. Otherwise every piece is compared with the
        /// first through IsSameAs.
        /// </summary>
        public bool AreAllPiecesTheSame(IEnumerable<PieceController> pieces)
        {
            if (pieces.Any())
            {
                var firstPiece = pieces.First();
                if (pieces.All(p => p.IsSameAs(firstPiece)))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns null when the card has no per-player value. Int? addition propagates null, so
        /// adjustments cannot turn null into a number.
        /// </summary>
        public int? GetBlightCardBlightedIslandNumberPerPlayer(BlightCardController blightCard)
        {
            int? numberPerPlayer = null;
            if (blightCard.BlightCard.BlightedIslandNumberPerPlayer != null)
            {
                numberPerPlayer = blightCard.BlightCard.BlightedIslandNumberPerPlayer;
            }

            // The per-player value is adjusted by the AskForSum total. For example, a card value
            // of 2 with adjustments totalling 1 gives 3.
            return numberPerPlayer + AskForSum(AskType.BlightCardBlightedIslandNumberPerPlayerAdjustment, b => b.AskForBlightCardBlightedIslandNumberPerPlayerAdjustment(blightCard));
        }

        /// <summary>
        /// The printed EnergyCost plus every adjustment gathered through AskForSum for this source
        /// and card. For example, a cost of 3 with a total adjustment of -1 gives 2.
        /// </summary>
        public int GetEnergyCostOfPowerCard(BaseController source, PowerCardController powerCardController)
        {
            return powerCardController.PowerCard.EnergyCost + AskForSum(AskType.EnergyCostAdjustment, bc => bc.AskForEnergyCostAdjustment(source, powerCardController));
        }
    }
}
