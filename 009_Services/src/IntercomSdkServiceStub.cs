/*
 * Stands in for the Intercom SDK: presenting is never possible, every login reports false, and
 * logout and Present do nothing.
 */
using System.Threading.Tasks;

namespace Services
{
    public class IntercomSdkServiceStub : IIntercomSdkService
    {
        public bool CanPresent() => false;

        public Task<bool> LoginUnidentifiedUserAsync() => Task.FromResult(false);

        public Task<bool> LoginUserAsync(string userId, string email, string name) => Task.FromResult(false);

        public Task LogoutAsync() => Task.CompletedTask;

        public void Present()
        {
        }
    }
}
