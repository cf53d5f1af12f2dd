/*
 * Declares the Facebook login contract: an asynchronous login that yields a profile, a logout, and
 * an app-installed check.
 */
using System.Threading.Tasks;
using Utils;

namespace Services
{
    public enum PermissionState
    {
        Unknown,
        NeedRequest,
        Authorized,
        Denied,
    }

    public interface IFacebookSdkService
    {
        Task<FacebookUserProfile> Login();

        Task Logout();

        bool IsAppInstalled();
    }
}
