/*
 * Passes each analytics call on to every wrapped service, in the order they were given to the
 * constructor. An exception from one service ends the loop, so the services after it miss that
 * call.
 */
namespace Services;

using System;
using System.Collections.Generic;

public class CompositeAnalyticsService : IAnalyticsService
{
  private readonly IAnalyticsService[] _services;

  public CompositeAnalyticsService(params IAnalyticsService[] services)
  {
    _services = services;
  }

  public void LogEvent(string eventName, Dictionary<string, string> eventParams)
  {
    foreach (var it in _services)
      it.LogEvent(eventName, eventParams);
  }

  public void LogException(Exception ex, bool isFatal)
  {
    foreach (var it in _services)
      it.LogException(ex, isFatal);
  }
}
