using System;
using System.Threading.Tasks;
using Services;
using Utils;

namespace Misalio.Misalio.Model.Requests
{
    /// <summary>
    /// Runs service calls so that a dropped connection is ridden out instead of shown at once.
    /// </summary>
    public static class InternetStatusMonitor
    {
        private static readonly Logger Log = MisalioCoreLoggerBuilder.Get();

        /// <summary>
        /// The pause before a retry; it doubles up to a minute while the calls keep failing.
        /// </summary>
        private static readonly TimeSpan FirstRetryDelay = TimeSpan.FromSeconds(1);
        private static readonly TimeSpan MaxRetryDelay = TimeSpan.FromMinutes(1);

        /// <summary>
        /// A call the user waits for: a connectivity failure is retried, as in Run2, until the
        /// service answers; any other error is thrown at once.
        /// </summary>
        public static async Task<T> Run<T>(Func<Task<T>> action)
        {
            var delay = FirstRetryDelay;
            while (true)
            {
                try
                {
                    return await action();
                }
                catch (Exception e) when (e.IsNoInternetConnection())
                {
                }
                await Task.Delay(delay);
                delay = delay * 2 < MaxRetryDelay ? delay * 2 : MaxRetryDelay;
            }
        }

        /// <summary>
        /// A background load that nobody awaits for an answer (its callers are async void): it is
        /// retried until it succeeds and never throws.
        /// </summary>
        public static async Task<T> Run2<T>(Func<Task<T>> action)
        {
            var delay = FirstRetryDelay;
            while (true)
            {
                try
                {
                    return await action();
                }
                catch (Exception e)
                {
                    if (!e.IsNoInternetConnection())
                        Log.Error(e);
                }
                await Task.Delay(delay);
                delay = delay * 2 < MaxRetryDelay ? delay * 2 : MaxRetryDelay;
            }
        }
    }
}
