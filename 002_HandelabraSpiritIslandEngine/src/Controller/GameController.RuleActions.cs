/*
 * Carries out rule-level game steps as coroutines: per-spirit helpers that let each spirit pick a
 * land and then remove, replace, push or gather island pieces or deal damage there, the Explore
 * step driven by the invader card in the explore slot, damage distribution to invaders, fear
 * generation with fear-card earning, and DoAction, the pipeline that concrete changes pass
 * through. The land-based helpers hand closures for land filtering and per-land activation to
 * EachPlayerSelectsLandAndPerformsAction. Sub-steps are started by calling ExhaustCoroutine and
 * then yielding StartCoroutine.
 */
using System;
using System.Collections;
using Handelabra.SpiritIsland.Engine.Model;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public partial class GameController
    {
        /// <summary>
        /// Lets each spirit pick a land holding matching island pieces and remove pieces there. The
        /// mode depends on which argument is given, checked in this order: a fixed numberOfPieces,
        /// a per-type count from numbersOfTypesToRemove, or a health budget from amountOfHealth. If
        /// none of them is given, one piece is removed per land.
        /// </summary>
        public IEnumerator EachPlayerRemovesIslandPieces(BaseController source, Func<SpiritController, IslandPieceController, bool> pieceCriteria, int? numberOfPieces, Func<SpiritController, LandController, int> amountOfHealth = null, Dictionary<IslandPieceType, int> numbersOfTypesToRemove = null, bool isOptional = false, RuleActionType? ruleActionType = null, Func<SpiritController, LandController, bool> landCriteria = null, bool eliminateOptions = false, string landCriteriaDescription = "lands", string pieceCriteriaDescription = "pieces")
        {
            // Set in the two dynamic modes so the selection re-applies the piece criteria after
            // each removal, because those criteria read counters that change as pieces are
            // removed.
            bool reevaluateCriteria = false;

            int? numberToRemove = 1;

            // Shared closure state: the type of the first piece removed in per-type mode, how many
            // pieces have been removed so far, and further down the health removed so far in
            // health mode. afterActionMethod resets them for the next land.
            IslandPieceType? pieceTypeToRemove = null;
            int numberCurrentlyRemoved = 0;

            int? healthRemoved = null;

            // Change the number to remove depending on what combination of criteria are put in the method
            Func<SpiritController, LandController, PieceController, int, int> dynamicNumberToRemove = null;
            if (numberOfPieces != null)
            {
                numberToRemove = numberOfPieces.Value;
            }
            else if (numbersOfTypesToRemove != null)
            {
                numberToRemove = null;
                // Per-type mode looks up the allowed count from the picked piece's type. Every
                // type that can pass pieceCriteria therefore needs a key, or the dictionary
                // indexer throws KeyNotFoundException. Non-island pieces allow zero.
                dynamicNumberToRemove = (s, l, p, n) => p.IsIslandPiece ? numbersOfTypesToRemove[p.ToIslandPiece().IslandPieceType] : 0;
                reevaluateCriteria = true;
            }
            else if (amountOfHealth != null)
            {
                healthRemoved = 0;
                numberToRemove = null;
                // Health mode adds each picked piece's MaxHealth to healthRemoved and returns the
                // budget left plus the fourth argument. Example: with a budget of 5, a first pick
                // with MaxHealth 2 and 1 passed in, healthRemoved becomes 2 and the result is 5 -
                // 2 + 1 = 4.
                dynamicNumberToRemove = (s, l, p, choicesSoFar) =>
                {
                    if (p.IsIslandPiece)
                    {
                        healthRemoved += p.ToIslandPiece().MaxHealth;

                        return amountOfHealth.Invoke(s, l) - healthRemoved.Value + choicesSoFar;
                    }
                    return 0;
                };
                reevaluateCriteria = true;
            }

            // A piece qualifies when it is an island piece in land l that passes pieceCriteria.
            // Once per-type mode has locked in a type, the piece must also be of that type and its
            // quota must not be used up. When a health budget is set, its MaxHealth must fit in
            // what remains; a null remainingHealth means no health limit.
            Func<SpiritController, LandController, PieceController, bool> fullPieceCriteria = (s, l, p) =>
            {
                // This is for when you're removing pieces until you used all amount of health
                int? remainingHealth = null;
                if (amountOfHealth != null)
                {
                    int amount = amountOfHealth.Invoke(s, l);
                    // If healthRemoved is still null, the lifted subtraction yields null, so no
                    // health limit is applied.
                    remainingHealth = amount - healthRemoved;
                }

                if (p.IsIslandPiece && p.IsInLand(l) && pieceCriteria(s, p.ToIslandPiece()))
                {
                    if (pieceTypeToRemove != null)
                    {
                        if (p.ToIslandPiece().IslandPieceType == pieceTypeToRemove && numbersOfTypesToRemove[pieceTypeToRemove.Value] > numberCurrentlyRemoved)
                        {
                            return remainingHealth == null || p.ToIslandPiece().MaxHealth <= remainingHealth.Value;
                        }
                    }
                    else
                    {
                        return remainingHealth == null || p.ToIslandPiece().MaxHealth <= remainingHealth.Value;
                    }
                }
                return false;
            };

            // Offers a land to a spirit only if some piece in play passes fullPieceCriteria for
            // that land and the optional landCriteria also accepts it.
            Func<SpiritController, LandController, bool> landCriteriaFilter = (s, l) => FindPieceControllersInPlay(p => fullPieceCriteria(s, l, p)).Any(p => p.OwnerLandController == l) && (landCriteria == null || landCriteria(s, l));

            // Allow the result of each "remove pieces" activation to have an effect on itself (e.g. Petrifying Glare)
            Func<BaseController, PieceController, IEnumerator> removePieceResponse = (bc, p) =>
            {
                // Recorded before the removal, so the next criteria check (re-evaluated in
                // per-type mode) limits further picks to this type and counts this piece against
                // its quota.
                if (numbersOfTypesToRemove != null)
                {
                    pieceTypeToRemove = p.ToIslandPiece().IslandPieceType;
                    numberCurrentlyRemoved++;
                }
                return DoAction(RemoveIslandPieces(bc, p.ToEnumerable()));
            };

            // Runs once the spirit has chosen land l. Piece selection is filtered to that land,
            // each chosen piece goes through removePieceResponse, and the dynamic count function
            // is bound to this spirit and land, or is null in fixed-count mode.
            Func<BaseController, SpiritController, LandController, IEnumerator> activationMethod = (bc, s, l) => SelectPiecesAndDoAction(bc, p => fullPieceCriteria(s, l, p), removePieceResponse, SelectPieceReason.RemovePiece, null, numberToRemove, null, isOptional, reevaluateCriteria, null, pieceCriteriaDescription, dynamicNumberToRemove is null ? null : new Func<PieceController, int, int>((p, n) => dynamicNumberToRemove(s, l, p, n)));

            // Called after each land's action to clear the shared counters, so one spirit's
            // removals don't restrict the next. In health mode healthRemoved goes back to 0 rather
            // than null, so the budget check keeps applying. Returning null means there is no
            // follow-up coroutine.
            Func<IEnumerator> afterActionMethod = () =>
            {
                pieceTypeToRemove = null;
                healthRemoved = null;
                if (amountOfHealth != null) healthRemoved = 0;
                numberCurrentlyRemoved = 0;
                return null;
            };

            var eachPlayerSelectsLandAndPerformsAction = EachPlayerSelectsLandAndPerformsAction(
                source,
                landCriteriaFilter,
                activationMethod,
                SelectLocationReason.RemovingInvaders,
                isOptional,
                null,
                eliminateOptions,
                afterActionMethod,
                ruleActionType,
                landCriteriaDescription
            );
            ExhaustCoroutine(eachPlayerSelectsLandAndPerformsAction);
            yield return StartCoroutine(eachPlayerSelectsLandAndPerformsAction);
        }

        /// <summary>
        /// Lets each spirit pick a land with matching island pieces and replace numberToReplace of
        /// them, one by default. For each chosen piece, the replacement type and count are computed
        /// from that piece.
        /// </summary>
        public IEnumerator EachPlayerReplacesIslandPieces(BaseController source, Func<SpiritController, IslandPieceController, bool> pieceCriteria, int? numberOfPieces, Func<IslandPieceController, IslandPieceType> pieceTypeToReplaceWith, Func<IslandPieceController, int> numberOfPiecesToReplaceWith, bool isOptional = false, RuleActionType? ruleActionType = null, Func<SpiritController, LandController, bool> landCriteria = null, string landCriteriaDescription = "lands", string pieceCriteriaDescription = "pieces")
        {
            int numberToReplace = 1;
            if (numberOfPieces != null)
            {
                numberToReplace = numberOfPieces.Value;
            }

            // A piece qualifies when it is an island piece that passes pieceCriteria and sits in a
            // land accepted by the optional landCriteria. Pieces with no owning land are excluded.
            Func<SpiritController, PieceController, bool> fullPieceCriteria = (s, p) => p.IsIslandPiece && pieceCriteria(s, p.ToIslandPiece()) && p.OwnerLandController != null && (landCriteria == null || landCriteria(s, p.OwnerLandController));
            Func<SpiritController, LandController, bool> landCriteriaFilter = (s, l) => FindPieceControllersInPlay(p => fullPieceCriteria(s, p)).Any(p => p.OwnerLandController == l) && (landCriteria == null || landCriteria(s, l));

            // Each replaced piece is passed to both callbacks, so the replacement can differ from
            // piece to piece.
            Func<BaseController, PieceController, IEnumerator> replacePieceResponse = (bc, p) => DoAction(ReplacePieces(bc, p, pieceTypeToReplaceWith(p.ToIslandPiece()), numberOfPiecesToReplaceWith(p.ToIslandPiece())));

            // This comes second, after selecting a land
            Func<BaseController, SpiritController, LandController, IEnumerator> activationMethod = (bc, s, l) => SelectPiecesAndDoAction(bc, p => fullPieceCriteria(s, p), replacePieceResponse, SelectPieceReason.ReplacePiece, null, numberToReplace, null, isOptional, false, null, pieceCriteriaDescription);
            var eachPlayerSelectsLandAndPerformsAction = EachPlayerSelectsLandAndPerformsAction(
                source,
                landCriteriaFilter, // This is first, to select a land
                activationMethod, 
                SelectLocationReason.ReplacingInvaders,
                isOptional,
                null,
                false,
                null,
                ruleActionType, 
                landCriteriaDescription
            );
            ExhaustCoroutine(eachPlayerSelectsLandAndPerformsAction);
            yield return StartCoroutine(eachPlayerSelectsLandAndPerformsAction);
        }

        /// <summary>
        /// Gives each spirit, in SpiritControllers order, a chance to pick one land from those
        /// matching landCriteria and deal amountOfDamage there. A picked land is taken off the list
        /// so no two spirits damage the same land, and the loop stops once no lands remain.
        /// </summary>
        public IEnumerator EachPlayerDealsDamageInLand(BaseController source, Func<LandController, bool> landCriteria, Func<LandController, int> amountOfDamage, bool isOptional, Func<LandController, IEnumerable<DamageSource>> damageSources = null, RuleActionType ruleActionType = RuleActionType.FearAction)
        {
            // Computed once before any spirit chooses, so lands that start or stop matching during
            // the loop are not re-checked.
            List<LandController> lands = FindLandControllers(source, landCriteria).ToList();
            foreach (var spirit in SpiritControllers)
            {
                if (!lands.Any()) break;
                List<SelectLocationActivation> storedResults = new List<SelectLocationActivation>();
                // Reports the damage amount for land locations and null for any other kind of
                // location, so the selection can show an amount per option.
                Func<LocationController, int?> amountOfDamageLocation = l =>
                {
                    if (l.IsLand) return amountOfDamage(l.ToLand());
                    else return null;
                };
                IEnumerator eachPlayerDealsDamageInLandCoroutine = ActivateSelectLocation(
                    source,
                    spirit.ToEnumerable(),
                    lands,
                    SelectLocationReason.DealDamage,
                    storedResults,
                    null,
                    isOptional,
                    null,
                    amountOfDamageLocation,
                    false,
                    ""
                );
                ExhaustCoroutine(eachPlayerDealsDamageInLandCoroutine);
                yield return StartCoroutine(eachPlayerDealsDamageInLandCoroutine);

                // If the spirit declined (possible when isOptional is set), no damage is dealt and
                // the land stays available to later spirits.
                if (DidSelectLand(storedResults, 0))
                {
                    // Deal damage
                    LandController land = GetSelectedLand(storedResults, 0);
                    // Without explicit damageSources, the spirit itself is the damage source.
                    Func<LandController, IEnumerable<DamageSource>> sourcesForLand = damageSources ?? (l => ((DamageSource)spirit).ToEnumerable());

                    // Interestingly, the "player" doesn't know who the damage effect is coming from, unless we actively keep track of it
                    eachPlayerDealsDamageInLandCoroutine = PerformRuleAction(
                        source,
                        bc => DistributeDamage(bc, sourcesForLand(land), amountOfDamage(land), land),
                        ruleActionType
                    );
                    ExhaustCoroutine(eachPlayerDealsDamageInLandCoroutine);
                    yield return StartCoroutine(eachPlayerDealsDamageInLandCoroutine);

                    // Remove this land from the list
                    lands.Remove(land);
                }
            }
        }

        /// <summary>
        /// Lets each spirit pick a land with matching island pieces and push between
        /// minNumberOfPieces and maxNumberOfPieces of them out of it.
        /// </summary>
        public IEnumerator EachPlayerPushesIslandPieces(BaseController source, Func<SpiritController, IslandPieceController, bool> pieceCriteria, int? minNumberOfPieces, int? maxNumberOfPieces, RuleActionType? ruleActionType = null, bool isOptional = false, bool eliminateOptions = false, Func<SpiritController, LandController, bool> targetLandCriteria = null, Func<SpiritController, LandController, LandController, bool> pushToLandCriteria = null, string criteriaDescription = "lands")
        {
            Func<SpiritController, PieceController, bool> fullPieceCriteria = (s, p) => p.IsIslandPiece && pieceCriteria(s, p.ToIslandPiece()) && p.OwnerLandController != null && (targetLandCriteria == null || targetLandCriteria(s, p.OwnerLandController));
            Func<SpiritController, LandController, bool> landCriteriaFilter = (s, l) => FindPieceControllersInPlay(p => fullPieceCriteria(s, p)).Any(p => p.OwnerLandController == l) && (targetLandCriteria == null || targetLandCriteria(s, l));

            // The land has already been checked at this point, so only pieceCriteria is applied to
            // the pieces. pushToLandCriteria is bound to the spirit and the origin land so
            // ActivatePush can test each destination; it stays null when not given.
            Func<BaseController, SpiritController, LandController, IEnumerator> activationMethod = (bc, s, targetLand) => ActivatePush(bc, s, targetLand, p => pieceCriteria(s, p), minNumberOfPieces, maxNumberOfPieces, null, pushToLandCriteria is null ? null : new Func<LandController, bool>(toLand => pushToLandCriteria(s, targetLand, toLand)));
            var eachPlayerSelectsLandAndPerformsAction = EachPlayerSelectsLandAndPerformsAction(
                source,
                landCriteriaFilter,
                activationMethod,
                SelectLocationReason.Push,
                isOptional,
                null,
                eliminateOptions,
                null,
                ruleActionType,
                criteriaDescription
            );
            ExhaustCoroutine(eachPlayerSelectsLandAndPerformsAction);
            yield return StartCoroutine(eachPlayerSelectsLandAndPerformsAction);
        }

        /// <summary>
        /// Lets each spirit pick a destination land and gather matching island pieces into it from
        /// adjacent lands. gatherPieceCriteria receives the destination land, not the land the
        /// piece stands in.
        /// </summary>
        public IEnumerator EachPlayerGathersIslandPieces(BaseController source, Func<SpiritController, LandController, IslandPieceController, bool> gatherPieceCriteria, int? minNumberOfPieces, int? maxNumberOfPieces, RuleActionType? ruleActionType = null, bool isOptional = false, bool eliminateOptions = false, Func<SpiritController, LandController, bool> targetLandCriteria = null, string criteriaDescription = "lands")
        {
            Func<SpiritController, LandController, PieceController, bool> fullPieceCriteria = (s, l, p) => p.IsIslandPiece && gatherPieceCriteria(s, l, p.ToIslandPiece());
            Func<SpiritController, LandController, bool> landCriteriaFilter = (s, l) =>
            {
                // A land qualifies as a destination only when a piece passing the criteria for it
                // stands in one of its adjacent lands.
                IEnumerable<LandController> adjacentLands = l.GetAdjacentLands(source);

                return FindPieceControllersInPlay(p => fullPieceCriteria(s, l, p)).Any(p => adjacentLands.Contains(p.OwnerLandController)) && (targetLandCriteria == null || targetLandCriteria(s, l));
            };

            Func<BaseController, SpiritController, LandController, IEnumerator> activationMethod = (bc, s, targetLand) => ActivateGather(bc, s, targetLand, p => fullPieceCriteria(s, targetLand, p), minNumberOfPieces, maxNumberOfPieces);
            var eachPlayerSelectsLandAndPerformsAction = EachPlayerSelectsLandAndPerformsAction(
                source, 
                landCriteriaFilter, 
                activationMethod, 
                SelectLocationReason.Gather, 
                isOptional, 
                null, 
                eliminateOptions, 
                null, 
                ruleActionType,
                criteriaDescription
            );
            ExhaustCoroutine(eachPlayerSelectsLandAndPerformsAction);
            yield return StartCoroutine(eachPlayerSelectsLandAndPerformsAction);
        }

        /// <summary>
        /// Performs the invader Explore step with the card in ExploreSlot: it flips the card, runs
        /// the adversary escalation if the card calls for it, then explores matching lands at or
        /// next to oceans or lands with invaders. With no card in the slot, the game ends as lost
        /// because time ran out.
        /// </summary>
        public IEnumerator Explore(BaseController source)
        {
            InvaderCardController topCard = ExploreSlot.TopCard as InvaderCardController;
            if (topCard != null)
            {
                // Flipping is its own GameAction, so triggers and the view see the card revealed
                // before any exploring starts.
                IEnumerator coroutine = DoAction(FlipCard(source, topCard));
                ExhaustCoroutine(coroutine);
                yield return StartCoroutine(coroutine);

                // The card is read again from the slot after the flip. Escalation runs only when
                // an adversary is present, the card is marked Escalation, and the adversary agrees
                // via ShouldRunEscalationCoroutine.
                if (AdversaryController != null && (ExploreSlot.TopCard as InvaderCardController).Escalation && AdversaryController.ShouldRunEscalationCoroutine)
                {
                    coroutine = AdversaryController.Escalation();
                    ExhaustCoroutine(coroutine);
                    yield return StartCoroutine(coroutine);
                }

                // Exploring starts from oceans and from lands that already hold invaders
                List<LandController> sourceLands = FindLandControllers(source, l => l.IsOcean || l.HasInvaders(null, true, true), true).ToList();
                // Tracks lands already explored, so a land reachable from several source lands is
                // explored only once, credited to the first source land in list order. The source
                // list was built before any exploring, so newly explored lands don't act as
                // sources in this step.
                List<LandController> exploredLands = new List<LandController>();
                foreach (LandController sourceLand in sourceLands)
                {
                    // A land is a candidate when its type is on the card, or the card lists
                    // Coastal and the land is coastal, and when it is the source land itself or
                    // adjacent to it. Example: an ocean next to a coastal land, with a card that
                    // lists Coastal, explores that land.
                    IEnumerable<LandController> landsToExplore = FindLandControllers(source, l =>
                        (topCard.LandTypes.Contains(l.LandType) || (topCard.LandTypes.Contains(LandType.Coastal) && l.IsCoastal(source)))
                        && (l == sourceLand || sourceLand.GetAdjacentLands(source).Contains(l)));

                    foreach (LandController land in landsToExplore)
                    {
                        if (!exploredLands.Contains(land))
                        {
                            coroutine = DoAction(ExploreLand(source, land, sourceLand, ExploreSlot.TopCard as InvaderCardController));
                            ExhaustCoroutine(coroutine);
                            yield return StartCoroutine(coroutine);
                            exploredLands.Add(land);
                        }
                    }
                }
            }
            else
            {
                // No invader card left to explore with
                IEnumerator coroutine = DoAction(GameOver(source, Engine.EndingResult.LoseTimeRunsOut));
                ExhaustCoroutine(coroutine);
                yield return StartCoroutine(coroutine);
            }
        }

        /// <summary>
        /// Deals amount damage from damageSources to invaders, picking targets in this order:
        /// directDamageTargets if given, else the invaders in targetLand, else matching invaders
        /// anywhere on the island. With no targets or a non-positive amount, it only writes a debug
        /// log.
        /// </summary>
        public IEnumerator DistributeDamage(BaseController source, IEnumerable<DamageSource> damageSources, int amount, LandController targetLand = null, Func<IslandPieceController, bool> targetCriteria = null, IEnumerable<DamageTargetController> directDamageTargets = null, bool removeInsteadOfDestroy = false, List<DealDamageAction> storedResults = null, Dictionary<DamageTargetController, int> damageDistribution = null, GameAction sourceAction = null, List<BaseController> additionalSources = null, bool setDamageInstead = false)
        {
            List<BaseController> sources = new List<BaseController> { source };
            if (additionalSources != null)
            {
                sources.AddRange(additionalSources);
            }
            // A null damageSources becomes an empty list, so the later calls can enumerate it.
            if (damageSources == null)
            {
                damageSources = new List<DamageSource>();
            }

            bool isDamagePretend = AskIfDamageShouldBePretend(source, damageSources.ToList(), setDamageInstead);
            // When the damage is pretend, invaders already pretend-destroyed are skipped. Every
            // target must also be an invader and pass the optional targetCriteria.
            Func<IslandPieceController, bool> invaderCriteria = ip => (!isDamagePretend || !ip.IsPretendDestroyed) && ip.IsInvader && (targetCriteria == null || targetCriteria(ip));

            IEnumerable<DamageTargetController> targets = directDamageTargets;
            if (targets == null && targetLand != null)
            {
                // Where is lazy, so the criteria are evaluated each time targets is enumerated: at
                // targets.Any() and again inside ActivateDealDamage.
                targets = targetLand.Invaders.Where(invaderCriteria);
            }
            else if (targetLand == null && targets == null)
            {
                targets = FindIslandPieceControllers(invaderCriteria);
            }

            if (targets.Any() && amount > 0)
            {
                List<DealDamageActivation> storedResultsActivation = new List<DealDamageActivation>();
                IEnumerator coroutine = ActivateDealDamage(sources, damageSources, targets, amount, storedResultsActivation, null, damageDistribution, sourceAction, setDamageInstead, isDamagePretend);
                ExhaustCoroutine(coroutine);
                yield return StartCoroutine(coroutine);

                // Only the first activation's DealDamageAction is reported. First throws if
                // ActivateDealDamage stored none.
                storedResults?.Add(storedResultsActivation.First().DealDamageAction);
            }
            else
            {
                Log.Debug("There are either no damage sources, no damage targets to which damage can be distributed, or the damage amount was 0.");
            }
        }

        /// <summary>
        /// Adds amountOfFear to the fear pool in chunks that never go past the threshold for a fear
        /// card. Each time the threshold is reached, the top fear card is earned, the pool resets
        /// to zero, and any terror level card now on top of the fear deck is applied.
        /// </summary>
        public IEnumerator GenerateFear(BaseController source, int amountOfFear, LandController targetLand)
        {
            int safety = 0;
            while (amountOfFear > 0)
            {
                // Example: 4 fear needed per card, 3 already generated, 3 to add. The first chunk
                // is min(3, 1) = 1, which reaches 4, earns a card and resets the pool. The second
                // chunk is min(2, 4) = 2, leaving the pool at 2.
                int fearToGenerate = Math.Min(amountOfFear, Game.FearRequiredForFearCard - Game.FearGenerated);
                GameAction action = new AdjustFearGeneratedAction(this, source, fearToGenerate, targetLand);
                IEnumerator coroutine = DoAction(action);
                ExhaustCoroutine(coroutine);
                yield return StartCoroutine(coroutine);

                amountOfFear -= fearToGenerate;

                if (Game.FearGenerated >= Game.FearRequiredForFearCard)
                {
                    // Earn a fear card and start counting again
                    CardController fearCard = FearDeck.TopCard;
                    if (fearCard != null)
                    {
                        action = MoveCard(source, fearCard, FearEarned, MoveCardReason.EarningFearCard);
                        coroutine = DoAction(action);
                        ExhaustCoroutine(coroutine);
                        yield return StartCoroutine(coroutine);
                    }

                    // The pool is reset even when the fear deck is empty and no card was earned.
                    action = new AdjustFearGeneratedAction(this, source, -Game.FearGenerated, null);
                    coroutine = DoAction(action);
                    ExhaustCoroutine(coroutine);
                    yield return StartCoroutine(coroutine);

                    fearCard = FearDeck.TopCard;
                    if (fearCard != null && fearCard.IsTerrorLevelCard)
                    {
                        action = SetTerrorLevelCard(source, fearCard as TerrorLevelCardController);
                        coroutine = DoAction(action);
                        ExhaustCoroutine(coroutine);
                        yield return StartCoroutine(coroutine);
                    }
                }

                // Caps the loop at 100 passes. Beyond that it logs an error and stops, leaving any
                // remaining fear ungenerated.
                safety++;
                if (safety >= 100)
                {
                    Log.Error("GenerateFear got stuck in a loop. Did a safety escape.");
                    break;
                }
            }
        }

        /// <summary>
        /// Brings the fear pool back to zero by adjusting it by the negative of its current value.
        /// </summary>
        public IEnumerator ResetFear(BaseController source)
        {
            GameAction action = new AdjustFearGeneratedAction(this, source, -FearGenerated, null);
            IEnumerator coroutine = DoAction(action);
            ExhaustCoroutine(coroutine);
            yield return StartCoroutine(coroutine);
        }

        /// <summary>
        /// Wraps actionToPerform in a RuleAction listing source first, then any additionalSources,
        /// and runs it through DoAction. It therefore gets rule-action handling: a journal entry
        /// and a game-over check afterwards.
        /// </summary>
        public IEnumerator PerformRuleAction(BaseController source, Func<BaseController, IEnumerator> actionToPerform, RuleActionType type, List<BaseController> additionalSources = null)
        {
            List<BaseController> sources = new List<BaseController>();
            sources.Add(source);
            if (additionalSources != null)
            {
                sources.AddRange(additionalSources);
            }
            GameAction action = new RuleAction(this, sources, actionToPerform, type);
            IEnumerator coroutine = DoAction(action);
            ExhaustCoroutine(coroutine);
            yield return StartCoroutine(coroutine);
        }

        /// <summary>
        /// Runs one GameAction through the full pipeline: optional will-perform view notices,
        /// Before triggers, BeforeAction, the action itself, did-perform notices, After triggers,
        /// AfterAction, and a game-over check after rule actions. Save suggestions come before and
        /// after. A null action, or one already in the journal while resuming mid-coroutine, does
        /// nothing.
        /// </summary>
        public IEnumerator DoAction(GameAction action, bool notifyTriggers = true, bool notifyView = true, bool isGrowthIcon = false)
        {
            if (action == null)
            {
                yield break;
            }

            bool shouldPerform = true;
            // While resuming a coroutine, an action with a matching journal entry has already been
            // performed. It is skipped rather than applied twice, and its end-of-action save
            // checks are skipped too.
            if (IsContinuingMidCoroutine)
            {
                JournalEntry existingEntry = action.FindMatchingMidCoroutineJournalEntries();
                if (existingEntry != null)
                {
                    Log.Debug("Skipping GameAction with an existing journal entry: " + existingEntry);
                    shouldPerform = false;
                }
            }
            if (!shouldPerform)
            {
                yield break;
            }

            if (action.ShouldClearSavesBeforeAction())
            {
                SuggestClearSaves();
            }
            if (action.ShouldSaveBeforeAction())
            {
                SuggestSaveNow();
            }
            if (isGrowthIcon)
            {
                // The growth icon wrapper replaces action, so every later step, including triggers
                // and saves, sees the wrapper rather than the inner action.
                action = new UseGrowthIconAction(this, action.SourceController, action);
            }

            if (!IsGameOver)
            {
                // Marks the action as in progress. It is removed after its After triggers, or
                // right away if it turns out to be unsuccessful.
                _unresolvedGameActions.Add(action);
                IEnumerator coroutine;

                if (notifyView && action.ShouldNotifyView() && OnShouldNotifyWillPerformActionInvoker != null && OnWillPerformActionInvoker != null)
                {
                    Delegate[] checkInvokers = OnShouldNotifyWillPerformActionInvoker.GetInvocationList();
                    Delegate[] invokers = OnWillPerformActionInvoker.GetInvocationList();
                    // Both invocation lists are walked with the same index, so each should-notify
                    // handler is paired with the will-perform handler at the same position.
                    // Subscribers therefore need to be added in matching pairs.
                    for (int i = 0; i < checkInvokers.Length; i++)
                    {
                        if (((GameControllerShouldNotifyActionEvent)checkInvokers[i])(action))
                        {
                            coroutine = ((GameControllerActionEvent)invokers[i])(action);
                            ExhaustCoroutine(coroutine);
                            yield return StartCoroutine(coroutine);
                        }
                    }
                }

                if (notifyTriggers)
                {
                    coroutine = NotifyTriggers(action, TriggerTiming.Before);
                    ExhaustCoroutine(coroutine);
                    yield return StartCoroutine(coroutine);
                }

                if (action.ShouldCallBeforeAction)
                {
                    coroutine = action.BeforeAction();
                    ExhaustCoroutine(coroutine);
                    yield return StartCoroutine(coroutine);
                }

                // The game can end during the Before triggers or BeforeAction; in that case the
                // action itself is not performed.
                if (!IsGameOver)
                {
                    // IsSuccessful is read only after the Before triggers and BeforeAction have
                    // run, so it reflects any change they made.
                    if (action.IsSuccessful)
                    {
                        action.SetIsFinished(false);
                        if (action.IsRuleAction)
                        {
                            // For rule actions, the rule-action flags are cleared and a journal
                            // entry is recorded. Only actual RuleAction instances keep the
                            // returned journal index.
                            ResetAllRuleActionFlags();
                            int journalIndex = Journal.RecordRuleActionJournalEntry(action.GetRuleActionType().Value, action.SourceModel);
                            if (action is RuleAction)
                            {
                                action.SetJournalIndex(journalIndex);
                            }
                        }

                        if (action.ShouldUseCoroutines)
                        {
                            coroutine = action.DoActionCoroutine();
                            ExhaustCoroutine(coroutine);
                            yield return StartCoroutine(coroutine);
                        }
                        else
                        {
                            action.DoAction();
                        }
                        action.SetIsFinished(true);

                        // A GameOverAction still gets its did-perform notices and After triggers
                        // even though it has just ended the game.
                        if (!IsGameOver || action is GameOverAction)
                        {
                            if (notifyView && action.ShouldNotifyView() && OnShouldNotifyDidPerformActionInvoker != null && OnDidPerformActionInvoker != null)
                            {
                                Delegate[] checkInvokers = OnShouldNotifyDidPerformActionInvoker.GetInvocationList();
                                Delegate[] invokers = OnDidPerformActionInvoker.GetInvocationList();
                                for (int i = 0; i < checkInvokers.Length; i++)
                                {
                                    if (((GameControllerShouldNotifyActionEvent)checkInvokers[i])(action))
                                    {
                                        coroutine = ((GameControllerActionEvent)invokers[i])(action);
                                        ExhaustCoroutine(coroutine);
                                        yield return StartCoroutine(coroutine);
                                    }
                                }
                            }

                            if (notifyTriggers)
                            {
                                coroutine = NotifyTriggers(action, TriggerTiming.After);
                                ExhaustCoroutine(coroutine);
                                yield return StartCoroutine(coroutine);
                            }

                            _unresolvedGameActions.Remove(action);

                            if (!IsGameOver && action.ShouldCallAfterAction)
                            {
                                coroutine = action.AfterAction();
                                ExhaustCoroutine(coroutine);
                                yield return StartCoroutine(coroutine);
                            }

                            if (!IsGameOver)
                            {
                                if (action.IsRuleAction)
                                {
                                    ResetAllRuleActionFlags();
                                    // Only rule actions check for game over. If a controller
                                    // offers a replacement ending, it handles the ending instead
                                    // of the normal GameOver action.
                                    EndingResult? ending = CheckForGameOver();
                                    if (ending.HasValue)
                                    {
                                        BaseController replacementController = AskForControllersWithReplacementEndings(ending.Value);
                                        if (replacementController != null)
                                        {
                                            coroutine = replacementController.PerformReplacementEnding();
                                        }
                                        else
                                        {
                                            coroutine = DoAction(GameOver(null, ending.Value));
                                        }
                                        ExhaustCoroutine(coroutine);
                                        yield return StartCoroutine(coroutine);
                                    }
                                }
                                CheckForActivationEnabledChanges(action);
                            }
                        }
                    }
                    else
                    {
                        // An unsuccessful action skips its performance and all After notices, but
                        // it still leaves the unresolved list and gets AfterAction.
                        _unresolvedGameActions.Remove(action);
                        if (!IsGameOver && action.ShouldCallAfterAction)
                        {
                            coroutine = action.AfterAction();
                            ExhaustCoroutine(coroutine);
                            yield return StartCoroutine(coroutine);
                        }
                    }
                }
            }

            // These save checks sit outside the IsGameOver block, so they run even after the game
            // has ended.
            if (action.ShouldClearSavesAfterAction())
            {
                SuggestClearSaves();
            }
            if (action.ShouldSaveAfterAction())
            {
                SuggestSaveNow();
            }
        }
    }
}
