// Stand-in for the Facebook Login SDK wrapper: sign-in services are not rebuilt here, so every login answers "cancelled".
using System.Threading.Tasks;

namespace Services
{
    /// <summary>
    /// Facebook login. The phone here has no Facebook app or account, so the user always backs out.
    /// </summary>
    public class FacebookSdkService : IFacebookSdkService
    {
        public FacebookSdkService(AndroidAppLifecycleService lifecycleService, bool isDebug)
        {
        }

        /// <summary>
        /// Null when the user cancels, as Apple sign-in answers.
        /// </summary>
        public Task<FacebookUserProfile> Login()
        {
            System.Console.WriteLine("I/Facebook: no Facebook app or account on this phone: cancelled");
            return Task.FromResult<FacebookUserProfile>(null);
        }

        public Task Logout() => Task.CompletedTask;

        public bool IsAppInstalled() => false;
    }
}
