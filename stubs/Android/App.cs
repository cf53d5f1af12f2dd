// Stand-in for the Android platform: Android.App (activities, application, services, dialogs, notifications, manifest attributes).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public class Activity : ContextWrapper
    {
        private Window? _window;
        internal readonly List<Dialog> Dialogs = new();
        internal bool Resumed;

        public Activity() : base(null)
        {
        }

        public Intent? Intent { get; set; }

        public Window? Window => _window ??= new Window(this);

        public ScreenOrientation RequestedOrientation { get; set; }

        public bool IsFinishing { get; private set; }

        public void ApplyOverrideConfiguration(Configuration? overrideConfiguration)
            => OwnResources = new Resources(new Configuration(overrideConfiguration), SystemResources.DisplayMetrics!);

        public void SetContentView(View? view) => Window!.SetContent(view);

        public void RunOnUiThread(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread)
            {
                action();
            }
            else
            {
                Looper.MainLooper.Post(action);
            }
        }

        /// <summary>
        /// Pauses and closes the window at once, with no stop or destroy, while Android's Finish
        /// only schedules the pause, stop and destroy.
        /// </summary>
        public void Finish()
        {
            PerformPause();
            IsFinishing = true;
            Window!.Close();
        }

        internal void PerformResume()
        {
            OnResume();
            Resumed = true;
        }

        internal void PerformPause()
        {
            if (Resumed)
            {
                Resumed = false;
                OnPause();
            }
        }

        protected internal virtual void OnCreate(Bundle? savedInstanceState)
        {
        }

        protected internal virtual void OnPause()
        {
        }

        protected internal virtual void OnResume()
        {
        }

        /// <summary>Back with nothing else taking it closes the activity, as on a phone.</summary>
        public virtual bool OnKeyDown([Runtime.GeneratedEnum] Keycode keyCode, KeyEvent? e)
        {
            if (keyCode != Keycode.Back)
            {
                return false;
            }
            Finish();
            return true;
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        protected internal virtual void OnActivityResult(int requestCode, Result resultCode, Intent? data)
        {
        }

        protected internal virtual void OnNewIntent(Intent? intent)
        {
        }
    }

    public class Application : ContextWrapper
    {
        private static readonly Lazy<Application> App = new(() => new Application());

        public Application() : base(null)
        {
        }

        public static Context Context => App.Value;
    }

    public class Service : ContextWrapper
    {
        public Service() : base(Application.Context)
        {
        }
    }

    /// <summary>A window over the activity's content. Taps outside it and Back cancel it while it is cancelable.</summary>
    public class Dialog : Java.Lang.Object
    {
        private readonly Activity? _owner;
        private bool _cancelable = true;

        public Dialog(Context context)
        {
            while (context is not Activity && context is ContextWrapper wrapper && wrapper.BaseContext != null)
            {
                context = wrapper.BaseContext;
            }
            _owner = context as Activity;
        }

        public bool IsShowing { get; private set; }

        public event EventHandler? CancelEvent;

        public void SetCancelable(bool flag) => _cancelable = flag;

        public void Show()
        {
            // Throws InvalidOperationException when the context leads to no activity, where
            // Android throws a bad-token exception with this message from Show.
            if (!IsShowing)
            {
                (_owner ?? throw new InvalidOperationException("Unable to add window -- token null is not valid; is your activity running?"))
                    .Dialogs.Add(this);
                IsShowing = true;
            }
        }

        public void Dismiss()
        {
            if (IsShowing)
            {
                IsShowing = false;
                _owner!.Dialogs.Remove(this);
            }
        }

        public void Cancel()
        {
            CancelEvent?.Invoke(this, EventArgs.Empty);
            Dismiss();
        }

        internal void CancelIfCancelable()
        {
            if (_cancelable)
            {
                Cancel();
            }
        }

        /// <summary>Draws the dialog over a screen of the given size.</summary>
        internal virtual void Draw(Canvas canvas, int width, int height)
        {
        }

        /// <summary>A tap at a screen point while the dialog is on top.</summary>
        internal virtual void Tap(float x, float y, int width, int height) => CancelIfCancelable();
    }

    /// <summary>A notification as posted: its texts and the intent a tap starts.</summary>
    public class Notification : Java.Lang.Object
    {
        internal Notification(string? title, string? text, PendingIntent? contentIntent)
            : base($"{title}: {text}")
        {
            (Title, Text, ContentIntent) = (title, text, contentIntent);
        }

        public string? Title { get; }
        public string? Text { get; }
        public PendingIntent? ContentIntent { get; }
    }

    public class NotificationChannel : Java.Lang.Object
    {
        /// <summary>
        /// Keeps none of its arguments, while Android's channel holds the id, name and importance
        /// it is given.
        /// </summary>
        public NotificationChannel(string id, string? name, NotificationImportance importance)
        {
        }
    }

    public enum NotificationImportance
    {
        Default = 3,
        High = 4,
    }

    public class PendingIntent : Java.Lang.Object
    {
        private PendingIntent(Intent intent)
        {
            Intent = intent;
        }

        /// <summary>The intent the activity is started with when the pending intent is sent.</summary>
        public Intent Intent { get; }

        /// <summary>
        /// Ignores the request code and flags and builds a new pending intent on each call, while
        /// Android returns the existing one for a matching intent and request code.
        /// </summary>
        public static PendingIntent? GetActivity(Context? context, int requestCode, Intent? intent, PendingIntentFlags flags) => new(intent!);
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 0x8000000,
        Immutable = 0x4000000,
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string? Theme { get; set; }
        public string? Name { get; set; }
        public bool MainLauncher { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
        }

        public string[]? Categories { get; set; }
        public string[]? DataSchemes { get; set; }
        public string? DataHost { get; set; }
        public string? DataPathPrefix { get; set; }
        public string? Label { get; set; }
        public bool AutoVerify { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
        public bool Enabled { get; set; }
    }
}
