// Stand-in for the AppsFlyer attribution SDK wrapper: attribution is not rebuilt here, events are only recorded.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Services
{
    /// <summary>
    /// Sends the app's events to AppsFlyer; here they are kept in Events.
    /// </summary>
    public class AppsFlyerAnalyticsService : IAnalyticsService
    {
        private static readonly List<(string Name, Dictionary<string, string> Parameters)> Logged = new();

        public AppsFlyerAnalyticsService(string devKey, AndroidAppLifecycleService lifecycleService)
        {
        }

        /// <summary>
        /// Every event logged in this process, in order.
        /// </summary>
        public static IReadOnlyList<(string Name, Dictionary<string, string> Parameters)> Events
        {
            get
            {
                lock (Logged)
                {
                    return Logged.ToArray();
                }
            }
        }

        public void LogEvent(string eventName, Dictionary<string, string> eventParams)
        {
            lock (Logged)
            {
                Logged.Add((eventName, eventParams));
            }
            // As AppsFlyer does in its debug mode, the event shows in the device log.
            Console.WriteLine($"I/AppsFlyer: event {eventName} {{{string.Join(", ", eventParams?.Select(it => $"{it.Key}={it.Value}") ?? [])}}}");
        }

        /// <summary>
        /// AppsFlyer takes no exceptions.
        /// </summary>
        public void LogException(Exception ex, bool isFatal)
        {
        }
    }
}
