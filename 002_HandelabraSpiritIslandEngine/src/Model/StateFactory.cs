/*
 * Builds the game's State objects. CreateStates returns the standard sequence from setup through
 * Time Passes, each state tagged with its phase. CreateState by identifier builds extra states by
 * name.
 */
#region

using Handelabra.SpiritIsland.Engine.Model.Definitions;
using System.Collections.Generic;

#endregion

namespace Handelabra.SpiritIsland.Engine.Model
{
    public static class StateFactory
    {
        public static IEnumerable<State> CreateStates()
        {
            // List order follows the turn: two setup states, four Spirit phase steps, fast powers,
            // six Invader steps from Blighted Island to advancing cards, slow powers, then Time
            // Passes.
            return new List<State>()
            {
                CreateState(PhaseType.StartOfGame, StateType.PlayerSetup, "Player Setup"),
                CreateState(PhaseType.StartOfGame, StateType.InvadersStartingAction, "Invaders' Starting Action"),

                // Spirit Phase
                CreateState(PhaseType.Spirit, StateType.SpiritPhase, "Spirit Phase"),
                CreateState(PhaseType.Spirit, StateType.Grow, "Grow"),
                CreateState(PhaseType.Spirit, StateType.GainEnergy, "Gain Energy"),
                CreateState(PhaseType.Spirit, StateType.PlayPayPower, "Play and Pay for Power Cards"),

                CreateState(PhaseType.FastPower, StateType.FastPower, "Fast Power"),

                CreateState(PhaseType.Invader, StateType.BlightedIsland, "Blighted Island"),

                CreateState(PhaseType.Invader, StateType.Fear, "Fear"),

                CreateState(PhaseType.Invader, StateType.Ravage, "Ravage"),

                CreateState(PhaseType.Invader, StateType.Build, "Build"),

                CreateState(PhaseType.Invader, StateType.Explore, "Explore"),

                // advance cards
                CreateState(PhaseType.Invader, StateType.AdvanceInvaderCards, "Advance Invader Cards"),

                //"Slow" Power Phase
                CreateState(PhaseType.SlowPower, StateType.SlowPower, "Slow Power"),

                CreateState(PhaseType.TimePasses, StateType.TimePasses, "Time Passes"),
            };
        }

        public static State CreateState(PhaseType phaseType, StateType stateType, string title, string namespaceStr = null)
        {
            return new State(phaseType, stateType, title, namespaceStr);
        }

        public static State CreateState(string identifier, string title, string namespaceStr = null)
        {
            // Only "HighImmigration" is recognized, producing an Invader-phase state.
            if (identifier == "HighImmigration")
            {
                return CreateState(PhaseType.Invader, StateType.HighImmigration, title, namespaceStr);
            }
            else
            {
                // Any other identifier logs an error and returns null, so callers must check the
                // result.
                Log.Error(string.Format("StateFactory.CreateState could not create state with identifier {0}.", identifier));
                return null;
            }
        }
    }
}
