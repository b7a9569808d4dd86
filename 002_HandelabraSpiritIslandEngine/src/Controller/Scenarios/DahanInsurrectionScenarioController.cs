/*
 * Scenario rules for a variant in which the Dahan fight back and the ordinary ways to win are
 * replaced. The constructor registers ask-list hooks and triggers that do several things: end the
 * game when Dahan run low, grant a scenario win from the town/city-versus-Dahan balance at terror
 * levels 2 and 3+, and cancel any other victory. Rule actions that move Dahan between lands make
 * those Dahan deal damage. Destroyed cities and towns come back one step smaller in the nearest
 * land with Dahan. A terror victory is swapped for a Coordinated Insurrection damage pass,
 * remembered in a stored flag, which ends in a loss if no ending was reached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller.Scenarios
{
    /// <summary>
    /// Besides its triggers, it answers the engine's ravage-preview questions so the engine can
    /// tell whether a planned ravage could end the game under these rules.
    /// </summary>
    public class DahanInsurrectionScenarioController : ScenarioController
    {
        /// <summary>
        /// Kept in the controller's named bool properties rather than a field, so the constructor
        /// can read it back and restore the hook that PerformReplacementEnding registers.
        /// </summary>
        private bool IsMidCoordinatedInsurrection
        {
            get
            {
                return GetPropertyBool("CoordinatedInsurrection", false);
            }
            set
            {
                SetPropertyBool("CoordinatedInsurrection", value);
            }
        }


        public DahanInsurrectionScenarioController(GameController gameController, Scenario scenario) : base(gameController, scenario)
        {
            // Registering on these ask lists is what lets the engine consult the overrides below
            // about extra win and lose conditions, invader-destroyed wins and ending replacement.
            GameController.AddToAskList(AskType.AddExtraLoseCondition, this);
            GameController.AddToAskList(AskType.AddExtraWinCondition, this);
            GameController.AddToAskList(AskType.PreventInvadersDestroyedWinCondition, this);
            GameController.AddToAskList(AskType.ReplacesEnding, this);

            // When the stored flag is already true at construction, the terror-victory prevention
            // is registered again, matching the registration PerformReplacementEnding makes.
            if (IsMidCoordinatedInsurrection)
            {
                GameController.AddToAskList(AskType.PreventTerrorVictoryWinCondition, this);
            }

            //lose if fewer than 2 Dahan per Spirit remain on the island
            AddTrigger<MoveAction>((MoveAction a) => GameController.IslandController.Dahan.Count() < 2 * NumberOfSpirits, (MoveAction a) => GameController.DoAction(GameController.GameOver(this, EndingResult.LoseScenario), true, true), TriggerTiming.After, TriggerPriority.Standard);

            //don't allow Victory Scenario through a normal win
            AddTrigger<GameOverAction>( (GameOverAction g) => g.IsVictory && g.IsSuccessful && g.EndingResult != EndingResult.WinScenario, (GameOverAction g) => GameController.DoAction(GameController.CancelAction(this, g), true, true), TriggerTiming.Before, TriggerPriority.Standard);

            //win if no lands with town or cities without dahan at Terror level 2
            AddTrigger<GameAction>( (GameAction a) => a.IsRuleAction && GameController.TerrorLevel == 2 && !FindLandControllers(l => l.NumberOfTownsAndCities > l.NumberOfDahan).Any(), (GameAction g) => GameController.DoAction(GameController.GameOver(this, EndingResult.WinScenario), true, true), TriggerTiming.After, TriggerPriority.Standard);

            //win if < numberOfSpirits lands with town or cities without dahan at terror level 3
            AddTrigger<GameAction>((GameAction a) => a.IsRuleAction && GameController.TerrorLevel >= 3 && FindLandControllers(l => l.NumberOfTownsAndCities > l.NumberOfDahan).Count() < NumberOfSpirits, (GameAction g) => GameController.DoAction(GameController.GameOver(this, EndingResult.WinScenario), true, true), TriggerTiming.After, TriggerPriority.Standard);

            //do damage from Dahan being pushed
            AddTrigger<GameAction>((GameAction a) => a.IsRuleAction && DidDahanMove(a), DahanDealDamageResponse, TriggerTiming.After, TriggerPriority.Standard);

            //add explorer / town to city / town destroyed
            AddTrigger<GameAction>((GameAction a) => a.IsRuleAction && a.HasSubActions() && DidDestroy(a, IslandPieceType.City), (GameAction a) => AddToNearestLandWithDahan(a, IslandPieceType.City, IslandPieceType.Town), TriggerTiming.After, TriggerPriority.Standard);
            // Same pattern one step down: each destroyed town adds an explorer. Both triggers
            // check HasSubActions before DidDestroy reads SubActions.
            AddTrigger<GameAction>((GameAction a) => a.IsRuleAction && a.HasSubActions() && DidDestroy(a, IslandPieceType.Town), (GameAction a) => AddToNearestLandWithDahan(a, IslandPieceType.Town, IslandPieceType.Explorer), TriggerTiming.After, TriggerPriority.Standard);
        }

        /// <summary>
        /// First tests the current terror level. If that fails and the fear this ravage could
        /// generate reaches the next threshold, it tests one level higher. If the required fear is
        /// null, the lifted &gt;= comparison is false and the second test is skipped.
        /// </summary>
        public override bool? AskIfCanWinFromRavage(List<LandController> landsToRavage, bool ignoreInvaderDamage = false)
        {
            int terrorLevel = GameController.TerrorLevel;
            bool canWin = CanWinFromRavageAtTerrorLevel(terrorLevel, landsToRavage, ignoreInvaderDamage);
            if (!canWin)
            {
                int fear = GameController.GetPossibleFearFromRavage(landsToRavage, false);
                int? fearRequiredForNextLevel = GameController.GetFearRequiredForNextTerrorLevel();
                if (fear >= fearRequiredForNextLevel)
                {
                    canWin = CanWinFromRavageAtTerrorLevel(terrorLevel + 1, landsToRavage, ignoreInvaderDamage);
                }
            }
            return canWin;
        }

        /// <summary>
        /// Answers false when invader damage is ignored. Otherwise it mirrors
        /// AskIfCanWinFromRavage: current level first, then the next level if the possible fear is
        /// enough to escalate.
        /// </summary>
        public override bool? AskIfCanLoseFromRavage(List<LandController> landsToRavage, bool ignoreInvaderDamage = false)
        {
            if (ignoreInvaderDamage)
            {
                return false;
            }

            int terrorLevel = GameController.TerrorLevel;
            bool canLose = CanLoseFromRavageAtTerrorLevel(terrorLevel, landsToRavage);
            if (!canLose)
            {
                // if this ravage would kill the last Dahan, then the following step would escalate terror to the next level
                int fear = GameController.GetPossibleFearFromRavage(landsToRavage, false);
                int? fearRequiredForNextLevel = GameController.GetFearRequiredForNextTerrorLevel();
                if (fear >= fearRequiredForNextLevel)
                {
                    canLose = CanLoseFromRavageAtTerrorLevel(terrorLevel + 1, landsToRavage);
                }
            }
            return canLose;
        }

        /// <summary>
        /// Works only when the ravage covers every land where invaders outnumber Dahan; otherwise,
        /// and for any level other than 2 or 3, it answers false. Each land's preview is judged by
        /// whether its first three entries sum to more than its fourth.
        /// </summary>
        private bool CanWinFromRavageAtTerrorLevel(int terrorLevel, List<LandController> landsToRavage, bool ignoreInvaderDamage = false)
        {
            switch (terrorLevel) {
                case 2:
                    // Picks lands by total invaders against Dahan, which differs from the
                    // towns-and-cities count that the level 2 win trigger uses.
                    List<LandController> allLands = FindLandControllers(l => l.NumberOfInvaders > l.NumberOfDahan).ToList();
                    //if we are ravaging all lands, check that no Dahan survive
                    if (landsToRavage.ContainsAll(allLands))
                    {
                        // Level 2 demands that no ravaged land fails the preview comparison; a
                        // single failing land returns false at once.
                        foreach (LandController landController in landsToRavage)
                        {
                            int[] ravagePreview = GameController.GetRavagePreviewForLand(landController, true, ignoreInvaderDamage);
                            if ((ravagePreview[0] + ravagePreview[1] + ravagePreview[2]) > ravagePreview[3])
                            {
                                return false;
                            }
                        }
                        return true;
                    }
                    break;

                case 3:
                    List<LandController> landsWithInvaders = FindLandControllers(l => l.NumberOfInvaders > l.NumberOfDahan).ToList();
                    //if we are ravaging all lands, check that no more than 1 less Dahan survive than Spirits in the game
                    if (landsToRavage.ContainsAll(landsWithInvaders))
                    {
                        // The list is reused: cleared, then refilled with only the ravaged lands
                        // whose preview fails the comparison.
                        landsWithInvaders.Clear();
                        foreach (LandController landController in landsToRavage)
                        {
                            int[] ravagePreview = GameController.GetRavagePreviewForLand(landController, true, ignoreInvaderDamage);
                            if ((ravagePreview[0] + ravagePreview[1] + ravagePreview[2]) > ravagePreview[3])
                            {
                                landsWithInvaders.Add(landController);
                            }
                        }
                        // Example: with 3 Spirits, two failing lands gives 2 < 3, so a win is
                        // possible; three failing lands does not.
                        return landsWithInvaders.Count() < GameController.NumberOfSpirits;
                    }
                    break;
            }
            return false;
        }


        /// <summary>
        /// At terror level 4 this always reports a possible loss. Below that, it needs the ravage
        /// to cover every land with Dahan, then sums the fourth preview entry across those lands.
        /// </summary>
        private bool CanLoseFromRavageAtTerrorLevel(int terrorLevel, List<LandController> landsToRavage)
        {
            if (terrorLevel == 4)
            {
                return true; //already at terror level 4
            }
            IEnumerable<LandController> allLands = GameController.FindLandControllers(this, l=>l.HasDahan);
            //if we are ravaging all lands, check the total Dahan count
            if (landsToRavage.ContainsAll(allLands))
            {
                int totalDahanCount = 0;
                foreach (LandController landController in landsToRavage)
                {
                    int[] ravagePreview = GameController.GetRavagePreviewForLand(landController, true, false);
                    totalDahanCount += ravagePreview[3];
                }
                // Example: 3 Spirits need at least 6 Dahan, so a previewed total of 5 means the
                // ravage could lose the game, matching the MoveAction lose trigger.
                return totalDahanCount < (2 * GameController.NumberOfSpirits);
            }
            return false;
        }

        /// <summary>
        /// Only a terror victory is replaced, which routes it into PerformReplacementEnding; every
        /// other result is left to the base class.
        /// </summary>
        public override bool? AskIfShouldReplaceEnding(EndingResult endingResult)
        {
            if (endingResult == EndingResult.WinTerrorVictory)
            {
                return true;
            }
            return base.AskIfShouldReplaceEnding(endingResult);
        }

        /// <summary>
        /// Sets the flag and blocks a further terror victory before dealing damage, so the
        /// insurrection itself cannot end the game that way. The damage runs as a scenario rule
        /// action. If no ending result exists once it finishes, the scenario is lost, so the win
        /// has to come from the triggers during the damage.
        /// </summary>
        public override IEnumerator PerformReplacementEnding()
        {
            IsMidCoordinatedInsurrection = true;
            AddToAskList(AskType.PreventTerrorVictoryWinCondition);
            IEnumerator coroutine = GameController.PerformRuleAction(this, (BaseController bc) => CoordinatedInsurrectionDamageAcrossIsland(), RuleActionType.ScenarioAction, null); 
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
            if (!GameController.EndingResult.HasValue)
            {
                GameOverAction gameOverAction = GameController.GameOver(this, EndingResult.LoseScenario);
                coroutine = GameController.DoAction(gameOverAction);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
            }
        }

        private IEnumerator CoordinatedInsurrectionDamageAcrossIsland()
        {            
            // Only lands holding both Dahan and invaders take part.
            List<LandController> landsToResolve = GameController.FindLandControllers(this, l => l.HasDahan && l.HasInvaders(), true).ToList();
            // When the engine says these ravages can be auto-resolved, each land is done in list
            // order. Otherwise a player picks the lands through the selection prompt.
            if (GameController.CanRavagesBeAutoResolved(landsToResolve, true))
            {
                foreach (LandController landController in landsToResolve)
                {
                    IEnumerator coordinatedInsurrectionCoroutine = CoordinatedInsurrectionDamageInLand(this, landController);
                    GameController.ExhaustCoroutine(coordinatedInsurrectionCoroutine);
                    yield return GameController.StartCoroutine(coordinatedInsurrectionCoroutine);
                }
            }
            else
            {
                IEnumerator coordinatedInsurrectionCoroutine = GameController.SelectLocationsAndDoAction(this, a => landsToResolve.Contains(a), CoordinatedInsurrectionDamageInLand, SelectLocationReason.DealDamage, null, null, null, false, true, null, false, false, null, "lands with {Dahan} and Invaders");
                GameController.ExhaustCoroutine(coordinatedInsurrectionCoroutine);
                yield return GameController.StartCoroutine(coordinatedInsurrectionCoroutine);
            }
        }

        /// <summary>
        /// Each Dahan in the land contributes 2 damage, for example 3 Dahan deal 6. The scenario
        /// and each of those Dahan are listed as damage sources for DistributeDamage.
        /// </summary>
        private IEnumerator CoordinatedInsurrectionDamageInLand(BaseController source, LocationController location)
        {
            IEnumerable<IslandPieceController> dahan = location.ToLand().Dahan;
            List<DamageSource> damageSources = new List<DamageSource>();
            damageSources.Add(this);
            damageSources.AddRange(dahan);
            int damageAmount = (dahan.Count() * 2);
            IEnumerator coroutine = GameController.DistributeDamage(source, damageSources, damageAmount, location.ToLand());
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
        }

        /// <summary>
        /// Counts the destroyed pieces of the given type per land they were removed from. For each
        /// such land, it adds as many pieces of the smaller type to the nearest land with Dahan.
        /// </summary>
        private IEnumerator AddToNearestLandWithDahan(GameAction gameAction, IslandPieceType typeDestroyed, IslandPieceType typeToAdd)
        {
            IEnumerable<DestroyPiecesAction> destroyPiecesActions = GetDestroyPiecesActions(gameAction, typeDestroyed);
            Dictionary<LandController, int> lands = new Dictionary<LandController, int>(); //target land and number to add

            foreach (DestroyPiecesAction destroyPiecesAction in destroyPiecesActions)
            {
                foreach (PieceController piece in destroyPiecesAction.PiecesBeingDestroyed)
                {
                    // A destroy action found by GetDestroyPiecesActions may also carry other piece
                    // types, so each piece is checked again and only matching ones are counted.
                    if (piece.IsIslandPiece && ((IslandPieceController)piece).IslandPieceType == typeDestroyed)
                    {
                        LandController landFrom = destroyPiecesAction.PieceFromLocations[piece];
                        if (!lands.ContainsKey(landFrom))
                        {
                            // Keyed by origin land. Example: two cities destroyed in one land give
                            // a single entry with count 2.
                            lands.Add(landFrom, 1);
                        }
                        else
                        {
                            ++lands[landFrom];
                        }
                    }
                }
            }

            foreach (LandController land in lands.Keys)
            {
                int numberOfLandsSoFar;
                // The lambda picks lands with Dahan; several lands may be returned when they are
                // equally near.
                IEnumerable<LandController> nearestLands = GameController.FindNearestLands(this, land, l => l.HasDahan, out numberOfLandsSoFar);
                int numberToAdd = lands[land];
                // With no Dahan anywhere, that land's pieces are skipped after logging, and the
                // loop goes on with the next land.
                if (!nearestLands.Any())
                {
                    Log.Error("DahanInsurrectionScenarioController could not find nearest land to " + land.Identifier + " with Dahan. The Scenario should have ended, so this shouldn't appear. Please report this.");
                    continue;
                }
                else if (nearestLands.Count() == 1)
                {
                    // One candidate: the whole count is added in a single action.
                    AddIslandPiecesAction addIslandPiecesAction = GameController.AddIslandPieces(this, typeToAdd, nearestLands, numberToAdd);
                    IEnumerator coroutine = GameController.DoAction(addIslandPiecesAction);
                    GameController.ExhaustCoroutine(coroutine);
                    yield return GameController.StartCoroutine(coroutine);
                }
                else
                {
                    // Any type other than Explorer is treated as a town addition for the prompt
                    // reason.
                    SelectLocationReason reason = typeToAdd == IslandPieceType.Explorer ? SelectLocationReason.AddingExplorer : SelectLocationReason.AddingTown;
                    // Several candidates: one prompt per piece, so the pieces from one land can be
                    // spread across the tied lands. Two destroyed towns with two tied lands mean
                    // two separate choices.
                    for (int i = 0; i < numberToAdd; i++)
                    {
                        IEnumerator coroutine = GameController.SelectLocationsAndDoAction(this, a => nearestLands.Contains(a), (BaseController bc, LocationController a) => GameController.DoAction(GameController.AddIslandPieces(bc, typeToAdd, a.ToLand().ToEnumerable(), 1)), reason, null, 1, null, false, true, null, false, false, null, "lands close to {Dahan}");
                        GameController.ExhaustCoroutine(coroutine);
                        yield return GameController.StartCoroutine(coroutine);
                    }
                }
            }
            yield return null;
        }

        /// <summary>
        /// Used as the trigger condition for the city and town rules.
        /// </summary>
        private bool DidDestroy(GameAction gameAction, IslandPieceType type)
        {
            return GetDestroyPiecesActions(gameAction, type).Any();
        }

        private IEnumerable<DestroyPiecesAction> GetDestroyPiecesActions(GameAction gameAction, IslandPieceType type)
        {
            // Keeps successful destroy sub-actions that remove at least one island piece of the
            // type. Failed or cancelled destroys add nothing.
            return gameAction.SubActions.Where(a => a is DestroyPiecesAction && a.IsSuccessful).Cast<DestroyPiecesAction>().Where( d => d.PiecesBeingDestroyed.Where( p => p.IsIslandPiece && ((IslandPieceController)p).IslandPieceType == type).Any() );
        }

        /// <summary>
        /// Looks at both single-piece and multi-piece moves. For the tuples, Item1 is the piece,
        /// Item2 the origin and Item3 the destination. A Dahan counts only when both ends are
        /// lands, so moves to or from non-land locations are ignored.
        /// </summary>
        private bool DidDahanMove(GameAction gameAction)
        {
            if (!gameAction.HasSubActions())
            {
                return false;
            }
            // Evaluated lazily and only for Any(), so it stops at the first matching move.
            IEnumerable<MovePieceAction> movePieceActions = gameAction.SubActions.Where(a => a is MovePieceAction).Cast<MovePieceAction>().Where(a => a.PieceBeingMoved.IsDahan && a.FromLocationController != null && a.FromLocationController.IsLand && a.ToLocationController != null && a.ToLocationController.IsLand);
            IEnumerable <Tuple<PieceController, LocationController, LocationController>> movePiecesActions = gameAction.SubActions.Where(a => a is MovePiecesAction).Cast<MovePiecesAction>().SelectMany(a => a.PieceMovements).Where(m => m.Item1.IsDahan && m.Item2 != null && m.Item2.IsLand && m.Item3 != null && m.Item3.IsLand);
            return movePieceActions.Any() || movePiecesActions.Any();
        }

        /// <summary>
        /// Repeats the DidDahanMove filters to gather the moved Dahan. It then keeps only
        /// destinations where at least one of those Dahan is still present, and lets the player
        /// choose the lands in which they deal damage.
        /// </summary>
        private IEnumerator DahanDealDamageResponse(GameAction gameAction)
        {
            List<MovePieceAction> movePieceActions = gameAction.SubActions.Where(a => a is MovePieceAction).Cast<MovePieceAction>().Where(a => a.PieceBeingMoved.IsDahan && a.FromLocationController != null && a.FromLocationController.IsLand && a.ToLocationController != null && a.ToLocationController.IsLand).ToList();
            List<Tuple<PieceController, LocationController, LocationController>> movePiecesActions = gameAction.SubActions.Where(a => a is MovePiecesAction).Cast<MovePiecesAction>().SelectMany(a => a.PieceMovements).Where(m => m.Item1.IsDahan && m.Item2 != null && m.Item2.IsLand && m.Item3 != null && m.Item3.IsLand).ToList();
            // Union merges Dahan that appear in both kinds of move, so each moved Dahan is counted
            // once.
            IEnumerable<IslandPieceController> dahanMoved = movePiecesActions.Select(mp => mp.Item1).Union(movePieceActions.Select(mp => mp.PieceBeingMoved)).Cast<IslandPieceController>();
            IEnumerable<LandController> lands = movePieceActions.Select(p=>p.ToLocationController.ToLand()).Where(l => l.Dahan.Any(d => dahanMoved.Contains(d)));
            // Distinct collapses a land reached by several moves into one choice.
            lands = movePiecesActions.Select(t => t.Item3.ToLand()).Where(l => l.Dahan.Any(d => dahanMoved.Contains(d))).Union(lands).Distinct();
            IEnumerator coroutine = GameController.SelectLocationsAndDoAction(this, l => lands.Contains(l), (BaseController bc, LocationController l) => DahanDealDamageInLand(bc, l.ToLand(), dahanMoved, gameAction), SelectLocationReason.DealDamage, null, null, null, false, true, null, false, false, null, "lands where {Dahan} moved");
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
        }

        /// <summary>
        /// Only moved Dahan still in this land count, at 1 damage each; two Dahan pushed in deal 2.
        /// If none remain, no damage is dealt. The triggering action is passed as the damage's
        /// source action.
        /// </summary>
        private IEnumerator DahanDealDamageInLand(BaseController source, LandController land, IEnumerable<IslandPieceController> dahanMoved, GameAction sourceAction)
        {
            IEnumerable<IslandPieceController> dahan = land.Dahan.Intersect(dahanMoved);
            if (dahan.Any())
            {
                List<DamageSource> damageSources = new List<DamageSource>();
                damageSources.Add(this);
                damageSources.AddRange(dahan);
                int damageAmount = dahan.Count();
                IEnumerator coroutine = GameController.DistributeDamage(source, damageSources, damageAmount, land, null, null, false, null, null, sourceAction);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
            }
        }
    }
}
