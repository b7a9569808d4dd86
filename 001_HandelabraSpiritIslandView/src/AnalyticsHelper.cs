/*
 * Logs analytics events to the Unity debug log and, once Initialize has turned Unity sending on,
 * to Unity Analytics as well. Before Initialize runs, UnityEnabled is false and nothing is sent.
 * Most methods always log locally. The parameterless LogEvent and LogBooleanEvent take a
 * sendToUnity flag that can keep an event local even while sending is on.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

namespace Handelabra
{
    /// <summary>
    /// Analytics events of the app. Events go to Unity Analytics only when it was enabled by
    /// Initialize; games derive their own helper with their events.
    /// </summary>
    public class AnalyticsHelper
    {
        /// <summary>
        /// Shared by all callers, including derived helpers; set only by Initialize.
        /// </summary>
        protected static bool UnityEnabled { get; private set; }

        public static void Initialize(bool unityEnabled)
        {
            UnityEnabled = unityEnabled;
        }

        public static void LogStartupEvent(string platform, string store, bool isProduction, bool isBeta)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["platform"] = platform;
            parameters["store"] = store;
            parameters["production"] = isProduction;
            parameters["beta"] = isBeta;
            // Goes through the dictionary overload, so Startup is always logged locally and sent
            // only when enabled.
            LogEvent("Startup", parameters);
        }

        public static void LogScreenVisit(string screenName)
        {
            Debug.Log("Analytics screen visit: " + screenName);
            if (UnityEnabled)
            {
                AnalyticsEvent.ScreenVisit(screenName);
            }
        }

        /// <summary>
        /// An event without parameters; sendToUnity and logLocally choose where it goes.
        /// </summary>
        public static void LogEvent(string name, bool sendToUnity, bool logLocally)
        {
            if (logLocally)
            {
                Debug.Log("Analytics event: " + name);
            }

            // Both flags must be true, so sendToUnity alone sends nothing before Initialize(true).
            if (sendToUnity && UnityEnabled)
            {
                // An empty dictionary, not null, is passed as the event's parameters.
                AnalyticsEvent.Custom(name, new Dictionary<string, object>());
            }
        }

        public static void LogEvent(string name, Dictionary<string, object> parameters)
        {
            Debug.Log("Analytics event: " + name);
            if (UnityEnabled)
            {
                AnalyticsEvent.Custom(name, parameters);
            }
        }

        public static void LogBooleanEvent(string name, bool value, bool sendToUnity)
        {
            // The value is logged here even when sendToUnity is false.
            Debug.Log("Analytics event: " + name + " = " + value);
            if (sendToUnity && UnityEnabled)
            {
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                // The boolean is the event's only parameter, under the key "value".
                parameters["value"] = value;
                AnalyticsEvent.Custom(name, parameters);
            }
        }

        public static void LogTutorialStart()
        {
            Debug.Log("Analytics tutorial start");
            if (UnityEnabled)
            {
                AnalyticsEvent.TutorialStart();
            }
        }

        public static void LogTutorialStep(int step)
        {
            Debug.Log("Analytics tutorial step: " + step);
            if (UnityEnabled)
            {
                // The step number is passed unchanged to Unity's tutorial step event.
                AnalyticsEvent.TutorialStep(step);
            }
        }

        public static void LogTutorialComplete()
        {
            Debug.Log("Analytics tutorial complete");
            if (UnityEnabled)
            {
                AnalyticsEvent.TutorialComplete();
            }
        }
    }
}
