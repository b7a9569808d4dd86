namespace Handelabra.SpiritIsland.Engine.Controller
{
    using Model;
    using System;
    using System.Collections;
    using System.Linq;
    using System.Collections.Generic;
    using Engine;

    public class GrowStateController : StateController
    {
        private const string SpiritSelectedGrowthGroupKey = "SpiritSelectedGrowthGroup";
        private const string SpiritPerformedGrowthOptionKey = "SpiritPerformedGrowthOption";

        public bool HasShownCannotGainPowerCardsMessage;

        public override bool ShouldCallLeaveState
        {
            get
            {
                // LeaveState is only needed before setup completes, when start-of-game growth may
                // have to complete setup.
                return !GameController.HasSetupCompleted;
            }
        }

        public GrowStateController(GameController gameController, State state)
            : base(gameController, state)
        {
        }

        public override StateController GetNextStateController()
        {
            // Before setup completes, growth returns to the spirit phase instead of moving on to
            // gaining energy.
            if (!GameController.HasSetupCompleted)
            {
                // When setting up the game send the spirits back to spirit phase as normal
                return FindStateController(StateType.SpiritPhase);
            }
            else
            {
                return FindStateController(StateType.GainEnergy);
            }
        }

        public override IEnumerator RunState(bool fromSavedGame)
        {
            // Spirits grow one at a time. Each spirit's routine fully completes before the next
            // spirit starts.
            foreach (var spirit in SpiritControllers)
            {
                var routine = GrowForSpirit(spirit);
                GameController.ExhaustCoroutine(routine);
                yield return GameController.StartCoroutine(routine);
            }
        }

        public IEnumerator GrowForSpirit(SpiritController spirit)
        {
            // The group to resume is the last distinct group number this spirit journaled in this
            // state. Group-level entries (recorded with a null option index) count too, so a
            // reload right after a group was chosen still resumes that group instead of offering a
            // new selection.
            var growthGroupIndex = Journal.FindJournalEntriesThisState<UseGrowthOptionJournalEntry>((je) => je.SpirithWithGrowth == spirit.Spirit && je.GrowthGroupNumber.HasValue)
                                                     .Select((je) => je.GrowthGroupNumber)
                                                     .Distinct()
                                                     .LastOrDefault();
            // A new selection is offered when nothing is journaled yet, or when the resumed group
            // already finished this turn, for example when a spirit uses more than one group.
            if (!growthGroupIndex.HasValue || spirit.GetGrowthGroupControllerByIndex(growthGroupIndex.Value).WasGrowthGroupCompletedThisTurn)
            {
                var activation = GameController.CreateSelectGrowthGroupActivation(this,
                    spirit,
                    (gg) => GrowthGroupSelectedResponse(gg.SpiritController, gg.SelectedGrowthGroup, (Activation a) => CheckForGrowCompleted()));

                if (activation != null)
                {
                    GameController.Activate(this, activation.ToEnumerable());
                }
                else
                {
                    // No selectable group means this spirit cannot grow further, so it is moved
                    // straight on to gaining energy, but only while it is still in Grow status.
                    if (spirit.SpiritPhaseStatus == SpiritPhaseStatus.Grow)
                    {
                        // Advance this spirit to the GainEnergy ASAP
                        var spiritPhaseStateController = GameController.ChangeSpiritPhaseStatus(this, spirit, SpiritPhaseStatus.GainEnergy);
                        var routine = GameController.DoAction(spiritPhaseStateController);
                        GameController.ExhaustCoroutine(routine);
                        yield return GameController.StartCoroutine(routine);

                        routine = (GameController.FindStateController(StateType.GainEnergy) as GainEnergyStateController).RunStateForSpirit(spirit);
                        GameController.ExhaustCoroutine(routine);
                        yield return GameController.StartCoroutine(routine);
                    }
                }
            }
            else
            {
                var selectedGrowthGroup = spirit.GetGrowthGroupControllerByIndex(growthGroupIndex.Value);
                var routine = GrowthGroupSelectedResponse(spirit, selectedGrowthGroup, (Activation a) => CheckForGrowCompleted());
                GameController.ExhaustCoroutine(routine);
                yield return GameController.StartCoroutine(routine);
            }
        }

        public override string ToFriendlyString()
        {
            return "Spirits select a Grow option, and then resolve all its effects.";
        }

        private IEnumerator GrowthGroupSelectedResponse(SpiritController spirit, GrowthGroupController group, System.Func<Activation, IEnumerator> response)
        {
            List<Activation> allActivations = new List<Activation>();

            // The group is journaled with a null option index before any option runs, and a save
            // is suggested. A reload taken from this point resumes this group through
            // GrowForSpirit. This entry is also what HasSpiritFinishedGrowing counts, so a group
            // counts from the moment it is chosen, not once its options are done.
            Journal.RecordUseGrowthOptionJournalEntry(spirit.Spirit, group.GroupNumber, null, group == spirit.AlwaysGrowthGroupController);
            GameController.SuggestSaveNow();

            IEnumerator routine = null;

            // Go through each individual growth option.
            // Then - if it doesn't require a follow-up activation, e.g. a targeting decision - action that growth option.
            //      - if it does require a follow-up, add it to the allActivations activation list. When the List of activations is done,
            //        add it to the spirit as an Activation.
            foreach (GrowthOptionController growth in group.GrowthOptionControllers)
            {
                // IndexOf returns the first match, so the journal key for an option is its first
                // position in the group.
                int? growthIndex = group.GrowthOptionControllers.IndexOf(growth);

                // Check if any already-run UseGrowthOptionJournalEntries say this growth option has already been performed this turn (e.g. we are reloading a game in the middle of Grow)
                bool growthOptionPerformed = Journal.FindJournalEntriesThisState<UseGrowthOptionJournalEntry>((je) => je.SpirithWithGrowth == spirit.Spirit && (je.GrowthGroupNumber == group.GroupNumber && (je.GrowthOptionIndex == growthIndex))).Any();

                if (!growthOptionPerformed)
                {
                    // UsedThisTurn may carry over from an earlier turn. It is cleared only for
                    // options that have no journal entry this state.
                    growth.GrowthOption.SetUsedThisTurn(false);

                    switch (growth.GrowthType)
                    {
                        case GrowthType.GainEnergy:
                            routine = GameController.DoAction(GameController.GainEnergy(group,
                                spirit,
                                growth.Number.Value,
                                true));
                            GameController.ExhaustCoroutine(routine);
                            yield return GameController.StartCoroutine(routine);

                            growthOptionPerformed = true;
                            break;
                        case GrowthType.CardPlayThisTurn:
                            routine = GameController.DoAction(GameController.AdjustCardPlays(group, spirit, growth.Number.Value));
                            GameController.ExhaustCoroutine(routine);
                            yield return GameController.StartCoroutine(routine);

                            growthOptionPerformed = true;
                            break;
                        case GrowthType.ReclaimCards:
                            if (spirit.Discard.CardControllers.Any())
                            {
                                // A non-null Number means the player picks which discarded cards
                                // to take back, one card per selection. A null Number takes the
                                // whole discard into hand.
                                if (growth.Number != null) // If the growth option says 1-2 cards, present a menu.
                                {
                                    routine = GameController.SelectCardsAndDoAction(group,
                                        spirit.Discard.CardControllers.ToList(),
                                        (BaseController bc, CardController cc) => GameController.DoAction(GameController.MoveCards(bc, cc.ToEnumerable(), spirit.Hand)),
                                        SelectCardReason.ReclaimCard,
                                        numberOfCards: 1,
                                        criteriaDescription: "cards");
                                    routine = GameController.AddOrExecuteStartOfGameCoroutine(routine);
                                }
                                else // Otherwise move them all
                                {
                                    var action = GameController.MoveCards(group, spirit.Discard.CardControllers, spirit.Hand);
                                    routine = GameController.DoAction(action);
                                }
                                GameController.ExhaustCoroutine(routine);
                                yield return GameController.StartCoroutine(routine);
                            }

                            // An empty discard still counts as performed, so the option is
                            // journaled and never becomes an activation.
                            growthOptionPerformed = true;
                            break;
                        case GrowthType.GainPowerCard:
                            // With Power Progression in use and cards left in it, the top card is
                            // gained directly with no choice. In every other case the option falls
                            // through to CreateActivationsForGrowthOption unless a pending reveal
                            // is resolved below.
                            if (spirit.IsCurrentlyUsingPowerProgression
                                && spirit.PowerProgressionDeck.NumberOfCards > 0)
                            {
                                routine = GameController.GainPowerCard(group,
                                    spirit,
                                    spirit.PowerProgressionDeck.TopCard as PowerCardController,
                                    null,
                                    powerDeckLocation: spirit.PowerProgressionDeck);
                                GameController.ExhaustCoroutine(routine);
                                yield return GameController.StartCoroutine(routine);

                                growthOptionPerformed = true;
                            }
                            else
                            {
                                // Reveals made for gaining a card are compared with cards gained
                                // this state. For example, 2 reveals and 1 gain leave one reveal
                                // still waiting for its pick, which is resolved here with a forced
                                // choice.
                                var revealsForThisSpirit = Journal.FindJournalEntriesThisState<RevealCardsJournalEntry>(rcje => rcje.SpiritRevealingCards == spirit.Spirit && rcje.FromGainCard);
                                var powerCardJournalEntries = Journal.FindJournalEntriesThisState<GainPowerCardJournalEntry>((gpje) => gpje.SpiritGainingCard == spirit.Spirit);

                                // If spirit has revealed cards this turn that they haven't gained yet
                                if (revealsForThisSpirit.Count() > powerCardJournalEntries.Count() && spirit.RevealLocation.NumberOfCards > 0)
                                {
                                    // Get the last journal entry where the spirit revealed cards
                                    var journalEntryOfLastReveal = revealsForThisSpirit.Last();

                                    // Get the LocationController the spirit revealed cards to
                                    FindLocationController(journalEntryOfLastReveal.LocationRevealedFrom);

                                    // Select a card from the RevealLocation to gain.
                                    routine = GameController.SelectPowerCardToGain(group,
                                        spirit,
                                        spirit.RevealLocation.PowerCardControllers,
                                        spirit.RevealLocation);
                                    GameController.ExhaustCoroutine(routine);
                                    yield return GameController.StartCoroutine(routine);

                                    growthOptionPerformed = true;
                                }

                                // Shown at most once per controller instance, and only when all
                                // four Major and Minor decks and discards are empty together. The
                                // flag is never reset in this class.
                                if (!HasShownCannotGainPowerCardsMessage &&
                                    GameController.MajorPowerDeck.NumberOfCards + GameController.MajorPowerDiscard.NumberOfCards +
                                    GameController.MinorPowerDeck.NumberOfCards + GameController.MinorPowerDiscard.NumberOfCards == 0)
                                {
                                    var msgAction = GameController.SendMessage(this, "There are no Power Cards left to gain.", MessagePriority.Standard);
                                    routine = GameController.DoAction(msgAction);
                                    GameController.ExhaustCoroutine(routine);
                                    yield return GameController.StartCoroutine(routine);
                                    HasShownCannotGainPowerCardsMessage = true;
                                }
                            }
                            break;
                    }

                    // A directly resolved option is journaled with its index, so a reload skips
                    // it. It is also marked used so that no activation is built for it.
                    if (growthOptionPerformed)
                    {
                        Journal.RecordUseGrowthOptionJournalEntry(spirit.Spirit, group.GroupNumber, growthIndex, group == spirit.AlwaysGrowthGroupController);
                        growth.GrowthOption.SetUsedThisTurn(true);
                    }

                    // Growth options that were already resolved need no further activations
                    if (growth.GrowthOption.UsedThisTurn.HasValue && growth.GrowthOption.UsedThisTurn.Value)
                    {
                        continue;
                    }

                    // Simple Standard Growths like "Gain {1}" or "Discard to Reclaim {Energy}{Energy}"
                    CreateActivationsForGrowthOption(spirit, growth, group.GroupNumber, growthIndex, isAlwaysGrowth: group == spirit.AlwaysGrowthGroupController, storedResults: allActivations, postActivationResponse: response);
                }
            }

            // If there's a function to be called after we process all the growth options, we need to activate it from one of the activation sub-lists
            if (response != null)
            {
                //We don't need to, but a bit nicer to have the post activation response run after the last Activation is finished
                if (allActivations.Any())
                {
                    foreach (var activation in allActivations)
                    {
                        activation.AddResponse(response);
                    }
                }
                // If no activations exist, run the function immediately
                else
                {
                    // With nothing left to decide, the completion check runs here, before the
                    // empty Activate below.
                    routine = response(null);
                    GameController.ExhaustCoroutine(routine);
                    yield return GameController.StartCoroutine(routine);
                }
            }

            // Responses are attached before activation, so none of them can complete without the
            // completion check in place.
            GameController.Activate(group, allActivations);

            // As of Nature's Incarnation Growth Options, we need rules to support authoring activations that (upon completion)
            // disable the other available activations on the spirit in order to have a more seamless sequence of the player having
            // only the options that are available to them. The "Select a Card to Gain" activation in Greater Growth option 2 is 
            // an especially egregious example of this, since it may inherit up to five possible actions after said activation is
            // completed.
            // 
            // For In The Soul of the Land, this utilizes a helper function on Spirits to pull the undisabled Select Card for Power
            // activation to parse out pass prompts and et al by using existing scripts; if a new Growth ever spawns an activation
            // that utilizes this rule more extensively or does so in some other way, we should create an interface to add one on
            // to the Activation type.

            // When we have up to 4 Growth Options available, this could be made into a Where on each type of activation we might expect
            // instead of All with an is/as combination check.
            var selectCard = allActivations.Where(a => a.DecisionMakers.All(s => s == spirit) && a as SelectCardActivation != null && (a as SelectCardActivation).SelectCardReason == SelectCardReason.GainPower).FirstOrDefault();
            if (selectCard != null && selectCard.IsActivated)
            {
                GameController.DisableActivations(selectCard, a => a != selectCard && a.DecisionMakers.All(s => s == spirit));
            }
        }

        /// <summary>
        /// Builds the player-driven activations for one growth option and appends them to
        /// storedResults, which is also returned. The returned value is null when a revealed card
        /// should be offered but its journal entry or location is missing. In that case nothing
        /// from this call is appended.
        /// </summary>
        private List<Activation> CreateActivationsForGrowthOption(SpiritController spirit, GrowthOptionController growth, int? growthGroupNumber, int? growthOptionIndex, bool isAlwaysGrowth = false, List<Activation> storedResults = null, System.Func<Activation, IEnumerator> postActivationResponse = null)
        {
            if (storedResults == null)
            {
                storedResults = new List<Activation>();
            }

            List<Activation> activations = new List<Activation>();

            // Ungrouped activations, or the last one of a finished group, journal the option as
            // used. An unfinished group instead marks its land for this state so a rebuilt
            // activation list leaves that ocean out. For example, state 3 and land identifier "X"
            // give the key "GrowStateActivationUsedKey3X".
            Func<Activation, IEnumerator> CreateActivationResponse = (act) =>
            {
                // If the activation is null, not grouped, or its group is finished, record the growth option as used
                if (act == null || !act.IsGrouped || act.ActivationGroup.IsFinished)
                {
                    // This line should only be run once an activation is completed - which means this coroutine shouldn't be precompiled
                    Journal.RecordUseGrowthOptionJournalEntry(spirit.Spirit, growthGroupNumber, growthOptionIndex, isAlwaysGrowth);
                    growth.GrowthOption.SetUsedThisTurn(true);
                }
                // If an activation is in a group, but the group is not yet, finished, record that the land was gathered (preventing it from being pushed) or pushed (preventing it from being pulled)
                else
                {
                    LandController land = null;
                    if (act is GatherPiecesActivation)
                    {
                        land = (act as GatherPiecesActivation).LandToGatherInto;
                    }
                    else if (act is PushPiecesActivation)
                    {
                        land = (act as PushPiecesActivation).LandToPushFrom;
                    }

                    if (land != null)
                    {
                        string landPropertyKey = "GrowStateActivationUsedKey" + GameController.StateIndex.ToString() + land.Identifier;
                        spirit.Spirit.SetPropertyBool(landPropertyKey, true);
                    }
                }
                // The response has no coroutine of its own, so its effects take place when it is
                // invoked, not when it is enumerated.
                return null;
            };

            switch (growth.GrowthType)
            {
                // Add a propagation as described: can say, e.g. "jungle or wetland", "Dahan", "Invaders", or "City"
                case GrowthType.AddPresence:
                    activations.Add(GameController.CreateMovePresenceActivation(growth,
                        spirit,
                        growth.Number.Value));
                    break;
                case GrowthType.AddPresenceJungleWetland:
                    activations.Add(GameController.CreateMovePresenceActivation(growth,
                        spirit,
                        growth.Number.Value,
                        (LandController l) => l.IsJungle || l.IsWetland));
                    break;
                case GrowthType.AddPresenceDahanInvaders:
                    activations.Add(GameController.CreateMovePresenceActivation(growth,
                        spirit,
                        growth.Number.Value,
                        (LandController l) => l.HasDahan || l.HasInvaders()));
                    break;
                case GrowthType.AddPresenceDahan:
                    activations.Add(GameController.CreateMovePresenceActivation(growth,
                        spirit,
                        growth.Number.Value,
                        (LandController l) => l.HasDahan));
                    break;
                case GrowthType.AddPresenceOcean:
                    // Unlike the other presence options, this passes no count and may place
                    // presence from out of play.
                    activations.Add(GameController.CreateMovePresenceActivation(growth,
                        spirit,
                        null,
                        (LandController lc) => lc.IsOcean,
                        mayPlacePresenceFromOutOfPlay: true));
                    break;
                case GrowthType.AddPresenceCoastal:
                    activations.Add(GameController.CreateMovePresenceActivation(growth,
                        spirit,
                        growth.Number.Value,
                        (LandController lc) => lc.IsCoastal(this)));
                    break;
                case GrowthType.GainPowerCard:
                    // Save which action we do initially, so we don't swap into Power Progression mid-growth group and force the spirit spend 2 select card activations
                    // Note: In Death of a Thousand Leaves, when we reveal from Power Progression, we don't check to see if the deck is empty and instead trust the legacy "Do we have cards in Power Progression?" check below
                    if (!spirit.IsCurrentlyUsingPowerProgression || spirit.PowerProgressionDeck.NumberOfCards == 0)
                    {
                        // Check to see if cards have been revealed, and give the option to gain one of those cards
                        var selectFromRevealActivations = storedResults.Where((a) => a is SelectLocationActivation && (a as SelectLocationActivation).SelectLocationReason == SelectLocationReason.PowerDeckToDrawFrom && a.DecisionMakers.All(s => s == spirit)).Cast<SelectLocationActivation>();
                        // A reveal-location choice already built for this spirit gets one more use
                        // instead of a second activation.
                        if (selectFromRevealActivations.Any())
                        {
                            selectFromRevealActivations.First().IncreaseNumberOfUses(1); // When we're using the motivated action, assume the player will gain at least 1 power card
                        }
                        else
                        {
                            // When we can gain both reveal/decks, have the power gain activation go before the select from reveal activation
                            var startedFromDeckActivation = storedResults.Where((a) => (a is SelectCardActivation) && a.DecisionMakers.All(s => s == spirit) && (a as SelectCardActivation).SelectCardReason == SelectCardReason.GainPower).Cast<SelectCardActivation>();
                            // A revealed card is offered only when no deck-gain activation exists
                            // yet and the reveal location still holds cards. The pick is optional
                            // here, unlike the forced pick in RunState.
                            if (!startedFromDeckActivation.Any() && spirit.RevealLocation.NumberOfCards > 0)
                            {
                                // Get the last journal entry where the spirit revealed cards
                                var journalEntryOfLastReveal = Journal.FindJournalEntries<RevealCardsJournalEntry>((e) => e.StateIndex == GameController.StateIndex && e.TurnIndex == GameController.TurnIndex && e.SpiritRevealingCards == spirit.Spirit).LastOrDefault();
                                {
                                    if (journalEntryOfLastReveal != null)
                                    {
                                        var LocationController = FindLocationController(journalEntryOfLastReveal.LocationRevealedFrom);
                                        if (LocationController != null)
                                        {
                                            List<Func<Activation, IEnumerator>> responses = new List<Func<Activation, IEnumerator>>();
                                            responses.Add(CreateActivationResponse);
                                            var selectRevealActivation = GameController.CreateSelectPowerCardToGainActivation(growth,
                                                spirit,
                                                spirit.RevealLocation.CardControllers,
                                                spirit.RevealLocation,
                                                true,
                                                false,
                                                null,
                                                selectCardResponses: responses);
                                            activations.Add(selectRevealActivation);
                                        }
                                        else
                                        {
                                            Log.Warning("CreateActivationsForGrowthOption: Found existing RevealCardsJournalEntry, but could not find LocationController for Location: " + LocationController);
                                            return null; // Exit the rest of the Activations if we can't find it
                                        }
                                    }
                                    else
                                    {
                                        Log.Warning("CreateActivationsForGrowthOption: Could not find existing RevealCardsJournalEntry.");
                                        return null; // Exit the rest of the Activations if we can't find it
                                    }
                                }
                            }
                            else
                            {
                                var postSelectCardResponses = new List<Func<Activation, IEnumerator>> { CreateActivationResponse };

                                // The group's completion check runs after the deck-gain selection,
                                // alongside the journal response.
                                if (postActivationResponse != null)
                                {
                                    postSelectCardResponses.Add(postActivationResponse);
                                }

                                var selectFromDeckActivation = GameController.CreateSelectPowerDeckAndSelectPowerCardToGain(growth,
                                    spirit,
                                    selectCardResponses: postSelectCardResponses);

                                // Sometimes in Growth Option 2 (for AZ:NG), we start with reveal 1 card or gather. When we add a power deck activation to that, make sure it comes first.
                                if (startedFromDeckActivation.Any())
                                {
                                    var indexOfFirst = storedResults.IndexOf(startedFromDeckActivation.First());

                                    storedResults.Insert(indexOfFirst, selectFromDeckActivation);
                                }
                                else if (selectFromDeckActivation != null) // If we had both power deck activations disabled (empty), cancel the whole thing.
                                {
                                    activations.Add(selectFromDeckActivation);
                                }
                                else
                                {
                                    Log.Debug("Could not create SelectPowerDeckAndSelectPowerCardToGain activation because both Major/Minor decks and discards are empty!");
                                    growth.GrowthOption.SetUsedThisTurn(true);
                                }
                            }
                        }
                    }
                    break;
                case GrowthType.GatherPresenceEachOcean:
                    // The filter keeps every ocean. An ocean qualifies only if a land next to it
                    // holds this spirit's presence and it has not been recorded as gathered into
                    // in this state.
                    var oceansWithPresence = GameController.IslandController.LandControllers.Where((lc) => lc.IsOcean);

                    // All gathers share one group, so the option is journaled only when the whole
                    // group finishes. Each finished gather before that only marks its ocean.
                    var gatherGroup = new ActivationGroup(GameController, growth);
                    foreach (LandController ocean in oceansWithPresence)
                    {
                        string landPropertyKey = "GrowStateActivationUsedKey" + GameController.StateIndex.ToString() + ocean.Identifier;
                        bool landPropertyUsed = spirit.Spirit.GetPropertyBool(landPropertyKey);
                        if (ocean.GetAdjacentLands(this).Any((l) => l.PresenceOfSpirit(spirit) > 0) && !landPropertyUsed)
                        {
                            GatherPiecesActivation pushActivation = GameController.CreateGatherPiecesActivation(growth,
                                spirit.ToEnumerable(),
                                ocean,
                                minNumberToGather: 1,
                                maxNumberToGather: 1,
                                gatherCriteria: (PieceController p) => p.IsPresence && (p.ToPresence().OwnerSpiritController == spirit));

                            activations.Add(pushActivation);

                            gatherGroup.AddActivationToGroup(pushActivation);
                        }
                    }
                    break;
                case GrowthType.PushPresenceEachOcean:
                    var oceansWithPresenceToPushFrom = GameController.IslandController.LandControllers.Where((lc) => lc.IsOcean);

                    var pushGroup = new ActivationGroup(GameController, growth);
                    foreach (LandController ocean in oceansWithPresenceToPushFrom)
                    {
                        string landPropertyKey = "GrowStateActivationUsedKey" + GameController.StateIndex.ToString() + ocean.Identifier;
                        bool landPropertyUsed = spirit.Spirit.GetPropertyBool(landPropertyKey);
                        // Only oceans holding this spirit's presence that have not been recorded
                        // in this state get a push of one presence.
                        if (ocean.PresenceOfSpirit(spirit) > 0 && !landPropertyUsed)
                        {
                            PushPiecesActivation pushActivation = GameController.CreatePushPiecesActivation(growth,
                                spirit.ToEnumerable(),
                                ocean,
                                minNumberToPush: 1,
                                maxNumberToPush: 1,
                                pushCriteria: (PieceController p) => p.IsPresence && (p.ToPresence().OwnerSpiritController == spirit));

                            activations.Add(pushActivation);

                            pushGroup.AddActivationToGroup(pushActivation);
                        }
                    }
                    break;
            }

            // CreateMovePresenceActivation returns null when no land qualifies; there is nothing
            // to offer for that option then.
            activations.RemoveAll(a => a == null);

            // Adding post-action response to everything besides a select location activation allows us to
            // record which (mostly 1 OR 2) of the 3 growth options the player did without changing any other
            // core rules yet. This will only be useful for Nature's Incarnation - the rest of the code will either
            // result in the player choosing/being forced to do the only option remaining, or having a predefined
            // automatic ability and option (like Growth Option 1 being Gain Power).
            foreach (var activation in activations)
            {
                bool shouldAddResponse = true;

                // Choosing a reveal location does not by itself resolve a card gain, so it gets no
                // journal response.
                if (activation is SelectLocationActivation)
                {
                    if ((activation as SelectLocationActivation).SelectLocationReason == SelectLocationReason.PowerDeckToDrawFrom)
                        shouldAddResponse = false;
                }

                if (shouldAddResponse)
                {
                    activation.AddResponse(CreateActivationResponse);
                }
            }

            storedResults.AddRange(activations);

            return storedResults;
        }

        public IEnumerator CheckForGrowCompleted()
        {
            // The choice of variable name here is - at least in this one instance - deliberate. It's the spirits for which we
            // are running another round of GrowForSpirit() because they had added Growths that haven't been done yet, and the
            // name of the list in the LINQ Where clause is the same. Its effect here is to emphasize the drawbacks of the complex
            // if clause - or perhaps in lieu of other accommodations for this otherwise invalid condition it is the lesser of
            // two evils - and that there should only be a single Grow group performed at a time, because it iterates regardless
            // of whether the activations are independent.
            var spiritsWithMoreGrowth = new List<SpiritController>();

            bool spiritFinished = true;

            // Spirits are checked in order. Each one that is done is advanced through GainEnergy
            // before the next spirit is checked.
            foreach (var spirit in SpiritControllers)
            {
                // Only spirits with no pending non-persistent activations are checked for having finished growing
                if (!GameController.Activations.Where((a) => (spirit != null && !a.IsPersistent && a.DecisionMakers != null && a.DecisionMakers.Contains(spirit))).Any())
                {
                    if (spirit.SpiritPhaseStatus == SpiritPhaseStatus.Grow || GameController.StateController == this)
                    {
                        if (HasSpiritFinishedGrowing(spirit))
                        {

                            var activeGrowthGroupIndex = spirit.Spirit.GetPropertyInt(SpiritSelectedGrowthGroupKey);
                            if (activeGrowthGroupIndex != null)
                            {
                                var activeGrowthGroup = spirit.GetGrowthGroupControllerByIndex(activeGrowthGroupIndex.Value);
                                // A group with 3 options clears "SpiritPerformedGrowthOption0"
                                // through "SpiritPerformedGrowthOption2", then the selected-group
                                // key.
                                for (int selectedOption = 0; selectedOption < activeGrowthGroup.GrowthOptionControllers.Count(); ++selectedOption)
                                {
                                    string performedOptionKey = SpiritPerformedGrowthOptionKey + selectedOption.ToString();
                                    spirit.Spirit.ClearProperty(performedOptionKey);
                                }
                                spirit.Spirit.ClearProperty(SpiritSelectedGrowthGroupKey);
                            }

                            // During start-of-game practice growth before setup completes, spirits
                            // are not advanced here. LeaveState completes setup instead.
                            if (!IsPracticeModeInUse(PracticeModeType.StartOfGameGrowth) || GameController.HasSetupCompleted)
                            {
                                // Advance this spirit to the GainEnergy ASAP
                                var spiritPhaseStateController = GameController.ChangeSpiritPhaseStatus(this, spirit, SpiritPhaseStatus.GainEnergy);
                                var routine = GameController.DoAction(spiritPhaseStateController);
                                GameController.ExhaustCoroutine(routine);
                                yield return GameController.StartCoroutine(routine);

                                routine = (GameController.FindStateController(StateType.GainEnergy) as GainEnergyStateController).RunStateForSpirit(spirit);
                                GameController.ExhaustCoroutine(routine);
                                yield return GameController.StartCoroutine(routine);

                                // Any spirit that advanced suppresses the save below, because its
                                // GainEnergy step has already run.
                                spiritFinished = false;
                            }
                        }
                        else
                        {
                            spiritsWithMoreGrowth.Add(spirit);
                        }
                    }
                }
            }

            // Only suggest a save if we did not immediately run growth again
            if (spiritFinished)
            {
                GameController.SuggestSaveNow();
            }

            // Unfinished spirits run GrowForSpirit again, which either offers another group or
            // resumes the one last journaled.
            foreach (var spirit in spiritsWithMoreGrowth)
            {
                var routine = GrowForSpirit(spirit);
                GameController.ExhaustCoroutine(routine);
                yield return GameController.StartCoroutine(routine);
            }

            yield return null;
        }

        /// <summary>
        /// Distinct group numbers outside the always-available group must reach
        /// NumberOfGrowthGroupsToUse. For example, with 2 required, entries for groups 0 and 2 are
        /// enough. When the spirit has an always-available group, it must also be journaled at
        /// least once.
        /// </summary>
        private bool HasSpiritFinishedGrowing(SpiritController spirit)
        {
            var growthGroupJournalEntries = Journal.FindJournalEntriesThisState<UseGrowthOptionJournalEntry>((je) => je.SpirithWithGrowth == spirit.Spirit && !je.IsAlwaysGrowthOption && je.GrowthGroupNumber != null)
                                                     .Select((je) => je.GrowthGroupNumber)
                                                     .Distinct();

            var alwaysGrowthJournalEntries = Journal.FindJournalEntriesThisState<UseGrowthOptionJournalEntry>((je) => je.SpirithWithGrowth == spirit.Spirit && je.IsAlwaysGrowthOption);

            return (growthGroupJournalEntries.Count() >= spirit.NumberOfGrowthGroupsToUse)
                && (spirit.AlwaysGrowthGroupController == null || alwaysGrowthJournalEntries.Any());
        }

        public override IEnumerator LeaveState()
        {
            if (IsPracticeModeInUse(PracticeModeType.StartOfGameGrowth))
            {
                var completeSetupAction = GameController.CompleteSetup(this);
                var routine = GameController.DoAction(completeSetupAction);
                GameController.ExhaustCoroutine(routine);
                yield return GameController.StartCoroutine(routine);
            }
        }

        public override bool IsAllowedToEnterNextState()
        {
            return SpiritControllers.All((s) => HasSpiritFinishedGrowing(s));
        }
    }
}
