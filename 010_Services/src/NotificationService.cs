using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using AndroidX.Core.App;

namespace Services
{
    /// <summary>
    /// The app's notifications. Reactions and scheduled requests live in StaticNotificationStorage,
    /// which the push receiver writes too, so reactions recorded there at any time show up here.
    /// </summary>
    public class NotificationService : NotificationServiceBase
    {
        private readonly AndroidAppLifecycleService _lifecycleService;

        public NotificationService(
            AndroidAppLifecycleService lifecycleService,
            PermissionService permissionService,
            INotificationService remoteNotifications)
            : base(remoteNotifications.ProviderName)
        {
            _lifecycleService = lifecycleService;
            StaticNotificationStorage.Changed += () => SetStoredReactions(StaticNotificationStorage.GetNotifReactions());
            SetStoredReactions(StaticNotificationStorage.GetNotifReactions());

            lifecycleService.OnCreateEvent += (activity, _) => RecordClick(activity.Intent);
            lifecycleService.OnNewIntentEvent += (_, intent) => RecordClick(intent);
        }

        /// <summary>
        /// A tapped notification opens the app with its click reaction in the intent.
        /// </summary>
        private static void RecordClick(Intent intent)
        {
            var json = intent?.GetStringExtra(NotificationUtils.ReactionExtra);
            var reaction = NotificationDataMapper.Decode<NotificationReaction>(json);
            if (reaction != null)
            {
                StaticNotificationStorage.AddNotifReaction(reaction);
            }
        }

        protected override void WriteNotificationReactions(List<NotificationReaction> reactions)
        {
            StaticNotificationStorage.UpdateNotifReactions(reactions);
        }

        public override Task<bool> HasPermissionAsync()
        {
            return Task.FromResult(NotificationManagerCompat.From(_lifecycleService.ApplicationConext).AreNotificationsEnabled());
        }

        /// <summary>
        /// The app has no prompt of its own: notifications are turned on in the system settings.
        /// </summary>
        public override Task<bool> CanRequestPermissionAsync()
        {
            return Task.FromResult(false);
        }

        public override Task RequestPermissionAsync()
        {
            return Task.CompletedTask;
        }

        public override IReadOnlyList<LocalNotificationRequest> ScheduledLocalNotifications => StaticNotificationStorage.GetRequests();

        public override void Schedule(LocalNotificationRequest notificationRequest)
        {
            var requests = StaticNotificationStorage.GetRequests();
            requests.Add(notificationRequest);
            StaticNotificationStorage.UpdateRequests(requests);
        }

        public override void Cancel(LocalNotificationRequest notificationRequest)
        {
            var requests = StaticNotificationStorage.GetRequests();
            requests.RemoveAll(it => it.Equals(notificationRequest));
            StaticNotificationStorage.UpdateRequests(requests);
        }
    }
}
