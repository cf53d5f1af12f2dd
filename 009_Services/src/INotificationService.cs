using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Services
{
    /// <summary>
    /// Push and local notifications: the device token, the scheduled local notifications and the
    /// user's reactions to notifications, kept across starts.
    /// </summary>
    public interface INotificationService
    {
        string Token { get; }
        string ProviderName { get; }
        IReadOnlyList<LocalNotificationRequest> ScheduledLocalNotifications { get; }
        IReadOnlyList<NotificationReaction> NotificationReactions { get; }
        event Action NotificationReactionsChanged;
        Task<bool> HasPermissionAsync();
        Task<bool> CanRequestPermissionAsync();
        Task RequestPermissionAsync();
        void Schedule(LocalNotificationRequest notificationRequest);
        void Cancel(LocalNotificationRequest notificationRequest);

        /// <summary>
        /// Marks a reaction handled, so it is no longer kept in storage.
        /// </summary>
        void Consume(NotificationReaction notificationReaction);
    }
}
