using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Handelabra;
using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    /// <summary>
    /// Adds damage to each target in the distribution, then blights lands and destroys pieces whose
    /// health has run out.
    /// </summary>
    public class DealDamageAction : GameAction
    {
        public IEnumerable<DamageSource> DamageSources { get; protected set; }

        /// <summary>
        /// Targets come from the distribution's keys, so removing a key also removes the target.
        /// </summary>
        public IEnumerable<DamageTargetController> DamageTargets { get { return DamageDistribution.Keys; } }

        public Dictionary<DamageTargetController, int> DamageDistribution { get; private set; }

        public DestroyPiecesAction DestroyPiecesAction { get; private set; }

        private List<LandController> _landsWhereDamageIsBeingDealt;

        public IEnumerable<LandController> LandsWhereDamageIsBeingDealt { get { return _landsWhereDamageIsBeingDealt; } }

        public override bool ShouldUseCoroutines { get { return false; } }

        public override bool ShouldCallAfterAction { get { return true; } }

        public bool SetDamageInstead { get; private set; }

        public DealDamageAction(GameController gameController, IEnumerable<BaseController> sources, IEnumerable<DamageSource> damageSources, Dictionary<DamageTargetController, int> damageDistribution, bool setDamageInstead = false) : base(gameController, sources)
        {
            // The sources are copied to a list, so later changes to the caller's sequence do not
            // affect this action.
            DamageSources = damageSources.ToList();

            DamageDistribution = damageDistribution;

            _landsWhereDamageIsBeingDealt = new List<LandController>();

            SetDamageInstead = setDamageInstead;
        }

        public override void DoAction()
        {
            //track the amount of damage dealt so we can record it in the journal
            Dictionary<string, int> amountOfDamageDealt = new Dictionary<string, int>();

            //iterate through the sources and distributions, actually dealing damage to the corresponding target
            foreach (var damageTargetController in DamageTargets)
            {
                //we eveluated this already when formulating the DamageDistribution
                int amountOfDamageToTarget = DamageDistribution[damageTargetController];

                //record the damage dealt
                amountOfDamageDealt.Add(damageTargetController.Identifier, amountOfDamageToTarget);

                //actually deal the damage
                damageTargetController.DamageTargetModel.SetDamageTaken(SetDamageInstead ? amountOfDamageToTarget : damageTargetController.DamageTaken + amountOfDamageToTarget);

                //track damaged lands so we can generate additional fear for them later
                if (damageTargetController is IslandPieceController islandPieceController)
                {
                    LandController ownerLandController = islandPieceController.OwnerLandController;

                    // Each land is listed once, however many of its pieces take damage.
                    if (ownerLandController != null && !_landsWhereDamageIsBeingDealt.Contains(ownerLandController))
                    {
                        _landsWhereDamageIsBeingDealt.Add(ownerLandController);
                    }
                }
            }

            //since we mutated the model here, record the action in our Journal, including all the metadata (damage sources, damage targets and distribution, etc) so we can reconstruct a timeline of stuff
            JournalIndex = Journal.RecordDealDamageJournalEntry(Game, SourceController?.BaseModel, DamageSources.Select(d => d.Identifier), DamageTargets.Select(d => d.Identifier), amountOfDamageDealt, LandsWhereDamageIsBeingDealt.Select(l => l.Land), SetDamageInstead);
        }

        public override IEnumerator AfterAction()
        {
            //track targets that need to be destroyed
            List<IslandPieceController> destroy = new List<IslandPieceController>();

            //iterate through our targets...
            foreach (var damageTargetController in DamageTargets)
            {
                //if they have zero health or less...
                if (damageTargetController.CurrentHealth <= 0)
                {
                    //if it's an island piece, track it to destroy
                    if (damageTargetController is IslandPieceController islandPieceController)
                    {
                        destroy.Add(islandPieceController);
                    }
                    //a land with no health left gets blighted
                    else if (damageTargetController is LandController land)
                    {
                        // Each defeated land gets its blight immediately, one by one, before any
                        // pieces are destroyed.
                        IEnumerator blightCoroutine = GameController.AddBlight(this, land, false);
                        GameController.ExhaustCoroutine(blightCoroutine);
                        yield return GameController.StartCoroutine(blightCoroutine);
                    }
                }
            }

            //if we need to destroy stuff, DO SO
            if (destroy.Any())
            {
                //set up the result reference for the action
                DestroyPiecesAction = GameController.DestroyPieces(this, destroy);
                // DestroyPiecesAction stays null when nothing was destroyed.
                IEnumerator coroutine = GameController.DoAction(DestroyPiecesAction);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
            }

            yield break;
        }

        //converts the DealDamageAction to a debug string
        public override string ToString()
        {
            return $"[{GetType().Name}: DamageSources:=[{DamageSources?.Select(d => d.Identifier).ToCommaList()}] DamageDistribution={DamageDistribution?.Select(d => $"{d.Key.Identifier} => {d.Value}").ToCommaList()}]";
        }

        public override string ToFriendlyString(bool past)
        {
            List<string> actions = new List<string>();
            string locationString = "";
            if (!DamageTargets.Any())
            {
                actions.Add("There are no targets to deal damage to!");
            }
            //iterate through our targets...
            foreach (var damageTarget in DamageTargets)
            {
                int amount = DamageDistribution[damageTarget];
                actions.Add($"Deal {amount} damage to {damageTarget.Identifier}");
            }
            // LandsWhereDamageIsBeingDealt is filled by DoAction, so the future-tense text before
            // the action runs has no land prefix.
            if (LandsWhereDamageIsBeingDealt.Any())
            {
                locationString = $"[{LandsWhereDamageIsBeingDealt.Select(l => l.Identifier).ToCommaList()}] ";
            }
            return $"{locationString}{actions.ToCommaList()}";
        }

        //remove damage targets that match the criteria
        public void RemoveDamageTargets(Func<DamageTargetController, bool> criteria)
        {
            // Matching keys are copied to a list first, because removing entries while enumerating
            // the dictionary would throw.
            foreach(DamageTargetController damageTarget in DamageDistribution.Keys.Where(criteria).ToList())
            {
                DamageDistribution.Remove(damageTarget);
            }
        }

        //returns the amount of damage being dealt to islands by this damage action
        public int GetAmountOfDamageDealtToLand()
        {
            int amount = 0;
            foreach(DamageTargetController target in DamageDistribution.Keys)
            {
                if(target.IsLand)
                {
                    // For example, 2 damage to one land and 1 to another totals 3, while damage to
                    // pieces is not counted.
                    amount += DamageDistribution[target];
                }
            }

            return amount;
        }

        public override JournalEntry FindMatchingMidCoroutineJournalEntries()
        {
            // Matches on the source plus the same sets of source and target identifiers; the
            // damage amounts are not compared.
            return Journal.FindMidCoroutineJournalEntries<DealDamageJournalEntry>(e =>
            {
                if (e.Source == SourceController?.BaseModel)
                {
                    if (e.DamageSourceIdentifiers.AreSame(DamageSources.Select(d => d.Identifier)))
                    {
                        return e.DamageTargetIdentifiers.AreSame(DamageTargets.Select(d => d.Identifier));
                    }
                }

                return false;
            }).FirstOrDefault();
        }
    }
}
