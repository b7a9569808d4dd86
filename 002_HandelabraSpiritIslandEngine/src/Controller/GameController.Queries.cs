/*
 * Read-only queries on the game controller that answer rules questions from the action journal and
 * the current board, without changing either. Land reach is found by walking adjacency outward
 * from a set of starting lands. GetRavagePreviewForLand simulates one ravage and returns a
 * six-slot array (explorers, towns, cities, dahan, blight, fear left or generated), and callers
 * read it by those positions. CanRavagesBeAutoResolved builds these previews, checks them against
 * blight-loss and win tests, and also asks other controllers, which can override the result, to
 * decide whether the order of ravages can matter.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public partial class GameController
    {
        public bool DidResolveFearCardsThisTurn()
        {
            // The predicate accepts every entry, so any fear card resolved this turn makes this
            // true.
            return Journal.FindJournalEntriesThisTurn<ResolveFearCardJournalEntry>(e => true).Any();
        }

        public IEnumerable<LandController> GetLandsFromLastResolvedExploreCard()
        {
            // Only explore entries from this state that came from an invader card in the explore
            // slot are kept.
            IEnumerable<ExploreJournalEntry> exploreEntries =
                Journal.FindJournalEntriesThisState<ExploreJournalEntry>(e => e.ExploreSlotInvaderCard != null);
            // Distinct keeps the first-seen order, so LastOrDefault picks the last distinct card
            // in the order the journal returned the entries.
            IEnumerable<InvaderCard> exploreInvaderCards = exploreEntries.Select(e => e.ExploreSlotInvaderCard).Distinct();
            InvaderCard lastCard = exploreInvaderCards.LastOrDefault();
            // With no entries, lastCard is null and the filter matches nothing, so the result is
            // empty. A land explored by several entries of that card is returned once per entry.
            return exploreEntries
                .Where(e => e.ExploreSlotInvaderCard == lastCard)
                .Select(e => FindLandController(e.LandExplored));
        }

        public bool ShouldBuildInLand(LandController land)
        {
            // A non-null answer from the ask overrides the default rule.
            bool? shouldBuild = AskIfShouldBuildInLand(land);
            if(shouldBuild != null)
            {
                return (bool)shouldBuild;
            }

            // Without an override, a land builds only when it has invaders.
            return land.HasInvaders();
        }

        public IEnumerable<LandController> GetLandsWithinRangeOfSpiritsPresence(
            BaseController source, SpiritController spirit, int? range, Func<LandController, bool> criteria, 
            bool forPowerTargeting = false, bool ignoreLandTypeRestrictions = false, SpiritController overrideSpiritPlacingPresence = null)
        {
            // Starting lands are those holding this spirit's presence, counted in targeting mode
            // when forPowerTargeting is set.
            IEnumerable<LandController> sourceLands = FindLandControllers(source, l => l.PresenceOfSpirit(spirit, forPowerTargeting) > 0);
            Func<LandController, bool> newCriteria = criteria;

            //use overridespirit in case we had to do something like make presence move from one land to another
            overrideSpiritPlacingPresence = overrideSpiritPlacingPresence ?? spirit;

            if (!ignoreLandTypeRestrictions)
            {
                // The override spirit's placement check runs first, and the caller's criteria is
                // then applied only if one was given.
                newCriteria = (l) => overrideSpiritPlacingPresence.CanMovePresenceToLand(source, l) && (criteria == null || criteria(l));
            }

            return GetLandsWithinRange(source, sourceLands, range, newCriteria);
        }

        /// <summary>
        /// With a range, levels are collected outward from the source lands. For example, range 2
        /// from A, whose neighbour B touches C, collects A, then A's neighbours, then their
        /// neighbours, which include A again and C. Without a range, every land is a candidate.
        /// </summary>
        public IEnumerable<LandController> GetLandsWithinRange(BaseController source, IEnumerable<LandController> sourceLands, int? range, Func<LandController, bool> criteria)
        {
            // Duplicates build up here on purpose, and the final Distinct removes them.
            List<LandController> allLands = new List<LandController>();
            //if range is not null, find all lands that meet criteria within the given range
            if (range.HasValue)
            {
                // Range 0 leaves only the source lands themselves.
                allLands.AddRange(sourceLands.ToList());
                for (int i = 0; i < range.Value; i++)
                {
                    // This query is deferred, so each later level re-walks the earlier ones when
                    // enumerated. The result is the same, but the cost grows with range.
                    IEnumerable<LandController> nextLevel = 
                        sourceLands
                        .SelectMany(l => l.GetAdjacentLands(source));
                    allLands.AddRange(nextLevel);
                    // The next loop pass expands from the lands just reached, not from every land
                    // seen so far.
                    sourceLands = nextLevel;
                }

                if (criteria == null) // Kind of a hack so we can just pass null as the criteria, otherwise we need two different methods
                {
                    criteria = (l) => true;
                }
            }
            //just get all lands that meet criteria
            else
            {
                allLands.AddRange(FindLandControllers(source, (lc) => true)); // Don't need to enforce the criteria because that's done below
            }
            //filter down to unique lands that match the given criteria
            return allLands.Distinct().Where(l => criteria(l));
        }

        public bool IsPowerUsable(PowerController power, SpiritController spiritUsingPower = null)
        {
            // A power is usable when it has not been used this turn or is marked repeatable. A
            // null power is never usable.
            return power != null 
                && (!HasPowerBeenUsedThisTurn(power, spiritUsingPower) || power.CanBeRepeatedThisTurn);
        }

        public bool HasPowerBeenUsedThisTurn(PowerController power, SpiritController spiritUsingPower = null)
        {
            // With no spirit given, a use by any spirit counts.
            return GetNumberOfPowerUsesThisTurn(power, spiritUsingPower) > 0;
        }

        public bool HasScenarioUniqueActionHappenedThisTurn()
        {
            // Without a scenario controller this is false. Otherwise it checks for a unique-action
            // entry for the current scenario this turn.
            return ScenarioController != null && Journal.FindJournalEntriesThisTurn<ScenarioUniqueActionJournalEntry>(e => e.Scenario == ScenarioController.Scenario).Any();
        }

        public bool HasLandBeenRavagedThisState(LandController land)
        {
            // Compares the journal's land model against this land's model, limited to the current
            // state.
            return Journal.FindJournalEntriesThisState<RavageLandJournalEntry>(e => e.LandRavaged == land.Land).Any();
        }

        public int GetNumberOfPowerUsesThisTurn(PowerController power, SpiritController spiritUsingPower = null)
        {
            // Matches entries by the game's current turn index, the power's model and, when a
            // spirit is given, the spirit that used it.
            return Journal.FindJournalEntries<UsePowerJournalEntry>(e =>
                e.TurnIndex == Game.TurnIndex &&
                e.PowerUsed == power.Power &&
                (spiritUsingPower == null || spiritUsingPower.Spirit == e.SpiritThatUsedPower)).Count();
        }

        public int GetInvaderDamageForLand(LandController land)
        {
            // Total invader damage minus the land's defense. It can be negative, for example
            // invaders dealing 1, 1 and 2 against defense 5 give -1. The preview clamps this to
            // zero.
            return land.Invaders.Select(i => i.DamageToDeal).Sum().Value - land.DefenseValue;
        }

        /// <summary>
        /// Maps each no-cities, no-towns or no-explorers condition to its piece type. Other
        /// conditions add nothing, so the list may be empty.
        /// </summary>
        public List<IslandPieceType> GetInvaderTypesPreventingVictory(TerrorLevelCardController terrorLevelCard)
        {
            IEnumerable<VictoryCondition> conditions = terrorLevelCard.VictoryConditions;
            List<IslandPieceType> types = new List<IslandPieceType>();
            foreach(VictoryCondition condition in conditions)
            {
                if(condition == VictoryCondition.NoCities)
                {
                    types.Add(IslandPieceType.City);
                }
                else if(condition == VictoryCondition.NoTowns)
                {
                    types.Add(IslandPieceType.Town);
                }
                else if(condition == VictoryCondition.NoExplorers)
                {
                    types.Add(IslandPieceType.Explorer);
                }
            }
            return types;
        }

        /// <summary>
        /// Simulates invaders hitting dahan and dahan striking back, then reports what would
        /// remain. The land's pieces are not changed.
        /// </summary>
        public int[] GetRavagePreviewForLand(LandController land, bool prioritizeLowestHealth = false, bool ignoreInvaderDamage = false)
        {
            int explorersLeft = land.NumberOfExplorers;
            int townsLeft = land.NumberOfTowns;
            int citiesLeft = land.NumberOfCities;
            int dahanLeft = land.NumberOfDahan;
            int blightLeft = land.NumberOfBlight;
            int fearGenerated = 0;

            // Negative damage is clamped so defense above the invaders' total cannot heal dahan.
            int invaderDamage = Math.Max(0, GetInvaderDamageForLand(land));
            if(ignoreInvaderDamage)
            {
                invaderDamage = 0;
            }

            // When dahan deal damage simultaneously, none are removed before counting their return
            // damage. Otherwise each 2 invader damage removes one dahan, using integer division,
            // so 5 damage removes 2.
            if (!DoDahanDealSimultaneousDamage(land))
            {
                dahanLeft -= (invaderDamage / 2);
            }

            // Blight is previewed only when no cancel effect blocks adding blight to this exact
            // land.
            if(!StatusEffectControllers.Where(se => se is CancelActionStatusEffectController && (se as CancelActionStatusEffectController).CancelActionType == CancelActionType.AddBlight
                && (se as CancelActionStatusEffectController).TargetLand == land.Land).Any())
            {
                // The preview adds one blight when the invader damage, after defense, is at least
                // 2.
                if(invaderDamage >= 2)
                {
                    blightLeft++;
                }
            }

            List<IslandPieceController> orderedInvaders;

            // The lowest-health-first order kills the most pieces. The default order goes by piece
            // type's enum value, highest first.
            if (prioritizeLowestHealth)
            {
                orderedInvaders = land.Invaders.OrderBy(i => i.CurrentHealth).ToList();
            }
            else
            {
                orderedInvaders = land.Invaders.OrderByDescending(i => (int)i.IslandPieceType).ToList();
            }

            // Each surviving dahan contributes 2 damage to the strike-back.
            int dahanDamage = dahanLeft * 2;

            foreach (IslandPieceController invader in orderedInvaders)
            {
                // An invader is destroyed only when the remaining damage covers all its current
                // health. Partial damage is not spent, so a town that is too tough is skipped and
                // a weaker piece after it may still die.
                if(dahanDamage >= invader.CurrentHealth)
                {
                    //kill invader
                    dahanDamage -= invader.CurrentHealth;

                    if(invader.IsCity)
                    {
                        citiesLeft--;
                        // Fear counted per kill is 2 for a city, 1 for a town and none for an
                        // explorer.
                        fearGenerated += 2;
                    }
                    else if(invader.IsTown)
                    {
                        townsLeft--;
                        fearGenerated += 1;
                    }
                    else
                    {
                        explorersLeft--;
                    }
                }
                else if(dahanDamage <= 0)
                {
                    break;
                }
            }
            // Slot order is fixed, and callers index it directly, with [5] as fear and [4] as
            // blight.
            return new int[] { explorersLeft, townsLeft, citiesLeft, dahanLeft, blightLeft, fearGenerated };
        }

        public bool CanDahanDestroyAllInvaders(LandController land, List<IslandPieceType> invaderTypes = null, bool ignoreInvaderDamage = false)
        {
            // Uses the default piece-type order, not lowest health first.
            int[] preview = GetRavagePreviewForLand(land, ignoreInvaderDamage: ignoreInvaderDamage);

            if(invaderTypes == null) // Invader types is an optional part of this because some land types have restrictions on destroying
            {
                return preview[0] == 0 && preview[1] == 0 && preview[2] == 0;
            }
            else
            {
                // Only the listed types must be cleared, so an empty list yields true.
                bool result = true;
                foreach (IslandPieceType type in invaderTypes)
                {
                    if (type == IslandPieceType.City)
                    {
                        result &= preview[2] == 0;
                    }
                    else if (type == IslandPieceType.Town)
                    {
                        result &= preview[1] == 0;
                    }
                    else if (type == IslandPieceType.Explorer)
                    {
                        result &= preview[0] == 0;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Each land is previewed from its current state on its own, and their fear amounts are
        /// added up.
        /// </summary>
        public int GetPossibleFearFromRavage(List<LandController> landsToRavage, bool ignoreInvaderDamage = false)
        {
            int fear = 0;
            foreach (LandController landToRavage in landsToRavage)
            {
                //checking pre-ravage so we can see max number of invaders dahan could destroy
                int[] preview = GetRavagePreviewForLand(landToRavage, ignoreInvaderDamage:ignoreInvaderDamage);
                fear += preview[5];
            }
            return fear;
        }

        /// <summary>
        /// Returns the terror level card one above the current level, or null when the deck has
        /// none.
        /// </summary>
        public TerrorLevelCardController GetNextTerrorLevelCard()
        {
            IEnumerable<TerrorLevelCardController> fearCards = FearDeck.TerrorLevelCardControllers;
            int nextTerrorLevel = TerrorLevel + 1;
            return fearCards.Where(t => t.TerrorLevel == nextTerrorLevel).FirstOrDefault();
        }

        public int? GetFearRequiredForNextTerrorLevel()
        {
            TerrorLevelCardController nextTerrorLevelCard = GetNextTerrorLevelCard();

            // For example, with the next terror card 2 cards from the top, 4 fear per card and 3
            // fear generated, (2 + 1) * 4 - 3 = 9 more fear is needed. When no next card exists,
            // the result is null.
            if(nextTerrorLevelCard != null)
            {
                //Get required amount of fear: number of fear cards to advance card * fear for fear card - generated fear as of now
                return ((FearDeck.GetCountFromTopOfLocation(nextTerrorLevelCard) + 1) * Game.FearRequiredForFearCard - FearGenerated);
            }
            return null;
        }

        public bool IsInvadersDestroyedWinPossible(List<LandController> landsToRavage)
        {
            // Any controller that answers this ask blocks the win check outright.
            if(FindControllersInList(AskType.PreventInvadersDestroyedWinCondition).Any())
            {
                return false;
            }

            // Only the piece types named by the current terror level's conditions must be removed
            // for this win.
            List<IslandPieceType> invaderTypes = GetInvaderTypesPreventingVictory(TerrorLevelCardController);
            IEnumerable<LandController> landsWithInvaders = FindLandControllers(null, (LandController l) => l.HasInvaders(invaderTypes), false);
            // The win needs every ravaged land to clear those types and every land that still
            // holds them to be among the lands ravaged.
            bool hasWin =   landsToRavage.All(l => CanDahanDestroyAllInvaders(l, invaderTypes)) 
                            && landsToRavage.ContainsAll(landsWithInvaders);

            int possibleFear = GetPossibleFearFromRavage(landsToRavage);
            int? fearNeeded = GetFearRequiredForNextTerrorLevel();

            int nextTerrorLevel = TerrorLevel + 1;
            // If ravage fear could advance the terror level, the next level's looser conditions
            // are tried. Level 4 is left to the terror-victory check. A null fear requirement
            // makes the comparison false.
            if ( !hasWin && nextTerrorLevel != 4 && possibleFear >= fearNeeded)
                {
                TerrorLevelCardController nextTerrorLevelCard = GetNextTerrorLevelCard();
                if (nextTerrorLevelCard != null)
                {
                    List<IslandPieceType> nextTerrorInvaderTypes = GetInvaderTypesPreventingVictory(nextTerrorLevelCard);
                    if (landsToRavage.All(l => CanDahanDestroyAllInvaders(l, nextTerrorInvaderTypes)))
                    {
                        hasWin = true;
                    }
                }
            }
            return hasWin;
        }

        /// <summary>
        /// The terror win applies only when reaching level 4 and the previewed fear covers the
        /// requirement. With a null requirement it is false.
        /// </summary>
        public bool IsTerrorWinPossible(Dictionary<LandController, int[]> ravagePreviews)
        {
            if (FindControllersInList(AskType.PreventTerrorVictoryWinCondition).Any())
            {
                return false;
            }

            int nextTerrorLevel = TerrorLevel + 1;
            int? fearNeeded = GetFearRequiredForNextTerrorLevel();
            int totalFear = ravagePreviews.Values.Sum(p => p[5]);
            return nextTerrorLevel == 4 &&  totalFear >= fearNeeded;
        }

        public bool CanRavagesBeAutoResolved(List<LandController> allLandsToRavage, bool ignoreInvaderDamage = false)
        {
            // When ignoreInvaderDamage is set, every land is kept without checking
            // CanLandBeRavaged.
            List<LandController> landsToRavage = allLandsToRavage.Where(l => ignoreInvaderDamage || CanLandBeRavaged(l)).ToList(); // Only lands that will be ravaged matter

            // If there's only one land-to-ravage there can be no sequence that has a better result than the others,
            // it is always best to ravage that one land
            if (landsToRavage.Count() == 1) // Size 1 is a total edge case don't want it to break if it's 0
            {
                return true;
            }

            // If invaders can be destroyed the order in which lands are ravaged matters
            Dictionary<LandController, int[]> previews = new Dictionary<LandController, int[]>();
            // Previews are taken before any ravage resolves, so each assumes the board as it is
            // now.
            foreach (LandController landToRavage in landsToRavage)
            {
                //checking pre-ravage so we can see max number of invaders dahan could destroy
                int[] preview = GetRavagePreviewForLand(landToRavage, ignoreInvaderDamage: ignoreInvaderDamage);
                previews.Add(landToRavage, preview);
            }

            # region Add Blight
            //if there are only as many lands to ravage as blight, can't choose where to put blight
            IEnumerable<LandController> landsThatWillBlight = landsToRavage.Where(l => previews[l][4] > l.NumberOfBlight); // Blight greater than blight currently on the land
            bool anyLandsToRavageHaveBlight = landsThatWillBlight.Any(l => l.HasBlight); //becomes important with cascading blight
            #endregion

            # region Device Preventing Auto Ravage
            //finally check for any special device preventing auto ravage explicitly.
            //e.g. the medicine bag from that one scenario and the card that add extra ravage decisions
            KeyValuePair<BaseController, bool>? customNoAutoRavage = AskControllersForFirstAnswer<bool>(
                AskType.PreventsAutoResolvingRavage,
                b => b.AskIfPreventsAutoRavage(landsToRavage));
            // The first controller to answer decides. An answer of true means auto-resolving is
            // not allowed.
            if (customNoAutoRavage.HasValue)
            {
                return !customNoAutoRavage.Value.Value;
            }
            #endregion

            // Loss by blight is assumed possible when the lands gaining blight would use up all
            // blight left on the blight card.
            bool isBlightLoss = landsThatWillBlight.Count() >= BlightCardController.BlightLocation.NumberOfBlight;
            // A spirit counts as destroyed when every piece of its presence sits in a land about
            // to gain blight.
            bool hasSpiritBeenDestroyed = SpiritControllers.Any(s => s.PresenceOnIsland.All(p => landsThatWillBlight.Contains(p.OwnerLandController)));

            //see if any custom device would add a lose from ravage
            bool canLoseFromRavage = false;
            KeyValuePair<BaseController, bool>? addedLoseRavage = AskControllersForFirstAnswer<bool>(
                AskType.AddExtraLoseCondition,
                b => b.AskIfCanLoseFromRavage(landsToRavage, ignoreInvaderDamage));
            if (addedLoseRavage.HasValue)
            {
                canLoseFromRavage = addedLoseRavage.Value.Value;
            }

            bool mightInvaderDestroyWin = IsInvadersDestroyedWinPossible(landsToRavage);
            bool mightTerrorWin = IsTerrorWinPossible(previews);

            //see if any custom device would add another win condition
            bool hasAddedWinCondition = false;
            KeyValuePair<BaseController, bool>? addedWinRavage = AskControllersForFirstAnswer<bool>(
                AskType.AddExtraWinCondition,
                b => b.AskIfCanWinFromRavage(landsToRavage, ignoreInvaderDamage));
            if (addedWinRavage.HasValue)
            {
                hasAddedWinCondition = addedWinRavage.Value.Value;
            }

            bool canLoseByRavage = isBlightLoss || hasSpiritBeenDestroyed || canLoseFromRavage;
            bool hasPotentialWin = mightInvaderDestroyWin || mightTerrorWin || hasAddedWinCondition;

            // The player must choose the order when blight could cascade from an already blighted
            // land, or when both a loss and a win are possible, because order could then decide
            // the outcome.
            if(anyLandsToRavageHaveBlight || (canLoseByRavage && hasPotentialWin))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// True when some cancel effect cancels this invader action, or some skip effect skips it
        /// in this state type.
        /// </summary>
        public bool DoAnyStatusEffectsPreventInvaderAction(InvaderAction action, CancelActionType cancelActionType, StateType stateType)
        {
            // The effect list is copied first, so the filtering works on a snapshot.
            return StatusEffectControllers
                .ToList()
                .Where(se =>
                        (se as CancelActionStatusEffectController ?? null) != null && (se as CancelActionStatusEffectController).ShouldCancelInvaderAction(action)
                        || (se as SkipInvaderActionsStatusEffectController ?? null) != null && (se as SkipInvaderActionsStatusEffectController).ShouldSkip(action, stateType)
                        ).Any();
        }

        public List<PowerCardController> GetPowerCardsPlayedThisTurn(SpiritController specificSpirit = null)
        {
            // Plays and unplays this turn are collected separately, filtered to one spirit when
            // one is given.
            IEnumerable<PowerCard> cards = Journal.FindJournalEntriesThisTurn<PlayPowerCardJournalEntry>(ppc => !ppc.WasCardUnplayed && (specificSpirit == null || ppc.SpiritPlayingCard == specificSpirit.Spirit)).Select(ppc => ppc.PowerCardPlayed);
            IEnumerable<PowerCard> cardsUnplayed = Journal.FindJournalEntriesThisTurn<PlayPowerCardJournalEntry>(ppc => ppc.WasCardUnplayed && (specificSpirit == null || ppc.SpiritPlayingCard == specificSpirit.Spirit)).Select(ppc => ppc.PowerCardPlayed);

            List<PowerCardController> playedCards = new List<PowerCardController>();

            // A card counts only when it was played more times than it was unplayed. For example,
            // played twice and unplayed once, it is still in play and is listed once.
            foreach(PowerCard card in cards.Distinct())
            {
                int timesPlayed = cards.Where(pc => pc == card).Count();
                int timesUnplayed = cardsUnplayed.Where(pc => pc == card).Count();
                if(timesPlayed > timesUnplayed)
                {
                    PowerCardController powerCardController = FindPowerCardController(card.Identifier);
                    playedCards.Add(powerCardController);
                }
            }

            return playedCards;
        }

        public bool WasPowerModifiedBySource(BaseController source, PowerController power)
        {
            // True when this source modified the power at least once this turn.
            return Journal.FindJournalEntriesThisTurn<ModifyPowersJournalEntry>(mp => mp.PowersModified.Contains(power.Power)).Where(m => m.ModifySource == source.BaseModel).Any();
        }

        public int GetAllDamageToDahanThisGame()
        {
            // Entries are matched by substring in the target identifiers. Only the distribution
            // values whose keys contain "Dahan" are added, so mixed entries count just their dahan
            // part.
            return Journal.FindJournalEntries<DealDamageJournalEntry>(ddje => ddje.DamageTargetIdentifiers.Any(s => s.Contains("Dahan"))).Select(ddje => ddje.DamageDistribution).Select(d => d.Where(kvp => kvp.Key.Contains("Dahan")).Sum(kvp => kvp.Value)).Sum();
        }

        public int GetAllDamageToInvadersThisGame()
        {
            // Same approach, counting keys that contain any of the three invader type names.
            return Journal.FindJournalEntries<DealDamageJournalEntry>(ddje => ddje.DamageTargetIdentifiers.Any(s => s.Contains("Explorer") || s.Contains("Town") || s.Contains("City"))).Select(ddje => ddje.DamageDistribution).Select(d => d.Where(kvp => kvp.Key.Contains("Explorer") || kvp.Key.Contains("Town") || kvp.Key.Contains("City")).Sum(kvp => kvp.Value)).Sum();
        }

        public int GetAllDamageToLandsThisGame()
        {
            // Same approach, counting keys that contain one of the four land type names.
            return Journal.FindJournalEntries<DealDamageJournalEntry>(ddje => ddje.DamageTargetIdentifiers.Any(s => s.Contains("Sands") || s.Contains("Mountain") || s.Contains("Jungle") || s.Contains("Wetland"))).Select(ddje => ddje.DamageDistribution).Select(d => d.Where(kvp => kvp.Key.Contains("Sands") || kvp.Key.Contains("Mountain") || kvp.Key.Contains("Jungle") || kvp.Key.Contains("Wetland")).Sum(kvp => kvp.Value)).Sum();
        }
    }
}
