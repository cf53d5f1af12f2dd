/*
 * Declares signing in to the support chat, anonymously or as a named user, signing out, and
 * showing it.
 */
using System.Threading.Tasks;

namespace Services
{
    /// <summary>
    /// The in-app support chat.
    /// </summary>
    public interface IIntercomSdkService
    {
        bool CanPresent();
        Task<bool> LoginUnidentifiedUserAsync();
        Task<bool> LoginUserAsync(string userId, string email, string name);
        Task LogoutAsync();
        void Present();
    }
}
