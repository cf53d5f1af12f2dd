using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Widgets.Ext
{
    /// <summary>
    /// Runs a callback with an eased value going from one bound to the other over a duration,
    /// about 60 times a second, on the thread that called Play (its synchronization context, such
    /// as the UI looper).
    /// </summary>
    public class Animation
    {
        private int _durationMs = 300;
        private CancellationToken _token;
        private double _from;
        private double _to = 1;
        private Func<double, double> _easing = t => t;
        private Action<double> _callback = _ => { };

        public static double EaseOutCubic(double t) => 1 - Math.Pow(1 - t, 3);

        /// <summary>
        /// Overshoots a little before settling on the end value.
        /// </summary>
        public static double EaseOutBack(double t) => 1 + 2.70158 * Math.Pow(t - 1, 3) + 1.70158 * Math.Pow(t - 1, 2);

        public Animation WithDuration(int milliseconds)
        {
            _durationMs = milliseconds;
            return this;
        }

        /// <summary>
        /// Cancels whatever animation holds cts and hands it a new source, so this one replaces it.
        /// </summary>
        public Animation WithToken(ref CancellationTokenSource? cts)
        {
            cts?.Cancel();
            cts = new CancellationTokenSource();
            _token = cts.Token;
            return this;
        }

        public Animation WithBounds(double from, double to)
        {
            _from = from;
            _to = to;
            return this;
        }

        public Animation WithEasing(Func<double, double> easing)
        {
            _easing = easing;
            return this;
        }

        public Animation WithCallback(Action<double> callback)
        {
            _callback = callback;
            return this;
        }

        public async void Play()
        {
            var clock = Stopwatch.StartNew();
            while (!_token.IsCancellationRequested)
            {
                double t = _durationMs <= 0 ? 1 : Math.Min(1, clock.ElapsedMilliseconds / (double)_durationMs);
                _callback(_from + (_to - _from) * _easing(t));
                if (t >= 1)
                {
                    return;
                }
                await Task.Delay(16);
            }
        }
    }
}
