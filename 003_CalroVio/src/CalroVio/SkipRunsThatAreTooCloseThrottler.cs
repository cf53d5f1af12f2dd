using System;
using System.Threading;
using System.Threading.Tasks;
using Utils;
#pragma warning disable CA1848
#pragma warning disable CA2016
#pragma warning disable VSTHRD103

namespace CalroVio;

/// <summary>
/// Starts a run only after the previous run plus dueTime have finished; calls made while waiting
/// replace each other, so the latest one wins.
/// </summary>
internal class SkipRunsThatAreTooCloseThrottler<T>
{
    private readonly TimeSpan _dueTime;
    private readonly Func<T, Task> _action;
    private CancellationTokenSource _cts;
    private Task _activeTask;

    public SkipRunsThatAreTooCloseThrottler(TimeSpan dueTime, Func<T, Task> action)
    {
        _dueTime = dueTime;
        _action = action;
        _activeTask = Task.CompletedTask;
    }

    public async void Next(T data)
    {
        var token = Tasks.NewCts(ref _cts).Token;
        await _activeTask;
        if (token.IsCancellationRequested)
        {
            return;
        }

        _activeTask = Execute(data).DoNotThrow();
    }

    /// <summary>
    /// The delay after the action keeps the next run at least dueTime after this one ends. A
    /// failed run is logged, so it does not stop the runs after it.
    /// </summary>
    private async Task Execute(T data)
    {
        await _action(data);
        await Task.Delay(_dueTime);
    }

    public void Stop()
    {
        Tasks.DeleteCts(ref _cts);
    }
}
