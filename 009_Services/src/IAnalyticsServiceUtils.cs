/*
 * Extension helpers that build an event parameter map from key/value pairs and log the event, or
 * log it at most once per process.
 */
namespace Services;

using System.Collections.Generic;

public static class IAnalyticsServiceUtils
{
  public static void Track(this IAnalyticsService self, string eventName, params (string, string)[] args)
  {
    // With no pairs, LogEvent receives null rather than an empty map, and a duplicate key keeps
    // its last value.
    Dictionary<string, string>? eventParams = null;

    if (args.Length > 0)
    {
      eventParams = [];
      foreach (var (key, value) in args)
        eventParams[key] = value;
    }

    self.LogEvent(eventName, eventParams!);
  }

  /// <summary>
  /// Static and shared by all services, so a name tracked once through any service is skipped for
  /// every other.
  /// </summary>
  private static readonly HashSet<string> _trackOnceCollection = new();

  public static void TrackOnce(this IAnalyticsService self, string eventName)
  {
    if (_trackOnceCollection.Add(eventName))
      self.LogEvent(eventName, null!);
  }
}
