/*
 * Collects the buyer's first name, last name, phone and, when required, email for the first
 * checkout step, and hands them on through the shared CheckoutParams model. RunAsync pre-fills the
 * page from the best source it can find and then waits on the step state. Next validates the page
 * fields, copies them into the model and completes the state with Next. On any failure it shows
 * the message in an alert instead, and the user stays on the page. Back and the hardware back
 * button complete the state with Back.
 */
using System;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Misalio;
using Misalio.Storyboards;
using static Misalio.Storyboards.MainStoryboardTemplate2;
using Utils;
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages
{
    internal class Checkout1PageController : DefaultPageControllerBase
    {
        /// <summary>
        /// Set by RunAsync, so RunAsync must run before Back, Next or HardwareClose touch them.
        /// </summary>
        private CheckoutStep1State _state;
        private CheckoutParams _model;
        private readonly Checkout1PageWidget _page;
        private readonly MisalioServicesContainer _servicesContainer;
        private readonly TrackerComponent _tracker;

        public override DefaultPageWidgetBase Page => _page;

        public Checkout1PageController(
            MisalioServicesContainer servicesContainer,
            TrackerComponent eventTracker)
        {
            _servicesContainer = servicesContainer;
            _tracker = eventTracker;
            // The widget calls back into this controller through Listener for the back arrow and
            // the Next button.
            _page = new Checkout1PageWidget(servicesContainer.ImageRepository, servicesContainer.PlatformInfo)
            {
                Listener = this
            };
        }

        internal async Task RunAsync(
            CheckoutStep1State state,
            CheckoutParams model)
        {
            _state = state;
            _model = model;
            // Sources are tried in order: the step's saved entry, the account, Google, then
            // Facebook. For example, if the saved entry is empty and the account has "Ann", "Ann"
            // is used.
            _page.FirstNameEntry = BestName(model.FirstNameEntry, model.User?.firstName, model.GoogleProfile?.FirstName, model.FacebookProfile?.GivenName);
            _page.LastNameEntry = BestName(model.LastNameEntry, model.User?.lastName, model.GoogleProfile?.LastName, model.FacebookProfile?.FamilyName);
            // The phone only falls back to the account value; the social profiles are not
            // consulted.
            _page.PhoneEntry = BestName(model.PhoneEntry, model.User?.phone);
            _page.IsEmailRequired = model.IsEmailRequired;
            // Unlike names, each candidate must pass IsEmail, so a malformed earlier value is
            // skipped in favour of a valid later one.
            _page.EmailEntry = BestEmail(model.EmailEntry, model.User?.email, model.GoogleProfile?.Email, model.FacebookProfile?.Email);
            // Blocks until Next or Back completes the state; the page stays interactive meanwhile.
            await state.GetResult();
        }
        public override bool HardwareClose()
        {
            // Treated the same as the on-screen back arrow.
            _state.CompleteWithBack();
            return true;
        }

        /// <summary>
        /// Returns the first candidate that IsNotEmpty accepts, or "" when none does.
        /// </summary>
        private static string BestName(params string[] names)
        {
            foreach (var name in names)
            {
                if (name.IsNotEmpty())
                {
                    return name;
                }
            }

            return "";
        }

        private static string BestEmail(params string[] emails)
        {
            foreach (var email in emails)
            {
                if (email.IsEmail())
                {
                    return email;
                }
            }

            return "";
        }

        internal void Back()
        {
            _state.CompleteWithBack();
        }

        internal async void Next()
        {
            try
            {
                // Checks run in order and stop at the first failure, so only one message is shown
                // at a time.
                if (_page.FirstNameEntry.IsEmpty())
                {
                    throw new Exception("First name is required");
                }
                if (_page.LastNameEntry.IsEmpty())
                {
                    throw new Exception("Last name is required");
                }
                // Any phone shorter than 7 characters is rejected. For example, "555-12" has 6
                // characters and fails.
                if (_page.PhoneEntry.IsEmpty() || _page.PhoneEntry.Length < 7)
                {
                    throw new Exception("Phone is required");
                }
                // Email is validated and stored only when the field is shown. Otherwise the
                // model's EmailEntry is left as it was.
                if (_page.IsEmailRequired)
                {
                    if (!_page.EmailEntry.IsEmail())
                    {
                        throw new Exception("Email is incorrect");
                    }
                    _model.EmailEntry = _page.EmailEntry;
                }
                // The model is written only after every check passes, so a failed attempt leaves
                // the previous entries intact.
                _model.FirstNameEntry = _page.FirstNameEntry;
                _model.LastNameEntry = _page.LastNameEntry;
                _model.PhoneEntry = _page.PhoneEntry;

                _tracker.TrackEvent("FirstCheckoutNextPressed", "success", "true");

                _state.CompleteWithNext();
            }
            catch (Exception ex)
            {
                // Every validation exception ends here, and its message becomes the alert text.
                _tracker.TrackEvent("FirstCheckoutNextPressed", "success", "false");

                await _servicesContainer.Alert.DisplayAlert("Checkout", ex.Message, "OK");
            }
        }
    }
}
