/*
 * Both DisplayAlert overloads funnel into Show, which waits for an activity from the lifecycle
 * service, builds the dialog on that activity's UI thread and turns the user's choice into a task
 * result; the one-button overload discards that result.
 */
using System.Threading.Tasks;
using AndroidX.AppCompat.App;

namespace Services
{
    /// <summary>
    /// Shows alerts as dialogs over the current activity.
    /// </summary>
    public class AlertService : IAlertService
    {
        private readonly AndroidAppLifecycleService _lifecycleService;

        public AlertService(AndroidAppLifecycleService lifecycleService)
        {
            _lifecycleService = lifecycleService;
        }

        public Task DisplayAlert(string title, string message, string cancel)
        {
            return Show(title, message, null, cancel);
        }

        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            return Show(title, message, accept, cancel);
        }

        /// <summary>
        /// Completes with true for accept; the cancel button, Back or a tap outside give false.
        /// </summary>
        private async Task<bool> Show(string title, string message, string accept, string cancel)
        {
            // Before the first activity is created this waits until one is.
            var activity = await _lifecycleService.GetActivityAsync();
            var result = new TaskCompletionSource<bool>();
            activity.RunOnUiThread(() =>
            {
                var builder = new AlertDialog.Builder(activity)
                    .SetTitle(title)
                    .SetMessage(message)
                    .SetNegativeButton(cancel, (_, _) => result.TrySetResult(false));
                // With no accept text only the cancel button appears.
                if (accept != null)
                {
                    builder.SetPositiveButton(accept, (_, _) => result.TrySetResult(true));
                }
                var dialog = builder.Create();
                // TrySetResult lets only the first outcome count if cancel and a button both fire.
                dialog.CancelEvent += (_, _) => result.TrySetResult(false);
                dialog.Show();
            });
            // The task stays pending until the user dismisses the dialog.
            return await result.Task;
        }
    }
}
