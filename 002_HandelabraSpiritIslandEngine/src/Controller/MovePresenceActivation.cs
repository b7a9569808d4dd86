/*
 * Lets a spirit move one of its presence pieces to a land. Presence and destination choices are
 * recomputed on construction and on every enabled check. The view picks a pair through GiveInfo,
 * which keeps it only when both are among the current choices. DoActivation then deactivates this
 * activation, runs a move-presence action through the GameController, and refreshes the choices of
 * every other move-presence activation.
 */
using System.Collections;
using Handelabra.SpiritIsland.Engine.Model;
using System.Collections.Generic;
using System.Linq;
using System;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class MovePresenceActivation : Activation
    {
        public SpiritController SpiritMovingPresence { get; private set; }

        public IEnumerable<PresenceController> PresenceChoices { get; private set; }

        public IEnumerable<LocationController> DestinationChoices { get; private set; }

        public PresenceController SelectedPresence { get; private set; }

        public LocationController SelectedDestination { get; private set; }

        public int? Range { get; private set; }

        public Func<LandController, bool> LandCriteria { get; private set; }

        public bool IgnoreLandTypeRestrictions { get; private set; }

        public bool AllowUpdatedDestinations { get; private set; }

        public override string ActivationString
        {
            // A null Range prints as empty, so identifier "S" with range 2 gives
            // "MovePresenceActivation-S-2-", and with no range "MovePresenceActivation-S--".
            get { return string.Format("MovePresenceActivation-{0}-{1}-", this.SpiritMovingPresence.Identifier, this.Range); }
        }

        public override bool DoesRequireViewToCallGiveInfo { get { return true; } }

        public override bool DoesAffectIsland { get { return true; } }

        /// <summary>
        /// The moving spirit is the only decision maker; the activation is not persistent or
        /// exclusive and is optional. With AllowUpdatedDestinations true, the default, the given
        /// destinationChoices are replaced by the first UpdateChoices call.
        /// </summary>
        public MovePresenceActivation(GameController gameController, BaseController source, SpiritController spiritMovingPresence, IEnumerable<LocationController> destinationChoices, bool isGrowthIcon = false, int? range = null, Func<LandController, bool> landCriteria = null, bool ignoreLandTypeRestrictions = false, bool allowUpdatedDestinations = true)
            : base(gameController, source, new SpiritController[] { spiritMovingPresence } , false, false, true, isGrowthIcon)
        {
            this.SpiritMovingPresence = spiritMovingPresence;
            this.DestinationChoices = destinationChoices;
            this.Range = range;
            this.LandCriteria = landCriteria;
            this.IgnoreLandTypeRestrictions = ignoreLandTypeRestrictions;
            this.AllowUpdatedDestinations = allowUpdatedDestinations;

            this.UpdateChoices();
        }

        protected override bool ShouldBeEnabledNow()
        {
            // Refreshes the choices as a side effect of each enabled check, so they reflect the
            // board at the moment Proceed re-evaluates.
            this.UpdateChoices();
            return base.ShouldBeEnabledNow();
        }

        /// <summary>
        /// Stores the pair only when both are in the current choices, and only then sets
        /// HasViewGivenInfo; every other case logs a warning naming what was wrong and leaves
        /// earlier selections as they were.
        /// </summary>
        public void GiveInfo(PresenceController presenceToMove, LocationController destination)
        {
            // if the presence is null and there's only one presence choice, use the only one choice
            if (presenceToMove == null && this.PresenceChoices.Count() == 1)
                presenceToMove = this.PresenceChoices.First();

            if (presenceToMove != null && destination != null && this.CanPresenceBeMovedToDestination(presenceToMove, destination))
            {
                if (presenceToMove != null && this.PresenceChoices.Contains(presenceToMove))
                {
                    if (destination == null && this.DestinationChoices.Count() == 1)
                    {
                        destination = this.DestinationChoices.First();
                    }
                    
                    if (destination != null && this.DestinationChoices.Contains(destination))
                    {
                        this.HasViewGivenInfo = true;

                        // record selected presence and destination
                        this.SelectedPresence = presenceToMove;
                        this.SelectedDestination = destination;
                    }
                    else
                    {
                        Log.Warning(GetType().Name + ".GiveInfo: View provided Destination " + destination.Identifier + ", which is not one of the options: " + this.DestinationChoices.Select(d => d.Identifier).ToCommaList() + ".");
                    }
                }
                else
                {
                    Log.Warning(GetType().Name + ".GiveInfo: View provided Destination " + destination.Identifier + ", which is not a legal move for that presence: " + presenceToMove.Identifier + ".");
                }
            }
            else
            {
                if (presenceToMove != null)
                {
                    if (destination != null)
                    {
                        Log.Warning(GetType().Name + ".GiveInfo: " + presenceToMove.Identifier + " cannot be moved to " + destination.Identifier +". Valid Presence: " + this.PresenceChoices.Select(p => p.Identifier).ToCommaList() + ", Valid Destinations: " + this.DestinationChoices.Select(d => d.Identifier).ToCommaList());
                    }
                    else
                    {
                        Log.Warning(GetType().Name + ".GiveInfo: Destination was null for " + presenceToMove.Identifier + ". Valid Destinations: " + this.DestinationChoices.Select(d => d.Identifier).ToCommaList());
                    }
                }
                else
                {
                    if (destination != null)
                    {
                        Log.Warning(GetType().Name + ".GiveInfo: Presence is null for " + destination.Identifier + ".");
                    }
                    else
                    {
                        Log.Warning(GetType().Name + ".GiveInfo: Both presence and destination are null!");
                    }
                }
            }
        }

        public override IEnumerator DoActivation()
        {
            // Deactivated before the move action runs, so this activation is already out of the
            // GameController's activations when the move starts.
            this.DeactivateSelf();

            // Moves exactly the one selected presence and forwards IsGrowthIcon to the action.
            MovePresenceAction movePresence = this.GameController.MovePresence(this, new PresenceController[] { this.SelectedPresence }, this.SelectedDestination, this.IsGrowthIcon);
            IEnumerator coroutine = this.GameController.DoAction(movePresence, true, true, false);
            this.GameController.ExhaustCoroutine(coroutine);
            yield return this.GameController.StartCoroutine(coroutine);

            // update the choices for all other MovePresenceActivations
            foreach (MovePresenceActivation activation in this.GameController.Activations.Where(a => a != this && a is MovePresenceActivation).Cast<MovePresenceActivation>())
            {
                activation.UpdateChoices();
            }
        }

        public override string ToFriendlyString()
        {
            // Before both selections exist it lists every option; afterward it names the chosen
            // presence and destination.
            if (this.SelectedPresence == null || this.SelectedDestination == null)
                return "Move " + this.SpiritMovingPresence.ShortTitle + "'s Presence: [" + this.PresenceChoices.Select(p => p.InstanceIdentifier).ToCommaList() + "] to [" + this.DestinationChoices.Select(p => p.ShortTitle).ToCommaList() + "]";
            else
                return "Move " + this.SelectedPresence.Identifier + " to " + this.SelectedDestination.Title + ".";
        }

        /// <summary>
        /// Presence choices are the spirit's presence already on the island plus any the spirit
        /// reports as addable for this activation. Destinations are the lands the GameController
        /// finds within Range of the spirit's presence, filtered by LandCriteria. Destinations are
        /// refreshed only when AllowUpdatedDestinations is set, and otherwise stay as given.
        /// </summary>
        public void UpdateChoices()
        {
            // Update Presence Choices 
            // and 
            // Update Destination Choices
            List<PresenceController> movablePresences = this.SpiritMovingPresence.PresenceControllers.Where(p => p.IsOnIsland).ToList();

            // Add presence that can be added
            IEnumerable<PresenceController> addablePresences = this.SpiritMovingPresence.GetAddablePresence(this);
            movablePresences.AddRange(addablePresences);

            this.PresenceChoices = movablePresences;

            if (AllowUpdatedDestinations)
            {
                IEnumerable<LandController> lands = this.GameController.GetLandsWithinRangeOfSpiritsPresence(this.SourceController, this.SpiritMovingPresence, this.Range, this.LandCriteria, false, this.IgnoreLandTypeRestrictions, null);
                this.DestinationChoices = lands;
            }
        }

        public bool CanPresenceBeMovedToDestination(PresenceController presenceToMove, LocationController destination)
        {
            // Both checks use the choices as of the last UpdateChoices call.
            return this.PresenceChoices.Contains(presenceToMove) && this.DestinationChoices.Contains(destination);
        }
    }
}
