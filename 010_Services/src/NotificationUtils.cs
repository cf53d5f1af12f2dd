using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Core.App;

namespace Services
{
    public static class NotificationUtils
    {
        /// <summary>
        /// The intent extra in which a shown notification hands its click reaction back to the app.
        /// </summary>
        public const string ReactionExtra = "notification_reaction";

        /// <summary>
        /// Turns the screen on for a few seconds, so a message that arrives while the phone sleeps
        /// is seen.
        /// </summary>
        public static void WakeUpScreen(Context context)
        {
            var powerManager = (PowerManager)context.GetSystemService(Context.PowerService);
            var wakeLock = powerManager.NewWakeLock(WakeLockFlags.ScreenBright | WakeLockFlags.AcquireCausesWakeup, "renrara:push");
            wakeLock.Acquire(3000);
        }

        /// <summary>
        /// Posts the message with the texts of foregroundReaction; tapping it opens the app with
        /// clickReaction in the intent, which NotificationService records.
        /// </summary>
        public static void DisplayRemoteNotification(
            Context context,
            string messageId,
            NotificationReaction foregroundReaction,
            NotificationReaction clickReaction,
            AndroidNotificationStyle notificationStyle)
        {
            var manager = NotificationManagerCompat.From(context);
            manager.CreateNotificationChannel(new NotificationChannel(
                notificationStyle.ChannelId, notificationStyle.ChannelName, NotificationImportance.High));

            // One id per message, so a message delivered again replaces its notification.
            var id = messageId?.GetHashCode() ?? 0;
            var intent = context.PackageManager.GetLaunchIntentForPackage(context.PackageName)
                .PutExtra(ReactionExtra, NotificationDataMapper.Encode(clickReaction));
            var contentIntent = PendingIntent.GetActivity(context, id, intent,
                PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

            var notification = new NotificationCompat.Builder(context, notificationStyle.ChannelId)
                .SetSmallIcon(notificationStyle.SmallIcon)
                .SetContentTitle(foregroundReaction.Title)
                .SetContentText(foregroundReaction.Body)
                .SetAutoCancel(true)
                .SetContentIntent(contentIntent)
                .Build();
            manager.Notify(id, notification);
        }
    }
}
