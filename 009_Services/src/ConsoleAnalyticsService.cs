/*
 * Writes analytics events and exceptions to standard output, one tagged line per call.
 */
namespace Services;

using System;
using System.Collections.Generic;
using System.Linq;

public class ConsoleAnalyticsService : IAnalyticsService
{
  public void LogEvent(string eventName, Dictionary<string, string> eventParams)
  {
    var str = eventParams?.Select(it => $"{it.Key}:'{it.Value}'");
    // Null parameters print as empty braces: LogEvent("open", null) prints "[ConsoleAnalytics]
    // EVENT | open | {}", and {a:1} prints {a:'1'}.
    var strJoin = str == null ? "" : string.Join(", ", str);
    Console.WriteLine($"[ConsoleAnalytics] EVENT | {eventName} | {{{strJoin}}}");
  }

  public void LogException(Exception ex, bool isFatal) =>
    Console.WriteLine($"[ConsoleAnalytics] EXCEPTION | isFatal:{isFatal} | {ex}");
}
