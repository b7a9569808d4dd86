/*
 * Runs the gain-energy step for each spirit, one after another. Each spirit gains energy equal to
 * the highest uncovered number on its energy track, then its uncovered element nodes that have no
 * element set are checked. If it has uncovered reclaim nodes and a non-empty discard, it may
 * reclaim cards. Its status is then set to PlayPayPower. If the game has already left GainEnergy
 * when a spirit finishes, that spirit's play-and-pay step is run right away through the
 * PlayPayPower controller.
 */
using Handelabra.SpiritIsland.Engine.Controller;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class GainEnergyStateController : StateController
    {
        public GainEnergyStateController(GameController gameController, Engine.Model.State state) : base(gameController, state)
        {
        }

        public override StateController GetNextStateController()
        {
            return this.FindStateController(StateType.PlayPayPower);
        }

        public override IEnumerator RunState(bool fromSavedGame)
        {
            // Each spirit's routine is yielded to the end before the next spirit starts, so
            // spirits never gain energy at the same time.
            foreach (SpiritController spirit in SpiritControllers)
            {
                IEnumerator routine = this.RunStateForSpirit(spirit);
                this.GameController.ExhaustCoroutine(routine);
                yield return this.GameController.StartCoroutine(routine);
            }
        }

        public IEnumerator RunStateForSpirit(SpiritController spirit)
        {
            int highestNumberOnTrack = spirit.GetHighestUncoveredNumberOnEnergyTrack();
            // A highest uncovered number of zero or less creates no energy action at all.
            if (highestNumberOnTrack > 0)
            {
                GainEnergyAction ge = this.GameController.GainEnergy(this, spirit, highestNumberOnTrack, false, true);
                IEnumerator routine = this.GameController.DoAction(ge, true, true);
                this.GameController.ExhaustCoroutine(routine);
                yield return this.GameController.StartCoroutine(routine);
            }

            // Only element nodes whose ElementTypes is null are chosen here.
            var elementChoiceNodes = spirit.GetAllUncoveredNodesOnTracks(n => n.TrackNodeType == TrackNodeType.Element && n.ElementTypes == null);
            var routine2 = this.GameController.CheckPresenceTrackNodesForElements(this, elementChoiceNodes, false);
            this.GameController.ExhaustCoroutine(routine2);
            yield return this.GameController.StartCoroutine(routine2);

            var reclaimNodes = spirit.GetAllUncoveredNodesOnTracks(n => n.TrackNodeType == TrackNodeType.ReclaimCards);
            // Both conditions must hold: with no uncovered reclaim node, or with an empty discard,
            // the card selection is skipped.
            if (reclaimNodes.Any() && spirit.Discard.NumberOfCards > 0)
            {
                // The numbers of all uncovered reclaim nodes are added together, so two uncovered
                // nodes numbered 1 and 1 give a total of 2. Number is nullable: Sum skips null
                // entries and never returns null, so .Value cannot fail here.
                int total = reclaimNodes.Sum(n => n.Number).Value;
                // The spirit picks up to total cards from its own discard, and each picked card is
                // moved to its hand with the ReclaimingPowerCard reason.
                routine2 = this.GameController.SelectCardsAndDoAction(
                    this,
                    spirit.Discard.CardControllers,
                    (bc, cc) => this.GameController.DoAction(this.GameController.MoveCard(bc, cc, spirit.Hand, MoveCardReason.ReclaimingPowerCard), true, true),
                    SelectCardReason.ReclaimCard,
                    null,
                    total,
                    spirit.ToEnumerable(),
                    false,
                    "cards");
                this.GameController.ExhaustCoroutine(routine2);
                yield return this.GameController.StartCoroutine(routine2); 
            }

            // Runs on every path, whether or not energy or cards were gained.
            routine2 = this.RunGainEnergyCompleted(spirit);
            this.GameController.ExhaustCoroutine(routine2);
            yield return this.GameController.StartCoroutine(routine2);
        }

        public IEnumerator RunGainEnergyCompleted(SpiritController spirit)
        {
            if (!this.GameController.IsCurrentState(StateType.GainEnergy))
            {
                IEnumerator routine;
                // The flag is true only when every other spirit is already at PlayPayPower or
                // Complete. With a single spirit the Where is empty and All returns true.
                routine = (this.GameController.FindStateController(StateType.PlayPayPower) as PlayPayPowerStateController).RunStateForSpirit(
                    spirit,
                    SpiritControllers
                                    .Where(s => s != spirit)
                                    .All(s => s.SpiritPhaseStatus == SpiritPhaseStatus.PlayPayPower || s.SpiritPhaseStatus == SpiritPhaseStatus.Complete));
                this.GameController.ExhaustCoroutine(routine);
                yield return this.GameController.StartCoroutine(routine);
            }

            // The status change comes after the optional play-and-pay run, and it is applied in
            // both branches.
            ChangeSpiritPhaseStatusAction cspsa = this.GameController.ChangeSpiritPhaseStatus(this, spirit, SpiritPhaseStatus.PlayPayPower);
            IEnumerator changeSpiritPhaseStatusRoutine = this.GameController.DoAction(cspsa, true, true);
            this.GameController.ExhaustCoroutine(changeSpiritPhaseStatusRoutine);
            yield return this.GameController.StartCoroutine(changeSpiritPhaseStatusRoutine);
        }

        public override string ToFriendlyString()
        {
            return "Spirits gain energy equal to the right-most visible node in their Energy Presence Track as well as any uncovered Elements on their Presence Tracks.";
        }
    }

}
