using System;
using System.Threading;

namespace Utils
{
    public static class Actions
    {
        /// <summary>
        /// Returns a handle that runs onDispose on its first Dispose; later calls do nothing.
        /// </summary>
        public static IDisposable Using(Action onDispose)
        {
            return new ActionDisposable(onDispose);
        }

        private sealed class ActionDisposable : IDisposable
        {
            private Action _onDispose;

            public ActionDisposable(Action onDispose)
            {
                _onDispose = onDispose;
            }

            public void Dispose()
            {
                Interlocked.Exchange(ref _onDispose, null)?.Invoke();
            }
        }
    }
}
