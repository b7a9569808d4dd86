namespace Handelabra
{
    /// <summary>
    /// State of the Parse SDK, which must be initialised before Parse queries are made.
    /// </summary>
    public static class ParseManager
    {
        /// <summary>
        /// False until the Parse client has been initialised with its server.
        /// </summary>
        public static bool Initialized { get; private set; }
    }
}
