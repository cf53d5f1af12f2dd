/*
 * Delays an action. Each Next stores a new cancellation source through Tasks.NewCts, waits
 * dueTime, and runs the action with its data only if its token has not been cancelled by then.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Utils;
#pragma warning disable CA1848
#pragma warning disable CA2016
#pragma warning disable VSTHRD103

namespace CalroVio;

internal class RunAfterDelayThrottler<T>
{
    private readonly TimeSpan _dueTime;
    private readonly Func<T, Task> _action;
    private CancellationTokenSource _cts;

    public RunAfterDelayThrottler(TimeSpan dueTime, Func<T, Task> action)
    {
        _dueTime = dueTime;
        _action = action;
    }

    public async void Next(T data)
    {
        var token = Tasks.NewCts(ref _cts).Token;
        // The wait itself cannot be cancelled; cancellation is checked only after it ends.
        await Task.Delay(_dueTime);
        if (token.IsCancellationRequested)
        {
            return;
        }

        await _action(data);
    }

    public void Stop()
    {
        Tasks.DeleteCts(ref _cts);
    }
}
