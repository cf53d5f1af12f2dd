/*
 * Wraps one private Android SharedPreferences file as a static store for notification data: loose
 * style parameters of int, bool and string type, a JSON list of pending local notification
 * requests, and a JSON list of user reactions. Every accessor goes through InitPrefs, which opens
 * the file from the application context on first use and registers a listener so any key change
 * raises Changed. Writes use Commit, so they finish before the call returns.
 * ExtractRequestsToDisplay takes the due requests out of the stored list and saves the rest.
 */
using Android.App;
using Android.Content;
using Java.Lang;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Services
{
    public static class StaticNotificationStorage
    {
        private static readonly Logger Log = ServicesLoggerBuilder.Get();

        /// <summary>
        /// Bridges the Java preference-change callback to a .NET delegate; deriving from
        /// Java.Lang.Object lets it be passed to the Android API.
        /// </summary>
        private class ChangeListener : Java.Lang.Object, ISharedPreferencesOnSharedPreferenceChangeListener
        {
            private readonly Action<string> _action;

            public ChangeListener(Action<string> action)
            {
                _action = action;
            }

            public void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key)
            {
                _action.Invoke(key);
            }
        }

        private const string LocalRequestsKey = "StaticNotificationStorage.LocalRequests";
        private const string ReactionsKey = "StaticNotificationStorage.Reactions";

        public const string AcceptedKey = "accepted";
        public const string CancelledKey = "cancelled";

        private const string PreferencesId = "local_notification_service";


        private static ISharedPreferences _prefs;
        /// <summary>
        /// Kept in a static field so the listener object stays referenced for as long as it is
        /// registered.
        /// </summary>
        private static ChangeListener _listener;
        public static event Action Changed;

        private static ISharedPreferences InitPrefs(Context context)
        {
            // Opens the file and registers the listener only once; later calls reuse the cached
            // instance.
            if (_prefs == null)
            {
                _listener = new ChangeListener(key =>
                {
                    // The changed key is dropped, so subscribers learn only that something
                    // changed.
                    Changed?.Invoke();
                });
                _prefs = context.GetSharedPreferences(PreferencesId, FileCreationMode.Private);
                _prefs.RegisterOnSharedPreferenceChangeListener(_listener);
            }

            return _prefs;
        }

        #region Style params

        public static bool TryReadStyleIntParam(string key, out int result)
        {
            var prefs = InitPrefs(Application.Context);
            // Contains lets a stored 0 be told apart from a missing key; on false, result is 0.
            if (prefs.Contains(key))
            {
                result = prefs.GetInt(key, 0);
                return true;
            }
            result = 0;
            return false;
        }

        public static bool ReadStyleBoolParam(string key, bool defolt)
        {
            return InitPrefs(Application.Context).GetBoolean(key, defolt);
        }

        public static void RemoveStyleParam(string key)
        {
            var editor = InitPrefs(Application.Context).Edit();
            editor.Remove(key);
            editor.Commit();
        }

        public static string ReadStyleStrParam(string key)
        {

            return InitPrefs(Application.Context).GetString(key, null);
        }

        public static void WriteStyleBoolParam(string key, bool? value)
        {
            // A null value deletes the key instead of writing, so later reads fall back to their
            // defaults; the int and string writers do the same.
            if (value == null)
            {
                RemoveStyleParam(key);
                return;
            }

            var editor = InitPrefs(Application.Context).Edit();
            editor.PutBoolean(key, (bool)value);
            editor.Commit();
        }

        public static void WriteStyleIntParam(string key, int? value)
        {
            if (value == null)
            {
                RemoveStyleParam(key);
                return;
            }

            var editor = InitPrefs(Application.Context).Edit();
            editor.PutInt(key, (int)value);
            editor.Commit();
        }

        public static void WriteStyleStrParam(string key, string value)
        {
            if (value == null)
            {
                RemoveStyleParam(key);
                return;
            }

            var editor = InitPrefs(Application.Context).Edit();
            editor.PutString(key, value);
            editor.Commit();
        }

        #endregion

        #region Requests

        internal static List<LocalNotificationRequest> GetRequests()
        {
            // A missing key passes null to DecodeList.
            var requestsJson = InitPrefs(Application.Context).GetString(LocalRequestsKey, null);
            return NotificationDataMapper.DecodeList<LocalNotificationRequest>(requestsJson);
        }

        internal static void UpdateRequests(List<LocalNotificationRequest> requests)
        {
            var requestsJson = NotificationDataMapper.Encode(requests);
            Log.Debug("UpdateRequests() | " + requestsJson);
            var editor = InitPrefs(Application.Context).Edit();
            editor.PutString(LocalRequestsKey, requestsJson);
            editor.Commit();
        }

        // Extracts from storage and returns requests, that time to show.
        public static IReadOnlyList<LocalNotificationRequest> ExtractRequestsToDisplay()
        {
            var requests = GetRequests();

            // Local time is fine here because DateTimeOffset comparison works on the instant, not
            // the offset.
            var now = DateTimeOffset.Now;

            // The test is strict, so a request at exactly now waits for a later call. With stored
            // times 09:00, 11:00 and 08:00 checked at 10:00, the 08:00 and 09:00 requests are
            // returned in that order and only 11:00 is written back.
            var selected = requests.Where(it => it.Time < now).OrderBy(it => it.Time).ToList();

            if (selected.Count > 0)
            {
                // The store is rewritten only when something was selected; Except yields a
                // distinct set, so remaining entries that compare equal are kept once.
                requests = requests.Except(selected).OrderBy(it => it.Time).ToList();
                UpdateRequests(requests);
            }

            return selected;
        }

        #endregion

        #region Reactions

        public static List<NotificationReaction> GetNotifReactions()
        {
            var reactionsJson = InitPrefs(Application.Context).GetString(ReactionsKey, null);
            var decodedReactions = NotificationDataMapper.DecodeList<NotificationReaction>(reactionsJson);
            // A null decode result becomes an empty list, so callers such as AddNotifReaction can
            // append directly.
            return decodedReactions != null ? decodedReactions : new List<NotificationReaction>();
        }

        public static void UpdateNotifReactions(List<NotificationReaction> reactions)
        {
            var json = NotificationDataMapper.Encode(reactions);
            Log.Debug("UpdateNotifReactions() | " + json);
            var editor = InitPrefs(Application.Context).Edit();
            editor.PutString(ReactionsKey, json);
            editor.Commit();
        }

        public static void AddNotifReaction(NotificationReaction reaction)
        {
            // Each call decodes the full list, appends one item and re-encodes it all.
            var items = GetNotifReactions();
            items.Add(reaction);
            UpdateNotifReactions(items);
        }

        #endregion
    }
}
