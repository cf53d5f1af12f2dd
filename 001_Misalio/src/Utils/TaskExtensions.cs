/*
 * Adds task helpers. One awaits a task and logs its failure instead of rethrowing it, one discards
 * a task, and an awaiter lets code write await on a TaskScheduler to continue on that scheduler.
 * For example, awaiting MainThreadService.Scheduler resumes the rest of the method as a new task
 * on that scheduler.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Services;

namespace Utils
{
    public static class TaskExtensions
    {
        public static async Task DoNotThrow(this Task task)
        {
            try
            {
                await task;
            }
            catch (System.Exception e)
            {
                // Any exception, cancellation included, is logged to Shared and swallowed, so the
                // failure of the awaited task does not fault the returned task.
                MisalioCoreLoggerBuilder.Shared.Error(e);
            }
        }

        /// <summary>
        /// The empty body leaves the task running unawaited.
        /// </summary>
        public static void DoNotAwait(this Task task)
        {
        }

        public static TaskSchedulerAwaiter              GetAwaiter(this TaskScheduler self)
                                                        {
                                                            return new TaskSchedulerAwaiter(self);
                                                        }

        public class TaskSchedulerAwaiter : INotifyCompletion
        {
            private readonly TaskScheduler scheduler;

            public TaskSchedulerAwaiter(TaskScheduler scheduler)
            {
                this.scheduler = scheduler;
            }

            public bool IsCompleted
            {
                // This is always false, so await never continues inline and always goes through
                // OnCompleted.
                get { return false; }
            }

            public void OnCompleted(Action continuation)
            {
                // The rest of the awaiting method runs as a new task started on the chosen
                // scheduler.
                Task task = new Task(continuation);
                task.Start(scheduler);
            }

            public void GetResult()
            {
            }
        }
    }
}
