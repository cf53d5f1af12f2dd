// Stand-in for AndroidX (AppCompat activity and alert dialog, Core view insets and notifications).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using AView = Android.Views.View;

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Android.App.Activity
    {
    }

    /// <summary>
    /// A box in the middle of the screen with its title, message and buttons (negative, then
    /// positive at the right). A button runs its handler and closes the dialog.
    /// </summary>
    public class AlertDialog : Android.App.Dialog
    {
        private readonly List<(string Text, int Which, EventHandler<DialogClickEventArgs>? Handler)> _buttons = new();
        private string? _title;
        private string? _message;

        protected AlertDialog(Context context) : base(context)
        {
        }

        /// <summary>Each line's text, start, baseline and size, with the index of its button (-1 for none).</summary>
        private List<(string Text, float X, float Y, float Size, int Button)> Lines(int width, int height, out RectF box)
        {
            var d = Context.SystemResources.DisplayMetrics!.Density;
            var (left, right, pad) = (width * 0.1f, width * 0.9f, 24 * d);
            var lines = new List<(string Text, float X, float Y, float Size, int Button)>();
            var y = pad;
            foreach (var (text, size) in new[] { (_title, 20 * d), (_message, 16 * d) })
            {
                if (text != null)
                {
                    y += size;
                    lines.Add((text, left + pad, y, size, -1));
                    y += size * 0.5f;
                }
            }
            y += 2 * pad;
            var x = right - pad;
            var buttonPaint = new Paint { TextSize = 14 * d };
            foreach (var (button, index) in _buttons.Select((b, i) => (b, i)).OrderByDescending(b => b.b.Which))
            {
                x -= buttonPaint.MeasureText(button.Text, 0, button.Text.Length);
                lines.Add((button.Text, x, y, buttonPaint.TextSize, index));
                x -= pad;
            }
            var top = (height - y - pad) / 2;
            box = new RectF(left, top, right, top + y + pad);
            return lines.Select(l => (l.Text, l.X, l.Y + top, l.Size, l.Button)).ToList();
        }

        internal override void Draw(Canvas canvas, int width, int height)
        {
            var lines = Lines(width, height, out var box);
            canvas.DrawRect(new Rect((int)box.Left, (int)box.Top, (int)box.Right, (int)box.Bottom), new Paint { Color = Color.White });
            foreach (var line in lines)
            {
                canvas.DrawText(line.Text, line.X, line.Y, new Paint { TextSize = line.Size });
            }
        }

        internal override void Tap(float x, float y, int width, int height)
        {
            var lines = Lines(width, height, out var box);
            if (x < box.Left || x > box.Right || y < box.Top || y > box.Bottom)
            {
                CancelIfCancelable();
                return;
            }
            foreach (var line in lines.Where(l => l.Button >= 0))
            {
                var slop = line.Size;
                if (x >= line.X - slop && x <= line.X + new Paint { TextSize = line.Size }.MeasureText(line.Text, 0, line.Text.Length) + slop && y >= line.Y - 2 * slop && y <= line.Y + slop)
                {
                    var button = _buttons[line.Button];
                    button.Handler?.Invoke(this, new DialogClickEventArgs(button.Which));
                    Dismiss();
                    return;
                }
            }
        }

        public class Builder : Java.Lang.Object
        {
            private readonly AlertDialog _dialog;

            public Builder(Context context)
            {
                _dialog = new AlertDialog(context);
            }

            public Builder SetTitle(string? title)
            {
                _dialog._title = title;
                return this;
            }

            public Builder SetMessage(string? message)
            {
                _dialog._message = message;
                return this;
            }

            /// <summary>
            /// Calling this twice adds a second positive button in this stub, whereas the real
            /// builder keeps only the last one set; negative buttons behave the same way.
            /// </summary>
            public Builder SetPositiveButton(string? text, EventHandler<DialogClickEventArgs>? handler) => Button(text, -1, handler);

            public Builder SetNegativeButton(string? text, EventHandler<DialogClickEventArgs>? handler) => Button(text, -2, handler);

            public Builder SetCancelable(bool cancelable)
            {
                _dialog.SetCancelable(cancelable);
                return this;
            }

            /// <summary>
            /// Each call returns the one dialog made in the constructor, whereas the real Create
            /// builds a new dialog every time.
            /// </summary>
            public AlertDialog Create() => _dialog;

            public AlertDialog Show()
            {
                _dialog.Show();
                return _dialog;
            }

            private Builder Button(string? text, int which, EventHandler<DialogClickEventArgs>? handler)
            {
                _dialog._buttons.Add((text ?? "", which, handler));
                return this;
            }
        }
    }
}

namespace AndroidX.Core.App
{
    public static class NotificationCompat
    {
        public class Builder : Java.Lang.Object
        {
            private string? _title;
            private string? _text;
            private Android.App.PendingIntent? _contentIntent;

            public Builder(Context context, string channelId)
            {
            }

            public Builder SetContentTitle(string? title)
            {
                _title = title;
                return this;
            }

            public Builder SetContentText(string? text)
            {
                _text = text;
                return this;
            }

            /// <summary>
            /// The icon is ignored in this stub, while the real builder stores it on the
            /// notification.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;

            /// <summary>
            /// Ignored in this stub, whereas the real builder makes a tap remove the notification.
            /// </summary>
            public Builder SetAutoCancel(bool autoCancel) => this;

            public Builder SetContentIntent(Android.App.PendingIntent? intent)
            {
                _contentIntent = intent;
                return this;
            }

            public Android.App.Notification Build() => new(_title, _text, _contentIntent);
        }
    }

    /// <summary>The notification shade: notifications are allowed, and each one posted is kept by its id.</summary>
    public class NotificationManagerCompat : Java.Lang.Object
    {
        private static readonly Dictionary<int, Android.App.Notification> Shown = new();
        private static readonly NotificationManagerCompat Instance = new();

        /// <summary>The notifications on show, in the order they were first posted.</summary>
        public static IReadOnlyList<Android.App.Notification> Posted
        {
            get
            {
                lock (Shown)
                {
                    return Shown.Values.ToArray();
                }
            }
        }

        public static NotificationManagerCompat From(Context context) => Instance;

        /// <summary>
        /// Always true in this stub, whereas the real call reflects whether the user has
        /// notifications turned on.
        /// </summary>
        public bool AreNotificationsEnabled() => true;

        /// <summary>
        /// No channel is registered in this stub; the real call creates it so that notifications on
        /// that channel can be shown.
        /// </summary>
        public void CreateNotificationChannel(Android.App.NotificationChannel channel)
        {
        }

        public void Notify(int id, Android.App.Notification notification)
        {
            lock (Shown)
            {
                Shown[id] = notification;
            }
        }
    }
}

namespace AndroidX.AppCompat.Content.Res
{
    public static class AppCompatResources
    {
    }
}

namespace AndroidX.Core.View
{
    public static class ViewCompat
    {
        /// <summary>The listener hears the window's insets once the view is on screen, as after a phone's first layout.</summary>
        public static void SetOnApplyWindowInsetsListener(AView view, IOnApplyWindowInsetsListener? listener)
        {
            if (listener != null)
            {
                view.Post(() => listener.OnApplyWindowInsets(view, new WindowInsetsCompat(Android.Views.WindowInsets.Current.SystemWindowInsetTop)));
            }
        }
    }

    public interface IOnApplyWindowInsetsListener
    {
        WindowInsetsCompat? OnApplyWindowInsets(AView? v, WindowInsetsCompat? insets);
    }

    /// <summary>The status bar at the top; no keyboard, navigation bar or gesture areas.</summary>
    public class WindowInsetsCompat : Java.Lang.Object
    {
        private readonly int _top;

        internal WindowInsetsCompat(int top)
        {
            _top = top;
        }

        public static WindowInsetsCompat Consumed { get; } = new(0);

        public Core.Graphics.Insets SystemWindowInsets => new(0, _top, 0, 0);

        /// <summary>
        /// Gives zero insets for every type mask in this stub, whereas the real call returns the
        /// insets of the requested types.
        /// </summary>
        public Core.Graphics.Insets GetInsets(int typeMask) => new(0, 0, 0, 0);

        public static class Type
        {
            public static int Ime() => 8;
        }
    }

    public static class WindowCompat
    {
        /// <summary>
        /// Does nothing in this stub; the real call with false lets the app draw behind the system
        /// bars.
        /// </summary>
        public static void SetDecorFitsSystemWindows(Android.Views.Window window, bool decorFitsSystemWindows)
        {
        }

        public static WindowInsetsControllerCompat GetInsetsController(Android.Views.Window window, AView view) => new();
    }

    public class WindowInsetsControllerCompat : Java.Lang.Object
    {
        public bool AppearanceLightStatusBars { get; set; }
    }
}

namespace AndroidX.Core.Graphics
{
    public class Insets : Java.Lang.Object
    {
        internal Insets(int left, int top, int right, int bottom)
        {
            (Left, Top, Right, Bottom) = (left, top, right, bottom);
        }

        public int Left { get; }
        public int Top { get; }
        public int Right { get; }
        public int Bottom { get; }
    }
}
