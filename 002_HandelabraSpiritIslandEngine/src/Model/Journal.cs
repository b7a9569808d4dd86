/*
 * Keeps an ordered log of game events that the engine can query later. Each Record method builds
 * one kind of JournalEntry tagged with a game and hands it to AddJournalEntry, which appends it
 * and returns its position, so an entry's index is also its place in time. The query methods
 * filter the log by entry type and a predicate. They then narrow the result to the current state,
 * the current turn, the span after the latest matching rule action, or the span after the latest
 * use-power activation. The queries are lazy LINQ sequences, so they read the log and the Game's
 * current indices when they are enumerated, not when they are called.
 */
#region

using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Model.Definitions;
using System;

#endregion

namespace Handelabra.SpiritIsland.Engine.Model
{
    // Journal.cs
    // 
    // The Journal class tracks specific events that happen in the game (Deal damage, people using powers, etc)
    // for informational purposes and to be used with FindJournalEntriesThisTurn().
    //
    // Each entry is recorded like a log. When a Journal entry is recorded, its index in the Journal is returned.
    // 
    [Serializable]
    public class Journal
    {
        public Game Game { get; private set; }
        /// <summary>
        /// Holds entries in insertion order. Nothing in this class removes or reorders entries, so
        /// the ints returned by the Record methods keep pointing at the same entry.
        /// </summary>
        private List<JournalEntry> _journalEntries;
        /// <summary>
        /// Returns the live list, so a sequence built from it also sees entries recorded after the
        /// query was created.
        /// </summary>
        public IEnumerable<JournalEntry> JournalEntries { get { return _journalEntries; } }

        /// <summary>
        /// Game is used by the Record methods that take no game argument, and by the state and turn
        /// filters.
        /// </summary>
        public Journal(Game game)
        {
            Game = game;
            _journalEntries = new List<JournalEntry>();
        }

        /// <summary>
        /// The count is read before the add, so it equals the new entry's position. On an empty
        /// journal the first entry gets 0, the next gets 1, and so on.
        /// </summary>
        private int AddJournalEntry(JournalEntry entry)
        {
            int toReturn = _journalEntries.Count();
            _journalEntries.Add(entry);
            return toReturn;
        }

        /// <summary>
        /// Unlike most Record methods, this one builds its entry from the game argument rather than
        /// the Game property. The activation and fear-adjustment methods below do the same.
        /// </summary>
        public int RecordDealDamageJournalEntry(Game game, BaseModel source, IEnumerable<string> damageSources, IEnumerable<string> damageTagets, Dictionary<string, int> damageDistribution, IEnumerable<Land> lands, bool setDamageInstead)
        {
            var deal = new DealDamageJournalEntry(game, source, damageSources, damageTagets, damageDistribution,
                lands, setDamageInstead);

            return AddJournalEntry(deal);
        }

        /// <summary>
        /// This and the Record methods after it share one shape: wrap the arguments in one entry
        /// type tagged with this journal's Game, then return the index from AddJournalEntry.
        /// repeatedBySource is passed through as given and is null by default.
        /// </summary>
        public int RecordUsePowerJournalEntry(Spirit spiritUsingPower, Power powerUsed, BaseModel repeatedBySource = null)
        {
            var usePower = new UsePowerJournalEntry(Game, spiritUsingPower, powerUsed, repeatedBySource);
            return AddJournalEntry(usePower);
        }

        public int RecordPlayPowerCardJournalEntry(Spirit spirit, PowerCard powerCard, bool wasCardUnplayed = false)
        {
            var playCard = new PlayPowerCardJournalEntry(Game, spirit, powerCard, wasCardUnplayed);
            return AddJournalEntry(playCard);
        }
        
        public int RecordResolveFearCardJournalEntry(FearCard fearCard, int terrorLevel)
        {
            var resolveFearCard = new ResolveFearCardJournalEntry(Game, fearCard, terrorLevel);
            return AddJournalEntry(resolveFearCard);
        }

        public int RecordDestroyPieceJournalEntry(BaseModel sourceModel, IEnumerable<Tuple<Piece, Location>> destroyedPieces)
        {
            var destroyPiece = new DestroyPiecesJournalEntry(Game, sourceModel, destroyedPieces);
            return AddJournalEntry(destroyPiece);
        }
        
        public int RecordRuleActionJournalEntry(RuleActionType ruleActionType, BaseModel source)
        {
            var ruleActionJournalEntry = new RuleActionJournalEntry(Game, ruleActionType, source);
            return AddJournalEntry(ruleActionJournalEntry);
        }

        public int RecordExploreLandJournalEntry(Land landExplored, InvaderCard exploreSlotInvaderCard)
        {
            var ruleActionJournalEntry = new ExploreJournalEntry(Game, landExplored, exploreSlotInvaderCard);
            return AddJournalEntry(ruleActionJournalEntry);
        }
        
        public int RecordGameSetupJournalEntry()
        {
            var gameSetupJournalEntry = new GameSetupJournalEntry(Game);
            return AddJournalEntry(gameSetupJournalEntry);
        }

        public int RecordAddBlightJournalEntry(BaseModel source, Land landDestination, int amountOfBlight, bool isFromCascade, bool isFromRavage, int originalNumberOfBlight )
        {
            var addBlightJE = new AddBlightJournalEntry(Game, source, landDestination, amountOfBlight, isFromCascade, isFromRavage, originalNumberOfBlight);
            return AddJournalEntry(addBlightJE);
        }

        public int RecordRemoveBlightJournalEntry(BaseModel source, Land landRemovingBlight, int amountOfBlight)
        {
            var removeBlightJE = new RemoveBlightJournalEntry(Game, source, landRemovingBlight, amountOfBlight);
            return AddJournalEntry(removeBlightJE);
        }

        public int RecordGainElementsJournalEntry(BaseModel source, Spirit spirit, List<ElementType> elements)
        {
            var gainElementsJE = new GainElementsJournalEntry(Game, source, spirit, elements);
            return AddJournalEntry(gainElementsJE);
        }

        public int RecordGainEnergyJournalEntry(BaseModel source, Spirit spirit, int amount)
        {
            var gainEnergyJE = new GainEnergyJournalEntry(Game, source, spirit, amount);
            return AddJournalEntry(gainEnergyJE);
        }

        public int RecordPayEnergyJournalEntry(BaseModel source, Spirit spirit, int amount)
        {
            var payEnergyJE = new PayEnergyJournalEntry(Game, source, spirit, amount);
            return AddJournalEntry(payEnergyJE);
        }

        public int RecordUseGrowthOptionJournalEntry(Spirit spiritWithGrowth, int? growthGroupNumber, int? growthOptionIndex, bool isAlwaysGrowthOption = false)
        {
            var usedGrowthOptionJE = new UseGrowthOptionJournalEntry(Game, spiritWithGrowth, growthGroupNumber, growthOptionIndex, isAlwaysGrowthOption);
            return AddJournalEntry(usedGrowthOptionJE);
        }

        public int RecordFlipCardStackJournalEntry(Location flipLocation)
        {
            var flipCardStackJE = new FlipCardStackJournalEntry(Game, flipLocation);
            return AddJournalEntry(flipCardStackJE);
        }

        public int RecordRevealCardsJournalEntry(List<Card> cardsRevealed, Location locationRevealedFrom, Spirit spiritRevealingCards, bool fromGainCard)
        {
            var flipCardStackJE = new RevealCardsJournalEntry(Game, cardsRevealed, locationRevealedFrom, spiritRevealingCards, fromGainCard);
            return AddJournalEntry(flipCardStackJE);
        }

        public int RecordGainPowerCardJournalEntry(PowerCard powerCardGained, Spirit spiritGainingCard, Location locationGainedFrom, PowerCard powerCardForgotten)
        {
            var gainPowerJE = new GainPowerCardJournalEntry(Game, powerCardGained, spiritGainingCard, locationGainedFrom, powerCardForgotten);
            return AddJournalEntry(gainPowerJE);
        }

        public int RecordModifyPowersJournalEntry(BaseModel modifySource, List<Power> powersModfiied, bool resetPower = false, bool? modifiedSpeed = null, Spirit modifyingSpiritRule = null)
        {
            var modifyPowersJE = new ModifyPowersJournalEntry(Game, modifySource, powersModfiied, resetPower, modifiedSpeed, modifyingSpiritRule);
            return AddJournalEntry(modifyPowersJE);
        }

        public int RecordRavageLandJournalEntry(Land landBeingRavaged)
        {
            var ravageLandJE = new RavageLandJournalEntry(Game, landBeingRavaged);
            return AddJournalEntry(ravageLandJE);
        }

        public int RecordScenarioUniqueActionJournalEntry(Scenario scenario, Location locationForAction)
        {
            var scenarioUniqueActionJE = new ScenarioUniqueActionJournalEntry(Game, scenario, locationForAction);
            return AddJournalEntry(scenarioUniqueActionJE);
        }

        public int RecordInvaderStateJournalEntry(List<Land> landsToActUpon)
        {
            var invaderStateJournalEntry = new InvaderStateJournalEntry(Game, landsToActUpon);
            return AddJournalEntry(invaderStateJournalEntry);
        }

        #region Complex Journal Query Calls

        /// <summary>
        /// Filters by type and criteria first, then keeps entries whose StateIndex equals
        /// Game.StateIndex at the time the result is enumerated.
        /// </summary>
        public IEnumerable<T> FindJournalEntriesThisState<T>(Func<T, bool> criteria) where T : JournalEntry
        {
            var journalEntries = FindJournalEntries(criteria);
            return FindJournalEntriesThisState(journalEntries);
        }

        /// <summary>
        /// Works like the state version above, but compares TurnIndex with Game.TurnIndex.
        /// </summary>
        public IEnumerable<T> FindJournalEntriesThisTurn<T>(Func<T, bool> criteria) where T : JournalEntry
        {
            var journalEntries = FindJournalEntries(criteria);
            return FindJournalEntriesThisTurn(journalEntries);
        }

        /// <summary>
        /// Game.StateIndex is read inside the lambda, so a result enumerated later is compared with
        /// the state current at that moment.
        /// </summary>
        public IEnumerable<T> FindJournalEntriesThisState<T>(IEnumerable<T> entries) where T : JournalEntry
        {
            return entries.Where(e => e.StateIndex == Game.StateIndex);
        }

        public IEnumerable<T> FindJournalEntriesThisTurn<T>(IEnumerable<T> entries) where T : JournalEntry
        {
            return entries.Where(e => e.TurnIndex == Game.TurnIndex);
        }

        /// <summary>
        /// OfType both selects the entries of type T and casts them. A null criteria returns every
        /// entry of that type, in journal order.
        /// </summary>
        public IEnumerable<T> FindJournalEntries<T>(Func<T, bool> criteria) where T : JournalEntry
        {
            var entries = JournalEntries.OfType<T>();
            if (criteria != null)
            {
                entries = entries.Where(criteria);
            }

            return entries;
        }

        public IEnumerable<T> FindJournalEntriesSinceLastRuleAction<T>(Func<T, bool> criteria = null, Func<RuleActionJournalEntry, bool> ruleActionCriteria = null, bool checkUpToNextRuleAction = true, List<RuleActionJournalEntry> storedRuleJournalEntry = null) where T : JournalEntry
        {
            // A null criteria is replaced by one that accepts everything, so every entry of type T
            // is a candidate.
            criteria = criteria ?? (je => true);
            var entries = FindJournalEntries(criteria);

            return FindJournalEntriesSinceLastRuleAction(entries, ruleActionCriteria, checkUpToNextRuleAction, storedRuleJournalEntry);
        }

        /// <summary>
        /// Returns the candidates recorded after the latest rule action that passes
        /// ruleActionCriteria. When checkUpToNextRuleAction is set, it also drops candidates
        /// recorded after the first rule action of any kind that follows. Example: rule actions at
        /// indices 3 (matching) and 7 (not matching), candidates at 5 and 9: with the flag only 5
        /// is returned, without it both are. If no rule action matches, the candidates come back
        /// unfiltered.
        /// </summary>
        public IEnumerable<T> FindJournalEntriesSinceLastRuleAction<T>(IEnumerable<T> entries, Func<RuleActionJournalEntry, bool> ruleActionCriteria = null, bool checkUpToNextRuleAction = true, List<RuleActionJournalEntry> storedRuleJournalEntry = null) where T : JournalEntry
        {
            if (ruleActionCriteria == null)
            {
                ruleActionCriteria = je => true;
            }
            
            // LastOrDefault over journal order yields the most recently recorded matching rule
            // action.
            var lastRuleAction = FindJournalEntries<RuleActionJournalEntry>(je => ruleActionCriteria(je)).LastOrDefault();


            if (lastRuleAction != null)
            {
                // Lets a caller learn which rule action served as the boundary. The caller's list
                // is appended to, not replaced.
                storedRuleJournalEntry?.Add(lastRuleAction);

                var lastRuleIndex = GetJournalIndexOfEntry(lastRuleAction);

                // The upper bound ignores ruleActionCriteria, so any later rule action ends the
                // span. With the default criteria, the last rule action is the final one, so no
                // later one exists and the span runs to the end of the journal.
                var nextRuleAction =
                    FindJournalEntries<RuleActionJournalEntry>(je => JournalEntries.IndexOf(je) > lastRuleIndex)
                        .FirstOrDefault();
                var nextRuleIndex = nextRuleAction != null ? GetJournalIndexOfEntry(nextRuleAction) : null;

                // Walks the whole journal rather than the candidates, so the result follows
                // journal order. Both bounds are exclusive, so the boundary rule actions are left
                // out. The Cast holds because only members of entries, which are all T, pass the
                // filter.
                return JournalEntries.Where((je) =>
                                            {
                                                var indexOfEntry = GetJournalIndexOfEntry(je);

                                                var result =
                                                    entries.Contains(je) == false
                                                        ? false
                                                        : (checkUpToNextRuleAction && nextRuleIndex.HasValue
                                                               ? (indexOfEntry > lastRuleIndex && indexOfEntry < nextRuleIndex)
                                                               : indexOfEntry > lastRuleIndex);

                                                return result;
                                            })
                                 .Cast<T>();
            }
            else
            {
                return entries;
            }
        }

        /// <summary>
        /// Returns matching entries recorded after the latest use-power activation, but only while
        /// that activation's power has no UsePowerJournalEntry after it. Otherwise, or when no such
        /// activation exists, the result is an empty list.
        /// </summary>
        public IEnumerable<T> FindMidCoroutineJournalEntries<T>(Func<T, bool> criteria) where T : JournalEntry
        {
            // The activation is picked by its ActivationType string, taking the most recent one.
            var usePowerActivationEntry = FindJournalEntries<UseActivationJournalEntry>(e => e.ActivationType == "UsePowerActivation").LastOrDefault();
            if (usePowerActivationEntry != null)
            {
                var lastUsePowerEntry = FindJournalEntries<UsePowerJournalEntry>(e => e.PowerUsed == usePowerActivationEntry.Power).LastOrDefault();

                var lastUsePowerActivationIndex = JournalEntries.IndexOf(usePowerActivationEntry);
                // Example: an activation at index 10 with the power's last use entry at 4, or no
                // use entry at all, means the use is still pending, so matching entries after 10
                // are returned. A use entry at 12 means the use has been recorded, and the empty
                // list is returned.
                if (lastUsePowerEntry == null || _journalEntries.IndexOf(lastUsePowerEntry) < lastUsePowerActivationIndex)
                {
                    var entries = FindJournalEntries(criteria);
                    return JournalEntries.Where((je) =>
                                                {
                                                    var result = entries.Contains(je)
                                                        ? JournalEntries.IndexOf(je) > lastUsePowerActivationIndex
                                                        : false;
                                                    return result;
                                                })
                                         .Cast<T>();
                }
            }
            return new List<T>();
        }

        #endregion

        /// <summary>
        /// Includes every entry through ToCommaList, so the string grows with the journal.
        /// </summary>
        public override string ToString()
        {
            return "[" + GetType().Name + ": " + "JournalEntries" + "=" + JournalEntries.ToCommaList() + "]";
        }

        /// <summary>
        /// A higher-level object, primarily used for Journal entries that exist to group things together.
        /// </summary>
        public UseActivationJournalEntry RecordUseActivationJournalEntry(Game game, BaseModel source, string activationType, string instanceIdentifier, PowerTarget powerTarget, IEnumerable<ElementType> elementTypes, int? selectionIndex, Power power, Location location, IEnumerable<String> choiceIdentifiers)
        {
            // Returns the entry itself rather than its index, and writes its instance identifier
            // to the console each time one is recorded.
            var recordUseActivation = new UseActivationJournalEntry(game, source, activationType,  instanceIdentifier, powerTarget, elementTypes, selectionIndex, power, location, choiceIdentifiers);
            AddJournalEntry(recordUseActivation);
            Console.WriteLine("RecordUseActivationJournalEntry: " + recordUseActivation.ActivationInstanceIdentifier);
            return recordUseActivation;
        }

        /// <summary>
        /// Records the entry without returning its index.
        /// </summary>
        public void RecordAdjustFearGeneratedJournalEntry(Game game, BaseModel source, int amountOfFearGenerated, Land land, IEnumerable<Piece> destroyedPieces)
        {
            var adjustFearGeneratedJournalEntry = new AdjustFearGeneratedJournalEntry(game, source, amountOfFearGenerated, land, destroyedPieces);
            AddJournalEntry(adjustFearGeneratedJournalEntry);
        }

        /// <summary>
        /// Looks up the entry's position with the same IndexOf used by the queries. For an entry
        /// added by AddJournalEntry, this matches the index returned at that time.
        /// </summary>
        public int? GetJournalIndexOfEntry(JournalEntry entry)
        {
            return JournalEntries.IndexOf(entry);
        }
    }
}
