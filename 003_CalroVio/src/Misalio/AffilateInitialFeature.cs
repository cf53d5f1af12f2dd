/*
 * Captures an affiliate key and a traffic-source URL from incoming deep links and keeps both in
 * storage. Links are scanned at construction and on each Changed event, and each link is handled
 * once per instance. A stored key stays valid for five days from when it was saved and is not
 * replaced while it is still valid. Callers read the values with the Get methods and clear them
 * with the Consume methods.
 */
using System;
using System.Collections.Generic;
using Services;

namespace Misalio;

public class AffilateInitialFeature
{
    private static readonly TimeSpan TimeLimit = TimeSpan.FromDays(5);
    private readonly IDeeplinkService _deeplinkService;
    private readonly IStorage _storage;

    public DateTimeOffset UpdateTime
    {
        // MinValue is returned when nothing has been saved yet.
        get => _storage.LoadDateTime("AffilateInitialFeature.UpdateTime", DateTimeOffset.MinValue);
        private set => _storage.SaveDateTime("AffilateInitialFeature.UpdateTime", value);
    }

    private string Afk
    {
        get => _storage.LoadString("AffilateInitialFeature.Afk", null);
        set => _storage.SaveString("AffilateInitialFeature.Afk", value);
    }
    
    private string TrafficSource
    {
        get => _storage.LoadString("AffilateInitialFeature.TrafficSource", null);
        set => _storage.SaveString("AffilateInitialFeature.TrafficSource", value);
    }

    /// <summary>
    /// Deduplication is held in memory only and relies on DeeplinkItem equality. After a restart
    /// the same links are processed again, but a still-valid stored key is not overwritten.
    /// </summary>
    private readonly HashSet<DeeplinkItem> _linkDeduplicator = new();

    public AffilateInitialFeature(IDeeplinkService deeplinkService, IStorage storage)
    {
        _deeplinkService = deeplinkService;
        _storage = storage;
        deeplinkService.Changed += ProcessLinks;
        ProcessLinks();
    }

    public string GetAfk()
    {
        var afk = Afk;
        if (string.IsNullOrEmpty(afk))
        {
            return null;
        }

        // A key saved at time T expires after T plus five days; it is then cleared from storage
        // and null is returned.
        if (UpdateTime.Add(TimeLimit) < DateTimeOffset.UtcNow)
        {
            Afk = null;
            return null;
        }

        return afk;
    }

    public void ConsumeAfk()
    {
        Afk = null;
    }
    
    public string GetTrafficSource()
    {
        return TrafficSource;
    }

    public void ConsumeTrafficSource()
    {
        TrafficSource = null;
    }

    private void ProcessLinks()
    {
        var links = _deeplinkService.Links;
        foreach (var link in links)
        {
            if (_linkDeduplicator.Add(link))
            {
                // Splitting on '?' and '&' yields the path followed by each parameter. For
                // example, "path?afk=abc&traffic_source=1" stores "abc" as the key and the whole
                // URL as the traffic source.
                var queries = link.Url.Split('?', '&');
                foreach (var query in queries)
                {
                    if (query.StartsWith("afk="))
                    {
                        UpdateAfk(query.Substring(4));
                    }
                    // Only an exact "traffic_source=1" counts. A later matching link overwrites
                    // the stored URL.
                    if (query == "traffic_source=1")
                    {
                        UpdateTrafficSource(link.Url);
                    }
                }
            }
        }
    }
    
    private void UpdateTrafficSource(string url)
    {
        TrafficSource = url;
    }

    private void UpdateAfk(string afk)
    {
        if (string.IsNullOrEmpty(afk))
        {
            return;
        }

        // A new key is taken only when no valid key is stored, which includes an expired key that
        // GetAfk has just cleared.
        if (string.IsNullOrEmpty(GetAfk()))
        {
            Afk = afk;
            UpdateTime = DateTimeOffset.Now;
        }
    }
}
