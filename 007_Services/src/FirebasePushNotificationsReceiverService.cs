/*
 * Android service that Firebase Messaging calls for incoming push messages. Each message wakes the
 * screen and becomes a delivered reaction built from its data payload and notification fields. It
 * is shown as a notification that carries background-displayed and clicked variants of that
 * reaction, and is then recorded in the shared notification storage. Deleted-message callbacks are
 * only logged.
 */
using Android.App;
using Firebase.Messaging;

namespace Services;

[Service(Exported = true, Enabled = true)]
[IntentFilter(["com.google.firebase.MESSAGING_EVENT"])]
public class FirebasePushNotificationsReceiverService : FirebaseMessagingService
{
    public override void OnMessageReceived(RemoteMessage message)
    {
        Console.WriteLine($"{nameof(FirebasePushNotificationsReceiverService)}.{nameof(OnMessageReceived)}()" + message);

        NotificationUtils.WakeUpScreen(this);

        var payload = GetPayload(message);
        // Both later reactions are derived from this delivered one through ChangeReaction and
        // differ only in the reaction kind passed in.
        var deliveredReaction = ContertMessageToReaction(ReactionEnum.Delivered, message, payload);
        var backgroundReaction = deliveredReaction.ChangeReaction(ReactionEnum.BackgroundDisplayed);
        var clickReaction = deliveredReaction.ChangeReaction(ReactionEnum.Clicked);

        NotificationUtils.DisplayRemoteNotification(
            this,
            message.MessageId,
            foregroundReaction: backgroundReaction,
            clickReaction: clickReaction,
            notificationStyle: AndroidNotificationStyle.GetDefaultStyle());

        // Storage comes after display, so if displaying throws, the delivered reaction is never
        // recorded.
        StaticNotificationStorage.AddNotifReaction(deliveredReaction);
    }

    private static IReadOnlyDictionary<string, string> GetPayload(RemoteMessage message)
    {
        // Returns an empty dictionary for a null message or null data. If copying throws partway,
        // it returns the entries already copied.
        var data = new Dictionary<string, string>();
        try
        {
            if (message == null)
            {
                return data;
            }

            if (message.Data == null)
            {
                return data;
            }

            foreach (var (key, value) in message.Data)
            {
                data[key] = value;
                Console.WriteLine("Firebase.Message.Data | [" + key + "] = " + value);
            }
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
        }

        return data;
    }

    private static NotificationReaction ContertMessageToReaction(
        ReactionEnum reaction,
        RemoteMessage message,
        IReadOnlyDictionary<string, string> payload)
    {
        // Title and body from the data payload serve as defaults and are null when absent.
        // Non-empty notification fields override them. For example, data title "A" with
        // notification title "B" yields "B", while an empty notification title keeps "A".
        payload.TryGetValue("title", out var title);
        payload.TryGetValue("body", out var body);
        try
        {
            var notification = message.GetNotification();
            if (notification != null)
            {
                if (!string.IsNullOrEmpty(notification.Title))
                {
                    title = notification.Title;
                }

                if (!string.IsNullOrEmpty(notification.Body))
                {
                    body = notification.Body;
                }
            }
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
        }

        return new NotificationReaction(
            NotificationSourceEnum.Remote,
            reaction: reaction,
            title: title,
            body: body,
            timestamp: DateTimeOffset.Now,
            payload: payload);
    }

    public override void OnDeletedMessages()
    {
        Console.WriteLine($"{nameof(FirebasePushNotificationsReceiverService)}.{nameof(OnDeletedMessages)}()");
    }
}
