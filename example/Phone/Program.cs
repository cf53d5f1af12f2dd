// The start: does the phone's part and no more. It starts MainActivity on the Android stand-in,
// then reads the user's actions from standard input, one a line, and after each prints the screen.
using Android.Test;
using Android.Views;
using AndroidX.Core.App;
using RenraRa.Droid;
using System.Text.RegularExpressions;

const string Marker = "--- end of screen ---";
const string Commands = "tap TEXT | tap X Y | swipe X1 Y1 X2 Y2 | type TEXT | back | camera [FILE] | link URL | push KEY=VALUE ... | notification TITLE | web URL | quit";

// The screen goes to standard output; what the app writes to the console is the device log, so
// it goes to standard error with the app's logger.
var screen = Console.Out;
Console.SetOut(Console.Error);

var phone = new PhoneDriver();
var (intentsShown, notificationsShown) = (0, 0);
if (!Act(() => phone.Start<MainActivity>()))
    return 1;
while (Console.ReadLine()?.Trim() is { } line && line != "quit")
{
    var (command, rest) = line.IndexOf(' ') is var space and > 0 ? (line[..space], line[(space + 1)..]) : (line, "");
    Action action = (command, Numbers(rest)) switch
    {
        ("tap", [var x, var y]) => () => phone.Tap(x, y),
        ("tap", _) => () => phone.TapText(rest),
        ("swipe", [var x1, var y1, var x2, var y2]) => () => phone.Swipe(x1, y1, x2, y2),
        ("type", _) => () => phone.EnterText(rest),
        ("back", _) => () => phone.SendKey(Keycode.Back),
        ("camera", _) => () => phone.PointCamera(rest.Length > 0 ? rest : null),
        ("link", _) => () => phone.OpenLink(rest),
        // A value runs to the next " KEY=", so it may hold spaces.
        ("push", _) => () => phone.Push(Regex.Matches(rest, @"(?:^|\s)(\S+?)=(.*?)(?=\s+\S+?=|\s*$)")
            .ToDictionary(it => it.Groups[1].Value, it => it.Groups[2].Value)),
        ("notification", _) => () => phone.TapNotification(rest),
        ("web", _) => () => phone.TapLink(rest),
        // An empty line only looks at the screen again, as after a wait.
        ("", _) => () => { },
        _ => () => throw new ArgumentException("Commands: " + Commands),
    };
    if (!Act(action))
        return 1;
}
return 0;

// The numbers of the text, when it is numbers only.
float[] Numbers(string text) => text.Split(' ') is var words && words.All(it => float.TryParse(it, out _)) ? words.Select(float.Parse).ToArray() : [];

// Runs the action, then prints the screen it leaves: the drawn texts and pictures with their
// centres, open dialogs included, the intents started and notifications posted since, and the
// torch while it is on. False once the app has crashed.
bool Act(Action action)
{
    try
    {
        action();
        phone.WaitIdle();
    }
    catch (InvalidOperationException e) when (e.Message.StartsWith("The app crashed"))
    {
        screen.WriteLine(e.InnerException);
        screen.WriteLine(Marker);
        return false;
    }
    catch (Exception e)
    {
        screen.WriteLine("! " + e.Message.Split('\n')[0]);
    }
    foreach (var line in phone.ScreenText())
        screen.WriteLine(line);
    foreach (var intent in phone.StartedIntents.Skip(intentsShown))
        screen.WriteLine($"intent {intent.Action} {intent.DataString}");
    intentsShown = phone.StartedIntents.Count;
    foreach (var notification in NotificationManagerCompat.Posted.Skip(notificationsShown))
        screen.WriteLine($"notification {notification.Title}: {notification.Text}");
    notificationsShown = NotificationManagerCompat.Posted.Count;
    if (phone.TorchOn)
        screen.WriteLine("(the torch is on)");
    if (phone.Finished)
        screen.WriteLine("(the app has closed)");
    screen.WriteLine(Marker);
    screen.Flush();
    return true;
}
