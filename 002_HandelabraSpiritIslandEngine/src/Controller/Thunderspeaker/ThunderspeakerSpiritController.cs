/*
 * Drives the Thunderspeaker spirit. Setup moves two presence from out of the game onto the
 * starting board's lands with the most Dahan, and the player chooses only where a tie leaves a
 * real choice. Triggers tie the spirit's presence to Dahan. When a ravage within range 1 of its
 * presence destroys Dahan, up to that many presence near the ravaged land are destroyed. When
 * another source moves Dahan from a land holding its presence into a land, the player may move
 * matching presence after them.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller.Thunderspeaker
{
    public class ThunderspeakerSpiritController : SpiritController
    {
        public ThunderspeakerSpiritController(GameController gameController, Spirit spirit) : base(gameController, spirit)
        {
        }

        /// <summary>
        /// Ties for the first placement are resolved first; then landsWithHighestNumber is left
        /// holding the candidates for the second presence, which the final block places.
        /// </summary>
        public override IEnumerator Setup()
        {
            // Lands are ordered by Dahan count, highest first, and numbersOfDahan lists each
            // distinct count in that order. For example, counts 2,2,1,0 give distinct values
            // 2,1,0.
            IOrderedEnumerable<LandController> landsByDahan = StartingIslandBoardController.LandControllers.OrderByDescending(l => l.NumberOfDahan);
            IEnumerable<int> numbersOfDahan = landsByDahan.Select(l => l.NumberOfDahan).Distinct();
            int highestNumber = numbersOfDahan.First();
            List<LocationController> landsWithHighestNumber = landsByDahan.Where(l => l.NumberOfDahan == highestNumber).ToList<LocationController>();
            // With three or more lands tied for the most Dahan, the player picks the first land,
            // and at least two candidates remain for the second pick.
            if (landsWithHighestNumber.Count() > 2)
            {
                List<SelectLocationActivation> storedResults = new List<SelectLocationActivation>();
                IEnumerator chooseLocation = GameController.SelectLocationsAndDoAction(this,
                    (LocationController l) => landsWithHighestNumber.Contains(l),
                    (BaseController bc, LocationController l) => GameController.DoAction(GameController.MovePresence(bc, OutOfGame.AllPresenceControllers.Take(1), l)),
                    SelectLocationReason.AddingPresence,
                    storedResultsSelection: storedResults,
                    criteriaDescription: "lands with the most {Dahan}");
                // The selection is passed through AddOrExecuteStartOfGameCoroutine rather than run
                // directly.
                IEnumerator healthCheckCoroutine = GameController.AddOrExecuteStartOfGameCoroutine(chooseLocation);
                GameController.ExhaustCoroutine(healthCheckCoroutine);
                yield return GameController.StartCoroutine(healthCheckCoroutine);
                // should only be one entry in storedResults
                LocationController chosenLocation = GetSelectedLocation(storedResults);
                // Removing the chosen land keeps the second presence from going to the same land;
                // with four lands tied at 2 Dahan, three remain for the next choice.
                landsWithHighestNumber.Remove(chosenLocation);
            }
            else if (landsWithHighestNumber.Count() == 2)
            {
                // With exactly two tied lands, both get a presence, so no choice is asked: the
                // first is filled here and the single remaining land is filled by the final else
                // branch.
                LocationController landOne = landsWithHighestNumber.First();
                MovePresenceAction movePresence = GameController.MovePresence(this, OutOfGame.AllPresenceControllers.Take(1), landOne);
                IEnumerator doPresenceMove = GameController.DoAction(movePresence);
                GameController.ExhaustCoroutine(doPresenceMove);
                yield return GameController.StartCoroutine(doPresenceMove);
                landsWithHighestNumber.Remove(landOne);
            }
            else
            {
                // A single land with the most Dahan gets the first presence, and the candidates
                // switch to the lands holding the second-highest count.
                LocationController landToChoose = landsWithHighestNumber.First();
                MovePresenceAction movePresence = GameController.MovePresence(this, OutOfGame.AllPresenceControllers.Take(1), landToChoose);
                IEnumerator doPresenceMove = GameController.DoAction(movePresence);
                GameController.ExhaustCoroutine(doPresenceMove);
                yield return GameController.StartCoroutine(doPresenceMove);
                // The second distinct count is used; if every land shares one count there is none,
                // and ElementAtOrDefault yields 0.
                int nextHighestNumber = numbersOfDahan.ElementAtOrDefault(1);
                landsWithHighestNumber = landsByDahan.Where(l => l.NumberOfDahan == nextHighestNumber).ToList<LocationController>();
            }

            // More than one candidate means the player chooses where the second presence goes;
            // unlike the first choice, the result is not read back.
            if (landsWithHighestNumber.Count() > 1)
            {
                IEnumerator chooseLocation = GameController.SelectLocationsAndDoAction(this,
                    (LocationController l) => landsWithHighestNumber.Contains(l),
                    (BaseController bc, LocationController l) => GameController.DoAction(GameController.MovePresence(bc, OutOfGame.AllPresenceControllers.Take(1), l)),
                    SelectLocationReason.AddingPresence,
                    criteriaDescription: "lands with the most {Dahan}");
                IEnumerator healthCheckCoroutine = GameController.AddOrExecuteStartOfGameCoroutine(chooseLocation);
                GameController.ExhaustCoroutine(healthCheckCoroutine);
                yield return GameController.StartCoroutine(healthCheckCoroutine);
            }
            else
            {
                // With one candidate left, the second presence is placed there without asking.
                LocationController chosenLocation = landsWithHighestNumber.First();
                MovePresenceAction movePresence = GameController.MovePresence(this, OutOfGame.AllPresenceControllers.Take(1), chosenLocation);
                IEnumerator doPresenceMove = GameController.DoAction(movePresence);
                GameController.ExhaustCoroutine(doPresenceMove);
                yield return GameController.StartCoroutine(doPresenceMove);
            }
        }

        /// <summary>
        /// Registers three after-triggers on top of the base ones: one for ravages, and one each
        /// for single-piece and multi-piece moves, both of which share the same presence-following
        /// response.
        /// </summary>
        public override void AddTriggers()
        {
            base.AddTriggers();
            // Fires after a ravage that destroyed at least one Dahan in a land within range 1 of
            // this spirit's presence.
            AddTrigger((RavageAction r) => GameController.GetLandsWithinRangeOfSpiritsPresence(this, this, 1, (l) => l == r.LandBeingRavaged).Any() && r.NumberOfDahanDestroyed > 0, DestroyPresenceResponse, TriggerTiming.After);
            // Fires when a single Dahan leaves a land holding this spirit's presence for another
            // land. Moves whose source chain contains this spirit are excluded, so the presence
            // moves made in response do not retrigger it.
            AddTrigger((MovePieceAction mp) => !mp.SourceChain.Contains(this) && mp.PieceBeingMoved.IsDahan && mp.FromLocationController.PresenceOfSpirit(this) > 0 && mp.ToLocationController.IsLand, MovePresenceWithDahanResponse, TriggerTiming.After);
            // The same rule applies to multi-piece moves: one qualifying Dahan movement is enough,
            // and the response then works out every matching movement itself.
            AddTrigger((MovePiecesAction mp) => !mp.SourceChain.Contains(this) && mp.PieceMovements.Any(p => p.Item1.IsDahan && p.Item2 != null && p.Item2.PresenceOfSpirit(this) > 0 && p.Item3 != null && p.Item3.IsLand), MovePresenceWithDahanResponse, TriggerTiming.After);
        }

        /// <summary>
        /// Destroys this spirit's presence within range 1 of the ravaged land, at most as many as
        /// Dahan were destroyed.
        /// </summary>
        IEnumerator DestroyPresenceResponse(RavageAction r)
        {
            LandController land = r.LandBeingRavaged;
            // Only lands within range 1 of the ravaged land that hold this spirit's presence are
            // collected.
            IEnumerable<LandController> lands = GameController.GetLandsWithinRange(this, land.ToEnumerable(), 1, (l) => l.PresenceOfSpirit(this) > 0);
            IEnumerable<PresenceController> presenceToDestroy = lands.SelectMany(l => l.PresenceControllersInPlay.Where(p => p.OwnerSpiritController == this));
            int numberOfDahanDestroyed = r.NumberOfDahanDestroyed;
            // With more presence than destroyed Dahan, exactly that many are destroyed. With equal
            // or fewer, all of them go; for example, 1 presence against 2 Dahan destroys the one
            // presence.
            if (presenceToDestroy.Count() > numberOfDahanDestroyed)
            {
                // When the presence is spread over several lands, the player picks which ones to
                // destroy; for example, 2 Dahan destroyed with presence in two lands asks for two
                // picks.
                if (lands.Count() > 1)
                {
                    IEnumerator selectPresence = GameController.SelectPiecesAndDoAction(this,
                        (PieceController p) => presenceToDestroy.Contains(p),
                         (BaseController bc, PieceController p) => GameController.DoAction(GameController.DestroyPiece(bc, p)),
                         SelectPieceReason.DestroyPiece,
                         numberOfPieces: numberOfDahanDestroyed,
                         criteriaDescription: "{Presence}");

                    GameController.ExhaustCoroutine(selectPresence);
                    yield return GameController.StartCoroutine(selectPresence);
                }
                else
                {
                    // All candidates sit in one land, so the first N are taken without asking; for
                    // example, 3 presence and 2 Dahan destroyed removes two of them.
                    IEnumerable<PresenceController> presenceToRemove = presenceToDestroy.Take(numberOfDahanDestroyed);
                    DestroyPiecesAction destroyPresence = GameController.DestroyPieces(this, presenceToRemove);

                    IEnumerator destroyPresenceCoroutine = GameController.DoAction(destroyPresence);
                    GameController.ExhaustCoroutine(destroyPresenceCoroutine);
                    yield return GameController.StartCoroutine(destroyPresenceCoroutine);
                }
            }
            else
            {
                DestroyPiecesAction destroyPresence = GameController.DestroyPieces(this, presenceToDestroy);

                IEnumerator destroyPresenceCoroutine = GameController.DoAction(destroyPresence);
                GameController.ExhaustCoroutine(destroyPresenceCoroutine);
                yield return GameController.StartCoroutine(destroyPresenceCoroutine);

            }
        }

        /// <summary>
        /// Offers to move this spirit's presence along with Dahan moved out of lands where it has
        /// presence. It handles both the single-piece and multi-piece move actions.
        /// </summary>
        IEnumerator MovePresenceWithDahanResponse(GameAction ga)
        {
            IEnumerator coroutine = null;
            IEnumerable<LocationController> origins = null;
            IEnumerable<LocationController> destinations = null;
            IEnumerable<PieceController> dahanMoved = null;
            MovePieceAction movePiece = ga as MovePieceAction;
            MovePiecesAction movePieces = ga as MovePiecesAction;
            List<LocationController> originDestinations = null;
            IEnumerable<Tuple<PieceController, LocationController, LocationController>> matchingMoves = null;
            IEnumerable<PieceController> dahanOriginDestination = null;
            // For a multi-piece move, origins and destinations are the distinct land endpoints of
            // the Dahan movements; for a single move, they are just its from and to locations.
            if (movePieces != null)
            {
                origins = movePieces.PieceMovements.Where(p => p.Item2 != null && p.Item2.IsLand && p.Item1.IsDahan).Select(p => p.Item2).Distinct();
                destinations = movePieces.PieceMovements.Where(p => p.Item3 != null && p.Item3.IsLand && p.Item1.IsDahan).Select(p => p.Item3).Distinct();
            }
            else if (movePiece != null)
            {
                origins = movePiece.FromLocationController.ToEnumerable();
                destinations = movePiece.ToLocationController.ToEnumerable();
            }

            // With one destination, presence from every origin is pooled into one choice;
            // otherwise each origin is handled in turn, destination by destination.
            if (destinations.Count() == 1)
            {
                LocationController destination = destinations.First();
                List<PresenceController> presenceToMove = new List<PresenceController>();
                foreach (LocationController origin in origins)
                {

                    if (movePieces != null)
                    {
                        // Only Dahan that went from this origin to the shared destination count
                        // toward how much presence may follow.
                        matchingMoves = movePieces.PieceMovements.Where(p => p.Item1.IsDahan && p.Item2 == origin && p.Item3 == destination);
                    }
                    else if (movePiece != null)
                    {
                        // A single move is wrapped as a one-element movement list, so the counting
                        // below works the same for both action types.
                        matchingMoves = new List<Tuple<PieceController, LocationController, LocationController>>
                        {
                            new Tuple<PieceController, LocationController, LocationController>(movePiece.PieceBeingMoved, movePiece.FromLocationController, movePiece.ToLocationController)
                        };
                    }
                    int numberToMove = matchingMoves.Count();
                    IEnumerable<PresenceController> presence = origin.PresenceControllersInPlay.Where(p => p.OwnerSpiritController == this);
                    // The offer per origin is capped by both the presence there and the matching
                    // Dahan. For example, origin A with 1 presence and 3 Dahan moved offers 1, and
                    // origin B with 4 presence and 2 Dahan moved offers 2, so up to 3 are offered
                    // in total.
                    int numberToSelect = Math.Min(presence.Count(), numberToMove);
                    presenceToMove.AddRange(presence.Take(numberToSelect));
                }

                // if there are any presences that have moved, give the player a choice as to which ones to move back
                // because they may not all match the same Dahan in the case of Totems
                if (presenceToMove.Any())
                {
                    // The minimum of 0 lets the player decline to move any of the offered
                    // presence.
                    List<SelectPiecesActivation> storedResults = new List<SelectPiecesActivation>();
                    coroutine = GameController.ActivateSelectPieces(this,
                        this.ToEnumerable<SpiritController>(),
                        presenceToMove,
                        SelectPieceReason.MovePresence,
                        storedResults,
                        0,
                        presenceToMove.Count());

                    GameController.ExhaustCoroutine(coroutine);
                    yield return GameController.StartCoroutine(coroutine);
                    if(DidSelectPieces(storedResults))
                    {
                        // should only be one SelectPiecesActivation in storedResults
                        IEnumerable<PieceController> pieces = GetSelectedPieces(storedResults);
                        // All selected presence moves to the single destination in one action.
                        MovePiecesAction moveAction = GameController.MovePieces(this, pieces, destination);
                        coroutine = GameController.DoAction(moveAction);
                        GameController.ExhaustCoroutine(coroutine);
                        yield return GameController.StartCoroutine(coroutine);
                    }
                }

            }
            else
            {
                // With several destinations, each origin holding this spirit's presence is
                // processed separately, destination by destination.
                foreach (LocationController origin in origins)
                {
                    IEnumerable<PresenceController> presence = origin.PresenceControllersInPlay.Where(p => p.OwnerSpiritController == this);
                    if (presence.Any())
                    {
                        if (movePieces != null)
                        {
                            dahanMoved = movePieces.GetPiecesWithOrigin(origin);
                            // The destinations are those of every piece that left this origin,
                            // with duplicates removed.
                            originDestinations = movePieces.PieceMovements.Where(p => dahanMoved.Contains(p.Item1)).Select(p => p.Item3).Distinct().ToList();
                        }
                        else if (movePiece != null)
                        {
                            dahanMoved = movePiece.PieceBeingMoved.ToEnumerable();
                            originDestinations = movePiece.ToLocationController.ToEnumerable().ToList();
                        }
                        // The count is captured once, so when an origin started with several
                        // destinations, the player is still prompted even after only one remains.
                        int originalDestinationCount = originDestinations.Count();
                        // while not all of the dahan that moved have been matched to a destination
                        // and there are spirit tokens at the origin location
                        while (originDestinations.Any() && presence.Any())
                        {
                            LocationController destination = null;
                            if (originalDestinationCount > 1)
                            {
                                List<SelectLocationActivation> selectLocations = new List<SelectLocationActivation>();
                                coroutine = GameController.ActivateSelectLocation(this,
                                this.ToEnumerable<SpiritController>(),
                                originDestinations,
                                SelectLocationReason.MovePresence,
                                selectLocations,
                                null,
                                true);

                                GameController.ExhaustCoroutine(coroutine);
                                yield return GameController.StartCoroutine(coroutine);
                                // If the player makes no destination choice, handling of this
                                // origin stops and the next origin is processed.
                                if (!DidSelectLocation(selectLocations))
                                {
                                    break;
                                }

                                destination = GetSelectedLocation(selectLocations);
                            } else
                            {
                                destination = originDestinations.First();
                            }
                            if (destination != null)
                            {
                                if (movePieces != null)
                                {
                                    // The Dahan that went from this origin to the chosen
                                    // destination set how many presence may follow there.
                                    dahanOriginDestination = movePieces.GetPiecesWithOriginAndDestination(origin, destination);
                                }
                                else if (movePiece != null)
                                {
                                    dahanOriginDestination = movePiece.PieceBeingMoved.ToEnumerable();
                                }

                                // The player may pick from 0 up to that many presence; for
                                // example, if 2 Dahan went from A to C and A holds 3 presence, at
                                // most 2 can go to C.
                                List<SelectPiecesActivation> storedResults = new List<SelectPiecesActivation>();
                                // choose a matching set of presence to move
                                coroutine = GameController.ActivateSelectPieces(this,
                                    this.ToEnumerable<SpiritController>(),
                                    presence,
                                    SelectPieceReason.MovePresence,
                                    storedResults,
                                    0,
                                    dahanOriginDestination.Count());

                                GameController.ExhaustCoroutine(coroutine);
                                yield return GameController.StartCoroutine(coroutine);
                                if (DidSelectPieces(storedResults))
                                {
                                    IEnumerable<PieceController> pieces = GetSelectedPieces(storedResults);
                                    MovePiecesAction moveAction = GameController.MovePieces(this, pieces, destination);
                                    coroutine = GameController.DoAction(moveAction);
                                    GameController.ExhaustCoroutine(coroutine);
                                    yield return GameController.StartCoroutine(coroutine);
                                }
                                // The destination is dropped even when nothing was picked, so each
                                // destination is offered only once per origin.
                                originDestinations.Remove(destination);
                            }
                            // Presence is queried again because some may have just left; the loop
                            // ends once the origin has none or no destinations remain.
                            presence = origin.PresenceControllersInPlay.Where(p => p.OwnerSpiritController == this);
                        }
                    }
                }
            }
        }
    }
}
