/*
 * Merges concurrent calls to an async function: while a run is in flight, every RunAsync caller
 * gets that same task. When it ends, whether it succeeded or failed, the field is cleared so the
 * next call starts a fresh run. The non-generic subclass adapts a Task-returning function by
 * giving it an int result of zero.
 */
using Misalio;
using System;
using System.Threading.Tasks;

namespace Misalio.Model
{
    internal class SingleRunner<T>
    {
        private readonly Func<Task<T>> _func;
        private Task<T> _currentTask;
        private readonly object _lock = new object();

        public SingleRunner(Func<Task<T>> func)
        {
            _func = func;
        }

        public Task<T> RunAsync()
        {
            lock (_lock)
            {
                if (_currentTask != null)
                    return _currentTask;
                // A run that finished at once has already cleared the field, so it is not kept.
                var task = CreateTaskAsync();
                if (!task.IsCompleted)
                    _currentTask = task;
                return task;
            }
        }

        private async Task<T> CreateTaskAsync()
        {
            try
            {
                return await _func();
            }
            finally
            {
                // This runs when the function completes or throws, so a failed run is never handed
                // to later callers.
                lock (_lock)
                {
                    _currentTask = null;
                }
            }
        }
    }

    internal class SingleRunner : SingleRunner<int>
    {
        public SingleRunner(Func<Task> func)
            : base(func: async () =>
            {
                await func();
                return 0;
            })
        {
        }
    }
}
