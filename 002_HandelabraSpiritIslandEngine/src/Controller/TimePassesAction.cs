/*
 * Clears the per-turn game state at the end of a turn. The constructor snapshots what will be
 * cleared: damaged targets, power cards in play areas, lands with defense and all status effects,
 * so the description matches the run. Running discards those cards, resets damage and defense, and
 * expires the status effects. Then, for each spirit, it restores card plays, drops non-presence
 * elements, passes innate powers to ModifyPowers and resets growth options. Last, it deactivates
 * persistent activations and advances the turn index.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class TimePassesAction : GameAction
    {
        public IEnumerable<DamageTargetController> DamageTargetsClearingDamage { get; private set; }
        public IEnumerable<PowerCardController> PowerCardsBeingDiscarded { get; private set; }
        public IEnumerable<LandController> LandClearingDefense { get; private set; }
        public IEnumerable<StatusEffectController> StatusEffectsExpiring { get; private set; }

        public TimePassesAction(GameController gameController, BaseController source)
            : base(gameController, source)
        {
            // Only targets with more than 0 damage are listed.
            DamageTargetsClearingDamage = GameController.DamageTargets.Where(d => d.DamageTaken > 0).ToList();
            // Only power cards whose current location is a play area are discarded.
            PowerCardsBeingDiscarded = FindCardControllers(c => c.IsPowerCard && c.ToPowerCard().OwnerLocationController.IsPlayArea).Cast<PowerCardController>().ToList();
            // A land qualifies when its Defend amounts sum above zero; for example, records of 1
            // and 2 sum to 3.
            LandClearingDefense = GameController.FindLandControllers(this, l => l.Land.Defense.Select(d => d.Amount).Sum() > 0).ToList();
            // Every status effect present at construction expires, not only some.
            StatusEffectsExpiring = GameController.StatusEffectControllers.ToList();
        }

        public override IEnumerator DoActionCoroutine()
        {
            // No discard action is created when RemoveCardsFromDiscard or the snapshot leaves no
            // cards.
            if (PowerCardsBeingDiscarded.Any())
            {
                var discardAction = GameController.DiscardCards(this, PowerCardsBeingDiscarded);
                var coroutine = GameController.DoAction(discardAction);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
            }

            foreach (var target in DamageTargetsClearingDamage)
            {
                // Damage is reset directly on the model, without a nested action.
                target.DamageTargetModel.SetDamageTaken(0);
            }

            foreach (var land in LandClearingDefense)
            {
                land.Land.ClearDefense();
            }

            foreach (var statusEffect in StatusEffectsExpiring)
            {
                var expireStatusEffectAction = GameController.ExpireStatusEffect(this, statusEffect);
                var coroutine = GameController.DoAction(expireStatusEffectAction);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
            }

            foreach (var spiritController in SpiritControllers)
            {
                // The adjustment is the highest uncovered track number minus the plays left; a
                // track showing 3 with 1 play left gives +2, and more plays than the track number
                // gives a negative value.
                var numCardsToRecover = spiritController.GetHighestUncoveredNumberOnCardPlaysTrack() - spiritController.RemainingCardPlays;
                var adjustPlaysAction = GameController.AdjustCardPlays(this, spiritController, numCardsToRecover, false);
                var coroutine = GameController.DoAction(adjustPlaysAction);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);

                // Skipped when the spirit holds only presence elements.
                if (spiritController.TotalNumberOfNonPresenceElements > 0)
                {
                    // Each element loses its count minus what presence grants, so presence
                    // elements stay; for example, 3 Sun with 1 from presence loses 2.
                    var loseElements = spiritController.Elements;

                    foreach (var elementType in spiritController.PresenceElements.Keys)
                    {
                        loseElements[elementType] -= spiritController.PresenceElements[elementType];
                    }

                    var loseElementsAction = GameController.LoseElements(this, spiritController, loseElements);
                    coroutine = GameController.DoAction(loseElementsAction);
                    GameController.ExhaustCoroutine(coroutine);
                    yield return GameController.StartCoroutine(coroutine);
                }

                var innatePowers = spiritController.InnatePowerControllers;
                // Every innate power of the spirit is passed to ModifyPowers with the flag set to
                // true.
                var modifyPowersAction = GameController.ModifyPowers(this, innatePowers, true);
                coroutine = GameController.DoAction(modifyPowersAction);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);

                // Resets every growth option, including the always-available group, for the next
                // turn.
                if (spiritController.AlwaysGrowthGroupController != null)
                    foreach (var growthOption in spiritController.AlwaysGrowthGroupController.GrowthOptionControllers)
                        growthOption.GrowthOption.SetUsedThisTurn(null);

                foreach (var growthGroup in spiritController.GrowthGroupControllers)
                    foreach (var growthOption in growthGroup.GrowthOptionControllers)
                        growthOption.GrowthOption.SetUsedThisTurn(null);
            }

            // Persistent activations are deactivated only after every spirit has been processed.
            IEnumerable<Activation> persistents = GameController.Activations.Where(a => a.IsPersistent);
            if (persistents.Any())
            {
                GameController.Deactivate(this, persistents);
            }

            // The turn index advances only after all other clearing has finished.
            GameController.Game.IncreaseTurnIndex();
        }

        public override string ToFriendlyString(bool pastTense = true)
        {
            var messages = new List<string>();

            // Only discards, damage and defense are described; status effects and per-spirit steps
            // are not mentioned.
            if (PowerCardsBeingDiscarded.Count() > 0)
            {
                messages.Add($"{PowerCardsBeingDiscarded.Select(s => s.Identifier).ToCommaList()} are discarded");
            }
            var count = DamageTargetsClearingDamage.Count();
            if (count > 0)
            {
                // The verb agrees with the count: one target "clears" and several "clear".
                var done = count == 1 ? "clears" : "clear";
                messages.Add($"{DamageTargetsClearingDamage.Select(t => t.Identifier).ToCommaList()} {done} damage");
            }

            if (LandClearingDefense.Count() > 0)
            {
                var done = LandClearingDefense.Count() == 1 ? "clears" : "clear";
                messages.Add($"{LandClearingDefense.Select(l => l.Identifier).ToCommaList()} {done} defense");
            }

            // Returns "Nothing to clear." when none of the three lists has entries, even though
            // the other steps still run.
            return messages.Any() ? $"{messages.ToCommaList()}." : "Nothing to clear.";
        }

        /// <summary>
        /// Removes the first matching entry for each card and ignores cards that are not in the
        /// list.
        /// </summary>
        public void RemoveCardsFromDiscard(IEnumerable<PowerCardController> cardsToRemove)
        {
            var remainingCards = PowerCardsBeingDiscarded.ToList();
            foreach(var card in cardsToRemove)
            {
                remainingCards.Remove(card);
            }
            PowerCardsBeingDiscarded = remainingCards;
        }
    }
}
