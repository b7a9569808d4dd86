/*
 * Adds energy to a spirit and journals the gain, counting as a spirit action only when the energy
 * comes from the presence track.
 */
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class GainEnergyAction : GameAction
    {
        public SpiritController SpiritGainingEnergy { get; private set; }

        public int AmountOfEnergy { get; private set; }

        public bool IsFromPresenceTrack { get; private set; }

        /// <summary>
        /// Ties the base-class spirit-action flag to the energy source: presence-track gains count,
        /// other gains don't.
        /// </summary>
        public override bool IsSpiritAction { get { return IsFromPresenceTrack; } }

        public override bool ShouldUseCoroutines { get { return false; } }

        public GainEnergyAction(GameController gameController, BaseController source, SpiritController spirit, int amount, bool fromPresenceTrack) : base(gameController, source)
        {
            SpiritGainingEnergy = spirit;
            AmountOfEnergy = amount;
            IsFromPresenceTrack = fromPresenceTrack;
        }

        public override void DoAction()
        {
            // Amounts of zero or less neither adjust energy nor write a journal entry.
            if(AmountOfEnergy > 0)
            {
                SpiritGainingEnergy.Spirit.AdjustEnergy(AmountOfEnergy);

                Journal.RecordGainEnergyJournalEntry(SourceModel, SpiritGainingEnergy.Spirit, AmountOfEnergy);
            }
        }

        public override string ToFriendlyString(bool pastTense = true)
        {
            string tense = pastTense ? "gained" : "gains";
            return $"{SpiritGainingEnergy.Title} {tense} {AmountOfEnergy} energy.";
        }
    }
}
