namespace Handelabra.SpiritIsland.Engine.Model
{
    /// <summary>
    /// How much the engine log writes: everything from the given level upward.
    /// </summary>
    public enum LogLevel
    {
        All,
        Warning,
        Error
    }

    public delegate void LogDelegate(string message);

    /// <summary>
    /// The engine's log. It writes nothing itself; the view subscribes to the delegates.
    /// </summary>
    public static class Log
    {
        public static event LogDelegate DebugDelegate;
        public static event LogDelegate WarningDelegate;
        public static event LogDelegate ErrorDelegate;

        public static LogLevel Level { get; set; } = LogLevel.Warning;

        public static void Debug(string message)
        {
            if (Level <= LogLevel.All)
            {
                DebugDelegate?.Invoke(message);
            }
        }

        public static void Warning(string message)
        {
            if (Level <= LogLevel.Warning)
            {
                WarningDelegate?.Invoke(message);
            }
        }

        public static void Error(string message)
        {
            if (Level <= LogLevel.Error)
            {
                ErrorDelegate?.Invoke(message);
            }
        }
    }
}
