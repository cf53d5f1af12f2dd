/*
 * Runs the second checkout step, where the user confirms a shipping address, and then checks that
 * the cart meets the destination country's minimum. RunAsync fills the page from the user account,
 * subscribes the street input stream to address autocomplete for the length of the step, and waits
 * on the state. Next validates the address. If anything differs from the account, or email or
 * payload completeness is in question, it updates the account on the server under a loading
 * indicator and revalidates it. Country changes that affect existing orders need confirmation. The
 * page widget drives suggestions and country changes through the public and internal callbacks
 * here.
 */
using System;
using System.Linq;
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
    internal class Checkout2PageController : DefaultPageControllerBase
    {
        private readonly Checkout2PageWidget _page;
        private readonly AutocompleteAddressController _autocompleteAddressController;
        private readonly CartFullDetailsController _cartFullDetailsController;
        private readonly TrackerComponent _trackerComponent;
        private readonly Services.IAlertService _alertService;
        /// <summary>
        /// Carries street text and country name from the page to the autocomplete controller each
        /// time a suggestion is requested.
        /// </summary>
        private readonly Subject<(string value, string country)> _inputSubject =
            new Subject<(string value, string country)>();

        private CheckoutStep2State _state;
        private CheckoutParams _model;

        public override DefaultPageWidgetBase Page => _page;

        public Checkout2PageController(
            MisalioServicesContainer servicesContainer,
            AutocompleteAddressController autocompleteAddressController,
            CartFullDetailsController cartFullDetailsController,
            TrackerComponent trackerComponent,
            Services.IAlertService alertService)
        {
            _autocompleteAddressController = autocompleteAddressController;
            _cartFullDetailsController = cartFullDetailsController;
            _trackerComponent = trackerComponent;
            _alertService = alertService;
            _page = new Checkout2PageWidget(
                servicesContainer.ImageRepository,
                servicesContainer.PlatformInfo)
            {
                Listener = this
            };
        }

        public async Task RunAsync(
            CheckoutStep2State state,
            CheckoutParams model)
        {
            _state = state;
            _model = model;
            var user = model.User;
            // The account holds codes, while the page shows names, so country and state are
            // converted to display names here.
            _page.Country = CountryCodes.GetNameOrNull(user.country);
            _page.CountryList = CountryCodes.AllNames;
            _page.Street = user.address1;
            _page.Apartment = user.address2;
            _page.City = user.city;
            _page.State = StateCodes.GetName(user.country, user.state);
            _page.StateList = StateCodes.GetAllNames(user.country);
            _page.Zip = user.zip;

            // Suggestions flow only while the step is running. Disposing the subscription when the
            // state completes stops later updates from reaching the page.
            using (_autocompleteAddressController
                .Subscribe(model.Session, _inputSubject, _page.SetStreetSuggestions))
            {
                await state.GetResult();
            }
        }
        public override bool HardwareClose()
        {
            _state.CompleteWithBack();
            return true;
        }

        internal void Back()
        {
            _state.CompleteWithBack();
        }

        internal async void Next()
        {
            try
            {
                if (_page.Street.IsEmpty())
                {
                    throw new Exception("'Street num, P.O. box, c/o' is required");
                }
                if (_page.City.IsEmpty())
                {
                    throw new Exception("City is required");
                }
                // The page holds names; they are turned back into codes here. GetCodeOrUSA falls
                // back to the USA when the country name is not recognised.
                var country = CountryCodes.GetCodeOrUSA(_page.Country);
                var state = StateCodes.GetCode(country, _page.State);
                // A state name that does not map to a code for the chosen country counts as
                // missing.
                if (state.IsEmpty())
                {
                    throw new Exception("State is required");
                }
                // The ZIP is trimmed and upper-cased before checking and saving. For example, "
                // sw1a 1aa " becomes "SW1A 1AA".
                var zip = _page.Zip?.Trim()?.ToUpper();
                if (zip.IsEmpty())
                {
                    throw new Exception("ZIP is required");
                }
                // A ZIP that ZipCodes rejects for the country gets the same message as an empty
                // one.
                if (!ZipCodes.IsValidForCountry(country, zip))
                {
                    throw new Exception("ZIP is required");
                }
                // The server is contacted only when the address or step-one details differ from
                // the account, when email was collected, or when the last validation reported the
                // user incomplete. Otherwise the account is left untouched.
                if (_model.User.country != country ||
                    _model.User.state != state ||
                    _model.User.address1 != _page.Street ||
                    _model.User.address2 != _page.Apartment ||
                    _model.User.city != _page.City ||
                    _model.User.firstName != _model.FirstNameEntry ||
                    _model.User.lastName != _model.LastNameEntry ||
                    _model.User.phone != _model.PhoneEntry ||
                    _model.User.zip != zip ||
                    _model.IsEmailRequired ||
                    _model.Payload.incomplete)
                {
                    // Shows the loading state for the whole update. Disposing it also covers the
                    // early return and any thrown exception.
                    using (LoadingUsing())
                    {
                        if (_model.User.country != country)
                        {
                            // Fetches a single order of any status just to learn whether any
                            // exist, using pagination.total.
                            var responseResult = await MisalioApi.GetOrdersAsync(
                                session: _model.Session,
                                page: 1,
                                limit: 1,
                                sort: null,
                                statuses: OrderStatus.AllStatuses);
                            if (responseResult.pagination.total > 0)
                            {
                                var check = await _alertService.DisplayAlert(
                                    "Change country",
                                    "Changing the country in your account will cancel all your buyback orders with the status “Approved for shipping.”\r\nAre you sure you want to continue?",
                                    "Yes, change country",
                                    "Cancel");
                                // Cancelling returns quietly: no update is made, no event is
                                // tracked and the step stays open.
                                if (!check)
                                {
                                    return;
                                }
                            }
                        }
                        // The email from step one is sent only when it was asked for; otherwise
                        // the account's existing email is kept.
                        var email = _model.IsEmailRequired ? _model.EmailEntry : _model.User.email;
                        await MisalioApi.UserUpdate(_model.Session, email, _model.FirstNameEntry, _model.LastNameEntry, country, _page.Street, _page.Apartment, _page.City, state, zip, _model.PhoneEntry);
                        var payload = await MisalioApi.ValidateUser(_model.Session);
                        // The account is revalidated after the update, and the step is refused
                        // while the server still reports it incomplete.
                        if (payload.incomplete)
                        {
                            throw new Exception("User incomplete");
                        }
                        _model.Payload = payload;
                    }
                }
                // The cart is re-evaluated for the chosen country even when no account update was
                // needed.
                await _cartFullDetailsController.SetCountryAsync(country);

                // Fails when the cart total is below the country's minimum, and shows that minimum
                // as a USD amount.
                if (!_cartFullDetailsController.IsMinOfferForCountryAccepted)
                {
                    throw new Exception($"Minimal order total for {CountryCodes.GetNameOrNull(country)} is {_cartFullDetailsController.MinOfferForCountry.ToUsdStringWithCode()}");
                }

                _trackerComponent.TrackEvent("SecondCheckoutNextPressed", "success", "true");

                _state.CompleteWithNext();
            }
            catch (Exception ex)
            {

                // Both validation errors and server failures end here, and their messages are
                // shown in an alert.
                _trackerComponent.TrackEvent("SecondCheckoutNextPressed", "success", "false");

                await _alertService.DisplayAlert("Checkout", ex.Message, "OK");
            }
        }

        public void OnRequestSuggestion()
        {
            // Pushes the current street text together with the selected country name, so
            // suggestions can be country-specific.
            _inputSubject.OnNext((_page.Street, _page.Country));
        }

        /// <summary>
        /// Fills the street, city, state and ZIP from a chosen suggestion; country and apartment
        /// are left as they were.
        /// </summary>
        internal void OnSuggestionSelected(AutocompleteAddressInfo info)
        {
            _page.Street = info.Street;
            _page.City = info.City;
            _page.State = info.State;
            _page.Zip = info.Zip;
        }

        internal void OnCountryChanged()
        {
            // Re-resolves the current state against the new country, refreshes the state choices
            // and clears the ZIP, since the old ZIP was checked against the previous country.
            _page.State = StateCodes.GetName(_page.Country, _page.State);
            _page.StateList = StateCodes.GetAllNames(_page.Country);
            _page.Zip = null;
        }

        /// <summary>
        /// Looks up a ZIP from the rest of the address only while the ZIP field is empty, so a
        /// typed ZIP is never overwritten.
        /// </summary>
        public async void OnRequestZipSuggestion()
        {
            if (!string.IsNullOrEmpty(_page.Zip))
            {
                return;
            }
            var zip = await _autocompleteAddressController.FindZipByFullAsync(
                _model.Session, _page.Country, _page.Apartment, _page.Street, _page.City, _page.State);
            // A null result leaves the field empty, for the user to fill in.
            if (zip != null)
            {
                _page.Zip = zip;
            }
        }
    }
}
