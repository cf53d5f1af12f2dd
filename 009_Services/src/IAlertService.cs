using System.Threading.Tasks;

namespace Services
{
    public interface IAlertService
    {
        /// <summary>
        /// Completes when the cancel button is tapped.
        /// </summary>
        Task DisplayAlert(string title, string message, string cancel);

        /// <summary>
        /// Completes with true when accept is tapped, false on cancel.
        /// </summary>
        Task<bool> DisplayAlert(string title, string message, string accept, string cancel);
    }
}
