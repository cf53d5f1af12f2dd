using Android.Content;

namespace Services
{
    /// <summary>
    /// Hands links to the apps that open them outside this app.
    /// </summary>
    public class ExternalAppService
    {
        private readonly AndroidAppLifecycleService _lifecycleService;

        public ExternalAppService(AndroidAppLifecycleService lifecycleService)
        {
            _lifecycleService = lifecycleService;
        }

        /// <summary>
        /// Opens the page in the phone's browser, started from the current activity.
        /// </summary>
        public async void OpenBrowser(string url)
        {
            var activity = await _lifecycleService.GetActivityAsync();
            activity.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(url)));
        }
    }
}
