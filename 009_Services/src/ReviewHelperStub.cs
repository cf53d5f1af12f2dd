/*
 * Review request that does nothing and completes at once.
 */
using System.Threading.Tasks;

namespace Services
{
    public class ReviewHelperStub : IReviewHelper
    {
        public Task LaunchReviewAsync() => Task.CompletedTask;
    }
}
