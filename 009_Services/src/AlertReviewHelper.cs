/*
 * Implements the review prompt by showing a plain alert through the injected IAlertService,
 * finishing when that alert's task completes.
 */
using System.Threading.Tasks;

namespace Services
{
    public class AlertReviewHelper : IReviewHelper
    {
        private readonly IAlertService _alertService;

        public AlertReviewHelper(IAlertService alertService)
        {
            _alertService = alertService;
        }

        public async Task LaunchReviewAsync()
        {
            await _alertService.DisplayAlert("Alert Review Helper", "LaunchReviewAsync()", "OK");
        }
    }
}
