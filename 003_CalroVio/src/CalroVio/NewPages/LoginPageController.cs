/*
 * Drives the sign-in page. RunAsync stores the storyboard's login state, prepares the
 * LoginPageWidget built in the constructor, and then awaits that state's result. The widget
 * forwards taps to the internal handlers here. Those handlers end the page by calling one of the
 * state's Complete methods: close, open registration, login success, or one of three external
 * sign-ins. Email sign-in validates the fields, calls MisalioApi.Login, stores the returned user
 * id and token through SessionManager and tracks the outcome. On failure it shows an alert or the
 * no-internet view.
 */
using Misalio;
using Misalio.Storyboards;
using System;
using System.Threading.Tasks;
using Utils;
using Log = Services.Logger;

namespace CalroVio.NewPages
{
    internal class LoginPageController : DefaultPageControllerBase
    {
        private readonly static Log Log = CalroVioLoggerBuilder.Get();

        private readonly MisalioServicesContainer _servicesContainer;
        private readonly SessionManager _sessionManager;
        private readonly TrackerComponent _eventTracker;
        private readonly LoginPageWidget _page;

        private MainStoryboardTemplate2.LoginState _state;

        public override DefaultPageWidgetBase Page => _page;

        public LoginPageController(MisalioServicesContainer servicesContainer, SessionManager sessionManager, TrackerComponent eventTracker)
        {
            _servicesContainer = servicesContainer;
            _sessionManager = sessionManager;
            _eventTracker = eventTracker;
            // Listener is assigned in the initializer, after the widget's constructor has run,
            // which is why the widget's callbacks read Listener lazily and null-check it.
            _page = new LoginPageWidget(servicesContainer.ImageRepository, servicesContainer.PlatformInfo)
            {
                Listener = this
            };
        }

        internal async Task RunAsync(MainStoryboardTemplate2.LoginState state, bool showLastStepEarn)
        {
            _state = state;
            // The price banner is reset on every run, so a value from an earlier run is not shown
            // when showLastStepEarn is false.
            _page.LastStepEarn = (false, Utils.DollarPrice.Zero);
            _page.Email = _sessionManager.GetEmail();

            // Google is hidden on Amazon devices, while Facebook is hidden there only when its app
            // is not installed. Example: on Amazon without the Facebook app, google and facebook
            // are both false, so only the Apple button can remain.
            _page.UpdateSocial(
                apple: _servicesContainer.AppleSignIn.IsAvailable,
                google: MisalioDevice.RuntimePlatform != MisalioDevice.PlatformId.Amazon,
                facebook: MisalioDevice.RuntimePlatform != MisalioDevice.PlatformId.Amazon || _servicesContainer.FacebookSdk.IsAppInstalled()
            );

            if (showLastStepEarn)
            {
                // The cart total is read inside a loading scope, and the banner is shown only when
                // the caller asks for it.
                using (LoadingUsing())
                {
                    var earn = _servicesContainer.CartWithPrices.GetTotalOffer();
                    _page.LastStepEarn = (true, earn);
                }
            }
            // The Complete methods on the state end the page, and this await lasts until one of
            // them runs.
            await state.GetResult();
        }

        /// <summary>
        /// HardwareClose, Back and Register use _state without a null check, so they rely on
        /// RunAsync having been called first.
        /// </summary>
        public override bool HardwareClose()
        {
            _state.CompleteWithClose();
            return true;
        }

        internal void Back()
        {
            _state.CompleteWithClose();
        }

        internal void Register()
        {
            _eventTracker.TrackEvent("RegisterFromSignInPressed");
            _state.CompleteWithOpenRegistration();
        }

        internal void ForgotPassword()
        {
            var url = "https://" + MisalioApi.Host + "/password/recovery";
            _servicesContainer.ExternalApp.OpenBrowser(url);
        }

        /// <summary>
        /// This method is async void, so its caller does not await it, and the try block catches
        /// failures from the network call and the session update. The Loading check makes a
        /// repeated tap return at once while the loading scope from an earlier call is still open.
        /// </summary>
        internal async void SignIn()
        {
            if (_page.Loading) return;
            using var loading = LoadingUsing();
            try
            {
                var email = _page.Email;
                var password = _page.Password;

                // The email is checked before the password. These early returns show an alert but
                // track no event, unlike failures in the catch block.
                if (!email.IsEmail())
                {
                    await _servicesContainer.Alert.DisplayAlert("Sign in", "Email is incorrect", "OK");
                    return;
                }
                if (password.IsEmpty())
                {
                    await _servicesContainer.Alert.DisplayAlert("Sign in", "Password is required", "OK");
                    return;
                }

                var response = await MisalioApi.Login(email, password);
                Log.Debug($"{response.userId}");

                // The session is stored before the state completes, so whatever awaits the state
                // sees the new session.
                var session = await _sessionManager.UpdateSessionAsync(response.userId, response.token);
                _state.CompleteWithLoginSuccess(session);
                _eventTracker.TrackEvent("SingIn", "success", true, "type", "email");
            }
            catch (Exception e)
            {
                CalroVioLoggerBuilder.Shared.Error(e);

                // A missing connection switches the page to its no-internet view instead of an
                // alert. Both paths then track a failed email sign-in once the alert or flag is
                // handled.
                if (e.IsNoInternetConnection())
                {
                    _page.NoInternet = true;
                }
                else
                {
                    await _servicesContainer.Alert.DisplayAlert("Sign in", e.ExtractMessage(), "OK");
                }

                _eventTracker.TrackEvent("SingIn", "success", false, "type", "email");
            }
        }

        internal void AppleSignIn()
        {
            // Social sign-ins go through WithCheckInternet, and the ?. skips completion while
            // _state is still null.
            WithCheckInternet(() => _state?.CompleteWithAppleSignIn());
        }

        internal void GoogleSignIn()
        {
            WithCheckInternet(() => _state?.CompleteWithGoogleSignIn());
        }

        internal void FacebookSignIn()
        {
            WithCheckInternet(() => _state?.CompleteWithFacebookSignIn());
        }
    }
}
