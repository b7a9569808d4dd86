using System;
using System.IO;

namespace Handelabra
{
    /// <summary>
    /// Writes the friendly game log: a plain text file of what happened in the game, one
    /// timestamped line per entry, flushed as it goes so it survives a crash.
    /// </summary>
    public static class LogRecorder
    {
        private static StreamWriter _friendlyLog;

        /// <summary>
        /// Starts a new log at the path, replacing an earlier one there.
        /// </summary>
        public static void InitializeFriendlyLog(string path)
        {
            CloseFriendlyLogFileOutput();
            _friendlyLog = new StreamWriter(path, false);
            _friendlyLog.AutoFlush = true;
        }

        /// <summary>
        /// Does nothing while no log is open.
        /// </summary>
        public static void WriteFriendlyLogFileOutput(string message)
        {
            if (_friendlyLog != null)
            {
                _friendlyLog.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + message);
            }
        }

        public static void CloseFriendlyLogFileOutput()
        {
            if (_friendlyLog != null)
            {
                _friendlyLog.Dispose();
                _friendlyLog = null;
            }
        }
    }
}
