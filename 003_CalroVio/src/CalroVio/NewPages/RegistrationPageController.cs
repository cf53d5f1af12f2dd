/*
 * Drives the registration page the same way as the login page. RunAsync stores the storyboard's
 * registration state, optionally shows the cart total in the title, and awaits the state's result.
 * Register checks both email fields and both password fields, creates the account with the
 * configured market reference, logs in with the same credentials, and stores the session before
 * completing the state. Sign In and Back both just close the page.
 */
using Misalio;
using Misalio.Storyboards;
using System;
using System.Threading.Tasks;
using Utils;

namespace CalroVio.NewPages
{
    internal class RegistrationPageController : DefaultPageControllerBase
    {
        private readonly MisalioServicesContainer _servicesContainer;
        private readonly SessionManager _sessionManager;
        private readonly TrackerComponent _eventTracker;
        private readonly RegistrationPageWidget _page;

        private MainStoryboardTemplate2.RegistrationState _state;

        public override DefaultPageWidgetBase Page => _page;

        public RegistrationPageController(MisalioServicesContainer servicesContainer, SessionManager sessionManager, TrackerComponent eventTracker)
        {
            _servicesContainer = servicesContainer;
            _sessionManager = sessionManager;
            _eventTracker = eventTracker;
            _page = new RegistrationPageWidget(servicesContainer.ImageRepository, servicesContainer.PlatformInfo)
            {
                Listener = this
            };
        }

        internal async Task RunAsync(MainStoryboardTemplate2.RegistrationState state, bool showLastStepEarn)
        {
            _state = state;
            // The banner is reset first so one from an earlier run is not left visible.
            _page.LastStepEarn = (false, DollarPrice.Zero);

            if (showLastStepEarn)
            {
                using (LoadingUsing())
                {
                    var earn = _servicesContainer.CartWithPrices.GetTotalOffer();
                    _page.LastStepEarn = (true, earn);
                }
            }
            await state.GetResult();
        }

        /// <summary>
        /// This uses _state without a null check, so RunAsync must run before any close or tap.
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

        /// <summary>
        /// Going to sign-in closes this page with the same completion as Back, and only the tracked
        /// event differs.
        /// </summary>
        internal void SignIn()
        {
            _eventTracker.TrackEvent("SignInFromRegisterPressed");
            _state.CompleteWithClose();
        }

        /// <summary>
        /// This method is async void, so failures are caught here. Validation failures are thrown
        /// as plain exceptions so they share the catch block: they are logged, tracked as failed
        /// registrations, and their text becomes the alert body.
        /// </summary>
        internal async void Register()
        {
            if (_page.Loading) return;
            using var loading = LoadingUsing();
            try
            {
                var email = _page.Email;
                var emailRepeat = _page.RepeatEmail;
                var password = _page.Password;
                var passwordRepeat = _page.RepeatPassword;

                // The checks run in this order and stop at the first failure. For example, a valid
                // email with a mismatching repeat and an empty password reports only "Please note
                // emails must match". The comparisons use exact string equality, so a difference
                // in case or spaces counts as a mismatch.
                if (!email.IsEmail()) throw new Exception("Email is incorrect");
                if (email != emailRepeat) throw new Exception("Please note emails must match");
                if (password.IsEmpty()) throw new Exception("Password is required");
                if (password != passwordRepeat) throw new Exception("Please note passwords must match");

                // No result of Register is used here. The user id and token come from the Login
                // call that follows with the same email and password.
                await MisalioApi.Register(email, password, _servicesContainer.Config.MarketRef);
                var response = await MisalioApi.Login(email, password);

                CalroVioLoggerBuilder.Shared.Info(response.userId);
                _eventTracker.TrackEvent("Registered", "success", true);

                var session = await _sessionManager.UpdateSessionAsync(response.userId, response.token);
                _state.CompleteWithRegistrationCompleted(session);

            }
            catch (Exception e)
            {
                CalroVioLoggerBuilder.Shared.Error(e);
                // The failure is tracked before the alert is awaited.
                _eventTracker.TrackEvent("Registered", "success", false);

                if (e.IsNoInternetConnection())
                {
                    _page.NoInternet = true;
                }
                else
                {
                    // e.Message is shown as it is, which for the validation exceptions above is
                    // the text passed to them.
                    await _servicesContainer.Alert.DisplayAlert("Registration", e.Message, "OK");
                }
            }
        }
    }
}
