// Stand-in for the Android platform: Android.OS (loopers, handlers, bundles, power, build info).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Android.OS
{
    /// <summary>
    /// A queue of work run in order on one thread. The main looper's thread is also that thread's
    /// SynchronizationContext, so awaits in app code come back to it as they do on a phone.
    /// </summary>
    public sealed class Looper
    {
        /// <summary>
        /// Imitates Android's loopers with one background thread per looper, running posted work in
        /// order of due time. The main looper also serves as its thread's SynchronizationContext
        /// and calls Frame whenever it has nothing due. An exception that escapes work is logged
        /// and kept in Crashes while the loop goes on, where Android would crash the app. AllIdle
        /// reads every looper's queue state together with Busy, so a caller can wait for all work
        /// to settle.
        /// </summary>
        private static Looper? _main;
        private static readonly List<Looper> All = new();
        [ThreadStatic] private static Looper? _current;

        /// <summary>Work that runs outside any looper (a camera frame the app holds, HTTP) and still counts as busy.</summary>
        internal static int Busy;
        /// <summary>Runs on the main thread whenever its queue has nothing due: the frame's layout pass.</summary>
        internal static Action? Frame;
        /// <summary>Exceptions that escaped work on a looper: on a phone each one would crash the app.</summary>
        internal static readonly List<System.Exception> Crashes = new();

        private readonly SortedList<(long Due, long Seq), Action> _queue = new();
        private readonly Thread _thread;
        private long _seq;
        private bool _running;
        private bool _quit;
        private long _lastActive;

        private Looper(string name, bool main)
        {
            _thread = new Thread(() => Loop(main)) { Name = name, IsBackground = true };
            lock (All)
            {
                All.Add(this);
            }
            _thread.Start();
        }

        public static Looper MainLooper
        {
            get
            {
                lock (All)
                {
                    return _main ??= new Looper("main", true);
                }
            }
        }

        internal static Looper? MyLooper() => _current;

        internal static Looper Create(string name) => new(name, false);

        internal bool IsCurrentThread => Thread.CurrentThread == _thread;

        internal void Post(Action work, long delayMillis = 0)
        {
            lock (_queue)
            {
                // The key pairs due time with a counter, so work due at the same moment runs in
                // the order it was posted.
                _queue.Add((Environment.TickCount64 + delayMillis, _seq++), work);
                Monitor.Pulse(_queue);
            }
        }

        internal void Quit()
        {
            lock (_queue)
            {
                _quit = true;
                Monitor.Pulse(_queue);
            }
        }

        /// <summary>True when no looper runs or has work due within settleMillis, none ran for that long, and nothing is busy.</summary>
        internal static bool AllIdle(long settleMillis)
        {
            if (Volatile.Read(ref Busy) > 0)
            {
                return false;
            }
            var now = Environment.TickCount64;
            lock (All)
            {
                foreach (var looper in All)
                {
                    lock (looper._queue)
                    {
                        if (looper._quit)
                        {
                            continue;
                        }
                        if (looper._running || now - looper._lastActive < settleMillis
                            || (looper._queue.Count > 0 && looper._queue.Keys[0].Due <= now + settleMillis))
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        private void Loop(bool main)
        {
            _current = this;
            if (main)
            {
                SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(this));
            }
            while (true)
            {
                Action work;
                lock (_queue)
                {
                    while (true)
                    {
                        if (_quit)
                        {
                            return;
                        }
                        var now = Environment.TickCount64;
                        if (_queue.Count > 0 && _queue.Keys[0].Due <= now)
                        {
                            work = _queue.Values[0];
                            _queue.RemoveAt(0);
                            _running = true;
                            break;
                        }
                        Monitor.Wait(_queue, _queue.Count > 0 ? (int)Math.Min(_queue.Keys[0].Due - now, int.MaxValue) : Timeout.Infinite);
                    }
                }
                Run(work);
                if (main && !HasDueWork())
                {
                    Run(() => Frame?.Invoke());
                }
                lock (_queue)
                {
                    _running = false;
                    _lastActive = Environment.TickCount64;
                }
            }
        }

        private bool HasDueWork()
        {
            lock (_queue)
            {
                return _queue.Count > 0 && _queue.Keys[0].Due <= Environment.TickCount64;
            }
        }

        private static void Run(Action work)
        {
            try
            {
                work();
            }
            catch (System.Exception e)
            {
                Console.Error.WriteLine($"### Android stand-in: uncaught exception on {Thread.CurrentThread.Name}: {e}");
                lock (Crashes)
                {
                    Crashes.Add(e);
                }
            }
        }

        private sealed class LooperSynchronizationContext(Looper looper) : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object? state) => looper.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object? state)
            {
                if (looper.IsCurrentThread)
                {
                    d(state);
                    return;
                }
                using var done = new ManualResetEventSlim();
                looper.Post(() =>
                {
                    try
                    {
                        d(state);
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public class Handler : Java.Lang.Object
    {
        internal readonly Looper Looper;

        public Handler(Looper looper)
        {
            Looper = looper;
        }

        public bool Post(Action action)
        {
            Looper.Post(action);
            return true;
        }

        /// <summary>Where a callback goes when the caller gives no handler: the calling thread's looper, else the main one.</summary>
        internal static void PostOn(Handler? handler, Action action, long delayMillis = 0)
            => (handler?.Looper ?? Looper.MyLooper() ?? Looper.MainLooper).Post(action, delayMillis);
    }

    public class HandlerThread : Java.Lang.Object
    {
        private readonly string _name;

        public HandlerThread(string name)
        {
            _name = name;
        }

        public Looper? Looper { get; private set; }

        public void Start() => Looper = Looper.Create(_name);

        /// <summary>
        /// Pending work is dropped, even work already due, because Loop returns as soon as it sees
        /// the quit flag; Android's QuitSafely delivers messages already due before stopping.
        /// </summary>
        public bool QuitSafely()
        {
            Looper?.Quit();
            return Looper != null;
        }
    }

    /// <summary>The stand-in's screen never sleeps, so a wake lock has nothing to wake.</summary>
    public class PowerManager : Java.Lang.Object
    {
        internal static readonly PowerManager Instance = new();

        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string? tag) => new();

        public class WakeLock : Java.Lang.Object
        {
            public void Acquire(long timeout)
            {
            }
        }
    }

    [Flags]
    public enum WakeLockFlags
    {
        ScreenBright = 0xA,
        AcquireCausesWakeup = 0x10000000,
    }

    public class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, string?> _values = new();

        /// <summary>
        /// A null key is stored under the empty key, so the two share one entry, where Android's
        /// Bundle keeps them apart.
        /// </summary>
        public void PutString(string? key, string? value) => _values[key ?? ""] = value;

        public string? GetString(string? key) => _values.GetValueOrDefault(key ?? "");

        public override string ToString() => "Bundle[{" + string.Join(", ", _values.Select(it => $"{it.Key}={it.Value}")) + "}]";
    }

    public class Message : Java.Lang.Object
    {
        public Java.Lang.Object? Obj { get; set; }

        /// <summary>
        /// Nothing is delivered here; on Android this sends the message to its target Handler.
        /// </summary>
        public void SendToTarget()
        {
        }
    }

    public enum BuildVersionCodes
    {
        VanillaIceCream = 35,
    }

    public static class Build
    {
        public static string? Brand => "standin";
        public static string? Model => "Phone";
        public static string? Product => "standin_phone";
        public static string? Manufacturer => "Stand-in";
        public static string? Device => "phone";
        public static string? Display => "standin-35";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.VanillaIceCream;
            public static string? Release => "15";
        }
    }
}
