/*
 * Writes unobserved task exceptions and unhandled domain exceptions to the console through one
 * process-wide pair of handlers. The static Install swaps the current instance: it unsubscribes
 * the previous instance and subscribes the new one, and passing null only removes the handlers.
 */
using System;
using System.Threading.Tasks;

namespace Services
{
    public class UnhandledService
    {
        private static UnhandledService _service;

        public static void Install(UnhandledService serviceOrNull)
        {
            // Installing the same instance again unsubscribes it and then resubscribes it, so its
            // handlers are never attached twice.
            var prevService = _service;
            _service = serviceOrNull;
            prevService?.Uninstall();
            _service?.Install();
        }

        protected virtual void Install()
        {
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
        }
        protected virtual void Uninstall()
        {
            TaskScheduler.UnobservedTaskException -= TaskScheduler_UnobservedTaskException;
            AppDomain.CurrentDomain.UnhandledException -= CurrentDomainOnUnhandledException;
        }

        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            // Marking the exception observed keeps the runtime from escalating it when the faulted
            // task is finalized.
            e.SetObserved();
            Console.WriteLine($"### UNOBSERVED:{e.Exception}");
        }

        private void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Console.WriteLine($"### UNHANDLED:{e.ExceptionObject}");
        }
    }
}
