/*
 * Carries out a ravage in one land: invader damage is shared out over the dahan and the land,
 * dahan losses are counted, and surviving dahan strike back at the invaders. The invader damage,
 * defense and invader list are all read live from the land through properties, so they reflect the
 * land's state at the moment each is used. When GameController reports simultaneous dahan damage,
 * the dahan counterattack is distributed together with the invader damage; otherwise invader
 * damage is dealt first and only the dahan still present afterwards deal damage.
 * NumberOfDahanDestroyed is filled in from the destroy actions attached to the stored damage
 * actions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    /// <summary>
    /// Represent a ravage of a land by invaders. See rule 1.24
    /// </summary>
    public class RavageAction : InvaderAction
    {
        /// <summary>
        /// The land being ravaged
        /// </summary>
        public LandController LandBeingRavaged { get { return LandTargetForInvaderAction; } }
        /// <summary>
        /// Stays 0 until DoActionCoroutine counts destroyed dahan from the damage actions it
        /// stored.
        /// </summary>
        public int NumberOfDahanDestroyed { get; private set; }

        /// <summary>
        /// How much defense <see cref="LandBeingRavaged"/> has against invader damage.
        /// </summary>
        public int LandDefense { get { return LandBeingRavaged.DefenseValue; } }

        /// <summary>
        /// The invaders currently in <see cref="LandBeingRavaged"/>.
        /// </summary>
        public IEnumerable<IslandPieceController> LandInvaders { get { return LandBeingRavaged.Invaders; } }

        /// <summary>
        /// How much damage will be dealt by the <see cref="LandInvaders"/> if not modified by damage tokens.
        /// </summary>
        public int AmountOfDamage { get { return GameController.GetInvaderDamageForLand(LandBeingRavaged); } }

        public RavageAction(GameController gameController, BaseController source, LandController land) : base(gameController, source, land)
        {
            NumberOfDahanDestroyed = 0;
        }

        /// <summary>
        /// Count the damage that the targeted land's invaders will deal and ravage. Invaders deal damage, the inhabitants counter damage, then the remaining invader damage is dealt to the land itself.
        /// </summary>
        public override IEnumerator DoActionCoroutine()
        {
            JournalIndex = Journal.RecordRavageLandJournalEntry(LandBeingRavaged.Land);

            var inhabitants = LandBeingRavaged.Dahan;

            // Report on defense
            if (LandDefense > 0)
            {
                Log.Debug($"Invaders' combined damage is {AmountOfDamage}, but {LandBeingRavaged.Identifier}'s defense is {LandDefense}, so they deal {AmountOfDamage} damage.");
            }

            // Despite the dahan prefix, this starts as the invaders' damage and is what gets
            // shared out over the dahan and the land.
            int dahanAmountOfDamageTotal = AmountOfDamage;

            Dictionary<DamageTargetController, int> dahanDamageTargetsAndAmounts = new Dictionary<DamageTargetController, int>();

            int dahanDamageRemaining = dahanAmountOfDamageTotal;

            foreach (IslandPieceController dahan in inhabitants)
            {
                if (dahanDamageRemaining <= 0)
                {
                    break;
                }

                // Each dahan takes at most its current health, in iteration order. Example: 3
                // damage against two dahan with 2 health each gives the first 2 and the second 1,
                // leaving 0, so the loop stops.
                int amountOfDamageToDealToFriendly = Math.Min(dahanDamageRemaining, dahan.CurrentHealth);

                dahanDamageTargetsAndAmounts.Add(dahan, amountOfDamageToDealToFriendly);

                dahanDamageRemaining -= amountOfDamageToDealToFriendly;
            }

            // The land itself is added as a damage target with the full invader total only when
            // that total is at least 2; with 1 damage only a dahan is hit.
            if (dahanAmountOfDamageTotal >= 2)
            {
                dahanDamageTargetsAndAmounts.Add(LandBeingRavaged, dahanAmountOfDamageTotal);
            }

            List<DealDamageAction> storedDamage = new List<DealDamageAction>();

            bool dahanDealSimultaneousDamage = GameController.DoDahanDealSimultaneousDamage(LandBeingRavaged);

            // The simultaneous path needs both invaders and dahan present; otherwise it falls
            // through to the plain damage step, which still runs when any targets were planned.
            if (dahanDealSimultaneousDamage && LandInvaders.Any() && inhabitants.Any())
            {
                Log.Debug("Dahan deal their damage at the same time as the invaders.");

                // Each dahan contributes 2 damage, counted before any dahan are destroyed, so all
                // of them strike back in this path. The stored damage actions are collected in
                // storedDamage for the count below.
                dahanAmountOfDamageTotal = inhabitants.Count() * 2;

                IEnumerator storeDamageRoutine = GameController.DistributeDamage(this, inhabitants, dahanAmountOfDamageTotal, null, null, LandInvaders, false, storedDamage, dahanDamageTargetsAndAmounts);
                GameController.ExhaustCoroutine(storeDamageRoutine);
                yield return GameController.StartCoroutine(storeDamageRoutine);
            }
            else if (dahanDamageTargetsAndAmounts.Any())
            {
                GameAction dahanDealDamageAction = GameController.DealDamage(this, LandInvaders, dahanDamageTargetsAndAmounts, false);

                IEnumerator dahanDealDamageCoroutine = GameController.DoAction(dahanDealDamageAction);
                GameController.ExhaustCoroutine(dahanDealDamageCoroutine);
                yield return GameController.StartCoroutine(dahanDealDamageCoroutine);
                storedDamage.Add(dahanDealDamageAction as DealDamageAction);
            }

            // Only damage actions that produced a destroy action are inspected, and null
            // destroyed-piece lists and null pieces are skipped when counting dahan.
            IEnumerable<DestroyPiecesAction> destroyPieceActions = storedDamage.Where(dd => dd.DestroyPiecesAction != null).Select(dd => dd.DestroyPiecesAction).ToList();

            NumberOfDahanDestroyed = destroyPieceActions.Where(dp => dp.PiecesBeingDestroyed != null).SelectMany(dp => dp.PiecesBeingDestroyed).Where(p => p != null && p.IsDahan).Count();

            // Dahan are re-read so that those destroyed by invader damage no longer count toward
            // the counterattack.
            inhabitants = LandBeingRavaged.Dahan;

            // Deal damage from inhabitants to invaders
            if (!dahanDealSimultaneousDamage && LandInvaders.Any() && inhabitants.Any())
            {
                // Example: three dahan before the ravage, one destroyed, leaves two survivors
                // dealing 2 × 2 = 4 damage to the invaders.
                dahanAmountOfDamageTotal = inhabitants.Count() * 2;
                IEnumerator dahanDealDamageRoutine = GameController.DistributeDamage(this, inhabitants, dahanAmountOfDamageTotal, null, null, LandInvaders);
                GameController.ExhaustCoroutine(dahanDealDamageRoutine);
                yield return GameController.StartCoroutine(dahanDealDamageRoutine);
            }
        }

        public override string ToFriendlyString(bool pastTense = true)
        {
            string action = pastTense ? "ravaged" : "ravage";

            return "The invaders " + action + " " + LandBeingRavaged.Title + "!";
        }

        /// <summary>
        /// A cancelled ravage still writes the same ravage journal entry for the land.
        /// </summary>
        public override void PerformOnCancel(CancelAction cancel) => JournalIndex = Journal.RecordRavageLandJournalEntry(LandBeingRavaged.Land);
    }
}
