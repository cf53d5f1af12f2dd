// Stand-in for the Android platform: a driver that plays the phone around the app, in the manner of Android's Instrumentation.
using System;
using System.Collections.Generic;
using DiagnosticListener = System.Diagnostics.DiagnosticListener;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Hardware.Camera2;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Firebase.Messaging;
using StbImageSharp;

namespace Android.Test
{
    /// <summary>
    /// Plays the phone: starts an activity, taps, types, presses keys, films a picture with the camera,
    /// delivers links and push messages, and reads the screen back. Each action runs on the main thread
    /// and returns once the app is idle again; an exception that escaped the app's own work on a looper
    /// (a crash on a phone) is thrown from there. Coordinates are screen pixels (360 x 640 dp at density 2).
    /// </summary>
    public sealed class PhoneDriver
    {
        private int _crashesSeen;
        private int _pushes;

        static PhoneDriver()
        {
            // HTTP requests in flight keep the app busy, so waiting for idle waits for their answers.
            DiagnosticListener.AllListeners.Subscribe(new Observer<DiagnosticListener>(listener =>
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                {
                    listener.Subscribe(new Observer<KeyValuePair<string, object?>>(e =>
                    {
                        if (e.Key.EndsWith(".Start"))
                        {
                            Interlocked.Increment(ref Looper.Busy);
                        }
                        else if (e.Key.EndsWith(".Stop"))
                        {
                            Interlocked.Decrement(ref Looper.Busy);
                        }
                    }), name => name.StartsWith("System.Net.Http.HttpRequestOut"));
                }
            }));
        }

        /// <param name="dataDirectory">Folder for the app's cache and preferences; null keeps
        /// the ANDROID_STANDIN_DATA folder (or a folder in the temp directory). Set it before the app starts.</param>
        public PhoneDriver(string? dataDirectory = null)
        {
            if (dataDirectory != null)
            {
                Context.DataDir = dataDirectory;
            }
        }

        /// <summary>The activity started last.</summary>
        public Activity? Activity { get; private set; }

        /// <summary>True once the activity has finished (Back left the app).</summary>
        public bool Finished => Activity?.IsFinishing ?? false;

        /// <summary>Intents the app started, in order (a browser link shows up here as a VIEW intent).</summary>
        public IReadOnlyList<Intent> StartedIntents
        {
            get
            {
                lock (Context.StartedIntents)
                {
                    return Context.StartedIntents.ToArray();
                }
            }
        }

        /// <summary>True while a running camera keeps its flash on as a torch.</summary>
        public bool TorchOn => CameraManager.TorchOn;

        private static int ScreenWidth => Context.SystemResources.DisplayMetrics!.WidthPixels;

        private static int ScreenHeight => Context.SystemResources.DisplayMetrics!.HeightPixels;

        private Activity Running => Activity is { IsFinishing: false } activity ? activity : throw new InvalidOperationException("No activity is running.");

        /// <summary>Launches the activity (AttachBaseContext, OnCreate, OnResume), from the launcher or, with a link, from a deep link.</summary>
        public TActivity Start<TActivity>(string? link = null) where TActivity : Activity, new()
        {
            var activity = OnMain(() =>
            {
                var a = new TActivity { Intent = new Intent(link == null ? Intent.ActionMain : Intent.ActionView, Net.Uri.Parse(link)) };
                a.AttachBaseContext(Application.Context);
                a.OnCreate(null);
                a.PerformResume();
                return a;
            });
            Activity = activity;
            WaitIdle();
            return activity;
        }

        /// <summary>A finger down and up at the point: on the shown dialog if there is one, else on the deepest view that takes it.</summary>
        public void Tap(float x, float y)
        {
            var onDialog = OnMain(() =>
            {
                var dialog = Running.Dialogs.LastOrDefault();
                if (dialog == null)
                {
                    Touch(MotionEventActions.Down, x, y);
                }
                dialog?.Tap(x, y, ScreenWidth, ScreenHeight);
                return dialog != null;
            });
            if (!onDialog)
            {
                OnMain(() => Touch(MotionEventActions.Up, x, y));
            }
            WaitIdle();
        }

        /// <summary>Taps the centre of the text on the screen equal to, or else containing, the given text (the topmost one).</summary>
        public void TapText(string text)
        {
            var texts = Screen().Where(d => d.Kind == "text").ToList();
            var target = texts.LastOrDefault(d => d.Text == text) ?? texts.LastOrDefault(d => d.Text!.Contains(text))
                ?? throw new InvalidOperationException($"No text \"{text}\" on the screen:\n{string.Join("\n", ScreenText())}");
            Tap(target.CenterX, target.CenterY);
        }

        /// <summary>Drags a finger from one point to the other in ten moves, as to scroll.</summary>
        public void Swipe(float x1, float y1, float x2, float y2)
        {
            OnMain(() => Touch(MotionEventActions.Down, x1, y1));
            for (var i = 1; i <= 10; i++)
            {
                var (x, y) = (x1 + (x2 - x1) * i / 10, y1 + (y2 - y1) * i / 10);
                OnMain(() => Touch(MotionEventActions.Move, x, y));
            }
            OnMain(() => Touch(MotionEventActions.Up, x2, y2));
            WaitIdle();
        }

        /// <summary>Presses a key: Back cancels a shown dialog, else goes to the activity's OnKeyDown (which finishes it if nothing takes it).</summary>
        public void SendKey(Keycode keyCode = Keycode.Back)
        {
            OnMain(() =>
            {
                var activity = Running;
                if (activity.Dialogs.LastOrDefault() is { } dialog)
                {
                    dialog.CancelIfCancelable();
                }
                else
                {
                    activity.OnKeyDown(keyCode, new KeyEvent(KeyEventActions.Down, keyCode));
                }
            });
            WaitIdle();
        }

        /// <summary>Types into the text field that has the focus, replacing its text.</summary>
        public void EnterText(string text)
        {
            OnMain(() =>
            {
                var field = View.Focused as TextView ?? throw new InvalidOperationException("No text field has the focus.");
                field.Text = text;
            });
            WaitIdle();
        }

        /// <summary>
        /// Holds the phone's camera briefly over a picture file (PNG, JPEG, BMP...), or over nothing
        /// with null: each running camera films three frames of it, 100 ms apart.
        /// </summary>
        public void PointCamera(string? imagePath)
        {
            (byte[], int, int)? scene = null;
            if (imagePath != null)
            {
                using var stream = File.OpenRead(imagePath);
                var image = ImageResult.FromStream(stream, ColorComponents.Grey);
                scene = (image.Data, image.Width, image.Height);
            }
            CameraManager.PointAt(scene, 3);
            WaitIdle();
        }

        /// <summary>Opens a deep link while the activity runs: OnPause, OnNewIntent with a VIEW intent, OnResume.</summary>
        public void OpenLink(string url) => Deliver(new Intent(Intent.ActionView, Net.Uri.Parse(url)));

        /// <summary>Taps the latest posted notification with the title: its content intent reaches the running (single-top) activity as a new intent.</summary>
        public void TapNotification(string title) =>
            Deliver(AndroidX.Core.App.NotificationManagerCompat.Posted.LastOrDefault(it => it.Title == title)?.ContentIntent?.Intent
                ?? throw new InvalidOperationException("No notification titled " + title + "."));

        private void Deliver(Intent intent)
        {
            OnMain(() =>
            {
                var activity = Running;
                activity.PerformPause();
                activity.OnNewIntent(intent);
                activity.PerformResume();
            });
            WaitIdle();
        }

        /// <summary>Delivers a push message to the app's FirebaseMessagingService, on a worker thread as Firebase does.</summary>
        public void Push(IDictionary<string, string> data, string? title = null, string? body = null)
        {
            var type = Running.GetType().Assembly.GetTypes().First(t => t.IsSubclassOf(typeof(FirebaseMessagingService)) && !t.IsAbstract);
            var service = (FirebaseMessagingService)Activator.CreateInstance(type)!;
            var message = new RemoteMessage($"message-{++_pushes}", new Dictionary<string, string>(data), title, body);
            System.Threading.Tasks.Task.Run(() => service.OnMessageReceived(message)).GetAwaiter().GetResult();
            WaitIdle();
        }

        /// <summary>Taps a link to the address in the web page on show; its client may take the navigation over.</summary>
        public void TapLink(string url)
        {
            OnMain(() =>
            {
                var page = Tree(Running.Window!.DecorView).OfType<WebView>().LastOrDefault(w => w.IsAttached && w.Visibility == ViewStates.Visible)
                    ?? throw new InvalidOperationException("No web page on the screen.");
                page.TapLink(url);
            });
            WaitIdle();
        }

        /// <summary>
        /// Waits until no looper has run or has work due for settleMillis and no HTTP request or
        /// camera frame is held by the app. False if that did not happen within timeoutMillis.
        /// </summary>
        public bool WaitIdle(int settleMillis = 200, int timeoutMillis = 20000)
        {
            var deadline = Environment.TickCount64 + timeoutMillis;
            bool idle;
            while (!(idle = Looper.AllIdle(settleMillis)) && Environment.TickCount64 < deadline)
            {
                Thread.Sleep(10);
            }
            lock (Looper.Crashes)
            {
                if (Looper.Crashes.Count > _crashesSeen)
                {
                    var crash = Looper.Crashes[_crashesSeen];
                    _crashesSeen = Looper.Crashes.Count;
                    throw new InvalidOperationException("The app crashed: " + crash.Message, crash);
                }
            }
            return idle;
        }

        /// <summary>Draws the screen: the activity's content, then any shown dialog on top, as recorded drawings.</summary>
        public IReadOnlyList<Canvas.Drawing> Screen() => OnMain(() =>
        {
            var canvas = new Canvas(ScreenWidth, ScreenHeight);
            if (Activity is { IsFinishing: false } activity)
            {
                activity.Window!.LayoutDecor();
                activity.Window.DecorView.Draw(canvas);
                foreach (var dialog in activity.Dialogs.ToArray())
                {
                    dialog.Draw(canvas, ScreenWidth, ScreenHeight);
                }
            }
            return (IReadOnlyList<Canvas.Drawing>)canvas.Drawings;
        });

        /// <summary>The screen's texts and pictures in drawing order, blank texts left out, one per line as "x,y text" with x,y its centre.</summary>
        public IReadOnlyList<string> ScreenText()
            => Screen().Where(d => d.Kind is "text" or "bitmap" && !string.IsNullOrWhiteSpace(d.Text)).Select(d => $"{(int)d.CenterX},{(int)d.CenterY} {d.Text}").ToList();

        private void Touch(MotionEventActions action, float x, float y)
        {
            var activity = Running;
            if (activity.Dialogs.Count == 0)
            {
                activity.Window!.DecorView.DispatchTouchEvent(new MotionEvent(action, x, y));
            }
        }

        private static IEnumerable<View> Tree(View view)
            => view is ViewGroup group ? group.Children.SelectMany(Tree).Prepend(view) : [view];

        private static T OnMain<T>(Func<T> work)
        {
            var done = new System.Threading.Tasks.TaskCompletionSource<T>(System.Threading.Tasks.TaskCreationOptions.RunContinuationsAsynchronously);
            Looper.MainLooper.Post(() =>
            {
                try
                {
                    done.SetResult(work());
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task.GetAwaiter().GetResult();
        }

        private static void OnMain(Action work) => OnMain(() =>
        {
            work();
            return true;
        });

        private sealed class Observer<T>(Action<T> onNext) : IObserver<T>
        {
            public void OnNext(T value) => onNext(value);

            public void OnError(Exception error)
            {
            }

            public void OnCompleted()
            {
            }
        }
    }
}
