namespace Handelabra.SpiritIsland.Engine.Controller.Adversaries
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Handelabra.SpiritIsland.Engine.Model;
    
    /// <summary>
    /// Represents the controller of an adversary.
    /// </summary>
    public class TheKingdomOfSwedenAdversaryController : AdversaryController
    {
        /// <summary>
        /// The base escalation coroutine is turned off; escalation here is handled by the explore
        /// trigger registered in the constructor.
        /// </summary>
        public override bool ShouldRunEscalationCoroutine { get { return false; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="TheKingdomOfSwedenAdversaryController"/> class.
        /// </summary>
        /// <param name="gameController">The game controller to which to add this adversary controller.</param>
        /// <param name="adversary">The model adversary that this controller controls.</param>
        public TheKingdomOfSwedenAdversaryController(GameController gameController, Adversary adversary)
            : base(gameController, adversary)
        {
            // Registered at every level so the auto-ravage question always reaches this
            // controller; the answer depends on level.
            GameController.AddToAskList(AskType.PreventsAutoResolvingRavage, this);

            // Before timing lets the response raise the blight count on the pending action.
            // Cascade blight, blight outside a Ravage, and lands that cannot be blighted are
            // excluded, so one heavy ravage adds at most one extra.
            AddTrigger<AddBlightAction>(b => Level >= 1 && b.SourceDealDamageAction != null && b.SourceDealDamageAction.GetAmountOfDamageDealtToLand() >= 6 && b.SourceRavageAction != null && !b.IsFromCascade && GameController.CanLandBeBlighted(b.LandDestination), AddExtraBlightResponse, TriggerTiming.Before, TriggerPriority.Standard);
            // Escalation only fires when invaders in the explored land are at least as many as its
            // Dahan; the replacement runs as an invader rule action after the explore resolves.
            AddTrigger<ExploreAction>(e => e.ExploreSlotInvaderCard.Escalation && e.LandTargetForInvaderAction.NumberOfInvaders >= e.LandTargetForInvaderAction.NumberOfDahan
                , e => GameController.PerformRuleAction(this, bc => ReplaceDahanWithTownResponse(e), RuleActionType.InvaderAction), TriggerTiming.After);

            // L3: adjusts damage amounts
            if (Level >= 3)
            {
                // Only from level 3 do the per-level damage adjustments get asked for.
                GameController.AddToAskList(AskType.DamageAmountAdjustment, this);
            }

            // L5: blight causes town on adjacent land
            if (Level >= 5)
            {
                // After timing, so the blight is already on the land; cascade blight does not
                // trigger a town.
                AddTrigger<AddBlightAction>(b => !b.IsFromCascade && b.SourceRavageAction != null, AddAdjacentTownResponse, TriggerTiming.After, TriggerPriority.Standard);
            }
        }

        /// <summary>
        /// Heavy Mining: When you deal 6+ damage during Ravage, add 1 additional Blight.
        /// </summary>
        private IEnumerator AddExtraBlightResponse(AddBlightAction action)
        {
            // Add 1 extra blight.
            action.AddBlight(1);

            // Inform the players of the effect.
            MessageAction message = GameController.SendMessage(this, "<b>Heavy Mining:</b> The Invaders strip the land bare! They dealt 6 or more damage during Ravage, so an extra {Blight} is added.", MessagePriority.Standard);
            // The message is queued before the extra blight is applied by the caller, so players
            // see it as the action resolves.
            IEnumerator coroutine = GameController.DoAction(message);
            GameController.ExhaustCoroutine(coroutine);

            yield return GameController.StartCoroutine(coroutine);
        }

        /// <summary>
        /// Farms That Dominate the Land: When a land receives Blight, add a Town to an adjacent land that doesn't have a Town or City.
        /// </summary>
        private IEnumerator AddAdjacentTownResponse(AddBlightAction action)
        {
            // Lazy query, so it is reevaluated when the selection predicate runs and reflects
            // pieces added since.
            IEnumerable<LandController> adjacentWithoutTownCity = action.LandDestination.GetAdjacentLands(this).Where(l => ! l.HasTowns && ! l.HasCities);
            // With no qualifying neighbour the effect simply does nothing.
            if (adjacentWithoutTownCity.Any())
            {
                // Exactly one land is chosen; the town goes only to a neighbour still lacking both
                // towns and cities.
                IEnumerator coroutine = GameController.SelectLocationsAndDoAction(this, l => adjacentWithoutTownCity.Contains(l), (BaseController bc, LocationController l) => GameController.DoAction(GameController.AddIslandPieces(bc, IslandPieceType.Town, l.ToEnumerable(), 1)), SelectLocationReason.AddingTown, null, 1, null, false, true, null, false, false, null, "adjacent lands without {Town}/{City}");
                GameController.ExhaustCoroutine(coroutine);

                yield return GameController.StartCoroutine(coroutine);
            }
        }

        /// <summary>
        /// Replaces one Dahan in the explored land with a Town.
        /// </summary>
        private IEnumerator ReplaceDahanWithTownResponse(ExploreAction explore)
        {
            // The trigger condition can pass with zero Dahan when there are also zero invaders, so
            // this guard avoids a replace with nothing to pick.
            if (explore.LandTargetForInvaderAction.HasDahan)
            {
                IEnumerator coroutine = null;
                IEnumerable<IslandPieceController> dahan = explore.LandTargetForInvaderAction.Dahan;

                // if it doesn't matter which piece we pick, just use the first piece
                if (GameController.AreAllPiecesTheSame(dahan))
                {
                    // When every Dahan is identical, choosing one skips a pointless player prompt.
                    ReplacePieceAction rpa = GameController.ReplacePieces(this, dahan.First(), IslandPieceType.Town, 1);
                    coroutine = GameController.DoAction(rpa);
                }
                else
                {
                    // Dahan differ, so the player picks which one becomes a town.
                    coroutine = GameController.SelectPiecesAndDoAction(this, pc => dahan.Contains(pc), (BaseController bc, PieceController pc) => GameController.DoAction(GameController.ReplacePieces(this, pc, IslandPieceType.Town, 1)),
                        SelectPieceReason.ReplacePiece, null, 1, null, false, false, null, "Dahan");
                }

                GameController.ExhaustCoroutine(coroutine);

                yield return GameController.StartCoroutine(coroutine);
            }
        }

        /// <summary>
        /// Sums the damage amount adjustments of the adversary levels.
        /// </summary>
        public override int? AskForDamageAmountAdjustment(DamageSource damageSource)
        {
            // Null means no level adjusted the damage, which callers can tell apart from a net
            // adjustment of zero.
            int? retval = null;

            foreach (AdversaryLevelController c in this.AdversaryLevelControllers)
            {
                int? amount = c.AskForDamageAmountAdjustment(damageSource);

                if (amount != null)
                {
                    // Starts at zero only on the first non-null amount, so levels of 1 and -1 give
                    // 0 rather than null.
                    if (retval == null)
                    {
                        retval = 0;
                    }

                    retval += amount.Value;
                }
            }

            return retval;
        }

        /// <summary>
        /// At level 5 or higher, reports that auto-resolving Ravage is prevented.
        /// </summary>
        public override bool? AskIfPreventsAutoRavage(List<LandController> landsToRavage)
        {
            // From level 5 the adjacent-town rule needs a player land choice, so
            // auto-resolve is prevented.
            if (Level >= 5)
            {
                return true;
            }

            return base.AskIfPreventsAutoRavage(landsToRavage);
        }

        /// <summary>
        /// If you're playing at a high enough level, discard a card from the top of the Invader Deck and, on each board, add a Town to a land of that card's type with the fewest invaders.
        /// </summary>
        public override IEnumerator PerformAdditionalInvaderSetup()
        {
            // Setup only changes from level 4 up; lower levels add nothing.
            if (Level >= 4)
            {
                // discard top card of invader deck
                CardController cardToDiscard = GameController.ExploreSlot.TopCard;
                // Land types are read before the card moves to discard so they remain available
                // afterwards.
                IEnumerable<LandType> landTypes = ((InvaderCardController)cardToDiscard).LandTypes;

                MoveCardAction mca = GameController.MoveCard(this, cardToDiscard, GameController.DiscardSlot, MoveCardReason.AdversarySetup);
                IEnumerator coroutine = GameController.DoAction(mca);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);

                // on each board, add a town to a matching land with the fewest invaders
                foreach (IslandBoardController board in this.GameController.IslandBoardControllers.Values)
                {
                    // A coastal card matches any coastal land on the board, not just lands whose
                    // type is Coastal.
                    IEnumerable<LandController> lands = FindLandControllers(l => l.OwnerBoard == board && (landTypes.Contains(l.LandType) || (landTypes.Contains(LandType.Coastal) && l.IsCoastal(this))))
                        .OrderBy(l => l.NumberOfInvaders);
                    // First throws if a board has no land matching the card's types.
                    int lowestNumberOfInvaders = lands.First().NumberOfInvaders;
                    // Ties at the lowest invader count are all offered to the player.
                    IEnumerable<LandController> viableLands = lands.Where(l => l.NumberOfInvaders == lowestNumberOfInvaders);

                    IEnumerator selectLandCoroutine = GameController.SelectLocationsAndDoAction(this, l => viableLands.Contains(l),
                        (BaseController bc, LocationController l) => GameController.DoAction(GameController.AddIslandPieces(bc, IslandPieceType.Town, l.ToEnumerable(), 1)), SelectLocationReason.AddingTown, null, 1, null, false, true, null, false, false, null, "lands with the least invaders");
                    // During start of game the selection may be deferred rather than run
                    // immediately.
                    coroutine = GameController.AddOrExecuteStartOfGameCoroutine(selectLandCoroutine);
                    GameController.ExhaustCoroutine(coroutine);
                    yield return GameController.StartCoroutine(coroutine);
                }
            }
        }
    }
}
