/*
 * Builds the registration screen with the same frame as the sign-in page: a white background, a
 * grid of top menu, scrolling form and gradient, and the inherited loading and no-internet
 * widgets. The form holds a logo, a title, a link back to sign-in, two email inputs, two password
 * inputs and the Register button. The controller reads the four input texts through the
 * properties, sets LastStepEarn, and receives taps through Listener.
 */
using Misalio;
using Services;
using Utils;
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages
{
    internal class RegistrationPageWidget : DefaultPageWidgetBase
    {
        /// <summary>
        /// The controller assigns this after construction, so every callback uses Listener?. and
        /// does nothing while it is null.
        /// </summary>
        public RegistrationPageController Listener { get; internal set; }

        private readonly UniversalInputWidget _email1;
        private readonly UniversalInputWidget _email2;

        /// <summary>
        /// Each property reads and writes its input widget directly. The controller compares Email
        /// with RepeatEmail and Password with RepeatPassword.
        /// </summary>
        public string Email { get => _email1.Text; set => _email1.Text = value; }
        public string RepeatEmail { get => _email2.Text; set => _email2.Text = value; }

        private readonly UniversalInputWidget _password1;
        private readonly UniversalInputWidget _password2;

        public string Password { get => _password1.Text; set => _password1.Text = value; }
        public string RepeatPassword { get => _password2.Text; set => _password2.Text = value; }

        /// <summary>
        /// This property is write-only. Item1 toggles the title in the top menu, and Item2 is
        /// formatted into the price text even when the title is hidden.
        /// </summary>
        public (bool, DollarPrice) LastStepEarn
        {
            set
            {
                _customTitle.Visible = value.Item1;
                _customPrice.Text = value.Item2.ToUsdStringWithCode();
                // Hug is called again after the text changes, as it is for each hugged text widget
                // here.
                _customPrice.Hug();
            }
        }

        private readonly TextWidget _customPrice;
        private readonly HorizontalStackWidget _customTitle;

        private readonly DefaultWhiteTopMenuWidget _topMenu;

        public RegistrationPageWidget(ImageRepository imageRepository, IPlatformInfo platformInfo) : base(imageRepository, platformInfo)
        {
            float safeAreaInsetsTop = (float)platformInfo.SafeAreaInsetsTop;

            var backgroundWidget = new BorderWidget
            {
                FillColor = (255, 255, 255)
            };

            var customLabel = new TextWidget
            {
                Text = "Last step to earn ",
                TextColor = 0x333333FFu,
                FontSize = 17,
                Font = imageRepository.OpenSans400,
            };
            customLabel.Hug();

            _customPrice = new TextWidget
            {
                Text = "",
                TextColor = 0x333333FFu,
                FontSize = 17,
                Font = imageRepository.OpenSans600,
            };

            // The label and price together form the top menu's custom title, so LastStepEarn shows
            // or hides both at once.
            _customTitle = new HorizontalStackWidget
            {
                Widgets = (customLabel, _customPrice)
            };

            // The back arrow calls the controller's Back, which closes the page the same way as
            // the Sign In link.
            _topMenu = new DefaultWhiteTopMenuWidget(imageRepository, safeAreaInsetsTop)
            {
                CustomTitleWidget = _customTitle,
                BackArrowAction = () => Listener?.Back()
            };

            var logo = new ImageWidget
            {
                Image = imageRepository.GetImage("ui2.misalio_logo.png"),
                ImageAlignment = ImageAlignment.Center,
                Constraints =
                {
                    Height = 49,
                    Top = 55
                }
            };

            var registerLabel = new TextWidget
            {
                Text = "Register to MisaLio",
                TextColor = ImageRepository.ColorBlackText80,
                FontSize = 20,
                Font = imageRepository.OpenSans600,
                Constraints =
                {
                    Height = 38,
                    Top = 35,
                }
            };

            var alreadyHaveAccount = new TextWidget
            {
                Text = "Already have an account? ",
                TextColor = ImageRepository.ColorBlackText80,
                FontSize = 16,
                Font = imageRepository.OpenSans400
            };
            alreadyHaveAccount.Hug();

            var signInButton = new ButtonWidget
            {
                Text = " Sign In ",
                TextColor = ImageRepository.ColorBlueMain,
                FontSize = 16,
                Font = imageRepository.OpenSans400,
                Command =
                {
                    () => Listener?.SignIn()
                }
            };
            signInButton.Hug();

            // Unlike the sign-in page, this row has no bottom margin; the first email input's Top
            // = 20 supplies the gap instead.
            var alreadyHaveAccountStack = new HorizontalStackWidget
            {
                Widgets = (alreadyHaveAccount, signInButton),
                Constraints =
                {
                    Height = 32,
                    Top = 5
                }
            };

            _email1 = new UniversalInputBuilder(imageRepository)
                .WithLabel("EMAIL ADDRESS")
                .WithHint("Enter your email")
                .WithInputType(TextInputWidget.InputTypes.Email)
                .WithEditableInput()
                .Build();
            // Top margins are set after Build: 20 above the first email input and 10 between each
            // following input.
            _email1.Constraints.Top = 20;

            _email2 = new UniversalInputBuilder(imageRepository)
                .WithLabel("REPEAT YOUR EMAIL ADDRESS")
                .WithHint("Repeat your email")
                .WithInputType(TextInputWidget.InputTypes.Email)
                .WithEditableInput()
                .Build();
            _email2.Constraints.Top = 10;

            // Both password inputs use password mode. They are not given the Email input type or
            // editable input that the email fields get.
            _password1 = new UniversalInputBuilder(imageRepository)
                .WithLabel("PASSWORD")
                .WithHint("Enter your password")
                .UsePasswordMode()
                .Build();
            _password1.Constraints.Top = 10;

            _password2 = new UniversalInputBuilder(imageRepository)
                .WithLabel("REPEAT PASSWORD")
                .WithHint("Repeat your password")
                .UsePasswordMode()
                .Build();
            _password2.Constraints.Top = 10;

            // All inputs are unfocused before the controller reads them in Register.
            var register = new ButtonWidget
            {
                StyleId = "Primary",
                Text = "Register",
                Constraints =
                {
                    Height = 46,
                    Top = 20
                },
                ClickAction = () =>
                {
                    UnfocusAll();
                    Listener?.Register();
                }
            };

            // The nested tuple groups the four inputs and the Register button inside the column.
            // Tapping empty space in the column unfocuses the inputs.
            var registrationStack = new VerticalStackWidget
            {
                CollapseInvisible = true,
                Padding = 15.0f,
                Widgets = (
                    logo,
                    registerLabel,
                    alreadyHaveAccountStack,
                    (
                        _email1,
                        _email2,
                        _password1,
                        _password2,
                        register
                    )
                ),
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
                Content = registrationStack
            };

            var gradientWidget = new GradientWidget();

            // A second UnfocusGesture on the grid covers taps outside the scrolled column.
            var pageStack = new VerticalGridWidget
            {
                Widgets = (_topMenu, scrollWidget, gradientWidget),
                Gestures =
                {
                    new UnfocusGesture(UnfocusAll)
                }
            };

            // _loading and _noInternet are inherited from the base class and come after the page
            // content in the tuple.
            Widgets = (backgroundWidget, pageStack, _loading, _noInternet);

            // Auto-scrolling is pointed at the scroll widget that holds all four inputs.
            AutoScrollToFocusedInputs(scrollWidget);
        }
    }
}
