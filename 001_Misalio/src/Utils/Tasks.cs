/*
 * Gathers task and cancellation helpers: a semaphore lock that is released on disposal, wrappers
 * that turn delegate calls into tasks or fire-and-forget calls, a short delay, and routines that
 * replace or clear a CancellationTokenSource held in a ref variable. Replacing or clearing a
 * source cancels and disposes the old one.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Utils
{
    public static class Tasks
    {
        public static async Task<IDisposable> ScopeGuardAsync(this SemaphoreSlim semaphore)
        {
            await semaphore.WaitAsync();
            // Hold the result in a using block, because disposing it runs the lambda that releases
            // the semaphore acquired above.
            return Actions.Using(() => semaphore.Release());
        }

        public static async Task Async(Func<Task> func)
        {
            await func();
        }
        public static async Task<T> Async<T>(Func<Task<T>> func)
        {
            return await func();
        }

        public static void AsyncVoid(Func<Task> func)
        {
            // Async wraps func, so even a synchronous throw becomes a faulted task, and DoNotThrow
            // then logs that task's exception instead of letting it escape.
            Async(func).DoNotThrow().DoNotAwait();
        }

        public static async Task NextFrame()
        {
            // This waits through three consecutive 1 ms delays, so the pause is at least 3 ms plus
            // timer resolution.
            for (int i = 0; i < 3; ++i)
            {
                await Task.Delay(1);
            }
        }

        public static CancellationTokenSource NewCts(ref CancellationTokenSource cts,
                                                     CancellationTokenSource parent)
        {
            // A null parent links the new source to an already-cancelled token, so NewCts(ref cts,
            // null) cancels the old source and returns one that is cancelled from the start.
            var dependency = parent != null ? parent.Token : new CancellationToken(true);
            return NewCts(ref cts, dependency);
        }
        public static CancellationTokenSource NewCts(ref CancellationTokenSource cts,
                                                     params CancellationToken[] tokens)
        {
            // With no tokens the new source stands alone; otherwise it is cancelled as soon as any
            // of the given tokens is.
            var newSource = tokens.Length == 0
                                ? new CancellationTokenSource()
                                : CancellationTokenSource.CreateLinkedTokenSource(tokens);
            // The exchange is atomic, so only the one caller that receives the old source cancels
            // and disposes it.
            var prevSource = Interlocked.Exchange(ref cts, newSource);
            if (prevSource != null)
            {
                prevSource.Cancel();
                prevSource.Dispose();
            }
            return newSource;
        }

        public static void DeleteCts(ref CancellationTokenSource cts)
        {
            var prevSource = Interlocked.Exchange(ref cts, null); // apply NULL with cancel
            if (prevSource != null)
            {
                prevSource.Cancel();
                prevSource.Dispose();
            }
        }

        public static IDisposable UsingToken(out CancellationToken token)
        {
            CancellationTokenSource cts = null;
            // Dispose the returned object to cancel and dispose the source behind token. The
            // lambda captures cts, so DeleteCts clears that captured variable.
            token = NewCts(ref cts).Token;
            return Actions.Using(() => DeleteCts(ref cts));
        }
    }
}
