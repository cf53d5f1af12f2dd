/*
 * Holds the in-memory reaction list and token shared by notification services, leaving
 * permissions, scheduling and persistence to subclasses. Subclasses feed stored reactions through
 * SetStoredReactions, which appends only unseen ones and raises NotificationReactionsChanged.
 * Consume marks a reaction once and hands the still-unconsumed ones to WriteNotificationReactions;
 * consumed reactions remain in the in-memory list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Services
{
    public abstract class NotificationServiceBase : INotificationService
    {
        protected abstract void WriteNotificationReactions(List<NotificationReaction> reactions);

        private readonly List<NotificationReaction> _notificationReactions = new List<NotificationReaction>();

        /// <summary>
        /// Each read returns a fresh copy, so callers get a snapshot and cannot alter the internal
        /// list.
        /// </summary>
        public IReadOnlyList<NotificationReaction> NotificationReactions => _notificationReactions.ToList();

        public event System.Action NotificationReactionsChanged;

        protected void SetStoredReactions(IReadOnlyList<NotificationReaction> stored)
        {
            // only add the new ones
            var results = stored.Except(_notificationReactions).ToList();
            // Except also drops duplicates within stored; the event fires only when something was
            // added.
            if (results.Count > 0)
            {
                _notificationReactions.AddRange(results);
                NotificationReactionsChanged?.Invoke();
            }
        }

        private readonly HashSet<NotificationReaction> _consumedNotificationReactions = new HashSet<NotificationReaction>();
        
        public void Consume(NotificationReaction notificationReaction)
        {
            // Consuming the same reaction again does nothing, and no change event is raised either
            // way.
            if (_consumedNotificationReactions.Add(notificationReaction))
            {
                var list = _notificationReactions.Except(_consumedNotificationReactions).ToList();
                WriteNotificationReactions(list);
            }
        }

        public string ProviderName { get; }
        
        protected NotificationServiceBase(string providerName)
        {
            ProviderName = providerName;
        }

        public abstract Task<bool> HasPermissionAsync();

        public abstract Task<bool> CanRequestPermissionAsync();

        public abstract Task RequestPermissionAsync();

        public abstract IReadOnlyList<LocalNotificationRequest> ScheduledLocalNotifications { get; }
        public string Token { get; private set; }
        private static readonly Logger Log = ServicesLoggerBuilder.Get();

        protected void SetToken(string token)
        {
            Token = token; 
            // Logs only whether a token is present, never its value.
            Log.Debug("SetToken() | token set: " + (Token != null));
        }

        public abstract void Schedule(LocalNotificationRequest notificationRequest);

        public abstract void Cancel(LocalNotificationRequest notificationRequest);
    }
}
