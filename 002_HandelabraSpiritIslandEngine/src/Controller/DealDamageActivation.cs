using Handelabra.SpiritIsland.Engine.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    /// <summary>
    /// An Activation where every SpiritController or Task can spread around an amount of damage to the targets.
    /// </summary>
    public class DealDamageActivation : Activation
    {
        /// <summary>
        /// Kept only to label the activation and to pass to the DealDamageAction; the damage split
        /// itself is keyed by DamageTargets.
        /// </summary>
        public IEnumerable<DamageSource> DamageSources { get; private set; }

        public IEnumerable<DamageTargetController> DamageTargets { get; private set; }

        /// <summary>
        /// A dictionary of how much damage each DamageTarget is dealt.
        /// </summary>
        public Dictionary<DamageTargetController, int> DamageDistribution { get; private set; }

        /// <summary>
        /// The full amount of damage being dealt in this DealDamageActivation.
        /// </summary>
        public int FullDamageAmount { get; private set; }

        /// <summary>
        /// The amount of damage that has already been dealt in this DealDamageActivation.
        /// </summary>
        public int DamageDealt { get; private set; }

        /// <summary>
        /// The amount of damage still to be distributed.
        /// </summary>
        public int DamageRemaining
        {
            get
            {
                return DamageAmount - DamageDealt;
            }
        }

        public int DamageAmount => FullDamageAmount;
        
        public override string ActivationString
        {
            get
            {
                // Built from the amount, sources and targets only, so two activations with the
                // same values share one ActivationString.
                return $"DealDamage-{FullDamageAmount}-{DamageSources.Select((DamageSource d) => d.Identifier).ToCommaList()}-{DamageTargets.Select((DamageTargetController d) => d.Identifier).ToCommaList()}";
            }
        }

        /// <summary>
        /// Returns true if the damage isn't all being dealt to one target.
        /// </summary>
        public override bool DoesRequireViewToCallGiveInfo
        {
            get
            {
                // A view is only asked for a split when the split can't be decided automatically,
                // by enough damage to destroy every target or a single target.
                return !ShouldAutoResolve();
            }
        }

        public override bool CanAutoResolve => true;

        public DealDamageAction DealDamageAction { get; private set; }

        public override bool DoesAffectIsland => true;

        /// <summary>
        /// Indicates that damage is being set instead of damaged.
        /// </summary>
        public bool SetDamageInstead { get; private set; }

        /// <summary>
        /// Indicates that damage is being determined in order to check if it would be lethal.
        /// Used when deciding whether to place fear cards for destroying invaders with targeted dahan abilities.
        /// </summary>
        public bool IsDamagePretend { get; private set; }

        /// <summary>
        /// This overload ignores isOptional: the chained constructor resets optionality from the
        /// targets, so passing true here changes nothing.
        /// </summary>
        public DealDamageActivation(GameController gameController, BaseController source, IEnumerable<SpiritController> decisionMakers, IEnumerable<DamageSource> damageSources, IEnumerable<DamageTargetController> damageTargets, int damageAmount, bool isOptional = false, Dictionary<DamageTargetController, int> damageDistribution = null, bool setDamageInstead = false, bool isDamagePretend = false) : this(gameController, source.ToEnumerable(), decisionMakers, damageSources, damageTargets, damageAmount, damageDistribution, setDamageInstead, isDamagePretend)
        {
        }

        /// <summary>
        /// This can deal damage into the island.
        /// </summary>
        public DealDamageActivation(GameController gameController, IEnumerable<BaseController> sources, IEnumerable<SpiritController> decisionMakers, IEnumerable<DamageSource> damageSources, IEnumerable<DamageTargetController> damageTargets, int damageAmount, Dictionary<DamageTargetController, int> damageDistribution = null, bool setDamageInstead = false, bool isDamagePretend = false) : base(gameController, sources, decisionMakers, false, isExclusive: false, isOptional: true, isGrowthIcon: false, skipToAutoResolve: false)
        {
            DamageSources = damageSources;
            DamageTargets = damageTargets;
            FullDamageAmount = damageAmount;
            DamageDealt = 0;
            DamageDistribution = damageDistribution;
            SetDamageInstead = setDamageInstead;
            IsDamagePretend = isDamagePretend;

            // The base is built with isOptional true, but the activation is mandatory unless the
            // targets are all the same piece, where the player may skip into the automatic split.
            _isOptional = false;

            if (!ShouldAutoResolve() && ShouldAskViewForAutoResolve())
            {
                _isOptional = true;
                SkipToAutoResolve = true;
            }
        }

        protected override string GetWarningOutput()
        {
            if (DamageTargets == null)
            {
                return "DamageTargets is null";
            }

            // A missing split is only a warning for a mandatory activation, since an optional one
            // can still be resolved automatically.
            if (DamageDistribution == null && !IsOptional)
            {
                return "DamageDistribution is null";
            }
            return null;
        }

        public void GiveInfo(Dictionary<DamageTargetController, int> damageDistribution)
        {
            if (damageDistribution != null)
            {
                // Validate that the total damage being assigned isn't greater
                // than the damage amount
                bool areDamageAmountsValid = true;
                // Only the total is checked against the amount; a split that sums to less is
                // accepted and the rest of the damage is simply not dealt.
                int totalDamage = damageDistribution.Values.Sum();
                if (totalDamage > DamageAmount)
                {
                    areDamageAmountsValid = false;
                    Log.Warning($"The view called {GetType().Name}.{nameof(GiveInfo)} with more total damage ({totalDamage}) to distribute than is available ({DamageAmount})! Not assigning any damage.");
                }

                // Validate all damage targets
                foreach (DamageTargetController damageTarget in damageDistribution.Keys)
                {
                    if (!DamageTargets.Contains(damageTarget))
                    {
                        // An unknown target is only logged; it is still added to the split below
                        // when the total is valid.
                        Log.Warning($"The view called {this.GetType().Name}.{nameof(GiveInfo)} with {damageTarget.Identifier}, which is not a valid DamageTarget. Choices: [{DamageTargets.Select((DamageTargetController t) => t.Identifier).ToCommaList()}]");
                    }
                }

                // All the combined damage being assigned is allowed
                if (areDamageAmountsValid)
                {
                    HasViewGivenInfo = true;

                    if (DamageDistribution == null)
                    {
                        DamageDistribution = new Dictionary<DamageTargetController, int>();
                    }

                    // Add throws on a key already present, so calling this twice with an
                    // overlapping target fails rather than merging.
                    foreach (KeyValuePair<DamageTargetController, int> outerKvp in damageDistribution)
                    {
                        DamageDistribution.Add(outerKvp.Key, outerKvp.Value);
                    }
                }
            }
            else
            {
                // A null split is how the view asks for the automatic split, and it is only
                // allowed when SkipToAutoResolve was set in the constructor.
                if (SkipToAutoResolve)
                {
                    AutoResolve();
                }
                else
                {
                    Log.Error("DamageDistribution was null");
                }
            }
        }

        /// <summary>
        /// Execute the DealDamage, using up one use of this activation.
        /// </summary>
        public override IEnumerator DoActivation()
        {
            // The journal entry is written before any damage, so a replay sees the use even if the
            // action is interrupted.
            RecordUseActivationJournalEntry();

            // No more damage can be dealt by this DealDamageActivation, so DeactivateSelf
            DeactivateSelf();

            // Both Spirits and Tasks are valid sources of damage
            List<BaseController> sources = new List<BaseController>();
            sources.AddRange(SourceControllers);
            // The activation itself is added as a source so damage can be traced back to this
            // decision, not only to the spirit or task.
            sources.Add(this);

            // Execute the DealDamageAction
            DealDamageAction = GameController.DealDamage(sources, DamageSources, DamageDistribution, setDamageInstead: SetDamageInstead);
            IEnumerator coroutine = GameController.DoAction(DealDamageAction);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
        }

        public override string ToString()
        {
            return $"{GetType().Name}: DamageSources=[{DamageSources.Select((DamageSource d) => d.Identifier).ToCommaList()}], DamageTargets=[{DamageTargets.Select((DamageTargetController d) => d.Identifier).ToCommaList()}], DamageAmount={DamageAmount}]";
        }

        public override string ToFriendlyString()
        {
            int totalDamageTargets = DamageTargets.Count();
            return $"Distribute {DamageAmount} damage between {totalDamageTargets} targets.";
        }

        /// <summary>
        /// Determines whether enough damage will be dealt to destroy all the targets.
        /// </summary>
        public override bool ShouldAutoResolve()
        {
            if (DamageTargets != null && DamageTargets.Any())
            {
                // A single target takes all the damage, and when the total health fits in the
                // amount every target dies whatever the split; either way there is no real choice.
                return DamageTargets.Sum((DamageTargetController dt) => dt.CurrentHealth) <= DamageAmount
                    || DamageTargets.Count() == 1;
            }
            // No targets, or a null list, never resolves automatically.
            return false;
        }

        /// <summary>
        /// Auto-resolve by spreading out damage to the most expensive, killable targets, then cheapest, killable targets, inf there's still any damage left to spread
        /// </summary>
        public override void AutoResolve()
        {
            // Dictionary of who is being damaged, and how much damage they are taking
            Dictionary<DamageTargetController, int> damageDistribution = new Dictionary<DamageTargetController, int>();
            // Example: 5 damage on targets with health 3, 2 and 4: the 4 is destroyed first, then
            // 1 damage goes to the 2, which survives.
            int damageToDeal = DamageAmount;

            // First choose the most expensive things we can actually destroy
            List<DamageTargetController> damageTargets = DamageTargets
                .Where((DamageTargetController dt) => dt.GetCurrentHealth(IsDamagePretend) <= damageToDeal)
                .OrderByDescending((DamageTargetController t) => t.MaxHealth)
                .ToList();

            // Then spend remaining damage on additional things
            while (damageToDeal > 0 && damageTargets.Any())
            {
                DamageTargetController target = damageTargets.First();

                int damageToTake = Math.Min(target.GetCurrentHealth(IsDamagePretend), damageToDeal);

                damageDistribution.Add(target, damageToTake);

                damageToDeal -= damageToTake;

                // After each kill the list is rebuilt against the damage left, so a target that is
                // now too tough drops out and the loop ends when nothing else can be destroyed.
                damageTargets = DamageTargets
                    .Where((DamageTargetController dt) => !damageDistribution.ContainsKey(dt) && !(dt.GetCurrentHealth(IsDamagePretend) > damageToDeal))
                    .OrderByDescending((DamageTargetController t) => t.GetCurrentHealth(IsDamagePretend)).ToList();
            }

            // Spend any remaining damage on things we can't destroy
            if (damageToDeal > 0)
            {
                // Leftover damage goes to the weakest survivors first, each target taking at most
                // its current health; damage beyond the total health of all targets is never
                // assigned.
                damageTargets = DamageTargets
                    .Where((DamageTargetController dt) => !damageDistribution.ContainsKey(dt))
                    .OrderBy((DamageTargetController t) => t.GetCurrentHealth(IsDamagePretend)).ToList();

                while (damageToDeal > 0 && damageTargets.Any())
                {
                    DamageTargetController target = damageTargets.First();

                    int damageToTake = Math.Min(target.GetCurrentHealth(IsDamagePretend), damageToDeal);

                    damageDistribution.Add(target, damageToTake);

                    damageToDeal -= damageToTake;

                    damageTargets = DamageTargets
                        .Where((DamageTargetController dt) => !damageDistribution.ContainsKey(dt))
                        .OrderBy((DamageTargetController t) => t.GetCurrentHealth(IsDamagePretend)).ToList();
                }
            }

            // Sent through GiveInfo so the automatic split passes the same checks and sets
            // HasViewGivenInfo like a player's split.
            GiveInfo(damageDistribution);
        }

        public override bool ShouldAskViewForAutoResolve()
        {
            bool toReturn = false;

            IEnumerable<IslandPieceController> damageTargets = DamageTargets.Where((DamageTargetController dt) => dt.IsIslandPiece).Select((DamageTargetController dt) => FindIslandPieceController(dt));

            // Only true when every target is an island piece; any other kind of target keeps the
            // choice mandatory.
            if (damageTargets.Count() == DamageTargets.Count())
            {
                toReturn = GameController.AreAllPiecesTheSame(damageTargets);
            }
            
            return toReturn;
        }

        public override bool ShouldSkipIfUseActivationJournalEntryExists(UseActivationJournalEntry entry)
        {
            // Damage is always replayed from its own result, never from a journal entry, so an
            // existing entry always skips this activation.
            return true;
        }
    }
}
