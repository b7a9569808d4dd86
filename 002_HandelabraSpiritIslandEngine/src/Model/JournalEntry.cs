namespace Handelabra.SpiritIsland.Engine.Model
{
    using System;

    /// <summary>
    /// Describes a journal event, either an entry written by a spirit themselves, or an automatically generated entry based on things that happened in the game.
    /// </summary>
    [Serializable]
    public abstract class JournalEntry
    {
        /// <summary>
        /// the current turn index, keeps track of how many turns are completed
        /// </summary>
        public int TurnIndex { get; private set; }

        /// <summary>
        /// current state index, keeps track of how many states have been completed
        /// </summary>
        public int StateIndex { get; private set; }

        /// <summary>
        /// The game state in which this happened.
        /// </summary>
        public State State { get; private set; }

        /// <summary>
        /// Creates a new event on the journal.
        /// </summary>
        /// <param name="game">The game this event happened in.</param>
        public JournalEntry(Game game)
        {
            //record the state and turn number when this event happened.
            StateIndex = game.StateIndex;
            TurnIndex = game.TurnIndex;
            State = game.State;
        }
    }

}
