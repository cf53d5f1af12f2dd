/*
 * Drives the app's services in this test process against a single PhoneDriver: the lifecycle
 * singleton, notifications, deep links, analytics, alerts and the back key. The test activity
 * forwards its lifecycle into AndroidAppLifecycleService, and the messaging service hands pushes
 * to the app's receiver, so the services see the activity as they would in the app. The collection
 * turns off parallel runs because the driver, its data folder and the singleton are shared by
 * every test here. Each test starts the activity again before it acts. Several tests build a fresh
 * service to check what was stored rather than what one instance holds in memory.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Test;
using Android.Views;
using AndroidX.Core.App;
using Firebase.Analytics;
using Firebase.Messaging;
using Services;
using Xunit;

namespace RenraRa.Tests;

/// <summary>
/// The phone stand-in is one per process (its data folder, the lifecycle singleton, the activity on
/// show), so the tests that drive it run alone, one after another.
/// </summary>
[CollectionDefinition("Phone", DisableParallelization = true)]
public class PhoneCollection
{
}

/// <summary>
/// An activity that forwards its lifecycle to the app's lifecycle service, as MainActivity does.
/// </summary>
public class ServicesTestActivity : Activity
{
    /// <summary>
    /// Forwarding creation hands the activity and its saved state to the singleton, which services
    /// built from it then observe.
    /// </summary>
    protected override void OnCreate(Bundle savedInstanceState) => AndroidAppLifecycleService.Instance.OnCreate(this, savedInstanceState);

    protected override void OnNewIntent(Intent intent) => AndroidAppLifecycleService.Instance.OnNewIntent(this, intent);

    /// <summary>
    /// The lifecycle service returns true when a handler marked the key handled; otherwise base
    /// runs, which for Back finishes the activity.
    /// </summary>
    public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        => AndroidAppLifecycleService.Instance.OnKeyDown(this, keyCode, e) || base.OnKeyDown(keyCode, e);
}

/// <summary>
/// Push messages to this test app go to the app's own receiver.
/// </summary>
public class ServicesTestMessagingService : FirebaseMessagingService
{
    /// <summary>
    /// A new receiver is made for each message.
    /// </summary>
    public override void OnMessageReceived(RemoteMessage message) => new FirebasePushNotificationsReceiverService().OnMessageReceived(message);
}

[Collection("Phone")]
public class ServicesTests
{
    /// <summary>
    /// Static, so one temporary data folder backs every test in the class.
    /// </summary>
    private static readonly PhoneDriver Phone = new(Directory.CreateTempSubdirectory("renrara-services").FullName);
    private static readonly AndroidAppLifecycleService Lifecycle = AndroidAppLifecycleService.Instance;

    /// <summary>
    /// Each call builds fresh services over the same lifecycle, so what a new instance reports must
    /// come from storage.
    /// </summary>
    private static NotificationService NewNotificationService()
        => new(Lifecycle, new PermissionService(Lifecycle), new FirebasePushNotifications(Lifecycle));

    [Fact]
    public void ScheduledNotificationsAndReactionsSurviveSaveAndReload()
    {
        NotificationDataMapper.TestAll();

        Phone.Start<ServicesTestActivity>();
        var id = Guid.NewGuid().ToString();
        // The two requests share id, title and time and differ only in their payload.
        var first = new LocalNotificationRequest(id, "Your cart", "Books wait", DateTimeOffset.Now.AddMinutes(5), [new("reminder_action", "cart_abandoned")]);
        var second = new LocalNotificationRequest(id, "Your cart", "Books wait", first.Time, [new("reminder_action", "other")]);
        NewNotificationService().Schedule(first);
        NewNotificationService().Schedule(second);

        var service = NewNotificationService();
        Assert.Contains(first, service.ScheduledLocalNotifications);
        // Cancelling the first leaves the second stored, so cancelling does not go by id alone.
        service.Cancel(first);
        Assert.DoesNotContain(first, NewNotificationService().ScheduledLocalNotifications);
        Assert.Contains(second, NewNotificationService().ScheduledLocalNotifications);
    }

    [Fact]
    public void PushMessageIsStoredAndItsReactionsRecorded()
    {
        Phone.Start<ServicesTestActivity>();
        var service = NewNotificationService();
        // Counts the firings of the reactions event; exactly one is expected per delivered push.
        var changed = 0;
        service.NotificationReactionsChanged += () => changed++;
        // A fresh offer value singles out this push among reactions stored by earlier runs.
        var offer = Guid.NewGuid().ToString();

        Phone.Push(new Dictionary<string, string> { ["offer"] = offer }, "Price up", "Your book earns more");

        var delivered = Assert.Single(service.NotificationReactions, it => it.Payload.GetValueOrDefault("offer") == offer);
        Assert.Equal((NotificationSourceEnum.Remote, ReactionEnum.Delivered, "Price up", "Your book earns more"),
            (delivered.Source, delivered.Reaction, delivered.Title, delivered.Body));
        Assert.Equal(1, changed);

        // Tapping the notification opens the app with its click reaction.
        var tapped = NotificationManagerCompat.Posted.Last(it => it.Title == "Price up").ContentIntent!.Intent;
        // Hands the intent to the lifecycle as a reopened app would receive it.
        Lifecycle.OnNewIntent(Phone.Activity!, tapped);
        // Lets queued work on the activity run before the reactions are read.
        Phone.WaitIdle();
        // ChangeReaction yields the same reaction marked Clicked, compared by value.
        Assert.Contains(delivered.ChangeReaction(ReactionEnum.Clicked), service.NotificationReactions);

        // A consumed reaction is no longer stored, so a later start does not see it again.
        service.Consume(delivered);
        // Consume removes the reaction from the static storage, so a newly built service no longer
        // lists it.
        Assert.DoesNotContain(delivered, StaticNotificationStorage.GetNotifReactions());
        Assert.DoesNotContain(delivered, NewNotificationService().NotificationReactions);
    }

    [Fact]
    public void DeeplinkServiceKeepsTheLinksItIsGiven()
    {
        // Built before the activity starts, so it sees both the launch link and the later one.
        var service = new DeeplinkService(Lifecycle);
        var changed = 0;
        service.Changed += () => changed++;

        Phone.Start<ServicesTestActivity>("renrara://open?afk=A1");
        Phone.OpenLink("https://misalio.onelink.me/ZKZk?afk=B2&traffic_source=1");

        Assert.Equal(["renrara://open?afk=A1", "https://misalio.onelink.me/ZKZk?afk=B2&traffic_source=1"], service.Links.Select(it => it.Url));
        // One Changed event per link.
        Assert.Equal(2, changed);
        // A service made after the activity still gets the link that launched it.
        Assert.Equal(["renrara://open?afk=A1"], new DeeplinkService(Lifecycle).Links.Select(it => it.Url));
    }

    [Fact]
    public void CompositeAnalyticsReachesEverySink()
    {
        Phone.Start<ServicesTestActivity>();
        // The event lists are static and shared across runs, so a unique name finds this test's
        // events.
        var name = "sell_" + Guid.NewGuid().ToString("N");
        // The composite passes each call on to both the AppsFlyer service and the Firebase
        // service.
        var analytics = new CompositeAnalyticsService(
            new AppsFlyerAnalyticsService("YOUR_APPSFLYER_DEV_KEY", Lifecycle),
            new FirebaseAnalyticsService(Lifecycle));

        analytics.Track(name, ("bonus", "yes"));
        analytics.TrackOnce(name + "_once");

        Assert.Equal("yes", AppsFlyerAnalyticsService.Events.Single(it => it.Name == name).Parameters["bonus"]);
        // Firebase keeps parameters in a bundle, read by key with GetString.
        Assert.Equal("yes", FirebaseAnalytics.Events.Single(it => it.Name == name).Parameters!.GetString("bonus"));
        // TrackOnce sends no parameters, which AppsFlyer records as null.
        Assert.Null(AppsFlyerAnalyticsService.Events.Single(it => it.Name == name + "_once").Parameters);
        Assert.Single(FirebaseAnalytics.Events, it => it.Name == name + "_once");
    }

    [Fact]
    public async Task AlertServiceReturnsTheTappedButton()
    {
        Phone.Start<ServicesTestActivity>();
        var alerts = new AlertService(Lifecycle);

        // The task completes when a button is tapped: true for the accept button, false for
        // cancel.
        var change = alerts.DisplayAlert("Country", "Change it?", "Yes, change country", "Cancel");
        // Waits until the dialog is shown before tapping its text.
        Phone.WaitIdle();
        Phone.TapText("Yes, change country");
        Assert.True(await change);

        // A null title is accepted.
        change = alerts.DisplayAlert(null, "Change it?", "Yes, change country", "Cancel");
        Phone.WaitIdle();
        Phone.TapText("Cancel");
        Assert.False(await change);

        change = alerts.DisplayAlert("Country", "Change it?", "Yes, change country", "Cancel");
        // The back key dismisses the dialog, which completes the task with false.
        Phone.SendKey(Keycode.Back);
        Assert.False(await change);

        // A one-button alert completes without a result once OK is tapped, and its message is gone
        // from the screen.
        var info = alerts.DisplayAlert("Sign in", "Email is incorrect", "OK");
        Phone.WaitIdle();
        Phone.TapText("OK");
        await info;
        Assert.DoesNotContain(Phone.Screen(), it => it.Text == "Email is incorrect");
    }

    [Fact]
    public void BackKeyIsKeptByAHandlerElseClosesTheActivity()
    {
        Phone.Start<ServicesTestActivity>();
        // The handler marks only Back as handled.
        Action<Activity, Keycode, KeyEvent, System.ComponentModel.HandledEventArgs> handler = (_, key, _, handled) => handled.Handled = key == Keycode.Back;
        Lifecycle.KeyDownEvent += handler;
        // While the handler is subscribed, Back is kept and the activity stays open.
        Phone.SendKey(Keycode.Back);
        Lifecycle.KeyDownEvent -= handler;
        Assert.False(Phone.Finished);

        // With no handler left, Back reaches the activity's own handling and finishes it.
        Phone.SendKey(Keycode.Back);
        Assert.True(Phone.Finished);
    }
}
