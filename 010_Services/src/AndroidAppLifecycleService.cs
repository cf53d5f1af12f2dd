using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Services
{
    /// <summary>
    /// The one place the activity's lifecycle calls arrive (the activity forwards each of them), so
    /// services made once per process reach whichever activity is current.
    /// </summary>
    public class AndroidAppLifecycleService
    {
        public static AndroidAppLifecycleService Instance { get; } = new AndroidAppLifecycleService();

        /// <summary>
        /// Continuations run asynchronously, so waiters resume only after OnCreate has returned.
        /// </summary>
        private readonly TaskCompletionSource<Activity> _firstActivity =
            new TaskCompletionSource<Activity>(TaskCreationOptions.RunContinuationsAsynchronously);

        private readonly List<string> _debugLog = new List<string>();
        private Activity _activity;

        /// <summary>
        /// The application's context, there before any activity is created: start-up reads it
        /// before the first OnCreate.
        /// </summary>
        public Context ApplicationConext => Application.Context;

        /// <summary>
        /// The intent that created the current activity; null before the first OnCreate.
        /// </summary>
        public Intent IntentFromOnCreate { get; private set; }

        /// <summary>
        /// One line per lifecycle call, with the intents received, for the debug page.
        /// </summary>
        public IReadOnlyList<string> DebugLog => _debugLog;

        public event Action ActivityChanged;
        public event Action<Activity, Bundle> OnCreateEvent;
        public event Action<Activity, Intent> OnNewIntentEvent;
        public event Action<Activity, Keycode, KeyEvent, HandledEventArgs> KeyDownEvent;

        /// <summary>
        /// The current activity, at once if one was created, else once the first one is.
        /// </summary>
        public Task<Activity> GetActivityAsync()
        {
            return _activity != null ? Task.FromResult(_activity) : _firstActivity.Task;
        }

        public void OnCreate(Activity activity, Bundle savedInstanceState)
        {
            var changed = activity != _activity;
            _activity = activity;
            IntentFromOnCreate = activity.Intent;
            Log($"OnCreate {activity.Intent}");

            OnCreateEvent?.Invoke(activity, savedInstanceState);
            if (changed)
            {
                ActivityChanged?.Invoke();
            }
            _firstActivity.TrySetResult(activity);
        }

        public void OnPause(Activity activity) => Log("OnPause");

        public void OnResume(Activity activity) => Log("OnResume");

        /// <summary>
        /// True when a subscriber handled the key, so the activity skips its own handling (Back
        /// would close it).
        /// </summary>
        public bool OnKeyDown(Activity activity, Keycode keyCode, KeyEvent e)
        {
            var handled = new HandledEventArgs();
            KeyDownEvent?.Invoke(activity, keyCode, e, handled);
            return handled.Handled;
        }

        public void OnRequestPermissionsResult(Activity activity, int requestCode, string[] permissions, Permission[] grantResults)
        {
            Log($"OnRequestPermissionsResult {requestCode} [{string.Join(", ", permissions)}] [{string.Join(", ", grantResults)}]");
        }

        public void OnActivityResult(Activity activity, int requestCode, Result resultCode, Intent data)
        {
            Log($"OnActivityResult {requestCode} {resultCode} {data}");
        }

        public void OnNewIntent(Activity activity, Intent intent)
        {
            Log($"OnNewIntent {intent}");
            OnNewIntentEvent?.Invoke(activity, intent);
        }

        private void Log(string line)
        {
            _debugLog.Add($"{DateTimeOffset.Now:HH:mm:ss} {line}");
        }
    }
}
