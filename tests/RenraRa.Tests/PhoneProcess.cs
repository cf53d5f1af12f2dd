using System.Diagnostics;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace RenraRa.Tests;

/// <summary>
/// The app as example/Phone starts it, in a process of its own on a fresh local server: the app
/// builds its session, cart and pages once per process, and a flow that signs in needs an app
/// that has not. Commands and screens are those of the Phone program.
/// </summary>
public sealed class PhoneProcess : IAsyncDisposable
{
    public const string Password = "secret1";
    private const string Marker = "--- end of screen ---";

    private static readonly string Root = FindRoot(AppContext.BaseDirectory);
    public static readonly string Barcode = Path.Combine(Root, "example", "Phone", "isbn-9780134685991.png");
    private static readonly HttpClient Http = new();

    private readonly WebApplication _server;
    private readonly Process _phone;
    private readonly StringBuilder _log = new();
    private readonly string _data;

    private PhoneProcess(WebApplication server, string baseUrl, string data)
    {
        (_server, BaseUrl, _data) = (server, baseUrl, data);
        var start = new ProcessStartInfo("dotnet", [Path.Combine(AppContext.BaseDirectory.Replace(Path.Combine("tests", "RenraRa.Tests"), Path.Combine("example", "Phone")), "Phone.dll")])
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            Environment = { ["MISALIO_API"] = BaseUrl, ["ANDROID_STANDIN_DATA"] = _data },
        };
        _phone = Process.Start(start)!;
        _phone.ErrorDataReceived += (_, e) =>
        {
            lock (_log) _log.AppendLine(e.Data);
        };
        _phone.BeginErrorReadLine();
        Screen = ReadScreen();
    }

    public string BaseUrl { get; }

    /// <summary>
    /// The screen printed last: a line "x,y text" per drawn text, then intents started.
    /// </summary>
    public string Screen { get; private set; }

    /// <summary>
    /// The device log so far: what the app and the stand-ins write to the console.
    /// </summary>
    public string Log
    {
        get
        {
            lock (_log) return _log.ToString();
        }
    }

    /// <summary>
    /// The app's preferences file of that name, as the stand-in keeps it.
    /// </summary>
    public string Prefs(string name) => File.ReadAllText(Path.Combine(_data, "shared_prefs", name + ".json"));

    /// <summary>
    /// A page of the local server's site, as a browser gets it.
    /// </summary>
    public Task<string> PageAsync(string pathAndQuery) => Http.GetStringAsync(BaseUrl + pathAndQuery);

    public static async Task<PhoneProcess> StartAsync()
    {
        var server = MisalioServer.Program.Build(["--urls", "http://127.0.0.1:0"]);
        await server.StartAsync();
        return new PhoneProcess(server, server.Urls.First(), Directory.CreateTempSubdirectory("renrara-phone").FullName);
    }

    /// <summary>
    /// Quits the app and starts it again on its files while its server is down; a new server on
    /// the same address comes up with ServerUpAsync.
    /// </summary>
    public async Task<PhoneProcess> RestartOfflineAsync()
    {
        await QuitAsync();
        return new PhoneProcess(MisalioServer.Program.Build(["--urls", BaseUrl]), BaseUrl, _data);
    }

    public Task ServerUpAsync() => _server.StartAsync();

    /// <summary>
    /// Quits the app and starts it again on its files and its server.
    /// </summary>
    public PhoneProcess Restart()
    {
        QuitPhone();
        return new PhoneProcess(_server, BaseUrl, _data);
    }

    public string Do(string command)
    {
        _phone.StandardInput.WriteLine(command);
        return Screen = ReadScreen();
    }

    /// <summary>
    /// The texts drawn on the same line as the label, right of it.
    /// </summary>
    public string After(string label)
    {
        var lines = Screen.Split('\n').Select(it => it.Split(' ', 2)).Where(it => it.Length == 2).ToList();
        var y = lines.First(it => it[1].Trim() == label)[0].Split(',')[1];
        return string.Join(" ", lines.Where(it => it[0].Split(',')[1] == y && it[1].Trim() != label).Select(it => it[1].Trim()));
    }

    /// <summary>
    /// A call to the local server's API, as the app makes it; the payload of the answer.
    /// </summary>
    public async Task<JsonElement> Api(string path, object body)
    {
        using var answer = await Http.PostAsJsonAsync(BaseUrl + path, body);
        var result = (await answer.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("result");
        Assert.True(answer.IsSuccessStatusCode, result.GetProperty("text").GetString());
        return result.GetProperty("payload");
    }

    /// <summary>
    /// A registered account, with its name, phone and address (in the USA) unless told not,
    /// signed in on the server only.
    /// </summary>
    public async Task<(string userId, string token)> AccountAsync(string email, bool details = true)
    {
        await Api("/api/register", new { email, password = Password, marketRef = "" });
        var login = await Api("/api/login", new { email, password = Password });
        var (userId, token) = (login.GetProperty("userId").GetString(), login.GetProperty("token").GetString());
        if (!details)
        {
            return (userId, token);
        }
        await Api("/api/user/update", new
        {
            userId, token, email, firstName = "Ann", lastName = "Lee", country = "USA", address1 = "100 Main St",
            address2 = "", city = "Springfield", state = "IL", zip = "62701", phone = "333-333-3333"
        });
        return (userId, token);
    }

    private string ReadScreen()
    {
        var screen = new StringBuilder();
        while (true)
        {
            var line = _phone.StandardOutput.ReadLineAsync();
            if (!line.Wait(TimeSpan.FromSeconds(60)) || line.Result == null)
            {
                lock (_log) throw new TimeoutException($"No screen from the phone:\n{screen}\n{_log}");
            }
            if (line.Result == Marker)
            {
                return screen.ToString();
            }
            screen.AppendLine(line.Result);
        }
    }

    private static string FindRoot(string dir) => File.Exists(Path.Combine(dir, "RenraRa.slnx")) ? dir : FindRoot(Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar))!);

    private void QuitPhone()
    {
        _phone.StandardInput.WriteLine("quit");
        if (!_phone.WaitForExit(10000))
        {
            _phone.Kill(true);
        }
    }

    private async Task QuitAsync()
    {
        QuitPhone();
        await _server.DisposeAsync();
    }

    public async ValueTask DisposeAsync()
    {
        await QuitAsync();
        Directory.Delete(_data, true);
    }
}
