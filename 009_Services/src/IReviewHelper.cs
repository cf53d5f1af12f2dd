using System.Threading.Tasks;

namespace Services
{
    public interface IReviewHelper
    {
        /// <summary>
        /// Shows the store's rating prompt; failures are logged, never thrown.
        /// </summary>
        Task LaunchReviewAsync();
    }
}
