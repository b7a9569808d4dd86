/*
 * Adds the Blitz scenario's rules, which speed up play. It answers three engine asks: every power
 * reports as fast, fast power cards get a one-Energy discount, and the blight card's per-player
 * blighted-island number drops by one. Its triggers add explorers after each explore and run an
 * extra build and explore at the end of setup. Slow powers used during the fast phase are made
 * fast first. Fast innates, and slow powers another source makes fast outside the Spirit phase,
 * give Energy back.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    namespace Scenarios
    {
        public class BlitzScenarioController : ScenarioController
        {
            public BlitzScenarioController(GameController gameController, Handelabra.SpiritIsland.Engine.Model.Scenario scenario) : base(gameController, scenario)
            {
                // These registrations make the game controller consult the three Ask overrides
                // below; without them those overrides are never asked.
                GameController.AddToAskList(AskType.PowerSpeed, this);
                GameController.AddToAskList(AskType.EnergyCostAdjustment, this);
                GameController.AddToAskList(AskType.BlightCardBlightedIslandNumberPerPlayerAdjustment, this);
                AddTrigger((RunStateAction a) => a.StateBeingRun.IsExplore, (RunStateAction a) => AdditionalExplorersResponse(), TriggerTiming.After, TriggerPriority.Standard);
                AddTrigger((RunStateAction a) => a.StateBeingRun.IsInvadersStartingActions, (RunStateAction a) => StartingBuildExploreResponse(a), TriggerTiming.After, TriggerPriority.Standard);
                // Just before a fast innate power is used, the spirit using it gains 1 Energy.
                AddTrigger((UsePowerAction up) => up.PowerToUse.PowerType == PowerType.Innate && up.PowerToUse.Power.Speed, (UsePowerAction up) => GameController.DoAction(GameController.GainEnergy(this, up.SpiritUsingPower, 1)), TriggerTiming.Before, TriggerPriority.Low);
                // A slow power used while the state is FastPower gets its speed changed before it
                // resolves.
                AddTrigger((UsePowerAction p) => p.PowerToUse.IsSlowPower && GameController.StateController.StateType == StateType.FastPower, (UsePowerAction p) => MakeSlowPowersFastResponse(p), TriggerTiming.Before, TriggerPriority.Low);
                // Skipping changes whose source is this controller keeps the scenario's own speed
                // change from paying out a rebate. Changes made during the Spirit phase are also
                // excluded.
                AddTrigger((ModifyPowersAction mp) => mp.PowerSpeed == true && !mp.ResetPower && mp.SourceController != this && !IsCurrentState(StateType.SpiritPhase), (ModifyPowersAction mp) => FastPowerRebateResponse(mp), TriggerTiming.Before, TriggerPriority.Standard);
            }

            private IEnumerator IgnorePowerCostReductionResponse(PlayPowerCardAction ppc)
            {
                yield return null;
            }

            private IEnumerator MakeSlowPowersFastResponse(UsePowerAction p)
            {
                // The speed change has this controller as its source, so the rebate trigger
                // ignores it. AskForEnergyCostAdjustment looks in this turn's journal for a speed
                // change like this one.
                var modifyPowerSpeedAction = GameController.ModifyPowers(this, p.PowerToUse.ToEnumerable(), false, true, null);
                var routine = GameController.DoAction(modifyPowerSpeedAction);
                GameController.ExhaustCoroutine(routine);
                yield return GameController.StartCoroutine(routine);
            }

            private IEnumerator FastPowerRebateResponse(ModifyPowersAction mp)
            {
                // Worked example: a change covering two slow cards of spirit A, one slow card of
                // spirit B and one slow innate gives A 2 Energy and B 1. Innates, already-fast
                // powers and powers with no owning spirit earn nothing.
                var slowPowers = mp.PowersToModify.Where(p => !p.Power.Speed && p.PowerType != PowerType.Innate).ToList();
                var spirits = slowPowers.Where(p => p.OwnerSpiritController != null).Select(p => p.OwnerSpiritController).Distinct();
                foreach (var spirit in spirits)
                {
                    int numberOfPowers = slowPowers.Where(p => p.OwnerSpiritController == spirit).Count();
                    var gainEnergyAction = GameController.GainEnergy(this, spirit, numberOfPowers);
                    var routine = GameController.DoAction(gainEnergyAction);
                    GameController.ExhaustCoroutine(routine);
                    yield return GameController.StartCoroutine(routine);
                }

            }

            /// <summary>
            /// Lowers the blight card's per-player blighted-island number by one.
            /// </summary>
            public override int? AskForBlightCardBlightedIslandNumberPerPlayerAdjustment(BlightCardController blightCard)
            {
                return -1;
            }

            /// <summary>
            /// On each island board that has lands revealed by the last resolved explore card, one
            /// of those lands is chosen to get one extra explorer. Boards with no such land are
            /// skipped.
            /// </summary>
            private IEnumerator AdditionalExplorersResponse()
            {
                foreach (var board in GameController.IslandBoardControllers.Values)
                {
                    var lands = GameController.GetLandsFromLastResolvedExploreCard().Where(l => l.OwnerBoard == board);
                    if (lands.Any())
                    {
                        var routine = GameController.SelectLocationsAndDoAction(this, l => lands.Contains(l), (bc, l) => GameController.DoAction(GameController.AddIslandPieces(bc, IslandPieceType.Explorer, l.ToEnumerable(), 1)), SelectLocationReason.AddingExplorer,
                            null, 1, null, false, true, null, false, false, null, "explored lands", "", false, null);
                        GameController.ExhaustCoroutine(routine);
                        yield return GameController.StartCoroutine(routine);
                    }
                }
            }

            private IEnumerator StartingBuildExploreResponse(RunStateAction runState)
            {
                // The order is: extra explorers for the setup explore, then a message, a build
                // with the Build slot's card, a fresh explore, advancing the cards, and extra
                // explorers again.
                var routine = AdditionalExplorersResponse();
                GameController.ExhaustCoroutine(routine);
                yield return GameController.StartCoroutine(routine);

                var sendMessageAction = GameController.SendMessage(this, "<b>Blitz:</b> The Invaders move quickly! They perform an extra set of actions at the end of Setup...");
                routine = GameController.DoAction(sendMessageAction);
                GameController.ExhaustCoroutine(routine);
                yield return GameController.StartCoroutine(routine);

                GameAction a;
                var building = GameController.BuildSlot.TopCard as InvaderCardController;
                routine = GameController.BuildInLands(this, building);
                GameController.ExhaustCoroutine(routine);
                yield return GameController.StartCoroutine(routine);

                routine = GameController.Explore(this);
                GameController.ExhaustCoroutine(routine);
                yield return GameController.StartCoroutine(routine);

                // The build card moves to Ravage only if there is one. The explore card then
                // always moves into Build.
                if (GameController.BuildSlot.NumberOfCards > 0)
                {
                    a = GameController.MoveCard(this, GameController.BuildSlot.TopCard, GameController.RavageSlot, MoveCardReason.AdvancingInvaderCards);
                    routine = GameController.DoAction(a);
                    GameController.ExhaustCoroutine(routine);
                    yield return GameController.StartCoroutine(routine);
                }

                a = GameController.MoveCard(this, GameController.ExploreSlot.TopCard, GameController.BuildSlot, MoveCardReason.AdvancingInvaderCards);
                routine = GameController.DoAction(a);
                GameController.ExhaustCoroutine(routine);
                yield return GameController.StartCoroutine(routine);

                routine = AdditionalExplorersResponse();
                GameController.ExhaustCoroutine(routine);
                yield return GameController.StartCoroutine(routine);

                GameController.SuggestClearSaves();
            }

            /// <summary>
            /// Every power is reported fast, whatever its source.
            /// </summary>
            public override bool? AskForPowerSpeed(BaseController source, PowerController power)
            {
                return true;
            }

            public override int? AskForEnergyCostAdjustment(BaseController source, PowerCardController powerCardController)
            {
                // Worked example: a fast card costs 1 less Energy. A card whose speed this
                // scenario made fast this turn gets no discount, so it is not rewarded twice.
                if (powerCardController.PowerController.Power.Speed && !Journal.FindJournalEntriesThisTurn<ModifyPowersJournalEntry>(je => je.ModifySource == this.Scenario && je.PowersModified.Contains(powerCardController.PowerController.Power) && je.ModifiedSpeed.HasValue && je.ModifiedSpeed.Value).Any())
                    return -1;
                return null;
            }
        }
    }
}
