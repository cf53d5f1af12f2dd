using System;
using System.Reactive.Disposables;

namespace Utils
{
    public static class Actions
    {
        /// <summary>
        /// Returns a handle that runs onDispose on its first Dispose; later calls do nothing
        /// (System.Reactive's Disposable.Create).
        /// </summary>
        public static IDisposable Using(Action onDispose)
        {
            return Disposable.Create(onDispose);
        }
    }
}
