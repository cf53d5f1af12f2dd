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
        /// A call the user waits for: a connectivity failure is retried until the service answers;
        /// any other error is thrown at once.
        /// </summary>
        public static Task<T> Run<T>(Func<Task<T>> action) => Retry(action, e => e.IsNoInternetConnection());

        /// <summary>
        /// A background load that nobody awaits for an answer (its callers are async void): it is
        /// retried until it succeeds and never throws; errors other than connectivity are logged.
        /// </summary>
        public static Task<T> Run2<T>(Func<Task<T>> action) => Retry(action, e =>
        {
            if (!e.IsNoInternetConnection())
                Log.Error(e);
            return true;
        });

        /// <summary>
        /// Runs the action until it answers, pausing before each retry; an error that retries
        /// refuses is thrown.
        /// </summary>
        private static async Task<T> Retry<T>(Func<Task<T>> action, Func<Exception, bool> retries)
        {
            var delay = FirstRetryDelay;
            while (true)
            {
                try
                {
                    return await action();
                }
                catch (Exception e) when (retries(e))
                {
                }
                await Task.Delay(delay);
                delay = delay * 2 < MaxRetryDelay ? delay * 2 : MaxRetryDelay;
            }
        }
    }
}
