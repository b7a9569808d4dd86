/*
 * Declares the delegate signatures used for the controller's coroutine and activation hooks, and
 * adds coroutine helpers for pushing pieces out of a land, resolving earned fear, cascading blight
 * and repeated location selection, plus the end-of-game score. Each helper builds a nested
 * IEnumerator, passes it to ExhaustCoroutine and then yields StartCoroutine on that same
 * enumerator, so every step finishes before the next is built. Some later steps read results that
 * earlier steps wrote into shared lists, such as the chosen land or location, before deciding what
 * to offer next.
 */
namespace Handelabra.SpiritIsland.Engine.Controller
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Handelabra.SpiritIsland.Engine;
    using Handelabra.SpiritIsland.Engine.Model;

    public partial class GameController
    {

        #region GameController Event Types
        /// <summary>
        /// Signatures for the controller's hooks: coroutine runners and exhausters, save
        /// suggestions, per-action callbacks and filters, and activation lifecycle events,
        /// including an exclusive activation that is itself a coroutine taking a group.
        /// </summary>
        public delegate object GameControllerCoroutineRunner(IEnumerator coroutine);

        public delegate void GameControllerCoroutineExhauster(IEnumerator coroutine);

        public delegate void GameControllerSuggestSaveEvent();

        public delegate void GameControllerClearSaveEvent();

        public delegate IEnumerator GameControllerActionEvent(GameAction action);

        public delegate bool GameControllerShouldNotifyActionEvent(GameAction action);

        public delegate void GameControllerActivationEvent(IEnumerable<Activation> activations);

        public delegate void GameControllerActivationsEnabledChangedEvent(IEnumerable<Activation> activations);

        public delegate void GameControllerDeactivationEvent(IEnumerable<Activation> activations);

        public delegate IEnumerator GameControllerExclusiveActivationEvent(IEnumerable<Activation> activations, ActivationGroup group);
        #endregion GameController Event Types

        #region Methods

        /// <summary>
        /// Pushes every piece of pieceType out of targetLand into the lands adjacent to it. With
        /// fewer pieces than adjacent lands, each piece is pushed alone and no two go to the same
        /// land. Otherwise pieces are first assigned to lands in list order and moved together in
        /// one action. Any leftovers are then pushed either to distinct lands or in a single open
        /// push.
        /// </summary>
        public IEnumerator ActivatePushPiecesToDifferentLands(BaseController source, LandController targetLand, IslandPieceType pieceType, bool distributeEvenly)
        {
            List<LandController> adjacentLands = targetLand.GetAdjacentLands(source).ToList();
            // ActivatePush filters pieces with this predicate, while the local list below filters
            // the typed island pieces directly. Both match the same piece type.
            Func<PieceController, bool> pieceCriteria = (PieceController p) => p.IsIslandPiece && ((IslandPieceController)p).IslandPieceType == pieceType;
            List<IslandPieceController> pieces = targetLand.IslandPieceControllersInPlay.Where(p => p.IslandPieceType == pieceType).ToList();
            Dictionary<PieceController, LocationController> pushSpots = new Dictionary<PieceController, LocationController>();
            int numPieces = pieces.Count();
            int numSpots = adjacentLands.Count();
            IEnumerator pushCoroutine = null;
            SpiritController spirit = null;
            // A spirit is passed to ActivatePush only when the source carries a source spirit.
            // Otherwise null is passed.
            if(source is BaseControllerSourced sourced && sourced.SourceSpiritController != null)
            {
                spirit = sourced.SourceSpiritController;
            }
            // Example: 2 pieces and 3 adjacent lands gives two single-piece pushes. Each push may
            // only choose among lands not yet used by an earlier push.
            if (numPieces < numSpots)
            {
                for (int i = 0; i < numPieces; i++)
                {
                    List<PushPiecesActivation> storedResults = new List<PushPiecesActivation>();
                    pushCoroutine = ActivatePush(source, spirit, targetLand, pieceCriteria, 1, 1, storedResults, l =>
                    {
                        return adjacentLands.Contains(l);
                    });
                    ExhaustCoroutine(pushCoroutine);
                    yield return StartCoroutine(pushCoroutine);
                    // Removing the land just pushed into keeps the next push from using it. If the
                    // push stored no result or an empty LandsPushedInto, the land list stays
                    // unchanged.
                    if(storedResults.Any() && storedResults.First().LandsPushedInto != null)
                    {
                        if(storedResults.First().LandsPushedInto.Any())
							adjacentLands.Remove(storedResults.First().LandsPushedInto.First());
                    }
                }
            }
            else
            {
                // Example: 7 pieces and 3 lands with distributeEvenly gives 7 / 3 = 2 per land, so
                // 6 are assigned and 1 is left over. Without distributeEvenly each land gets 1, so
                // 3 are assigned and 4 are left over.
                int countToPush = 1;
                if (distributeEvenly)
                {
                    countToPush = pieces.Count() / adjacentLands.Count();
                }
                foreach (LandController lc in adjacentLands)
                {
                    // Take(...).ToList() copies the next pieces, so removing them from pieces
                    // inside the loop is allowed. Each land then takes the pieces that follow
                    // those already assigned.
                    foreach (IslandPieceController piece in pieces.Take(countToPush).ToList())
                    {
                        pushSpots.Add(piece, lc);
                        pieces.Remove(piece);
                    }
                }
                // All assignments in pushSpots move in one MovePiecesAction rather than as
                // separate pushes.
                MovePiecesAction pushAction = MovePieces(source, pushSpots, false, false);
                pushCoroutine = DoAction(pushAction, true, true, false);
                ExhaustCoroutine(pushCoroutine);
                yield return StartCoroutine(pushCoroutine);
                // Leftovers are the pieces not assigned above, because the per-land count did not
                // divide the pieces exactly.
                if (pieces != null && pieces.Any())
                {
                    if (distributeEvenly)
                    {
                        // With even distribution there are fewer leftovers than lands, since they
                        // are the remainder of the division. adjacentLands still lists every land
                        // here, because the bulk move removed none. Each leftover is pushed alone
                        // to a land not used by an earlier leftover. In the 7-on-3 example, the
                        // single leftover may go to any adjacent land.
                        numPieces = pieces.Count();
                        for (int i = 0; i < numPieces; i++)
                        {
                            List<PushPiecesActivation> storedResults = new List<PushPiecesActivation>();
                            IEnumerator zCoroutine = ActivatePush(source, spirit, targetLand, pieceCriteria, 1, 1, storedResults, l => adjacentLands.Contains(l));
                            ExhaustCoroutine(zCoroutine);
                            yield return StartCoroutine(zCoroutine);
                            if (storedResults.Any() && storedResults.First().LandsPushedInto != null)
                            {
                                if (storedResults.First().LandsPushedInto.Any())
                                    adjacentLands.Remove(storedResults.First().LandsPushedInto.First());
                            }
                        }

                    } else
                    {
                        // All leftovers are pushed in one activation with a minimum and maximum of
                        // their count and no restriction on destination lands.
                        pushCoroutine = ActivatePush(source, spirit, targetLand, pieceCriteria, pieces.Count(), pieces.Count(), null, null);
                        ExhaustCoroutine(pushCoroutine);
                        yield return StartCoroutine(pushCoroutine);
                    }
                }
            }
        }

        /// <summary>
        /// Moves the first piece of remainingPieces to destination, then removes it from that list.
        /// Repeated calls therefore move the caller's pieces one by one in list order. The list
        /// must not be empty, because First throws on an empty sequence.
        /// </summary>
        private IEnumerator EvenlyPushPiece(BaseController source, LocationController destination, List<IslandPieceController> remainingPieces)
        {
            IslandPieceController piece = remainingPieces.First();
            MovePieceAction pushAction = MovePiece(source, piece, destination);
            IEnumerator pushCoroutine = DoAction(pushAction, true, true, false);
            ExhaustCoroutine(pushCoroutine);
            yield return StartCoroutine(pushCoroutine);
            remainingPieces.Remove(piece);
        }

        /// <summary>
        /// The FearEarned stack is flipped only if no stack flip has been journaled in the current
        /// state. Resolution then repeats on the top card until the stack is empty or the game is
        /// over, so each resolution must take its card out of FearEarned for the loop to advance.
        /// </summary>
        public IEnumerator ResolveAllFearCards(BaseController source)
        {
            if (!Journal.FindJournalEntriesThisState<FlipCardStackJournalEntry>(je => true).Any())
            {
                GameAction flipFearAction = FlipStack(source, FearEarned);
                IEnumerator flipCoroutine = DoAction(flipFearAction, true, true, false);
                ExhaustCoroutine(flipCoroutine);
                yield return StartCoroutine(flipCoroutine);
            }
            while (!IsGameOver && FearEarned.CardControllers.Any())
            {
                FearCardController fearCard = FearEarned.TopCard as FearCardController;
                ResolveFearCardAction resolveFearAction = ResolveFearCard(source, fearCard);
                IEnumerator resolveCoroutine = DoAction(resolveFearAction, true, true, false);
                ExhaustCoroutine(resolveCoroutine);
                yield return StartCoroutine(resolveCoroutine);
            }
        }

        /// <summary>
        /// Difficulty is the scenario's difficulty plus the adversary's, with either skipped when
        /// absent, plus 3 if any island board is thematic. Example: an adversary at 4, no scenario
        /// and a thematic board give 7.
        /// </summary>
        public int GetDifficultyRating()
        {
            int difficultyRating = 0;
            if (this.ScenarioController != null)
            {
                difficultyRating += this.ScenarioController.Difficulty;
            }
            if (this.AdversaryController != null)
            {
                difficultyRating += this.AdversaryController.Difficulty;
            }
            if (this.IslandController.IslandBoardControllers.Any(ib => ib.IsThematic))
            {
                difficultyRating += 3;
            }
            return difficultyRating;
        }

        /// <summary>
        /// Fills breakdown with signed point entries whose values add up to the returned score.
        /// Before the game is over the score is -1 and the breakdown is empty. Worked win:
        /// difficulty 4 and 3 explore cards give 4*5 + 10 + 6 = 36. With 2 spirits, 5 Dahan add 5/2
        /// = 2 and 3 Blight subtract 3/2 = 1, for a total of 37. Divisions truncate toward zero.
        /// </summary>
        public int GetGameScore(out IEnumerable<KeyValuePair<int, string>> breakdown)
        {
            List<KeyValuePair<int, string>> results = new List<KeyValuePair<int, string>>();
            int score;
            if (this.IsGameOver)
            {
                int difficultyRating = this.GetDifficultyRating();
                score = difficultyRating;
                // victory bonuses
                if (this.EndingResult == SpiritIsland.Engine.EndingResult.WinInvadersDestroyed
                    || this.EndingResult == SpiritIsland.Engine.EndingResult.WinSacrificeVictory
                    || this.EndingResult == SpiritIsland.Engine.EndingResult.WinScenario
                    || this.EndingResult == SpiritIsland.Engine.EndingResult.WinTerrorVictory)
                {
                    score *= 5; // multiply difficulty rating by 5
                    score += 10; // 10 points for winning
                    results.Add(new KeyValuePair<int, string>(10, "Victory"));
                    results.Add(new KeyValuePair<int, string>(5 * difficultyRating, String.Format("+5x Difficulty ({0})", difficultyRating)));

                    int cardsLeftInExplore = ExploreSlot.NumberOfCards; // +2 for each invader card left in the deck
                    int victoryBonus = 2 * cardsLeftInExplore;
                    score += victoryBonus;
                    results.Add(new KeyValuePair<int, string>(victoryBonus, String.Format("+2 per Invader Card in deck ({0})", cardsLeftInExplore)));
                }
                else // loss
                {
                    // A loss scores the difficulty times 3 with no victory points. Example:
                    // difficulty 4 gives 12 before invader cards, Dahan and Blight are counted.
                    score *= 3; // multiply difficulty rating by 3
                    results.Add(new KeyValuePair<int, string>(0, "Defeat"));
                    results.Add(new KeyValuePair<int, string>(3 * difficultyRating, String.Format("+3x Difficulty ({0})", difficultyRating)));
                    /// add more points for Invader Cards not in the explore deck
                    int invadersDestroyed = FindInvaderCardControllers(ic => ic.OwnerLocationController != this.ExploreSlot).Count();
                    score += invadersDestroyed;
                    results.Add(new KeyValuePair<int, string>(invadersDestroyed, String.Format("+1 per Invader Card not in deck ({0})", invadersDestroyed)));
                }

                // add a point for each Dahan -- the more Dahan, the easier to defend
                int numDahanOnBoard = FindIslandPieceControllers(ip => ip.IsDahan && ip.IsOnIsland).Count();
                int dahanBonus = numDahanOnBoard / this.NumberOfSpirits; // divide by number of spirits so large supercharged games aren't too easy
                score += dahanBonus;
                results.Add(new KeyValuePair<int, string>(dahanBonus, String.Format("+1 per {0} living Dahan ({1})", this.NumberOfSpirits, numDahanOnBoard)));

                // Blight is counted among all pieces in play, while Dahan above is counted among
                // island pieces.
                int blightOnBoard = FindPieceControllersInPlay(p => p.IsBlight && p.IsOnIsland).Count();
                int blightMalus = blightOnBoard / this.NumberOfSpirits; // divide by number of spirits so large supercharged games aren't too easy
                score -= blightMalus;
                results.Add(new KeyValuePair<int, string>(-blightMalus, String.Format("-1 per {0} Blight on the Island ({1})", this.NumberOfSpirits, blightOnBoard)));
            }
            else
            {
                score = -1; // game is not over, no score
            }
            breakdown = results;
            return score;
        }

        /// <summary>
        /// Same score, with the breakdown discarded.
        /// </summary>
        public int GetGameScore()
        {
            IEnumerable<KeyValuePair<int, string>> empty;
            return this.GetGameScore(out empty);
        }

        /// <summary>
        /// Clears the rule-action flags on each piece in the HasRuleActionFlag ask list and takes
        /// that piece off the list. ToList loops over a copy, because RemoveFromAskList edits the
        /// list being searched.
        /// </summary>
        private void ResetAllRuleActionFlags()
        {
            foreach (var pc in this.FindControllersInList(AskType.HasRuleActionFlag, bc => bc is PieceController).Cast<PieceController>().ToList())
            {
                pc.ResetRuleActionFlags();
                this.RemoveFromAskList(AskType.HasRuleActionFlag, pc);
            }
        }
        #endregion Methods

        /// <summary>
        /// Offers the lands adjacent to landToCascadeFrom as one exclusive location choice. The
        /// chosen land receives a blight through AddBlight, and its coroutine is what the
        /// activation returns.
        /// </summary>
        public IEnumerator CascadeBlight(BaseController source, LandController landToCascadeFrom)
        {
            SelectLocationActivation sla = this.CreateSelectLocationActivation(source, null, landToCascadeFrom.GetAdjacentLands(source), SelectLocationReason.CascadingBlight, (SelectLocationActivation a) =>
            {
                return this.AddBlight(source, a.SelectedLocation as LandController, true);
            }, false, null, null, false, "");
            IEnumerator coroutine = this.ActivateExclusive(source, new Activation[] { sla }, null, false);
            this.ExhaustCoroutine(coroutine);
            yield return this.StartCoroutine(coroutine);
            yield break;
        }

        public IEnumerator DoNothing()
        {
            yield return null; // I know it looks stupid but it's useful when you're just returning from a conditional in a coroutine
        }

        /// <summary>
        /// Runs up to numberOfLocations location selections over the locations matching
        /// locationCriteria. actionWithLocation runs on each selected location, and selections are
        /// appended to storedResultsSelection. A missing count means one pass per matching
        /// location. Skip handling depends on isOptional and skipToAutoResolve. A message is sent
        /// when no location matches, at most once per storedMessage list when one is given.
        /// </summary>
        public IEnumerator AutoResolveSelectLocationDecision(BaseController source, SpiritController spirit, bool skipping, string criteriaDescription, Func<LocationController, bool> locationCriteria, bool skipToAutoResolve, bool isOptional, int? numberOfLocations, List<SelectLocationActivation> storedResultsSelection, bool reevaluateCriteria, bool saveBetweenActivations, List<LocationController> locationsToRemove, IEnumerable<SpiritController> decisionMakers, SelectLocationReason selectLocationReason, IEnumerable<PieceController> associatedPieces, string instanceIdentifierSuffix, Func<BaseController, LocationController, IEnumerator> actionWithLocation, bool eliminateOptions, List<bool> storedSkips, List<MessageAction> storedMessage)
        {
            // This exact text is what storedMessage is checked against, so the same message is not
            // sent again to the same list.
            string noLandsMessage = "There were no " + criteriaDescription + " to select.";
            List<LocationController> lcs = FindLocationControllers(locationCriteria).ToList();
            // Auto-resolve mode lets a pass come back without a selection, turning later passes
            // into automatic picks.
            if (skipToAutoResolve)
            {
                isOptional = true;
            }
            if (lcs.Any())
            {
                if (!numberOfLocations.HasValue)
                {
                    numberOfLocations = lcs.Count();
                }
                // A local list is created when none is passed, because each pass reads its own
                // result from the end of this list.
                if (storedResultsSelection == null)
                {
                    storedResultsSelection = new List<SelectLocationActivation>();
                }
                bool quitEarly = false;
                for (int i = 0; i < numberOfLocations; i++)
                {
                    // The first pass uses the list found above. Later passes search again only
                    // when asked, otherwise they keep the list as narrowed by eliminateOptions.
                    if (i > 0 && reevaluateCriteria)
                    {
                        lcs = FindLocationControllers(locationCriteria).ToList();
                    }
                    if (lcs.Any())
                    {
                        if (!quitEarly)
                        {
                            // A save is suggested before every selection except the first.
                            if (saveBetweenActivations && i > 0)
                            {
                                SuggestSaveNow();
                            }
                            // Appending the pass index to the suffix gives each selection in this
                            // loop its own instance identifier.
                            IEnumerator selectCoroutine = ActivateSelectLocation(source, decisionMakers, lcs, selectLocationReason, storedResultsSelection, null, isOptional, associatedPieces, null, skipToAutoResolve, instanceIdentifierSuffix + i);
                            ExhaustCoroutine(selectCoroutine);
                            yield return StartCoroutine(selectCoroutine);
                        } else
                        {
                            // Once quitEarly is set, the remaining passes resolve automatically
                            // without asking a decision maker.
                            SelectLocationActivation sla = this.CreateSelectLocationActivation(source, decisionMakers, lcs, selectLocationReason, null, isOptional, associatedPieces, null, false, instanceIdentifierSuffix + i);
                            sla.AutoResolve();
                            storedResultsSelection.Add(sla);
                        }
                        // Reads the entry added by this pass, so each pass that selects must add
                        // exactly one entry to storedResultsSelection. Both branches above do
                        // this.
                        SelectLocationActivation result = storedResultsSelection.LastOrDefault();
                        LocationController sl = result?.SelectedLocation;
                        if (sl != null)
                        {
                            IEnumerator locationCoroutine = actionWithLocation(result, sl);
                            ExhaustCoroutine(locationCoroutine);
                            yield return StartCoroutine(locationCoroutine);
                            // Removing the chosen location stops later passes from offering it
                            // again. This holds only while reevaluateCriteria does not rebuild the
                            // list.
                            if (eliminateOptions)
                            {
                                lcs.Remove(sl);
                            }
                            // Example: with 3 locations and eliminateOptions, after the second
                            // pick one remains, so with skipToAutoResolve the final pass is
                            // resolved automatically.
                            if(lcs.Count() == 1 && skipToAutoResolve)
                            {
                                quitEarly = true;
                            }
                        } else
                        {
                            // A pass without a selection that is not optional just moves on to the
                            // next pass.
                            if (isOptional)
                            {
                                if (skipToAutoResolve)
                                {
                                    quitEarly = true;
                                    // In auto-resolve mode the skipped pass does not use up a
                                    // selection. Raising the count adds one more pass, which is
                                    // resolved automatically.
                                    numberOfLocations++;
                                }
                                else
                                {
                                    // In normal optional mode a skip is recorded for the caller
                                    // and ends all further selection.
                                    storedSkips?.Add(true);
                                    break;
                                }
                            }
                        }
                        sl = null;
                    }
                    else
                    {
                        // Reached when a later pass finds nothing, for example after
                        // eliminateOptions empties the list. Without a storedMessage list the
                        // message is sent on every such pass.
                        if (storedMessage == null || !storedMessage.Any(m => m.Message == noLandsMessage))
                        {
                            MessageAction message = SendMessage(source, noLandsMessage, MessagePriority.Standard);
                            IEnumerator doMessage = DoAction(message, true, true, false);
                            ExhaustCoroutine(doMessage);
                            yield return StartCoroutine(doMessage);
                            storedMessage?.Add(message);
                        }
                    }
                }
            } else
            {
                // No location matched at the start, so no selection runs and only the no-locations
                // message is sent.
                if (storedMessage == null || !storedMessage.Any(m => m.Message == noLandsMessage))
                {
                    MessageAction message = SendMessage(source, noLandsMessage, MessagePriority.Standard);
                    IEnumerator doMessage = DoAction(message, true, true, false);
                    ExhaustCoroutine(doMessage);
                    yield return StartCoroutine(doMessage);
                    storedMessage?.Add(message);
                }
            }
        }
    }
}
