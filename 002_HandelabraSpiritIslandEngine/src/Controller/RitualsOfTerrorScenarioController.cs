/*
 * Adds the Rituals of Terror scenario. Fear cards are resolved only by the scenario's own
 * activation: every other attempt to resolve one is cancelled with a message. Fear cards earned at
 * terror level 2 or lower are marked to resolve at the next level. The activation is offered in
 * power states and runs in this order: spirits pay Energy, a land is picked and presence there is
 * destroyed, the terror level rises, the game-over check runs, all fear cards resolve and Dahan
 * are pushed out. The chosen land is stored in a property for the length of the activation. If the
 * activation resumes while it is set, payment and destruction are skipped and it goes straight to
 * fear resolution.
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
        public class RitualsOfTerrorScenarioController : ScenarioController
        {
            /// <summary>
            /// Property key under which the ritual land's Identifier is stored.
            /// </summary>
            private string RitualLocationControllerKey = "RitualLocationControllerKey";

            public RitualsOfTerrorScenarioController(GameController gameController, Handelabra.SpiritIsland.Engine.Model.Scenario scenario) : base(gameController, scenario)
            {
                // Only fear resolution started by this controller, through ResolveAllFearCards,
                // gets past this trigger.
                AddTrigger((ResolveFearCardAction rf) => rf.SourceController != this, CancelFearResponse, TriggerTiming.Before, TriggerPriority.Standard);
                // Example: a fear card earned at terror level 1 is marked to resolve at level 2.
                // The next trigger handles fear cards moved as a batch.
                AddTrigger((MoveCardAction mc) => GameController.TerrorLevel <= 2 && mc.CardBeingMoved.IsFearCard && mc.ToLocationController == GameController.FearEarned, (MoveCardAction mc) => SetTerrorLevelForCardResponse(new CardController[] { mc.CardBeingMoved }), TriggerTiming.Before, TriggerPriority.Standard);
                AddTrigger((MoveCardsAction mc) => GameController.TerrorLevel <= 2 && mc.CardMovements.Any(m => m.Item1.IsFearCard && m.Item3 == GameController.FearEarned), (MoveCardsAction mc) => SetTerrorLevelForCardResponse(mc.CardMovements.Where(m => m.Item1.IsFearCard && m.Item3 == GameController.FearEarned).Select(m => m.Item1)), TriggerTiming.Before, TriggerPriority.Standard);
            }

            /// <summary>
            /// True only while a ritual land is stored, which is from just before fear resolution
            /// until the Dahan push ends.
            /// </summary>
            private bool SkipToResolveFearCards
            {
                get
                {
                    return RitualLandController != null;
                }
            }

            /// <summary>
            /// A save is suggested before the activation, but not after it. The activation stays
            /// enabled after use.
            /// </summary>
            public override bool ShouldSaveBeforeUniqueAction => true;
            public override bool ShouldSaveAfterUniqueAction => false;
            public override bool ShouldDeactivateAfterUse => false;

            /// <summary>
            /// The land is stored as its Identifier string and looked up again on read. A missing
            /// key, or a location that is not a land, reads as null.
            /// </summary>
            private LandController RitualLandController
            {
                get
                {
                    var id = GetPropertyString(RitualLocationControllerKey);
                    return id == null ? null : FindLocationController(id) as LandController;
                }
                set
                {
                    SetPropertyString(RitualLocationControllerKey, value == null ? null : value.Identifier);
                }
            }

            private IEnumerator CancelFearResponse(ResolveFearCardAction rf)
            {
                var message = GameController.SendMessage(this, "<b>Rituals of Terror</b>: The Invaders remain unaware of their peril. Fear cards are not resolved during the Invader Phase.");

                var routine = GameController.DoAction(message);
                GameController.ExhaustCoroutine(routine);
                yield return GameController.StartCoroutine(routine);

                var cancelAction = GameController.CancelAction(this, rf);
                routine = GameController.DoAction(cancelAction);
                GameController.ExhaustCoroutine(routine);
                yield return GameController.StartCoroutine(routine);
            }

            private IEnumerator SetTerrorLevelForCardResponse(IEnumerable<CardController> cards)
            {
                // The cast relies on the triggers passing only cards where IsFearCard is true.
                foreach (var card in cards)
                    (card as FearCardController).SetResolvedAtTerrorLevel(GameController.TerrorLevel + 1);
                yield return null;
            }

            public override IEnumerator PerformScenarioUniqueAction(LocationController locationForAction)
            {
                IEnumerator routine = null;
                var specificTargeting = GameController.IsContinuingMidCoroutine;
                LandController targetLand = null;
                if (!SkipToResolveFearCards)
                {
                    // Spirits with Energy are chosen, and each pays 1 Energy.
                    routine = GameController.SelectSpiritsAndDoAction(this, s => s.Energy > 0, (bc, spirit) => GameController.DoAction(GameController.PayEnergy(bc, spirit, 1)), SelectSpiritReason.PayEnergy,
                        null, 3, null, false, false, null, true, "with Energy");
                    GameController.ExhaustCoroutine(routine);
                    yield return GameController.StartCoroutine(routine);

                    var storedResults = new List<SelectLocationActivation>();
                    var choices = GetLandChoices();
                    routine = GameController.ActivateSelectLocation(this, SpiritControllers, choices, SelectLocationReason.DestroyPresenceAndPush, storedResults);
                    GameController.ExhaustCoroutine(routine);
                    yield return GameController.StartCoroutine(routine);

                    // If no land was chosen, a warning is logged and targetLand stays null.
                    var targetLocation = GetSelectedLocation(storedResults, 0);
                    if (targetLocation == null)
                        Log.Warning("Did not select land for RitualsOfTerror");
                    else
                        targetLand = targetLocation.ToLand();
                }
                else
                    targetLand = RitualLandController;

                if (!SkipToResolveFearCards)
                {
                    // Activate "Destroy a presence from the targetLand"
                    routine = GameController.SelectPiecesAndDoAction(this, p => p.IsPresence && p.OwnerLandController == targetLand, (bc, p) => GameController.DoAction(GameController.DestroyPiece(bc, p)), SelectPieceReason.DestroyPiece, numberOfPieces: 3, criteriaDescription: "{Presence}");
                    GameController.ExhaustCoroutine(routine);
                    yield return GameController.StartCoroutine(routine);

                    // The card on top of the scenario location becomes the new terror level card.
                    var card = ScenarioLocation.TopCard as TerrorLevelCardController;
                    var raiseTerrorAction = GameController.SetTerrorLevelCard(this, card);
                    routine = GameController.DoAction(raiseTerrorAction);
                    GameController.ExhaustCoroutine(routine);
                    yield return GameController.StartCoroutine(routine);

                    // Raising the terror level can end the game, so the game-over check runs
                    // before any fear card resolves.
                    var gameOverResult = GameController.CheckForGameOver();
                    if (gameOverResult != null)
                    {
                        var gameOverAction = GameController.GameOver(this, gameOverResult.Value);
                        routine = GameController.DoAction(gameOverAction);
                        GameController.ExhaustCoroutine(routine);
                        yield return GameController.StartCoroutine(routine);
                    }
                }
                // This is stored before fear resolution, so an activation resumed from here skips
                // payment and destruction and keeps the same land.
                RitualLandController = targetLand;

                routine = GameController.ResolveAllFearCards(this);
                GameController.ExhaustCoroutine(routine);
                yield return GameController.StartCoroutine(routine);

                // Dahan are pushed out of the ritual land only if the game is still running.
                if (!GameController.IsGameOver)
                {
                    routine = GameController.ActivatePushPiecesToDifferentLands(this, targetLand, IslandPieceType.Dahan, true);
                    GameController.ExhaustCoroutine(routine);
                    yield return GameController.StartCoroutine(routine);
                }
                // Clearing the land makes the next activation start again with payment.
                RitualLandController = null;
            }

            public override bool ShouldActivationBeEnabled(ScenarioActivation activation)
            {
                var choices = GetLandChoices();
                var totalEnergy = SpiritControllers.Sum(s => s.Energy);

                // Example: with spirits holding 1 and 2 Energy, the total is 3, so the activation
                // is enabled as long as some land qualifies.
                return choices.Any() && !(totalEnergy < 3);
            }

            private List<LandController> GetLandChoices()
            {
                // With two spirits, a land qualifies when both have presence there, there are at
                // least 3 presence in it, and it has fewer than 6 Dahan.
                return FindLandControllers(
                    l => l.PresenceControllersInPlay.Select(p => p.OwnerSpiritController).Distinct().ContainsAll(SpiritControllers) && l.PresenceControllersInPlay.Count() >= 3 && !(l.NumberOfDahan < 3 * NumberOfSpirits)).ToList();
            }

            public override bool ShouldCreateActivationForState(StateController state)
            {
                // The activation is offered only in power states.
                return state.IsPowerState;
            }
        }
    }
}
