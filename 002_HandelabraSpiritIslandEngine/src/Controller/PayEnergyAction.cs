/*
 * Deducts an amount of energy from one spirit and records the payment in the journal, running
 * synchronously rather than as a coroutine. A request larger than the spirit's current energy is
 * cut down to what it holds, so the deduction never exceeds the energy available.
 */
using System.Linq;
using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class PayEnergyAction : GameAction
    {
        /// <summary>
        /// The spirit paying energy.
        /// </summary>
        public SpiritController SpiritPayingEnergy { get; private set; }

        /// <summary>
        /// The amount of energy being paid.
        /// </summary>
        public int AmountOfEnergy { get; private set; }

        public override bool ShouldUseCoroutines => false;

        public PayEnergyAction(GameController gameController, BaseController source, SpiritController spirit, int amount) : base(gameController, source)
        {
            SpiritPayingEnergy = spirit;
            AmountOfEnergy = amount;
        }

        public override void DoAction()
        {
            if (AmountOfEnergy > 0)
            {
                // Clamp example: paying 5 with 3 energy logs a warning, sets AmountOfEnergy to 3
                // and leaves the spirit at 0; the clamped value is what gets journaled and shown
                // afterwards.
                if (AmountOfEnergy > SpiritPayingEnergy.Energy)
                {
                    Log.Warning($"{GetType().Name} is trying to pay more energy from {SpiritPayingEnergy.Title} than they have! Only spending {SpiritPayingEnergy.Energy} energy.");

                    AmountOfEnergy = SpiritPayingEnergy.Energy;
                }

                // Subtract the amount of energy
                SpiritPayingEnergy.Spirit.AdjustEnergy(-AmountOfEnergy);
            }

            // The journal entry is written even when the amount is zero or negative and no energy
            // was moved.
            JournalIndex = Journal.RecordPayEnergyJournalEntry(SourceModel, SpiritPayingEnergy.Spirit, AmountOfEnergy);
        }

        public override string ToFriendlyString(bool pastTense = true)
        {
            string verb = pastTense ? "pays" : "paid";

            return $"{SpiritPayingEnergy.Title} {verb} {AmountOfEnergy} energy. Total is now {SpiritPayingEnergy.Energy}.";
        }

        /// <summary>
        /// Matches the first pay-energy journal entry whose source is this action's source model.
        /// </summary>
        public override JournalEntry FindMatchingMidCoroutineJournalEntries() => Journal.FindJournalEntries<PayEnergyJournalEntry>(e => e.Source == SourceModel).FirstOrDefault();
    }
}
