/*
 * Collects view-action links delivered to the Android activity and keeps each one in an in-memory
 * list with a UTC timestamp. The constructor subscribes to the lifecycle service's create and
 * new-intent events, then handles the launch intent that service already holds. Every accepted
 * link goes through ProcessIntent and raises Changed.
 */
using Android.App;
using Android.Content;
using System;
using System.Collections.Generic;

namespace Services
{
    public class DeeplinkService : IDeeplinkService
    {
        private List<DeeplinkItem> _links = new List<DeeplinkItem>();
        public IReadOnlyCollection<DeeplinkItem> Links => _links;
        public event Action Changed;

        public DeeplinkService(AndroidAppLifecycleService lifecycleService)
        {
            lifecycleService.OnNewIntentEvent += LifecycleService_OnNewIntentEvent;
            lifecycleService.OnCreateEvent += LifecycleService_OnCreateEvent;
            ProcessIntent(lifecycleService.IntentFromOnCreate);
        }

        private void LifecycleService_OnCreateEvent(Activity activity, Android.OS.Bundle savedInstanceState)
        {
            ProcessIntent(activity?.Intent);
        }

        private void LifecycleService_OnNewIntentEvent(Activity activity, Intent intent)
        {
            ProcessIntent(intent);
        }

        private void ProcessIntent(Intent intent)
        {
            if (intent == null) return;
            // Only view intents carry a link here; launcher or other actions are ignored.
            if (intent.Action != Intent.ActionView) return;
            var link = intent?.DataString;
            if (link == null) return;

            // Links are appended without a duplicate check, so the same intent seen through two
            // paths is stored twice.
            _links.Add(new DeeplinkItem(link, DateTimeOffset.UtcNow));
            Changed?.Invoke();
        }
    }
}
