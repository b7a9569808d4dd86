/*
 * Resolves the Ravage step using the card in the ravage slot. The lands to ravage are read from
 * the invader journal entry already recorded in this state, or, if there is none, worked out from
 * the card's land types and then recorded. Lands already ravaged in this state are dropped. If the
 * ravages can be auto-resolved, each remaining land that still holds invaders is ravaged in list
 * order. Otherwise the player picks among the lands that can be ravaged. Build follows.
 */
using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.Engine.Model;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class RavageStateController : StateController
    {
        public override bool DoesHaveExclusiveActivationsInRunState => true;

        public RavageStateController(GameController gameController, Engine.Model.State state) : base(gameController, state)
        {
        }

        public override StateController GetNextStateController()
        {
            return this.FindStateController(StateType.Build);
        }

        public override IEnumerator RunState(bool fromSavedGame)
        {
            // With no card in the ravage slot, nothing is ravaged and the state ends at once.
            if (!(this.GameController.RavageSlot.NumberOfCards > 0))
            {
                yield break;
            }

            List<LandController> lands = null;

            // The predicate accepts every entry, so the first invader journal entry recorded in
            // this state decides the lands.
            var ravageJournalEntry = Journal.FindJournalEntriesThisState<InvaderStateJournalEntry>(je => true).FirstOrDefault();
            if (ravageJournalEntry != null)
            {
                lands = FindLandControllers(ravageJournalEntry.LandsToActUpon)?.ToList();
            }
            else
            {
                IEnumerable<LandType> landTypes = this.GameController.RavageSlot.TopCard
                                                                                .ToInvaderCard()
                                                                                .LandTypes;

                // A land qualifies only if it holds invaders and matches one of the card's land
                // types. If the card lists Coastal, any land with invaders where IsCoastal is true
                // also qualifies, whatever its own LandType.
                lands = FindLandControllers(l => l.HasInvaders()
                                          && (landTypes.Contains(l.LandType)
                                          || (landTypes.Contains(LandType.Coastal) && l.IsCoastal(this))))
                                         .ToList();
                // The list is recorded before any ravage happens, so running this state again
                // reads the same lands from the journal instead of recomputing them.
                Journal.RecordInvaderStateJournalEntry(lands.Select(l => l.Land).ToList());
            }

            // Removing lands ravaged earlier in this state keeps any land from being ravaged
            // twice.
            lands = lands.Where(l => !this.GameController.HasLandBeenRavagedThisState(l)).ToList();
            if (!this.GameController.CanRavagesBeAutoResolved(lands, false))
            {
                // In the manual path, only lands that CanLandBeRavaged allows are offered.
                lands = lands.Where(l => this.GameController.CanLandBeRavaged(l)).ToList();

                // The location filter limits choices to the prepared list, and each chosen land is
                // ravaged as its own action.
                IEnumerator routine = this.GameController.SelectLocationsAndDoAction(
                    this,
                    l => ((IEnumerable<LocationController>)lands).Contains(l),
                    (bc, l) => this.GameController.DoAction(this.GameController.RavageLand(bc, l.ToLand()), true, true), 
                    SelectLocationReason.RavageLand,
                    null,
                    null,
                    null,
                    false,
                    true,
                    null,
                    false,
                    true,
                    null,
                    "lands to Ravage",
                    "",
                    true,
                    null);
                this.GameController.ExhaustCoroutine(routine);
                yield return this.GameController.StartCoroutine(routine);
                // After the player's selection the state ends here, so the automatic loop below
                // never also runs.
                yield break;
            }

            foreach (var land in lands)
            {
                // Each land's invaders are checked again at the moment of its ravage, and lands
                // that have none are skipped.
                if (land.Invaders.Any())
                {
                    RavageAction ravageAction = this.GameController.RavageLand(this, land);
                    IEnumerator routine = this.GameController.DoAction(ravageAction, true, true);
                    this.GameController.ExhaustCoroutine(routine);
                    yield return this.GameController.StartCoroutine(routine);
                }
            }

            yield break;
        }

        public override string ToFriendlyString()
        {
            return "Any land with Invaders deals damage to the Land and the Dahan. The Dahan then fight back.";
        }
    }

}
