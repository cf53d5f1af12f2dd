using System;
using System.Collections.Generic;

namespace Services
{
    public interface IAnalyticsService
    {
        /// <summary>
        /// eventParams may be null when an event has no parameters.
        /// </summary>
        void LogEvent(string eventName, Dictionary<string, string> eventParams);

        /// <summary>
        /// isFatal is true when the exception ended what the app was doing.
        /// </summary>
        void LogException(Exception ex, bool isFatal);
    }
}
