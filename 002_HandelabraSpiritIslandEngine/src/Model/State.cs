/*
 * Describes one game state as a phase paired with a state type, plus a namespace string. It
 * derives its title from the phase and its identifier from the state type.
 */
using Handelabra.SpiritIsland.Engine.Model.Definitions;
using System;

namespace Handelabra.SpiritIsland.Engine.Model
{
    [Serializable]
    public class State: BaseModel
    {
        public PhaseType PhaseType { get; private set; }
        public StateType StateType { get; private set; }
		public string Namespace { get; private set; }

		/// <summary>
		/// Hides BaseModel.Identifier instead of overriding it. Code that holds a State through a
		/// BaseModel reference reads the base property, not this state-type name.
		/// </summary>
		public new string Identifier { get { return $"{StateType}"; } }

        public override string Title {
            get
            {
                // Depends only on PhaseType, so states that share a phase share a title; any other
                // phase shows both enum values.
                switch (PhaseType)
                {
                     case PhaseType.StartOfGame:
                         return "Game Setup";
                    case PhaseType.Spirit:
                        return "Spirit Phase";
                    case PhaseType.FastPower:
                        return "Fast Power Phase";
                    case PhaseType.Invader:
                        return "Invader Phase";
                    case PhaseType.SlowPower:
                        return "Slow Power Phase";
                    case PhaseType.TimePasses:
                        return "Time Passes";
                    default:
                        return $"Unknown State: {PhaseType}-{StateType}";
                }
            }
        }

		/// <summary>
		/// The title argument is not stored; Title is always computed from PhaseType.
		/// </summary>
		public State(PhaseType phaseType, StateType stateType, string title, string namespaceStr)
        {
            PhaseType = phaseType;
            StateType = stateType;
			Namespace = namespaceStr;
        }

        public override string ToString()
        {
            return $"[State: PhaseType={PhaseType}, StateType={StateType}]";
        }
	}
}
