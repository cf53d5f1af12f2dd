/*
 * Builds the address screen for the second checkout step. Country and state use dropdown helpers
 * whose popups sit at page level, and street, apartment, city and ZIP are text inputs in a
 * scrolling stack. Its properties read and write those widgets directly for the controller. Street
 * text and focus changes ask the Listener for suggestions, which come back through
 * SetStreetSuggestions into a dropdown list below the street field. Leaving the apartment or city
 * field asks the controller to look up a missing ZIP.
 */
using System.Collections.Generic;
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages
{
    internal class Checkout2PageWidget : DefaultPageWidgetBase
    {
        private readonly VerticalStackWidget _stack;
        private readonly DropdownWidgetHelper _country;
        private readonly CheckoutInputWidget _street;
        private readonly DropdownListWidget _streetDropdownList;
        private readonly CheckoutInputWidget _apartment;
        private readonly CheckoutInputWidget _city;
        private readonly DropdownWidgetHelper _state;
        private readonly CheckoutInputWidget _zip;

        /// <summary>
        /// Country and State hold display names; the controller converts them to codes when
        /// validating.
        /// </summary>
        public string Country { get => _country.Text; set => _country.Text = value; }
        public IReadOnlyList<string> CountryList { get => _country.PopupItems; set => _country.PopupItems = value; }
        public string Street { get => _street.Text; set => _street.Text = value; }
        public string Apartment { get => _apartment.Text; set => _apartment.Text = value; }
        public string City { get => _city.Text; set => _city.Text = value; }
        public string State { get => _state.Text; set => _state.Text = value; }
        public IReadOnlyList<string> StateList { get => _state.PopupItems; set => _state.PopupItems = value; }
        public string Zip { get => _zip.Text; set => _zip.Text = value; }

        public Checkout2PageController Listener { get; internal set; }

        /// <summary>
        /// The platform info is read at once for the safe-area inset, so a value must be supplied
        /// despite the default.
        /// </summary>
        public Checkout2PageWidget(
            ImageRepository imageRepository,
            Services.IPlatformInfo platformInfo = null) : base(imageRepository, platformInfo)
        {
            var statusPaddingTop = (float)platformInfo.SafeAreaInsetsTop;

            var backgrounLayout = new BorderWidget
            {
                FillColor = (255, 255, 255)
            };

            var topMenu = new DefaultWhiteTopMenuWidget(imageRepository, statusPaddingTop)
            {
                Title = "Checkout",
                BackArrowAction = () => Listener?.Back()
            };

            var progressImage = new ImageWidget
            {
                Constraints =
                {
                    Height = 39
                },
                Image = imageRepository.GetImage("checkout_step_2.png"),
                ImageAlignment = ImageAlignment.Center
            };

            var headerText = new TextWidget
            {
                Constraints =
                {
                    Height = 38
                },
                Text = "Step 2. Address",
                TextColor = ImageRepository.ColorBlackText80,
                FontSize = 20,
                Font = imageRepository.OpenSans600,
                HorizontalTextAlignment = TextAlignment.Start
            };

            _country = new DropdownWidgetHelper(imageRepository)
            {
                PopupHeader = "Country",
                Label = "COUNTRY",
                Hint = "Select country",
                UnfocusAll = UnfocusAll
            };
            // Any country change goes to the controller, which resets the state list and clears
            // the ZIP.
            _country.Changed.Add(() => Listener.OnCountryChanged());


            _street = new CheckoutInputWidget(imageRepository)
            {
                Label = "STREET NUM, P.O. BOX, C/O",
                Hint = "Street num, P.O. box, c/o"
            };

            // Picking an item routes through OnSuggestionSelected. The negative top margin equals
            // the stack spacing of 15.
            _streetDropdownList = new DropdownListWidget
            {
                Command = OnSuggestionSelected,
                Constraints =
                {
                    Top = -15,
                    Order = 2
                }
            };

            _apartment = new CheckoutInputWidget(imageRepository)
            {
                Label = "APT, UNIT, STE, FLOOR, ETC",
                Hint = "Apt, unit, ste, floor, etc"
            };

            _city = new CheckoutInputWidget(imageRepository)
            {
                Label = "CITY",
                Hint = "Enter your city"
            };

            _state = new DropdownWidgetHelper(imageRepository)
            {
                PopupHeader = "State",
                Label = "STATE",
                Hint = "Select state",
                UnfocusAll = UnfocusAll
            };

            _zip = new CheckoutInputWidget(imageRepository)
            {
                Label = "ZIP",
                Hint = "e.g. 10001"
            };

            var nextButton = new ButtonWidget
            {
                Constraints =
                {
                    Height = 46,
                    Top = 5
                },
                StyleId = "Primary",
                Text = "Next",
                ClickAction = () => { UnfocusAll(); Listener?.Next(); },
            };

            // The suggestion list is added last and starts out not shown until suggestions arrive.
            _stack = new VerticalStackWidget
            {
                Padding = 15,
                Spacing = 15,
                Widgets =
                {
                    headerText,
                    _country.DropdownWidget,
                    _street,
                    _apartment,
                    _city,
                    _state.DropdownWidget,
                    _zip,
                    nextButton,
                    _streetDropdownList
                },
                Gestures =
                {
                     new UnfocusGesture(UnfocusAll)
                }
            };

            var scrollWidget = new ScrollWidget
            {
                Constraints =
                {
                    Order = 10
                },
                Content = _stack
            };

            var gradient = new GradientWidget();

            var foreGrid = new VerticalGridWidget
            {
                Widgets =
                {
                    topMenu,
                    progressImage,
                    scrollWidget,
                    gradient
                }
            };

            // The two dropdown popups are page-level widgets rather than part of the scrolling
            // form.
            Widgets = (backgrounLayout, foreGrid, _country.PopupWidget, _state.PopupWidget, _loading, _noInternet);

            // Typing in the street field and focus changes on it both re-evaluate whether
            // suggestions should be requested or hidden.
            _street.TextValue.SubscribeToChanges(RequestSuggestion);
            _street.FocusedValue.SubscribeToChanges(RequestSuggestion);
            // Leaving either field triggers a ZIP lookup.
            _apartment.FocusedValue.SubscribeToChanges(RequestZipSuggestion);
            _city.FocusedValue.SubscribeToChanges(RequestZipSuggestion);

            AutoScrollToFocusedInputs(scrollWidget);
        }

        /// <summary>
        /// The controller fills the address first. Unfocusing the street afterwards fires a focus
        /// change, which in turn hides the list through RequestSuggestion.
        /// </summary>
        private void OnSuggestionSelected(AutocompleteAddressInfo item)
        {
            Listener?.OnSuggestionSelected(item);
            _street.Focused = false;
        }

        private void RequestSuggestion()
        {
            // A request is made only while the street field has focus. Losing focus hides any open
            // suggestions.
            if (_street.Focused)
            {
                Listener?.OnRequestSuggestion();
            }
            else
            {
                _streetDropdownList.Visible = false;
            }
        }

        /// <summary>
        /// Acts only on focus loss, when the user leaves apartment or city.
        /// </summary>
        private void RequestZipSuggestion(bool focused)
        {
            if (!focused)
            {
                Listener?.OnRequestZipSuggestion();
            }
        }

        /// <summary>
        /// Results are shown only if the street still has focus and at least one item came back.
        /// Results that arrive after focus left, or empty ones, hide the list.
        /// </summary>
        internal void SetStreetSuggestions(IReadOnlyList<AutocompleteAddressInfo> items)
        {
            if (_street.Focused && items != null && items.Count > 0)
            {
                _streetDropdownList.SetItems(items);
                _streetDropdownList.Visible = true;
            }
            else
            {
                _streetDropdownList.Visible = false;
            }
        }
    }
}
