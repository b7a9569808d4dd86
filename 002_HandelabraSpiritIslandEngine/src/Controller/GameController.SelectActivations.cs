/*
 * Wraps the engine's player decisions (choosing pieces, cards, effects, locations, spirits,
 * presence moves and damage) in coroutines, and supplies factories and readers for the activation
 * objects behind those decisions. Each Activate helper builds one activation, can append it to a
 * list the caller supplies, and then runs it through ActivateExclusive. Afterwards the caller
 * reads that same object back with the GetSelected and DidSelect methods, at the index where it
 * was stored. The SelectXAndDoAction loops repeat such a prompt once per requested choice, pass
 * each pick to a callback, and usually drop that pick from the remaining choices. The Create
 * methods only build activations, and several return null when the spirit has nothing it could
 * choose.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


namespace Handelabra.SpiritIsland.Engine.Controller
{
    public partial class GameController
    {
        #region Select Activations
        #region General
        /// <summary>
        /// Builds a single-piece selection for the given decision makers. The activation is
        /// appended to storedResults before it runs, so once this coroutine finishes the caller
        /// finds the pick on that same object, e.g. GetSelectedPiece(storedResults, 0) when the
        /// list started empty. SelectedPiece stays null when nothing was chosen, and the loops in
        /// this class treat that as a decline.
        /// </summary>
        public IEnumerator ActivateSelectPiece(BaseController source, IEnumerable<SpiritController> decisionMakers, IEnumerable<PieceController> pieceChoices, SelectPieceReason reason, List<SelectPieceActivation> storedResults, bool isOptional = true)
        {
            // The final null means no response callback is attached, so whatever follows from the
            // pick is up to the caller reading storedResults.
            SelectPieceActivation selectActivation = new SelectPieceActivation(this, source, decisionMakers, pieceChoices, reason, isOptional, null);
            if (storedResults != null)
            {
                storedResults.Add(selectActivation);
            }

            // The same isOptional flag goes both to the activation and to ActivateExclusive.
            IEnumerator enumerator = ActivateExclusive(source, new Activation[] { selectActivation }, isOptional: isOptional);
            // Every nested step in this class follows this pair: the enumerator is passed to
            // ExhaustCoroutine, then StartCoroutine on it is yielded.
            ExhaustCoroutine(enumerator);
            yield return StartCoroutine(enumerator);
        }

        /// <summary>
        /// Multi-piece form of ActivateSelectPiece. The min and max counts are forwarded unchanged,
        /// so null leaves the bounds to SelectPiecesActivation. It takes no optional flag, so
        /// ActivateExclusive gets its default.
        /// </summary>
        public IEnumerator ActivateSelectPieces(BaseController source, IEnumerable<SpiritController> decisionMakers, IEnumerable<PieceController> pieceChoices, SelectPieceReason reason, List<SelectPiecesActivation> storedResults, int? minNumberOfPieces, int? maxNumberOfPieces)
        {
            SelectPiecesActivation selectActivation = new SelectPiecesActivation(this, source, decisionMakers, pieceChoices, reason, minNumberOfPieces, maxNumberOfPieces);
            if (storedResults != null)
            {
                storedResults.Add(selectActivation);
            }

            IEnumerator enumerator = ActivateExclusive(source, new Activation[] { selectActivation });
            ExhaustCoroutine(enumerator);
            yield return StartCoroutine(enumerator);
        }

        /// <summary>
        /// Create a dialog box to select an effect - can be optional, but not multiple
        /// </summary>
        public IEnumerator ActivateSelectEffect(BaseController source, SpiritController spirit, IEnumerable<Effect> effects, bool isOptional = false)
        {
            IEnumerator enumerator;
            // With exactly one effect and no way to decline, no dialog is built and that effect's
            // Method coroutine is run directly. Every other case builds a SelectEffectActivation
            // for the single spirit: more than one effect, one optional effect, or an empty list.
            if (effects.Count() == 1 && !isOptional)
            {
                enumerator = effects.First().Method();
                ExhaustCoroutine(enumerator);
                yield return StartCoroutine(enumerator);
            }
            else
            {
                SelectEffectActivation selectEffectActivation = new SelectEffectActivation(this, source, new SpiritController[] { spirit }, effects, isOptional);
                enumerator = ActivateExclusive(source, new Activation[] { selectEffectActivation});
            }
            ExhaustCoroutine(enumerator);
            yield return StartCoroutine(enumerator);
        }

        /// <summary>
        /// Same flow as ActivateSelectPiece, but the activation comes from
        /// CreateSelectLocationActivation. The optional response, associated pieces and amounts,
        /// the auto-resolve flag and the identifier suffix are therefore all carried on the
        /// activation.
        /// </summary>
        public IEnumerator ActivateSelectLocation(BaseController source, IEnumerable<SpiritController> decisionMakers, IEnumerable<LocationController> locationChoices, SelectLocationReason reason, List<SelectLocationActivation> storedResults, Func<SelectLocationActivation, IEnumerator> response = null, bool isOptional = false, IEnumerable<PieceController> associatedPieces = null, Func<LocationController, int?> associatedAmount = null, bool skipToAutoResolve = false, string instanceIdentifierSuffix = "")
        {
            SelectLocationActivation selectActivation = CreateSelectLocationActivation(source, decisionMakers, locationChoices, reason, response, isOptional, associatedPieces, associatedAmount, skipToAutoResolve: skipToAutoResolve, instanceIdentifierSuffix: instanceIdentifierSuffix);
            if (storedResults != null)
            {
                storedResults.Add(selectActivation);
            }

            IEnumerator enumerator = ActivateExclusive(source, new Activation[] { selectActivation }, isOptional: isOptional);
            ExhaustCoroutine(enumerator);
            yield return StartCoroutine(enumerator);
        }

        /// <summary>
        /// Spirit-choice form of ActivateSelectPiece. Associated pieces and the per-spirit amount
        /// function are forwarded to the activation by name.
        /// </summary>
        public IEnumerator ActivateSelectSpirit(BaseController source, IEnumerable<SpiritController> decisionMakers, IEnumerable<SpiritController> spiritChoices, SelectSpiritReason reason, List<SelectSpiritActivation> storedResults, bool isOptional = false, IEnumerable<PieceController> associatedPieces = null, Func<SpiritController, int?> associatedAmount = null)
        {
            SelectSpiritActivation selectActivation = new SelectSpiritActivation(this, source, decisionMakers, spiritChoices, reason, isOptional: isOptional, associatedPieces: associatedPieces, associatedAmount: associatedAmount);
            if (storedResults != null)
            {
                storedResults.Add(selectActivation);
            }

            IEnumerator enumerator = ActivateExclusive(source, new Activation[] { selectActivation }, isOptional: isOptional);
            ExhaustCoroutine(enumerator);
            yield return StartCoroutine(enumerator);
        }
        #endregion General
        #region Specialized
        /// <summary>
        /// Range-based presence move. The land options are computed once, when
        /// CreateMovePresenceActivation builds the activation, from lands within range of the
        /// spirit's presence that pass landCriteria.
        /// </summary>
        public IEnumerator ActivateMovePresence(BaseController source, SpiritController spirit, int range, Func<LandController, bool> landCriteria = null)
        {
            MovePresenceActivation activation = CreateMovePresenceActivation(source, spirit, range, landCriteria);
            IEnumerator coroutine = ActivateExclusive(source, new Activation[] { activation });
            ExhaustCoroutine(coroutine);
            yield return StartCoroutine(coroutine);
        }

        /// <summary>
        /// Moves the given spirit's presence to defined land, ignoring range restrictions
        /// </summary>
        public IEnumerator ActivateMovePresence(BaseController source, SpiritController spirit, LandController targetLand, bool ignoreLandTypeRestrictions = false)
        {
            // The activation offers targetLand as its only destination. It is built only when
            // ignoreLandTypeRestrictions is set or the spirit can move presence to that land.
            MovePresenceActivation activation = CreateMovePresenceActivation(source, spirit, targetLand, ignoreLandTypeRestrictions);
            IEnumerator coroutine = ActivateExclusive(source, new Activation[] { activation });
            ExhaustCoroutine(coroutine);
            yield return StartCoroutine(coroutine);
        }

        /// <summary>
        /// Deals amount to the given targets, optionally following a preset damageDistribution.
        /// setDamageInstead and isDamagePretend are forwarded to DealDamageActivation unchanged.
        /// </summary>
        public IEnumerator ActivateDealDamage(List<BaseController> sources, IEnumerable<DamageSource> damageSources, IEnumerable<DamageTargetController> damageTargets, int amount, List<DealDamageActivation> storedResults = null, IEnumerable<SpiritController> decisionMakers = null, Dictionary<DamageTargetController, int> damageDistribution = null, GameAction sourceAction = null, bool setDamageInstead = false, bool isDamagePretend = false)
        {
            // A non-null sourceAction is appended to the caller's own sources list, so a list
            // reused across calls keeps growing.
            if (sourceAction != null)
            {
                sources.Add(sourceAction as BaseController);
            }
            DealDamageActivation dealDamageActivation = new DealDamageActivation(this, sources, decisionMakers, damageSources, damageTargets, amount, damageDistribution, setDamageInstead, isDamagePretend);
            if (storedResults != null)
            {
                storedResults.Add(dealDamageActivation);
            }

            // ActivateExclusive receives only the first entry of sources as its source.
            IEnumerator enumerator = ActivateExclusive(sources.FirstOrDefault(), new Activation[] { dealDamageActivation });
            ExhaustCoroutine(enumerator);
            yield return StartCoroutine(enumerator);
        }

        /// <summary>
        /// Lets the spirit pick one of its own presence that matches presenceCriteria. The
        /// destruction happens in the activation's response callback, which destroys whatever
        /// a.SelectedPiece holds when the response runs and passes source along to DestroyPiece.
        /// </summary>
        public IEnumerator SelectAndDestroyPresence(BaseController source, SpiritController spirit, Func<PresenceController, bool> presenceCriteria, bool isOptional, SelectPieceReason reason = SelectPieceReason.DestroyPresence, List<SelectPieceActivation> storedResults = null)
        {
            SelectPieceActivation selectActivation = CreateSelectPresenceActivation(source, spirit, reason, (SelectPieceActivation a) => DoAction(DestroyPiece(source, a.SelectedPiece)), presenceCriteria, isOptional);
            if (storedResults != null)
            {
                storedResults.Add(selectActivation);
            }
            // ToEnumerable wraps the single activation, playing the role of the one-element arrays
            // used by the other helpers.
            IEnumerator enumerator = ActivateExclusive(source, selectActivation.ToEnumerable(), isOptional: isOptional);
            ExhaustCoroutine(enumerator);
            yield return StartCoroutine(enumerator);
        }

        /// <summary>
        /// This function selects and forgets a single power card from the given spirit
        /// This methods asks the player which power card to forget
        /// </summary>
        /// <param name="source">the reference to the calling object</param>
        /// <returns></returns>
        public IEnumerator SelectAndForgetPower(BaseController source, SpiritController spirit, List<ForgetPowerCardAction> storedResults = null)
        {
            // Candidates are the spirit's power cards currently in its hand, play area or discard;
            // power cards anywhere else are never offered.
            IEnumerable<PowerCardController> cardsToForget = FindPowerCardControllers((PowerCardController p) => p.OwnerLocationController == spirit.Hand || p.OwnerLocationController == spirit.PlayArea || p.OwnerLocationController == spirit.Discard);
            // A separate list captures the card selection, because the caller's storedResults
            // holds forget actions, not selections.
            List<SelectCardActivation> storedResultsActivation = new List<SelectCardActivation>();
            IEnumerator coroutine = ActivateSelectCard(source, new SpiritController[] { spirit }, cardsToForget, SelectCardReason.ForgetPower, storedResultsActivation, false, 1);
            ExhaustCoroutine(coroutine);
            yield return StartCoroutine(coroutine);
            // Nothing is forgotten when no activation was stored or its SelectedCard is null.
            SelectCardActivation selectActivation = storedResultsActivation.FirstOrDefault();
            if (selectActivation != null && selectActivation.SelectedCard != null)
            {
                // The cast with as yields null for a selected card that is not a
                // PowerCardController; every candidate came from FindPowerCardControllers.
                PowerCardController powerCard = selectActivation.SelectedCard as PowerCardController;
                ForgetPowerCardAction forget = ForgetPowerCard(selectActivation, powerCard);
                // The forget action reaches the caller's list before it is run.
                if (storedResults != null)
                    storedResults.Add(forget);
                coroutine = DoAction(forget);
                ExhaustCoroutine(coroutine);
                yield return StartCoroutine(coroutine);
            }
        }

        /// <summary>
        /// Repeats a card prompt up to numberOfCards times, runs actionWithCard on each pick, and
        /// removes that pick from a local copy of the choices so it cannot be chosen twice.
        /// Example: numberOfCards 3 with two candidates prompts twice. On the third pass the list
        /// is empty, so it reports "There were no remaining cards to select." and stops.
        /// </summary>
        public IEnumerator SelectCardsAndDoAction(BaseController source, IEnumerable<CardController> cardChoices, Func<BaseController, CardController, IEnumerator> actionWithCard, SelectCardReason selectCardReason, List<SelectCardActivation> storedResultsSelection = null, int numberOfCards = 1, IEnumerable<SpiritController> decisionMakers = null, bool isOptional = false, string criteriaDescription = "cards")
        {
            // Copying into a list keeps removals local, so the caller's cardChoices enumerable is
            // not changed.
            List<CardController> cardChoiceList = cardChoices.ToList();
            // A local list is created when none is passed, giving ElementAt(i) below something to
            // read.
            if (storedResultsSelection == null)
                storedResultsSelection = new List<SelectCardActivation>();
            for (int i = 0; i < numberOfCards; i++)
            {
                if (cardChoiceList.Any())
                {
                    IEnumerator enumerator = ActivateSelectCard(source, decisionMakers, cardChoiceList, selectCardReason, storedResultsSelection, isOptional, null);
                    ExhaustCoroutine(enumerator);
                    yield return StartCoroutine(enumerator);
                    // Reading entry i assumes storedResultsSelection started empty and gains
                    // exactly one activation per pass, so entry i belongs to this pass.
                    SelectCardActivation selectActivation = storedResultsSelection.ElementAt(i);
                    CardController selected = selectActivation?.SelectedCard;
                    if (selected != null)
                    {
                        // The activation itself is passed as the callback's BaseController
                        // argument.
                        enumerator = actionWithCard(selectActivation, selected);
                        ExhaustCoroutine(enumerator);
                        yield return StartCoroutine(enumerator);
                        cardChoiceList.Remove(selected);
                    }
                    else
                    {
                        // An optional decline ends the whole loop. A null result on a required
                        // prompt just moves on to the next pass, which prompts again with the same
                        // choices.
                        if (isOptional)
                            break;
                    }
                }
                else
                {
                    // "remaining " is added only after at least one pass, so an empty list on the
                    // first pass reads "There were no cards to select." with the default
                    // description.
                    string prefixString = "";
                    if (i > 0)
                        prefixString = "remaining ";
                    MessageAction noCards = SendMessage(source, "There were no " + prefixString + criteriaDescription + " to select.");
                    IEnumerator coroutine = DoAction(noCards);
                    ExhaustCoroutine(coroutine);
                    yield return StartCoroutine(coroutine);
                    break;
                }
            }
        }

        /// <summary>
        /// Piece form of SelectCardsAndDoAction. Candidates are in-play pieces that pass
        /// pieceCriteria and are not pretend-destroyed. A null numberOfPieces means as many as
        /// matched at the start. The loop is also capped by that starting count, so four matching
        /// pieces with numberOfPieces 6 give at most four prompts.
        /// </summary>
        public IEnumerator SelectPiecesAndDoAction(BaseController source, Func<PieceController, bool> pieceCriteria, Func<BaseController, PieceController, IEnumerator> actionWithPiece, SelectPieceReason selectPieceReason, List<SelectPieceActivation> storedResultsSelection = null, int? numberOfPieces = 1, IEnumerable<SpiritController> decisionMakers = null, bool isOptional = false, bool reevaluateCriteria = false, List<PieceController> storedResultsPieces = null, string criteriaDescription = "pieces", Func<PieceController, int, int> dynamicNumberOfPieces = null)
        {
            // Folding the pretend-destroyed test into the criteria makes it apply again whenever
            // reevaluateCriteria rebuilds the list.
            Func<PieceController, bool> fullCriteria = (PieceController p) => !p.IsPretendDestroyed && pieceCriteria(p);
            List<PieceController> pieceChoices = FindPieceControllersInPlay(fullCriteria).ToList();
            int originalNumberOfPieces = pieceChoices.Count();
            if (!numberOfPieces.HasValue)
                numberOfPieces = pieceChoices.Count();
            if (storedResultsSelection == null)
                storedResultsSelection = new List<SelectPieceActivation>();
            // When nothing matches at the start, the method returns silently with no message,
            // unlike a list that empties later in the loop.
            if (pieceChoices.Any())
            {
                for (int i = 0; i < numberOfPieces && i < originalNumberOfPieces; i++)
                {
                    // Reevaluation rebuilds the list from the game, so a piece picked earlier is
                    // offered again if it still matches after its action. Without reevaluation a
                    // picked piece stays removed.
                    if (i > 0 && reevaluateCriteria)
                    {
                        pieceChoices = FindPieceControllersInPlay(fullCriteria).ToList();
                    }
                    if (pieceChoices.Any())
                    {
                        IEnumerator enumerator = ActivateSelectPiece(source, decisionMakers, pieceChoices, selectPieceReason, storedResultsSelection, isOptional);
                        ExhaustCoroutine(enumerator);
                        yield return StartCoroutine(enumerator);
                        // Same assumption as for cards: entry i belongs to this pass only when the
                        // list started empty.
                        SelectPieceActivation selectActivation = storedResultsSelection.ElementAt(i);
                        PieceController selected = selectActivation?.SelectedPiece;
                        if (selected != null)
                        {
                            // storedResultsPieces records only real picks, in order, each added
                            // before its action runs.
                            if (storedResultsPieces != null)
                                storedResultsPieces.Add(selected);
                            enumerator = actionWithPiece(selectActivation, selected);
                            ExhaustCoroutine(enumerator);
                            yield return StartCoroutine(enumerator);
                            pieceChoices.Remove(selected);
                            // dynamicNumberOfPieces gets the piece just picked and the number of
                            // picks so far (i + 1), and replaces the target count. Example:
                            // returning 1 after the first pick ends the loop, because the next
                            // test is 1 < 1. The starting-count cap still applies.
                            if (dynamicNumberOfPieces != null)
                                numberOfPieces = dynamicNumberOfPieces(selected, i + 1);
                        }
                        else
                        {
                            // An optional decline exits; a null result on a required prompt
                            // continues to the next pass.
                            if (isOptional)
                                yield break;
                        }
                    }
                    else
                    {
                        // Reached only when the list was non-empty at the start but has since been
                        // emptied by removals or reevaluation. The message is sent and the method
                        // stops.
                        MessageAction noPieces = SendMessage(source, "There were no remaining " + criteriaDescription + " to select.");
                        IEnumerator coroutine = DoAction(noPieces);
                        ExhaustCoroutine(coroutine);
                        yield return StartCoroutine(coroutine);
                        yield break;
                    }
                }
            }
        }

        /// <summary>
        /// Location form of the select loop, with passes that can be resumed. storedSkips marks
        /// finished passes by index, storedResultsSelection keeps their activations, and
        /// storedMessage records the "no remaining" decision. A caller that passes the same lists
        /// into a later run therefore skips passes already finished instead of prompting again.
        /// With eliminateOptions false the same location can be picked on several passes.
        /// </summary>
        public IEnumerator SelectLocationsAndDoAction(BaseController source, Func<LocationController, bool> locationCriteria, Func<BaseController, LocationController, IEnumerator> actionWithLocation, SelectLocationReason selectLocationReason, List<SelectLocationActivation> storedResultsSelection = null, int? numberOfLocations = 1, IEnumerable<SpiritController> decisionMakers = null, bool isOptional = false, bool eliminateOptions = true, IEnumerable<PieceController> associatedPieces = null, bool reevaluateCriteria = false, bool skipToAutoResolve = false, List<bool> storedSkips = null, string criteriaDescription = "locations", string instanceIdentifierSuffix = "", bool saveBetweenActivations = false, List<MessageAction> storedMessage = null)
        {
            // A null numberOfLocations means one pass per location that matched at the start. That
            // count is fixed before the loop, so reevaluating the choices never changes how many
            // passes run.
            List<LocationController> locationChoices = FindLocationControllers(locationCriteria).ToList();
            if (!numberOfLocations.HasValue)
                numberOfLocations = locationChoices.Count();
            if (storedResultsSelection == null)
                storedResultsSelection = new List<SelectLocationActivation>();
            for (int i = 0; i < numberOfLocations; i++)
            {
                if (i > 0 && reevaluateCriteria)
                {
                    locationChoices = FindLocationControllers(locationCriteria).ToList();
                }

                if (storedSkips == null)
                {
                    // A storedSkips created here is local and starts empty, so every pass runs.
                    storedSkips = new List<bool>();
                }

                // A pass runs when it has no entry yet or its entry is false; a true entry skips
                // straight to the next index.
                if (storedSkips.Count <= i || !storedSkips.ElementAt(i))
                {
                    if (locationChoices.Any())
                    {
                        bool skip = false;
                        if (!saveBetweenActivations) // message calculated for current activation only (not saved for all activations)
                        {
                            if (storedMessage == null)
                            {
                                storedMessage = new List<MessageAction>();
                            }
                            // use DidSelectLocation here rather than ! isOptional, because the selection may not have been optional, which would result in a cancel rather than a null selection
                            if (skipToAutoResolve && eliminateOptions && i > 0 && (locationChoices.Count() == storedResultsSelection.Count() || (storedResultsSelection.All(s => DidSelectLocation(s.ToEnumerable(), 0)))) && (locationChoices.Count() <= 1 || (!locationChoices.Any(l => storedResultsSelection.Count(s => DidSelectLocation(s.ToEnumerable(), 0) && s.SelectedLocation == l) == 0))))
                            {
                                // Reached on a later pass with skipToAutoResolve and
                                // eliminateOptions set, when two tests hold. First, the stored
                                // selections must number as many as the current choices, or every
                                // stored selection must have picked a location. Second, with more
                                // than one choice, each current choice must already have been
                                // picked by some stored selection. If the counts are equal, the
                                // "no remaining" message is sent and recorded and this pass is
                                // skipped.
                                if (storedResultsSelection.Count == locationChoices.Count())
                                {
                                    MessageAction noLocations = SendMessage(source, "There were no remaining " + criteriaDescription + " to select.");
                                    storedMessage.Add(noLocations);
                                    IEnumerator coroutine = DoAction(noLocations);
                                    ExhaustCoroutine(coroutine);
                                    yield return StartCoroutine(coroutine);
                                    skip = true;
                                }
                                else
                                {
                                    skip = false;
                                    // A null entry records that the check ran without sending a
                                    // message, and the pass prompts as usual.
                                    storedMessage.Add(null);
                                }
                            }
                        }
                        else // message stored, but skipped if activations themselves are being saved
                        {
                            // Same check as the branch above, run only while storedMessage holds
                            // no real message, so across runs sharing that list the message is
                            // sent at most once.
                            if (storedMessage == null)
                            {
                                storedMessage = new List<MessageAction>();
                            }

                            if (! storedMessage.Any(m => m != null))
                            {
                                if (skipToAutoResolve && eliminateOptions && i > 0 && (locationChoices.Count() == storedResultsSelection.Count() || (storedResultsSelection.All(s => DidSelectLocation(s.ToEnumerable(), 0)))) && (locationChoices.Count() <= 1 || (!locationChoices.Any(l => storedResultsSelection.Count(s => DidSelectLocation(s.ToEnumerable(), 0) && s.SelectedLocation == l) == 0))))
                                {
                                    if (storedResultsSelection.Count == locationChoices.Count())
                                    {
                                        MessageAction noLocations = SendMessage(source, "There were no remaining " + criteriaDescription + " to select.");
                                        storedMessage.Add(noLocations);
                                        IEnumerator coroutine = DoAction(noLocations);
                                        ExhaustCoroutine(coroutine);
                                        yield return StartCoroutine(coroutine);
                                        skip = true;
                                    }
                                    else
                                    {
                                        skip = false;
                                        storedMessage.Add(null);
                                    }
                                }
                            }
                            else if (storedMessage.Last() == null)
                            {
                                skip = false;
                            }
                        }

                        // OK to complete this, provided not skipped
                        if (!skip)
                        {
                            bool isFirstSelection = true;
                            // isFirstSelection is still true here, so auto-resolve is requested
                            // only on the first pass (i == 0).
                            IEnumerator enumerator = ActivateSelectLocation(source, decisionMakers, locationChoices, selectLocationReason, storedResultsSelection, null, isOptional, associatedPieces, null, skipToAutoResolve: skipToAutoResolve && (i == 0 || isFirstSelection == false), instanceIdentifierSuffix: instanceIdentifierSuffix);
                            ExhaustCoroutine(enumerator);
                            yield return StartCoroutine(enumerator);
                            SelectLocationActivation selectActivation = storedResultsSelection.ElementAt(i);
                            LocationController selected = selectActivation?.SelectedLocation;
                            // Tests the same entry i read just above; a null SelectedLocation
                            // counts as no pick.
                            if (DidSelectLocation(storedResultsSelection, i))
                            {
                                enumerator = actionWithLocation(selectActivation, selected);
                                ExhaustCoroutine(enumerator);
                                yield return StartCoroutine(enumerator);
                                // Removal happens only after the action has run, so the action
                                // still sees the location among the current choices.
                                if (eliminateOptions)
                                    locationChoices.Remove(selected);
                            }
                            else
                            {
                                if (isOptional)
                                    yield break;
                            }

                            // The pass is marked done after its action, or after a required prompt
                            // returned nothing. An optional decline leaves through the yield break
                            // above before this point, so that pass stays unmarked.
                            if (storedSkips.Count <= i)
                            {
                                storedSkips.Add(true);
                            }
                            else
                            {
                                storedSkips[i] = true;
                            }

                            continue;
                        }
                    }
                    else
                    {
                        // No choices left: the message is sent and the method stops without
                        // marking this pass in storedSkips.
                        MessageAction noLocations = SendMessage(source, "There were no remaining " + criteriaDescription + " to select.");
                        IEnumerator coroutine = DoAction(noLocations);
                        ExhaustCoroutine(coroutine);
                        yield return StartCoroutine(coroutine);
                        yield break;
                    }
                }
                else
                {
                    // skip due to message or skipToAutoResolve - if skipToAutoResolve, cached results from previous activations
                    continue;
                }
            }
        }

        /// <summary>
        /// Spirit form of the select loop, choosing among SpiritControllers that pass
        /// spiritCriteria. numberOfSpirits null means one pass per spirit that matched at the
        /// start.
        /// </summary>
        public IEnumerator SelectSpiritsAndDoAction(BaseController source, Func<SpiritController, bool> spiritCriteria, Func<BaseController, SpiritController, IEnumerator> actionWithSpirit, SelectSpiritReason selectSpiritReason, List<SelectSpiritActivation> storedResultsSelection = null, int? numberOfSpirits = 1, IEnumerable<SpiritController> decisionMakers = null, bool isOptional = false, bool eliminateOptions = true, IEnumerable<PieceController> associatedPieces = null, bool reevaluateCriteria = false, string criteriaDescription = "spirits")
        {
            List<SpiritController> spiritChoices = SpiritControllers.Where(spiritCriteria).ToList();
            int? numberOfChoices = numberOfSpirits;
            if (!numberOfChoices.HasValue)
                numberOfChoices = spiritChoices.Count();
            if (storedResultsSelection == null)
                storedResultsSelection = new List<SelectSpiritActivation>();
            for (int i = 0; i < numberOfChoices; i++)
            {
                if (spiritChoices.Any())
                {
                    // Reevaluation happens only while the current list is non-empty. Once
                    // eliminateOptions has removed every candidate, the loop reports and stops
                    // rather than rebuilding the list.
                    if (i > 0 && reevaluateCriteria)
                    {
                        spiritChoices = SpiritControllers.Where(spiritCriteria).ToList();
                    }
                    // associatedPieces is forwarded, but no per-spirit amount is passed, so the
                    // activation gets its default.
                    IEnumerator enumerator = ActivateSelectSpirit(source, decisionMakers, spiritChoices, selectSpiritReason, storedResultsSelection, isOptional, associatedPieces);
                    ExhaustCoroutine(enumerator);
                    yield return StartCoroutine(enumerator);
                    SelectSpiritActivation selectActivation = storedResultsSelection.ElementAt(i);
                    SpiritController selected = selectActivation?.SelectedSpirit;
                    if (selected != null)
                    {
                        enumerator = actionWithSpirit(selectActivation, selected);
                        ExhaustCoroutine(enumerator);
                        yield return StartCoroutine(enumerator);
                        // With eliminateOptions false the picked spirit stays available, so it can
                        // be chosen on every pass.
                        if (eliminateOptions)
                            spiritChoices.Remove(selected);
                    }
                    else
                    {
                        if (isOptional)
                            yield break;
                    }
                }
                else
                {
                    // Same wording rule as the card loop: "remaining " appears only after the
                    // first pass.
                    string prefixString = "";
                    if (i > 0)
                        prefixString = "remaining ";
                    MessageAction noSpirits = SendMessage(source, "There were no " + prefixString + criteriaDescription + " to select.");
                    IEnumerator coroutine = DoAction(noSpirits);
                    ExhaustCoroutine(coroutine);
                    yield return StartCoroutine(coroutine);
                    yield break;
                }
            }
        }
        #endregion Specialized
        #endregion Select Activations

        #region Select Result Methods
        /// <summary>
        /// Returns null rather than failing when no activation is stored at index or that
        /// activation holds no card. index counts from zero in the order activations were appended
        /// and must not be negative.
        /// </summary>
        public CardController GetSelectedCard(IEnumerable<SelectCardActivation> storedResults, int index = 0)
        {
            if (DidSelectCard(storedResults, index))
            {
                SelectCardActivation activation = storedResults.ElementAt(index);
                return activation.SelectedCard;
            }
            return null;
        }

        /// <summary>
        /// Same rule as GetSelectedCard, applied to the piece stored at index.
        /// </summary>
        public PieceController GetSelectedPiece(IEnumerable<SelectPieceActivation> storedResults, int index = 0)
        {
            if (DidSelectPiece(storedResults, index))
            {
                SelectPieceActivation activation = storedResults.ElementAt(index);
                return activation.SelectedPiece;

            }
            return null;
        }

        /// <summary>
        /// Returns null both for an index past the end and for a stored activation whose
        /// SelectedLocation is null.
        /// </summary>
        public LocationController GetSelectedLocation(IEnumerable<SelectLocationActivation> storedResults, int index = 0)
        {
            if (DidSelectLocation(storedResults, index))
            {
                return storedResults.ElementAt(index).SelectedLocation;
            }
            return null;
        }

        public LandController GetSelectedLand(IEnumerable<SelectLocationActivation> storedResults, int index = 0)
        {
            // Null both when nothing was selected and when the selected location is not a
            // LandController.
            return GetSelectedLocation(storedResults, index) as LandController;
        }

        /// <summary>
        /// Null unless the activation at index holds a selected spirit.
        /// </summary>
        public SpiritController GetSelectedSpirit(IEnumerable<SelectSpiritActivation> storedResults, int index = 0)
        {
            if (DidSelectSpirit(storedResults, index))
            {
                return storedResults.ElementAt(index).SelectedSpirit;
            }
            return null;
        }

        public bool DidSelectCard(IEnumerable<SelectCardActivation> storedResults, int index = 0)
        {
            // An index at or past the end yields false instead of reading outside the stored
            // activations.
            if (storedResults.Count() > index)
            {
                return storedResults.ElementAt(index).SelectedCard != null;
            }
            return false;
        }

        /// <summary>
        /// Same index rule as DidSelectCard, testing SelectedPiece.
        /// </summary>
        public bool DidSelectPiece(IEnumerable<SelectPieceActivation> storedResults, int index = 0)
        {
            if (storedResults.Count() > index)
            {
                return storedResults.ElementAt(index).SelectedPiece != null;
            }
            return false;
        }

        /// <summary>
        /// Same index rule, testing SelectedLocation; the loops above use this to tell a pick from
        /// a decline.
        /// </summary>
        public bool DidSelectLocation(IEnumerable<SelectLocationActivation> storedResults, int index = 0)
        {
            if (storedResults.Count() > index)
            {
                SelectLocationActivation activation = storedResults.ElementAt(index); // if isOptional, will still be null, indicating a choice to cancel
                return activation.SelectedLocation != null;
            }
            return false;
        }

        public bool DidSelectLand(IEnumerable<SelectLocationActivation> storedResults, int index = 0)
        {
            // True only when an activation exists at index and its selected location is a
            // LandController.
            return storedResults.Count() > index && storedResults.ElementAt(index).SelectedLocation != null && storedResults.ElementAt(index).SelectedLocation is LandController;
        }

        /// <summary>
        /// Same index rule, testing SelectedSpirit.
        /// </summary>
        public bool DidSelectSpirit(IEnumerable<SelectSpiritActivation> storedResults, int index = 0)
        {
            if (storedResults.Count() > index)
            {
                return storedResults.ElementAt(index).SelectedSpirit != null;
            }
            return false;
        }
        #endregion Select Result Methods
        public IslandPieceController CreateIslandPiece(IslandPieceType type)
        {
            // The model piece is added to Game before its controller is built, and the controller
            // is then registered in _pieceControllers keyed by that model piece.
            Model.IslandPiece islandPiece = PieceFactory.CreateIslandPiece(type, Game);
            Game.AddPiece(islandPiece);
            IslandPieceController newPieceController = PieceControllerFactory.CreateIslandPieceController(this, islandPiece);
            _pieceControllers.Add(islandPiece, newPieceController);
            return newPieceController;
        }

        public SelectGrowthGroupActivation CreateSelectGrowthGroupActivation(BaseController source, SpiritController spirit, Func<SelectGrowthGroupActivation, IEnumerator> response = null)
        {
            // Returns null when the spirit has no usable growth group, so callers must handle that
            // case. Otherwise the activation is built with the optional response.
            if (spirit.UsableGrowthGroupControllers.Any())
            {
                return new SelectGrowthGroupActivation(this, source, spirit, response);
            }
            return null;
        }

        /// <summary>
        /// Returns null when no land is in range and passes the criteria. With
        /// mayPlacePresenceFromOutOfPlay, every land passing the criteria, in play or not, is a
        /// destination and the destinations are kept.
        /// </summary>
        public MovePresenceActivation CreateMovePresenceActivation(BaseController source, SpiritController spirit, int? range, Func<LandController, bool> landCriteria = null, bool isGrowthIcon = false, bool ignoreLandTypeRestrictions = false, bool mayPlacePresenceFromOutOfPlay = false)
        {
            // In out-of-play mode the candidate lands come from FindLandControllers, filtered only
            // by landCriteria with true as its third argument, and range does not limit them.
            // Otherwise they are the lands within range of the spirit's presence that pass the
            // criteria, with the land-type flag applied.
            IEnumerable<LandController> targetLands = mayPlacePresenceFromOutOfPlay ? FindLandControllers(source, l => landCriteria == null || landCriteria(l), true) : GetLandsWithinRangeOfSpiritsPresence(source, spirit, range, landCriteria, false, ignoreLandTypeRestrictions: ignoreLandTypeRestrictions);
            if (targetLands.Any())
            {
                return new MovePresenceActivation(this, source, spirit, targetLands, isGrowthIcon, range, landCriteria, ignoreLandTypeRestrictions, !mayPlacePresenceFromOutOfPlay);
            }
            return null;
        }

        public MovePresenceActivation CreateMovePresenceActivation(BaseController source, SpiritController spirit, LandController targetLand, bool ignoreLandTypeRestrictions = false)
        {
            // Unless ignoreLandTypeRestrictions is set, the destination must pass
            // spirit.CanMovePresenceToLand. The activation gets no range or criteria, so its one
            // land is the only option.
            if (ignoreLandTypeRestrictions || spirit.CanMovePresenceToLand(source, targetLand))
            {
                return new MovePresenceActivation(this, source, spirit, new LandController[] { targetLand }, false, null, null, false, false);
            }
            return null;
        }

        public SelectLocationActivation CreateSelectLocationActivation(BaseController source, IEnumerable<SpiritController> decisionMakers, IEnumerable<LocationController> locationChoices, SelectLocationReason reason, Func<SelectLocationActivation, IEnumerator> response = null, bool isOptional = false, IEnumerable<PieceController> associatedPieces = null, Func<LocationController, int?> associatedAmount = null, bool skipToAutoResolve = false, string instanceIdentifierSuffix = "")
        {
            // Thin factory that passes every argument straight to SelectLocationActivation;
            // ActivateSelectLocation builds its activations here.
            return new SelectLocationActivation(this, source, decisionMakers, locationChoices, reason, response, isOptional, associatedPieces: associatedPieces, associatedAmount: associatedAmount, skipToAutoResolve: skipToAutoResolve, instanceIdentifierSuffix: instanceIdentifierSuffix);
        }

        public SelectCardActivation CreateSelectCardActivation(BaseController source, IEnumerable<SpiritController> decisionMakers, IEnumerable<CardController> cardChoices, SelectCardReason reason, int? amount = null, Func<SelectCardActivation, IEnumerator> response = null)
        {
            // The typed response is wrapped as the base Func<Activation, IEnumerator>. The wrapper
            // casts with as, so a different activation type would reach response as null, and a
            // null response stays null.
            Func<Activation, IEnumerator> responseAdded = response != null ? (Activation a) => response(a as SelectCardActivation) : (Func<Activation, IEnumerator>)null;
            // Card selections built here are never optional.
            return new SelectCardActivation(this, source, decisionMakers, cardChoices, reason: reason, isOptional: false, amount: amount, response: responseAdded);
        }

        public IEnumerable<SelectLocationActivation> CreateSelectLocationActivationPerPlayer(BaseController source, Func<SpiritController, Func<LocationController, bool>> locationBasedOnSpiritCriteria, SelectLocationReason reason, Func<SelectLocationActivation, IEnumerator> response = null)
        {
            // Builds one activation per spirit in SpiritControllers, with that spirit as the only
            // decision maker and choices from the criteria made for that spirit. A spirit with no
            // matching locations still gets an activation. The activations are returned unrun.
            List<SelectLocationActivation> storedResults = new List<SelectLocationActivation>();
            foreach (SpiritController spirit in SpiritControllers)
            {
                IEnumerable<LocationController> locationChoices = FindLocationControllers(locationBasedOnSpiritCriteria(spirit));
                storedResults.Add(new SelectLocationActivation(this, source, new SpiritController[] { spirit }, locationChoices, reason, response));
            }
            return storedResults;
        }

        public PlayPowerCardActivation CreatePlayPowerCardActivation(BaseController source, SpiritController spirit, PowerCardController powerCardController)
        {
            return new PlayPowerCardActivation(this, source, spirit, powerCardController);
        }

        public IEnumerable<UsePowerActivation> CreateUsePowerActivations(BaseController source, IEnumerable<PowerController> powers)
        {
            List<UsePowerActivation> activations = new List<UsePowerActivation>();
            foreach (PowerController powerController in powers)
            {
                // The power's game-registered controller is looked up by Identifier, and that
                // controller and its owning spirit are used for the used-this-turn check.
                PowerController controller = FindPowerController(powerController.Identifier);
                // Kept when the power has not been used this turn, or when the given power can be
                // repeated this turn; the activation is built from the given power object.
                if (!HasPowerBeenUsedThisTurn(controller, controller.OwnerSpiritController) || powerController.CanBeRepeatedThisTurn)
                {
                    UsePowerActivation usePowerActivation = CreateUsePowerActivation(source, powerController);
                    activations.Add(usePowerActivation);
                }
            }
            return activations;
        }

        public UnplayPowerCardActivation CreateUnplayPowerCardActivation(BaseController source, SpiritController spirit, PowerCardController powerCardController)
        {
            return new UnplayPowerCardActivation(this, source, spirit, powerCardController);
        }

        public UsePowerActivation CreateUsePowerActivation(BaseController source, PowerCardController powerCardController, bool payCostToRepeat = false)
        {
            return CreateUsePowerActivation(source, powerCardController.PowerController, payCostToRepeat);
        }

        public UsePowerActivation CreateUsePowerActivation(BaseController source, PowerController powerController, bool payCostToRepeat = false)
        {
            UsePowerActivation usePowerActivation = null;
            // Powers that belong to a power card get the card-based UsePowerActivation; powers
            // without one use the power-based constructor.
            PowerCardController powerCard = powerController.OwnerPowerCardController;
            if (powerCard != null)
            {
                usePowerActivation = new UsePowerActivation(this, source, powerCard, payCostToRepeat);
            }
            else
            {
                usePowerActivation = new UsePowerActivation(this, source, powerController, payCostToRepeat);
            }
            // Before returning, each controller registered under AskType.ModifiesPowerActivations
            // may adjust the new activation, so its changes are in place before any caller runs
            // it.
            foreach (BaseController controller in FindControllersInList(AskType.ModifiesPowerActivations))
            {
                controller.AskIfModifiesUsePowerActivation(usePowerActivation);
            }
            return usePowerActivation;
        }

        public ContinueActivation CreateContinueActivation(BaseController source, ContinueReason reason)
        {
            // Built with no decision makers, only a source and a reason.
            return new ContinueActivation(this, source, null, reason);
        }

        public SelectPieceActivation CreateSelectPresenceActivation(BaseController source, SpiritController spirit, SelectPieceReason reason, Func<SelectPieceActivation, IEnumerator> response = null, Func<PresenceController, bool> presenceCriteria = null, bool isOptional = false)
        {
            if (presenceCriteria == null)
            {
                // A null presenceCriteria offers all of the spirit's presence.
                presenceCriteria = (p) => true;
            }
            // Where is deferred, so the offered presence reflects spirit.PresenceControllers when
            // the choices are enumerated, not when this call is made.
            return CreateSelectPieceActivation(source, spirit, spirit.PresenceControllers.Where(presenceCriteria), reason, isOptional, response);
        }

        public SelectPieceActivation CreateSelectPieceActivation(BaseController source, SpiritController spirit, IEnumerable<PieceController> pieceChoices, SelectPieceReason reason, bool isOptional, Func<SelectPieceActivation, IEnumerator> response = null)
        {
            // The given spirit is the only decision maker.
            return new SelectPieceActivation(this, source, new SpiritController[] { spirit }, pieceChoices, reason, isOptional, response);
        }

        /// <summary>
        /// Creates an activation for the given spirit to choose elements
        /// </summary>
        public ChooseElementsActivation CreateChooseElementsActivation(BaseController source, SpiritController spirit, int? numberOfElementsToChoose, bool isOptional = false, bool allowRepeatElements = false, IEnumerable<ElementType> allowedElements = null, bool persistent = false)
        {
            // The spirit is passed both as the only decision maker and as its own argument; the
            // count, repeat, allowed-element and persistence options are forwarded unchanged.
            return new ChooseElementsActivation(this, source, spirit.ToEnumerable(), spirit, numberOfElementsToChoose, isOptional, allowRepeatElements, allowedElements, persistent);
        }
    }
}
