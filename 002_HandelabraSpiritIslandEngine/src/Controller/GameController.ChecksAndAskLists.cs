/*
 * Answers rule queries for the game controller by starting from a base value on the model and
 * letting controllers registered under an AskType in _askList override or adjust it. Query methods
 * that ask for a first answer take the first non-null answer in list order, so registration order
 * decides precedence; modifier methods sum every non-null answer. The rest of the code totals
 * values from the Journal, checks element thresholds, evaluates endings, and toggles Activations.
 * It also keeps the Triggers list and runs element gains and blight flips as coroutines, each
 * built, passed to ExhaustCoroutine and then yielded through StartCoroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public partial class GameController
    {
        public int GetAllFearGeneratedThisGame()
        {
            // Only entries with a positive amount are summed, so reductions never lower the total;
            // entries of +2, -1 and +3 give 5.
            return Journal.FindJournalEntries<AdjustFearGeneratedJournalEntry>(
                afgje => afgje.AmountOfFearGenerated > 0).Sum(afgje => afgje.AmountOfFearGenerated);
        }

        public int GetAllElementsGainedThisGame(ElementType elementType)
        {
            // An entry can list the same element more than once, so entries are first filtered by
            // Contains and then every matching element inside each one is counted.
            var gainElementsJournalEntries = Journal.FindJournalEntries<GainElementsJournalEntry>(geje => geje.Elements.Contains(elementType));
            int count = 0;
            foreach (var elementList in gainElementsJournalEntries)
            {
                // For entries [Fire, Fire, Water] and [Fire], a Fire query adds 2 and then 1,
                // returning 3.
                count += elementList.Elements.Where(e => e == elementType).Count();
            }
            return count;
        }

        /// <summary>
        /// The threshold is met only when every one of the eight element counts reaches its cost;
        /// elementsInUse is passed unchanged to each count.
        /// </summary>
        public bool DoesSpiritMeetThreshold(SpiritController spirit, PowerElementOption threshold, Dictionary<ElementType, int> elementsInUse = null)
        {
            int sunCount = spirit.GetNumberOfElements(ElementType.Sun, elementsInUse);
            int moonCount = spirit.GetNumberOfElements(ElementType.Moon, elementsInUse);
            int fireCount = spirit.GetNumberOfElements(ElementType.Fire, elementsInUse);
            int airCount = spirit.GetNumberOfElements(ElementType.Air, elementsInUse);
            int waterCount = spirit.GetNumberOfElements(ElementType.Water, elementsInUse);
            int earthCount = spirit.GetNumberOfElements(ElementType.Earth, elementsInUse);
            int plantCount = spirit.GetNumberOfElements(ElementType.Plant, elementsInUse);
            int animalCount = spirit.GetNumberOfElements(ElementType.Animal, elementsInUse);

            // A single shortfall fails the check: with CostFire 2 and CostAir 1, a spirit with 3
            // Fire and 0 Air returns false.
            if (threshold.CostSun <= sunCount &&
                threshold.CostMoon <= moonCount &&
                threshold.CostFire <= fireCount &&
                threshold.CostAir <= airCount &&
                threshold.CostWater <= waterCount &&
                threshold.CostEarth <= earthCount &&
                threshold.CostPlant <= plantCount &&
                threshold.CostAnimal <= animalCount)
            {
                return true;
            }

            return false;
        }

        public IEnumerator CheckPresenceTrackNodesForElements(BaseController source,
            IEnumerable<PresenceTrackNodeController> nodesToCheck, bool shouldAllowElementChoiceImmediately = false)
        {
            // Only presence track nodes whose TrackNodeType is Element are considered; every other
            // node in nodesToCheck is ignored.
            var elementNodes = nodesToCheck.Where(o => o.IsPresenceTrackNode && o.ToPresenceTrackNode().TrackNodeType == TrackNodeType.Element);

            // Nodes with a non-empty ElementTypes grant those exact elements. A node whose
            // ElementTypes is non-null but empty fits neither this group nor the any-element
            // group, so it grants nothing.
            var oneElements = elementNodes.Where(o => o.ToPresenceTrackNode().ElementTypes != null && o.ToPresenceTrackNode().ElementTypes.Any());
            // A null ElementTypes marks a node whose owner picks the element.
            var anyElements = elementNodes.Where(o => o.ToPresenceTrackNode().ElementTypes == null);

            foreach (var node in oneElements)
            {
                var elementNode = node.ToPresenceTrackNode();
                var owner = elementNode.OwnerSpiritController;
                // Fixed elements are granted to the node's owning spirit with the node as the
                // source, one action per node in the order nodesToCheck yields them.
                var gainAction = GainElements(elementNode, elementNode.OwnerSpiritController, elementNode.ElementTypes);
                var coroutine = DoAction(gainAction);
                ExhaustCoroutine(coroutine);
                yield return StartCoroutine(coroutine);
            }

            foreach (var node in anyElements)
            {
                var elementNode = node.ToPresenceTrackNode();
                var spirit = elementNode.OwnerSpiritController;

                // While the owner is still in its Grow status during the spirit phase, choice
                // nodes are skipped entirely, with no choice made and no status effect created.
                if (IsCurrentState(StateType.SpiritPhase) && spirit.SpiritPhaseStatus == SpiritPhaseStatus.Grow)
                {
                    continue;
                }

                // The status effect is the fallback: it is created unless an immediate choice
                // below actually produced elements.
                bool shouldCreateStatusEffect = true;
                if (shouldAllowElementChoiceImmediately)
                {
                    // The owner is asked to choose exactly one element through an activation that
                    // runs exclusively for this node.
                    var chooseAct = CreateChooseElementsActivation(elementNode, spirit, 1);

                    var coroutine = ActivateExclusive(elementNode, chooseAct.ToEnumerable());

                    ExhaustCoroutine(coroutine);
                    yield return StartCoroutine(coroutine);

                    // If the choice comes back null or empty, the flag stays true and the status
                    // effect below is still created, so the element is not lost.
                    if (chooseAct.ElementsChosen != null && chooseAct.ElementsChosen.Any())
                    {
                        var gainAction = GainElements(elementNode, spirit, chooseAct.ElementsChosen);
                        var gainCoroutine = DoAction(gainAction);
                        ExhaustCoroutine(gainCoroutine);
                        yield return StartCoroutine(gainCoroutine);

                        shouldCreateStatusEffect = false;
                    }
                }

                if (shouldCreateStatusEffect)
                {
                    // Created with both the node view and the node controller, so the choice is
                    // deferred rather than resolved now.
                    var coroutine = CreateChooseElementsStatusEffect(elementNode, node);

                    ExhaustCoroutine(coroutine);
                    yield return StartCoroutine(coroutine);
                }
            }
        }

        /// <summary>
        /// Flips the blight card once its location holds no blight, but only for cards set to flip
        /// when empty. CheckForGameOver treats an empty, flipped card as a loss.
        /// </summary>
        public IEnumerator CheckForNoMoreBlight(BaseController source)
        {
            if (BlightCardController.BlightLocation.NumberOfBlight == 0 &&
                BlightCardController.ShouldFlipWhenHasNoBlight)
            {
                var flipAction = FlipCard(source, BlightCardController);
                var coroutine = DoAction(flipAction);
                ExhaustCoroutine(coroutine);
                yield return StartCoroutine(coroutine);
            }
        }

        /// <summary>
        /// Returns null while the game continues. Win checks run first: a terror victory takes
        /// priority over destroyed invaders. Loss checks run after, and a loss that coincides with
        /// a win becomes WinSacrificeVictory. For example, terror level 4 during an active state
        /// with one spirit lacking presence returns WinSacrificeVictory.
        /// </summary>
        public EndingResult? CheckForGameOver()
        {
            EndingResult? endingResult = null;

            // Any controller in this list suppresses the invaders-destroyed win even when the
            // victory conditions hold.
            var winConditionRemovers = FindControllersInList(AskType.PreventInvadersDestroyedWinCondition);

            // Terror victory needs TerrorLevel to equal exactly 4 and no controller registered to
            // prevent it.
            if (!FindControllersInList(AskType.PreventTerrorVictoryWinCondition).Any()
                && this.TerrorLevel == 4)
            {
                endingResult = Engine.EndingResult.WinTerrorVictory;
            }
            else if (!winConditionRemovers.Any()
                && HaveSpiritsMetVictoryConditions())
            {
                endingResult = Engine.EndingResult.WinInvadersDestroyed;
            }

            // The presence loss is checked only while a state is active, so with a null
            // StateController or StateType None a spirit without presence does not end the game.
            if (this.StateController != null
                && this.StateController.StateType != StateType.None
                && !DoAllSpiritsHavePresenceOnIsland())
            {
                if (endingResult != null)
                {
                    endingResult = Engine.EndingResult.WinSacrificeVictory;
                }
                else
                {
                    endingResult = Engine.EndingResult.LoseSpiritDestroyed;
                }
            }
            else if (BlightCardController.BlightLocation.NumberOfBlight == 0 &&
                (!BlightCardController.ShouldFlipWhenHasNoBlight || BlightCardController.IsFlipped))
            {
                if (endingResult != null)
                {
                    endingResult = Engine.EndingResult.WinSacrificeVictory;
                }
                else
                {
                    endingResult = Engine.EndingResult.LoseTooMuchBlight;
                }
            }

            return endingResult;
        }

        private bool DoAllSpiritsHavePresenceOnIsland()
        {
            // Counts distinct owners among all presences on the island; with 3 spirits and
            // presence owned by only two of them, 2 != 3 and this returns false.
            return IslandController.PresenceControllers.Select(p => p.OwnerSpiritController).Distinct().Count() == NumberOfSpirits; 
        }
        
        /// <summary>
        /// Starts true, so an empty VictoryConditions list counts as met. Condition values other
        /// than the three handled cases leave the result unchanged.
        /// </summary>
        private bool HaveSpiritsMetVictoryConditions()
        {
            bool allConditionsMet = true;

            foreach (var condition in this.TerrorLevelCardController.VictoryConditions)
            {
                switch (condition)
                {
                    case VictoryCondition.NoCities:
                        // Any remaining city on the island fails NoCities; the towns and explorers
                        // checks below work the same way.
                        if(IslandController.Invaders.Where(i => i.IsCity).Any())
                        {
                            allConditionsMet = false;
                        }
                        break;
                    case VictoryCondition.NoTowns:
                        if (IslandController.Invaders.Where(i => i.IsTown).Any())
                        {
                            allConditionsMet = false;
                        }
                        break;
                    case VictoryCondition.NoExplorers:
                        if (IslandController.Invaders.Where(i => i.IsExplorer).Any())
                        {
                            allConditionsMet = false;
                        }
                        break;
                }

                // Stops at the first unmet condition, since the result can no longer become true.
                if (!allConditionsMet)
                {
                    break;
                }
            }

            return allConditionsMet;
        }

        /// <summary>
        /// Disables or enables an activation depending on if 
        /// its criteria is met.
        /// </summary>
        public void CheckForActivationEnabledChanges(GameAction action = null)
        {
            // Both lists are computed before any change is applied, so enabling the first group
            // cannot shift which activations land in the second group.
            List<Activation> disabledActivations = Activations.Where(a => !a.IsEnabled && a.BaseShouldBeEnabledNow()).ToList();
            List<Activation> enabledActivations = Activations.Where(a => a.IsEnabled && !a.BaseShouldBeEnabledNow()).ToList();

            if (disabledActivations.Any())
            {
                // Activations that are disabled but whose BaseShouldBeEnabledNow now returns true
                // are enabled; the next call disables the reverse case.
                SetActivationsEnabled(null, disabledActivations, true, false);
            }

            if (enabledActivations.Any())
            {
                SetActivationsEnabled(null, enabledActivations, false, false);
            }
        }

        public void AddToAskList(AskType askType, BaseController controller)
        {
            // Only AskTypes already present as keys in _askList accept controllers. An unknown
            // type is logged as a warning and the controller is not registered.
            if (_askList.ContainsKey(askType))
            {
                _askList[askType].Add(controller);
            }
            else
            {
                Log.Warning($"Attempted to add a controller to a non-existant AskType list: {askType.ToString()}");
            }
        }

        public void RemoveFromAskList(AskType askType, BaseController controller)
        {
            // The warning is logged both for an unknown AskType and for a controller missing from
            // an existing list, although the message mentions only the list.
            if (_askList.ContainsKey(askType) && _askList[askType].Contains(controller))
            {
                _askList[askType].Remove(controller);
            }
            else
            {
                Log.Warning($"Attempted to remove a controller to a non-existant AskType list: {askType.ToString()}");
            }
        }

        /// <summary>
        /// Removes controller from all ask lists.
        /// </summary>
        public void RemoveFromAllAskLists(BaseController controller)
        {
            // Removes one occurrence per list and skips lists without the controller silently,
            // unlike RemoveFromAskList.
            foreach (var list in _askList.Values)
            {
                if (list.Contains(controller))
                {
                    list.Remove(controller);
                }
            }
        }

        private int AskForSum(AskType askType, Func<BaseController, int?> questionToAsk, Func<BaseController, bool> controllerCriteria = null)
        {
            // Adds every non-null answer, so with no registered or answering controllers the sum
            // is 0.
            return AskControllersForAllAnswers<int>(askType, questionToAsk, controllerCriteria).Select(kvp => kvp.Value).Sum();
        }

        /// <summary>
        /// Returns the first controller in list order, after optional filtering, whose answer is
        /// non-null, paired with that answer. It returns null for an unknown AskType or when nobody
        /// answers.
        /// </summary>
        private KeyValuePair<BaseController, T>? AskControllersForFirstAnswer<T>(AskType askType, Func<BaseController, T?> questionToAsk, Func<BaseController, bool> controllerCriteria = null) where T : struct, IComparable
        {
            if (_askList.ContainsKey(askType))
            {
                var controllers = _askList[askType];

                if (controllerCriteria == null)
                {
                    controllerCriteria = e => true;
                }
                else
                {
                    controllers = controllers.Where(controllerCriteria).ToList();
                }

                foreach (var controller in controllers)
                {
                    // A null answer means the controller has no opinion, so the search moves on to
                    // the next controller.
                    var lastAnswer = questionToAsk(controller);

                    if (lastAnswer != null)
                    {
                        return new KeyValuePair<BaseController, T>(controller, lastAnswer.Value);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Collects every non-null answer keyed by its controller; an unknown AskType or no answers
        /// gives an empty dictionary.
        /// </summary>
        private Dictionary<BaseController, T> AskControllersForAllAnswers<T>(AskType askType, Func<BaseController, T?> questionToAsk, Func<BaseController, bool> controllerCriteria = null) where T : struct, IComparable
        {
            var dictionary = new Dictionary<BaseController, T>();

            if (_askList.ContainsKey(askType))
            {
                // Filtering goes through FindControllersInList, which is reached only after the
                // ContainsKey check.
                var controllers = FindControllersInList(askType, controllerCriteria);

                foreach (var controller in controllers)
                {
                    var answer = questionToAsk(controller);

                    if (answer != null)
                    {
                        dictionary.Add(controller, answer.Value);
                    }
                }
            }

            return dictionary;
        }

        /// <summary>
        /// Indexes _askList directly, without the ContainsKey guard used elsewhere, so askType must
        /// already be a key.
        /// </summary>
        public IEnumerable<BaseController> FindControllersInList(AskType askType, Func<BaseController, bool> controllerCriteria = null)
        {
            var controllers = _askList[askType];

            if (controllerCriteria == null)
            {
                controllerCriteria = e => true;
            }
            else
            {
                // With criteria, a new filtered list is returned; without criteria, the list
                // stored in _askList itself is returned.
                controllers = controllers.Where(controllerCriteria).ToList();
            }

            return controllers;
        }

        /// <summary>
        /// A null land gets no adjustment, which is 0.
        /// </summary>
        private int AskForAdjustDefenseValue(LandController land)
        {
            int defenseAdjustment = 0;

            if (land != null)
            {
                defenseAdjustment = AskForSum(AskType.DefenseValueAdjustment, c => c.AskForDefenseValueAdjustment(land));
            }

            return defenseAdjustment;
        }

        private StateController AskForNextStateController(StateController usualNextStateController)
        {
            // Asks registered controllers in list order for a replacement of the usual next state;
            // the first non-null one wins.
            foreach (var controller in _askList[AskType.NextStateController])
            {
                var nsc = controller.AskForNextStateController(this.StateController, usualNextStateController);

                if (nsc != null)
                {
                    return nsc;
                }
            }
 
            // Null means no controller replaced the usual next state.
            return null;
        }

        /// <summary>
        /// Unlike the land queries below, a null land is not checked here and is passed straight to
        /// the controllers.
        /// </summary>
        private bool? AskIfShouldBuildInLand(LandController land)
        {
            var question = AskControllersForFirstAnswer(AskType.ShouldBuildInLand,
                        c => c.AskIfShouldBuildInLand(land));

            if(question.HasValue)
            {
                return question.Value.Value;
            }
            
            return null;
        }

        /// <summary>
        /// Allows all cards with the correct AskType to answer and return if the land
        /// contains a sacred site of the given spirit.
        /// </summary>
        private bool? AskIfLandContainsSacredSiteOfSpirit(LandController land, SpiritController spirit, bool forPowerTargeting = false)
        {
            bool? answer = null;

            if (land != null)
            {
                var firstAnswer = AskControllersForFirstAnswer(AskType.SacredSite,
                        c => c.AskIfContainsSacredSite(spirit, land, forPowerTargeting));

                if (firstAnswer != null)
                {
                    answer = firstAnswer.Value.Value;
                }
            }

            return answer;
        }

        /// <summary>
        /// Allows all cards with the correct AskType to check if a card is a slow or not.
        /// </summary>
        private bool? AskForPowerSpeed(BaseController source, PowerController power)
        {
            bool? answer = null;

            if (power != null)
            {
                var firstAnswer = AskControllersForFirstAnswer(AskType.PowerSpeed,
                    c => c.AskForPowerSpeed(source, power));

                if(firstAnswer != null)
                {
                    answer = firstAnswer.Value.Value;
                }
            }

            return answer;
        }

        /// <summary>
        /// A null result keeps the land's printed LandType in GetLandType.
        /// </summary>
        private LandType? AskLandType(LandController land)
        {
            LandType? answer = null;

            if (land != null)
            {
                var firstAnswer = AskControllersForFirstAnswer(AskType.LandType,
                    c => c.AskForLandType(land));

                if (firstAnswer != null)
                {
                    answer = firstAnswer.Value.Value;
                }
            }

            return answer;
        }

        /// <summary>
        /// There is no null check on land here; the land is handed to each controller as is.
        /// </summary>
        private bool? AskIfLandIsInPlay(BaseController source, LandController land)
        {
            bool? answer = null;

            var firstAnswer = AskControllersForFirstAnswer(AskType.LandInPlay,
                c => c.AskIfLandIsInPlay(source, land));

            if (firstAnswer != null)
            {
                answer = firstAnswer.Value.Value;
            }

            return answer;
        }

        /// <summary>
        /// Returns null for a null land or when nobody answers; CanLandBeRavaged treats null as
        /// allowed.
        /// </summary>
        private bool? AskIfLandCanBeRavaged(LandController land)
        {
            if (land != null)
            {
                var firstAnswer = AskControllersForFirstAnswer(AskType.LandCanBeRavaged,
                    c => c.AskIfLandCanBeRavaged(land));

                if(firstAnswer != null)
                {
                    return firstAnswer.Value.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// Same pattern as AskIfLandCanBeRavaged; null means no controller forbids blight.
        /// </summary>
        private bool? AskIfLandCanBeBlighted(LandController land)
        {
            if (land != null)
            {
                var firstAnswer = AskControllersForFirstAnswer(AskType.LandCanBeBlighted,
                    c => c.AskIfLandCanBeBlighted(land));

                if (firstAnswer != null)
                {
                    return firstAnswer.Value.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// A null presence returns null; forPowerTargeting is passed through so controllers can
        /// answer differently for targeting.
        /// </summary>
        private bool? AskIfSpiritOwnsPresence(SpiritController spirit, PresenceController presence, bool forPowerTargeting = false)
        {
            bool? answer = null;

            if (presence != null)
            {
                var firstAnswer = AskControllersForFirstAnswer(AskType.SpiritOwnsPresence,
                    c => c.AskIfSpiritOwnsPresence(spirit, presence, forPowerTargeting));

                if (firstAnswer != null)
                {
                    answer = firstAnswer.Value.Value;
                }
            }

            return answer;
        }

        /// <summary>
        /// Range answers are added together rather than taking the first one, so several
        /// controllers stack: +1 and +2 give 3. It returns null when no controller answers, so
        /// GetPowerRange leaves the range alone.
        /// </summary>
        private int? AskModifiedPowerRange(PowerController power)
        {
            int? answer = null;

            if (power != null)
            {
                var answers = AskControllersForAllAnswers(AskType.PowerRange,
                    c => c.AskPowerRange(power));

                if(answers != null && answers.Any())
                {
                    answer = answers.Values.Sum();
                }
            }

            return answer;
        }

        /// <summary>
        /// With no answer, DoDahanDealSimultaneousDamage falls back to false.
        /// </summary>
        private bool? AskIfDahanDealSimultaneousDamage(LandController land)
        {
            bool? answer = null;

            var firstAnswer = AskControllersForFirstAnswer(AskType.DahanSimultaneousDamage,
                c => c.AskIfDahanDealSimultaneousDamage(land));

            if (firstAnswer != null)
            {
                answer = firstAnswer.Value.Value;
            }

            return answer;
        }

        /// <summary>
        /// Sums every answering controller's adjustment for this move, or returns null when none
        /// answers.
        /// </summary>
        private int? AskForIslandPieceHealthAdjustmentsForMove(IslandPieceController piece, LocationController origin, LocationController destination)
        {
            int? answer = null;

            var answers = AskControllersForAllAnswers(AskType.IslandPieceHealthAdjustment,
                    c => c.AskForIslandPieceHealthAdjustment(piece, origin, destination));

            if (answers != null && answers.Any())
            {
                answer = answers.Values.Sum();
            }

            return answer;
        }

        /// <summary>
        /// Only the first non-null answer counts. A first answer of false returns null even if a
        /// later controller would answer true, and a true answer returns the controller that claims
        /// the ending.
        /// </summary>
        private BaseController AskForControllersWithReplacementEndings(EndingResult endingResult)
        {
            var firstAnswer = AskControllersForFirstAnswer(AskType.ReplacesEnding,
                c => c.AskIfShouldReplaceEnding(endingResult));

            if (firstAnswer != null)
            {
                if (firstAnswer.Value.Value)
                {
                    return firstAnswer.Value.Key;
                }
            }

            return null;
        }

        /// <summary>
        /// When no controller answers, damage is real, which is false.
        /// </summary>
        private bool AskIfDamageShouldBePretend(BaseController source, List<DamageSource> damageSources, bool setDamageInstead)
        {
            var firstAnswer = AskControllersForFirstAnswer(AskType.MakesDamagePretend,
                c => c.AskIfDamageShouldBePretend(source, damageSources, setDamageInstead));

            if(firstAnswer != null)
            {
                return firstAnswer.Value.Value;
            }

            return false;
        }

        public ITrigger AddTrigger<T>(BaseController source, Func<T, bool> criteria, Func<T, IEnumerator> response, TriggerTiming triggerTiming, TriggerPriority triggerPriority = TriggerPriority.Standard) where T : GameAction
        {
            // The trigger is appended to Triggers and returned, so the caller holds the handle
            // that RemoveTrigger needs later.
            var trigger = new Trigger<T>(this, source, criteria, response, triggerTiming, triggerPriority);
            Triggers.Add(trigger);
            return trigger;
        }

        public void RemoveTrigger(ITrigger trigger)
        {
            // Removing a trigger that is not registered does nothing.
            if (Triggers.Contains(trigger))
            {
                Triggers.Remove(trigger);
            }
        }

        public bool IsCurrentState(StateType stateType)
        {
            // A null StateController makes the comparison null != stateType, so this returns false
            // rather than throwing.
            return this.StateController?.StateType == stateType;
        }

        /// <summary>
        /// Gets total damage dealt by given island piece controller.
        /// </summary>
        public int GetAmountOfDamageDealtByIslandPiece(IslandPieceController islandPieceController)
        {
            // A null DamageToDeal counts as 0 before adjustments are added.
            int? damage = islandPieceController.IslandPiece.DamageToDeal;

            if (damage == null)
            {
                damage = 0;
            }

            // Every answering controller's adjustment is summed. There is no clamp, so a base of 2
            // with adjustments -1 and -2 returns -1.
            int adjustAmount = AskForSum(AskType.DamageAmountAdjustment, c => c.AskForDamageAmountAdjustment(islandPieceController));

            return (int)damage + adjustAmount;
        }

        /// <summary>
        /// Gets total defense of given land.
        /// </summary>
        public int GetLandDefenseValue(LandController land)
        {
            // The land's own defense entries are added first, then every registered adjustment;
            // for entries 2 and 1 with an adjustment of +1, the result is 4.
            return land.Land.Defense.Select(d => d.Amount).Sum() + AskForAdjustDefenseValue(land);
        }

        /// <summary>
        /// Determines if given land contains a sacred site of a given spirit.
        /// </summary>
        public bool DoesLandContainSacredSiteOfSpirit(LandController land, SpiritController spirit, bool forPowerTargeting = false)
        {
            // By default a sacred site means more than one presence of the spirit, so 2 presences
            // count and 1 does not.
            bool doesContain = land.PresenceOfSpirit(spirit, forPowerTargeting) > 1;
            bool? question = AskIfLandContainsSacredSiteOfSpirit(land, spirit, forPowerTargeting);

            if (question != null)
            {
                // An answer from a controller replaces the presence count in either direction,
                // adding or removing the sacred site.
                doesContain = question.Value;
            }

            return doesContain;
        }

        public bool CanLandBeRavaged(LandController land)
        {
            bool? question = AskIfLandCanBeRavaged(land);

            // Only an explicit false blocks the ravage; no answer allows it.
            return question == null || question == true;
        }

        public bool CanLandBeBlighted(LandController land)
        {
            bool? question = AskIfLandCanBeBlighted(land);

            // Same rule as ravaging: blight is allowed unless a controller answers false.
            return question == null || question == true;
        }

        public bool DoesLandContainSacredSiteOfAnySpirit(LandController land, bool forPowerTargeting = false)
        {
            // Checks spirits in SpiritControllers order and stops at the first spirit with a
            // sacred site there, overrides included.
            foreach(var spiritController in this.SpiritControllers)
            {
                if(DoesLandContainSacredSiteOfSpirit(land, spiritController, forPowerTargeting))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Determines if a power is fast or not. Power cards may interfere with this.
        /// </summary>
        public bool GetPowerSpeed(BaseController source, PowerController power)
        {
            // The power's Speed flag is the default, and a controller's answer replaces it
            // entirely.
            bool isFast = power.Power.Speed;
            bool? question = AskForPowerSpeed(source, power);

            if (question != null)
            {
                isFast = question.Value;
            }

            return isFast;
        }

        public bool IsLandInPlay(BaseController source, LandController land)
        {
            // Ocean lands are out of play by default, and a controller's answer can override that
            // either way.
            bool isInPlay = !land.IsOcean;
            bool? question = AskIfLandIsInPlay(source, land);

            if (question != null)
            {
                isInPlay = question.Value;
            }

            return isInPlay;
        }

        /// <summary>
        /// Gets land type of the given land.
        /// </summary>
        public LandType GetLandType(LandController land)
        {
            LandType landType = land.LandType;
            LandType? question = AskLandType(land);

            if (question != null)
            {
                landType = question.Value;
            }

            return landType;
        }

        /// <summary>
        /// Gets whether Spirit owns the given presence.
        /// </summary>
        public bool DoesSpiritOwnPresence(SpiritController spirit, PresenceController presence, bool forPowerTargeting = false)
        {
            // Ownership defaults to reference equality with the presence's owning spirit before
            // controllers may override it.
            bool ownsPresence = spirit == presence.OwnerSpiritController;
            bool? question = AskIfSpiritOwnsPresence(spirit, presence, forPowerTargeting);

            if (question != null)
            {
                ownsPresence = question.Value;
            }

            return ownsPresence;
        }

        /// <summary>
        /// Gets the range of the given power.
        /// </summary>
        public int? GetPowerRange(PowerController power, int? powerTextRange = null)
        {
            // The base range is replaced by powerTextRange when one is given, and the summed
            // bonuses are then added. For example, RangeDistance 1, text range 2 and bonuses +1
            // and +1 give 4.
            int? range = power.RangeDistance;

            if (powerTextRange != null)
            {
                range = powerTextRange;
            }

            int? bonusRange = AskModifiedPowerRange(power);

            if(bonusRange != null)
            {
                // If range is null, adding a bonus keeps it null, because nullable int arithmetic
                // with a null operand gives null.
                range = range + bonusRange;
            }

            return range;
        }

        /// <summary>
        /// Gets whether Dahan deal simultaneous damage in the provided land.
        /// </summary>
        public bool DoDahanDealSimultaneousDamage(LandController land)
        {
            // Simultaneous damage is off unless a controller answers true.
            bool doContain = false;

            bool? question = AskIfDahanDealSimultaneousDamage(land);

            if (question != null)
            {
                doContain = question.Value;
            }

            return doContain;
        }

        /// <summary>
        /// Gets the total amount of changes to an island pieces health should receive when moving.
        /// Example: Some cards may allow that you always lose one town/city's worth of health whenever
        /// something moves.
        /// </summary>
        public int? GetIslandPieceHealthAdjustmentsForMove(IslandPieceController piece, LocationController origin, LocationController destination)
        {
            // Passes the summed modifier through unchanged; it stays null when no controller
            // answered, which is not the same as an adjustment of 0.
            int? health = null;

            int? modifier = AskForIslandPieceHealthAdjustmentsForMove(piece, origin, destination);

            if (modifier != null)
            {
                health = modifier.Value;
            }

            return health;
        }
    }
}
