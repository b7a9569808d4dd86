/*
 * Records one use of an activation: its type string, an instance identifier, the source model, and
 * the choices made for it, such as power target, elements, a selection index, power, location and
 * choice identifiers. Input sequences are copied into arrays at construction. Each entry starts
 * incomplete, and SetCompleted is the only member that changes its state afterwards.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Model
{
    [Serializable]
    public class UseActivationJournalEntry : JournalEntry
    {
        public string ActivationType { get; private set; }
        public string ActivationInstanceIdentifier { get; private set; }
        public BaseModel Source { get; private set; }
        public PowerTarget PowerTarget { get; private set; }
        public ElementType[] ElementTypes { get; private set; }
        public int? SelectionIndex { get; private set; }
        public Power Power { get; private set; }
        public Location Location { get; private set; }
        public string[] ChoiceIdentifiers { get; private set; }
        public bool HasCompleted { get; private set; }

        public UseActivationJournalEntry(Game game, BaseModel source, string activationType, string activationInstanceIdentifier, PowerTarget powerTarget, IEnumerable<ElementType> elementTypes, int? selectionIndex, Power power, Location location, IEnumerable<string> choiceIdentifiers) : base(game)
        {
            this.Source = source;
            this.ActivationType = activationType;
            this.ActivationInstanceIdentifier = activationInstanceIdentifier;
            this.PowerTarget = powerTarget;
            // ToArray takes a snapshot of the sequence. A null argument stays null rather than
            // becoming an empty array, so readers must tell an absent value from an empty one.
            this.ElementTypes = elementTypes == null ? null : elementTypes.ToArray();
            this.SelectionIndex = selectionIndex;
            this.Power = power;
            this.Location = location;
            this.ChoiceIdentifiers = choiceIdentifiers == null ? null : choiceIdentifiers.ToArray();
            // Every new entry starts as not completed, and it is marked done later through
            // SetCompleted.
            this.HasCompleted = false;
        }

        public void SetCompleted(bool completed)
        {
            this.HasCompleted = completed;
        }

        public override string ToString()
        {
            // Source, SelectionIndex and HasCompleted are not part of this summary.
            return $"[{this.GetType().Name}: ActivationType={this.ActivationType}, ActivationInstanceIdentifier={this.ActivationInstanceIdentifier}," +
                $"{nameof(PowerTarget)}={this.PowerTarget}, {nameof(ElementTypes)}={this.ElementTypes.ToCommaList()}," +
                $"{nameof(Power)}={this.Power}, {nameof(Location)}={this.Location}, {nameof(ChoiceIdentifiers)}={this.ChoiceIdentifiers?.ToCommaList()}]";
        }
    }
}
