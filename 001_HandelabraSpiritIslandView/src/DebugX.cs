using System.Collections.Generic;
using UnityEngine;

namespace Handelabra
{
    /// <summary>
    /// Debug logging that does not flood the console.
    /// </summary>
    public static class DebugX
    {
        /// <summary>
        /// Messages with the same key are logged at most once per this many seconds.
        /// </summary>
        private const float InfrequentInterval = 5f;

        private static Dictionary<string, float> _lastLogTimes = new Dictionary<string, float>();

        public static void LogInfrequent(string key, string message, Object context)
        {
            float lastTime;
            if (_lastLogTimes.TryGetValue(key, out lastTime) && Time.time - lastTime < InfrequentInterval)
            {
                return;
            }

            _lastLogTimes[key] = Time.time;
            Debug.Log(message, context);
        }
    }
}
