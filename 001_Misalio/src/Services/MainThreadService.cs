/*
 * Captures, when constructed, a task scheduler that runs work on the constructing thread's
 * synchronization context.
 */
using System.Threading.Tasks;

namespace Services
{
    public class MainThreadService
    {
        public TaskScheduler Scheduler { get; }

        public MainThreadService()
        {
            // This throws InvalidOperationException if the constructing thread has no current
            // synchronization context, so construct it on the thread that later work must use.
            Scheduler = TaskScheduler.FromCurrentSynchronizationContext();
        }
    }
}
