// Stand-in for the Google Sign-In wrapper: sign-in services are not rebuilt here, so every sign-in answers "cancelled".
using System.Threading.Tasks;

namespace Services
{
    /// <summary>
    /// Google sign-in. The phone here has no Google account, so the user always backs out.
    /// </summary>
    public class GoogleHelperService
    {
        public GoogleHelperService(AndroidAppLifecycleService lifecycleService)
        {
        }

        /// <summary>
        /// The signed-in user's profile, or null when the user cancels.
        /// </summary>
        public Task<GoogleUserProfile> SignInAsync()
        {
            System.Console.WriteLine("I/GoogleSignIn: no Google account on this phone: cancelled");
            return Task.FromResult<GoogleUserProfile>(null);
        }
    }
}
