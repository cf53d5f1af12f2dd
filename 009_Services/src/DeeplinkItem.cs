/*
 * Immutable pair of a deep-link URL and a timestamp, printed with the time in local time.
 */
namespace Services;

using System;

public class DeeplinkItem
{
  public readonly string Url;
  public readonly DateTimeOffset Timestamp;

  public DeeplinkItem(string url, DateTimeOffset timestamp)
  {
    Url = url;
    Timestamp = timestamp;
  }

  public override string ToString()
  {
    return $"{GetType().Name}({Timestamp.ToLocalTime()}, {Url})";
  }
}
