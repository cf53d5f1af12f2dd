/*
 * Builds the sign-in screen as a widget tree: a white background, a grid with a top menu, a
 * scrolling column of form content and a gradient, plus the loading and no-internet widgets from
 * the base class. Every button and the back arrow call into Listener, the LoginPageController,
 * which reads Email and Password and drives LastStepEarn and UpdateSocial. The scrolling column
 * holds a logo, a title, a register link, email and password inputs with a forgot-password link,
 * the Sign In button and an optional row of Apple, Google and Facebook buttons. Taps on empty
 * space unfocus all inputs.
 */
using Misalio;
using Services;
using Utils;
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages
{
    internal class LoginPageWidget : DefaultPageWidgetBase
    {
        /// <summary>
        /// The controller sets this after construction. It is null while the constructor runs, so
        /// every callback below uses Listener?. and does nothing if no controller is attached.
        /// </summary>
        public LoginPageController Listener { get; internal set; }

        private readonly UniversalInputWidget _email1;
        private readonly UniversalInputWidget _password1;

        /// <summary>
        /// Email and Password read and write the input widgets directly, and no copy is kept here.
        /// </summary>
        public string Email { get => _email1.Text; set => _email1.Text = value; }
        public string Password { get => _password1.Text; set => _password1.Text = value; }

        /// <summary>
        /// This property is write-only. Item1 shows or hides the whole "Last step to earn" title in
        /// the top menu. Item2 is formatted with ToUsdStringWithCode and written to the price even
        /// when the title is hidden, for example (false, DollarPrice.Zero) as set at the start of
        /// each controller run.
        /// </summary>
        public (bool, DollarPrice) LastStepEarn
        {
            set
            {
                _customTitle.Visible = value.Item1;
                _customPrice.Text = value.Item2.ToUsdStringWithCode();
                // Hug is called again after each text change, as it is for the other hugged text
                // widgets here.
                _customPrice.Hug();
            }
        }

        private readonly TextWidget _customPrice;
        private readonly HorizontalStackWidget _customTitle;

        private readonly DefaultWhiteTopMenuWidget _topMenu;

        private readonly TextWidget _orSingInWith;
        private readonly ButtonWidget _apple, _google, _facebook;

        public LoginPageWidget(ImageRepository imageRepository, IPlatformInfo platformInfo) : base(imageRepository, platformInfo)
        {
            // The top safe-area inset is passed to the top menu.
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

            // The label and price sit side by side and become the top menu's custom title, so
            // LastStepEarn toggles them together.
            _customTitle = new HorizontalStackWidget
            {
                Widgets = (customLabel, _customPrice)
            };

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

            var signInLabel = new TextWidget
            {
                Text = "Sign in to MisaLio",
                TextColor = ImageRepository.ColorBlackText80,
                FontSize = 20,
                Font = imageRepository.OpenSans600,
                Constraints =
                {
                    Height = 38,
                    Top = 35,
                }
            };

            var dontHaveAccount = new TextWidget
            {
                Text = "Don’t have an account? ",
                TextColor = ImageRepository.ColorBlackText80,
                FontSize = 16,
                Font = imageRepository.OpenSans400
            };
            dontHaveAccount.Hug();

            var registerButton = new ButtonWidget
            {
                Text = " Register ",
                TextColor = ImageRepository.ColorBlueMain,
                FontSize = 16,
                Font = imageRepository.OpenSans400,
                Command =
                {
                    () => Listener?.Register()
                }
            };
            registerButton.Hug();

            // Bottom = 20 keeps space between the register line and the email input below it.
            var dontHaveAccountStack = new HorizontalStackWidget
            {
                Widgets = (dontHaveAccount, registerButton),
                Constraints =
                {
                    Height = 32,
                    Top = 5,
                    Bottom = 20
                }
            };

            // The email input is editable and uses the Email input type, while the password input
            // uses password mode instead.
            _email1 = new UniversalInputBuilder(imageRepository)
                .WithLabel("EMAIL ADDRESS")
                .WithHint("Enter your email")
                .WithInputType(TextInputWidget.InputTypes.Email)
                .WithEditableInput()
                .Build();

            // Right = 0, together with actual width and height, places the hugged link at the
            // right edge of the column, between the email and password inputs.
            var forgot = new ButtonWidget
            {
                Text = " Forgot password? ",
                TextColor = ImageRepository.ColorBlueMain,
                FontSize = 14,
                Font = imageRepository.OpenSans400,
                Command =
                {
                    () => Listener?.ForgotPassword()
                },
                Constraints =
                {
                    UseActualHeight = true,
                    UseActualWidth = true,
                    Right = 0
                }
            };
            forgot.Hug();

            _password1 = new UniversalInputBuilder(imageRepository)
                .WithLabel("PASSWORD")
                .WithHint("Enter your password")
                .UsePasswordMode()
                .Build();

            // All inputs are unfocused before the controller reads the fields in SignIn.
            var signIn = new ButtonWidget
            {
                StyleId = "Primary",
                Text = "Sign In",
                Constraints =
                {
                    Height = 46,
                    Top = 20
                },
                ClickAction = () =>
                {
                    UnfocusAll();
                    Listener?.SignIn();
                }
            };

            // This is kept as a field so UpdateSocial can hide it when no social button is shown.
            _orSingInWith = new TextWidget
            {
                Text = " or Sign In with ",
                TextColor = ImageRepository.ColorBlackText80,
                FontSize = 16,
                Font = imageRepository.OpenSans400,
                Constraints =
                {
                    Height = 26,
                    Top = 30
                }
            };


            _apple = new ButtonWidget
            {
                Icon = imageRepository.GetImage("ui2.icon_apple.png"),
                IconSize = (40, 40),
                Constraints =
                {
                    Width = 40
                },
                Command =
                {
                    () => Listener?.AppleSignIn()
                }
            };

            _google = new ButtonWidget
            {
                Icon = imageRepository.GetImage("ui2.icon_google.png"),
                IconSize = (40, 40),
                Constraints =
                {
                    Width = 40
                },
                Command =
                {
                    () => Listener?.GoogleSignIn()
                }
            };

            _facebook = new ButtonWidget
            {
                Icon = imageRepository.GetImage("ui2.icon_facebook.png"),
                IconSize = (40, 40),
                Constraints =
                {
                    Width = 40
                },
                Command =
                {
                    () => Listener?.FacebookSignIn()
                }
            };

            // CollapseInvisible lets the row drop buttons hidden by UpdateSocial. For example,
            // with only Google visible the row holds a single 40-wide button.
            var social = new HorizontalStackWidget
            {
                CollapseInvisible = true,
                Constraints =
                {
                    Height = 40,
                    UseActualWidth = true,
                    Top = 15
                },
                Spacing = 15f,
                Widgets = (_apple, _google, _facebook)
            };

            // The nested tuple groups the form rows inside the column. With CollapseInvisible set,
            // the hidden "or" label and an empty social row take no space.
            var loginStack = new VerticalStackWidget
            {
                CollapseInvisible = true,
                Padding = 15.0f,
                Widgets = (
                    logo,
                    signInLabel,
                    dontHaveAccountStack,
                    (
                        _email1,
                        forgot,
                        _password1,
                        signIn,
                        (
                            _orSingInWith,
                            social
                        )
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
                Content = loginStack
            };

            var gradientWidget = new GradientWidget();

            // The grid stacks the top menu, the scroll area and the gradient. Its own
            // UnfocusGesture clears focus for taps outside the scrolled column.
            var pageStack = new VerticalGridWidget
            {
                Widgets = (_topMenu, scrollWidget, gradientWidget),
                Gestures =
                {
                    new UnfocusGesture(UnfocusAll)
                }
            };

            // _loading and _noInternet are inherited from the base class and listed after the page
            // content.
            Widgets = (backgroundWidget, pageStack, _loading, _noInternet);

            // This targets the scroll widget that holds both inputs, so it must run after
            // scrollWidget is built.
            AutoScrollToFocusedInputs(scrollWidget);
        }

        public void UpdateSocial(bool apple, bool google, bool facebook)
        {
            // The "or Sign In with" label shows when at least one button does. UpdateSocial(false,
            // false, false) hides the label and all three buttons.
            _orSingInWith.Visible = apple || google || facebook;
            _apple.Visible = apple;
            _google.Visible = google;
            _facebook.Visible = facebook;

        }
    }
}
