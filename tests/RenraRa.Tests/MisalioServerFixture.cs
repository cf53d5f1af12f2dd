using Microsoft.AspNetCore.Builder;
using Services;
using Xunit;

namespace RenraRa.Tests;

/// <summary>
/// Starts the local Misalio server in-process on a free loopback port and points MISALIO_API at
/// it. The setting is process-wide, so every test that talks to the server joins this collection.
/// </summary>
public sealed class MisalioServerFixture : IAsyncLifetime
{
    private WebApplication _app;

    public string BaseUrl { get; private set; }

    public async Task InitializeAsync()
    {
        _app = MisalioServer.Program.Build(["--urls", "http://127.0.0.1:0"]);
        await _app.StartAsync();
        BaseUrl = _app.Urls.First();
        Environment.SetEnvironmentVariable("MISALIO_API", BaseUrl);
    }

    public async Task DisposeAsync() => await _app.DisposeAsync();
}

[CollectionDefinition("MisalioServer")]
public class MisalioServerCollection : ICollectionFixture<MisalioServerFixture>
{
}

/// <summary>
/// Storage kept in memory, standing in for the phone's preferences.
/// </summary>
public class MemoryStorage : IStorage
{
    private readonly Dictionary<string, object> _values = new();

    public void SaveDouble(string key, double value) => _values[key] = value;
    public double LoadDouble(string key, double defaultValue) => _values.TryGetValue(key, out var v) ? (double)v : defaultValue;
    public void SaveString(string key, string value) => _values[key] = value;
    public string LoadString(string key, string defaultValue) => _values.TryGetValue(key, out var v) ? (string)v : defaultValue;
    public void SaveDateTime(string key, DateTimeOffset value) => _values[key] = value;
    public DateTimeOffset LoadDateTime(string key, DateTimeOffset defaultValue) => _values.TryGetValue(key, out var v) ? (DateTimeOffset)v : defaultValue;
}
