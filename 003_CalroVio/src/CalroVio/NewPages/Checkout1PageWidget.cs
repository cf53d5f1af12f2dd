/*
 * Builds the first checkout screen. It stacks a white background, a top menu, a step-one progress
 * image and a scrolling form of name, last name, email and phone inputs with a Next button. Its
 * string properties read and write the input widgets' text directly, so the controller fills and
 * reads the form through them. IsEmailRequired maps onto the email field's visibility. User
 * actions are forwarded to the Listener controller, which must be assigned after construction.
 */
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages
{
    internal class Checkout1PageWidget : DefaultPageWidgetBase
    {
        private readonly UniversalInputWidget _firstName;
        private readonly UniversalInputWidget _lastName;
        private readonly CheckoutInputWidget _phone;
        private readonly CheckoutInputWidget _email;
        private readonly VerticalStackWidget _stack;

        /// <summary>
        /// Assigned by the controller right after construction. The back arrow and Next use
        /// null-conditional calls, so they do nothing while this is unset.
        /// </summary>
        public Checkout1PageController Listener { get; internal set; }
        public string FirstNameEntry { get => _firstName.Text; set => _firstName.Text = value; }
        public string LastNameEntry { get => _lastName.Text; set => _lastName.Text = value; }
        public string PhoneEntry { get => _phone.Text; set => _phone.Text = value; }
        /// <summary>
        /// Hiding the email input is how email becomes optional. The stack collapses invisible
        /// children, so no gap is left.
        /// </summary>
        public bool IsEmailRequired { get => _email.Visible; set => _email.Visible = value; }
        /// <summary>
        /// Still readable when hidden; the controller only checks it when IsEmailRequired is true.
        /// </summary>
        public string EmailEntry { get => _email.Text; set => _email.Text = value; }

        public Checkout1PageWidget(
            ImageRepository imageRepository,
            Services.IPlatformInfo platformInfo)
            : base(imageRepository, platformInfo)
        {
            // The top menu is pushed down by the platform's top safe-area inset.
            var statusPaddingTop = (float)platformInfo.SafeAreaInsetsTop;

            var backgrounLayout = new BorderWidget
            {
                FillColor = (255, 255, 255)
            };

            // The back arrow goes to the controller's Back, which completes the step with Back.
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
                Image = imageRepository.GetImage("checkout_step_1.png"),
                ImageAlignment = ImageAlignment.Center
            };

            var headerText = new TextWidget
            {
                Constraints =
                {
                    Height = 38
                },
                Text = "Step 1. Personal details",
                TextColor = ImageRepository.ColorBlackText80,
                FontSize = 20,
                Font = imageRepository.OpenSans600,
                HorizontalTextAlignment = TextAlignment.Start
            };

            // The name fields use the builder-made universal input, while email and phone use
            // CheckoutInputWidget with typed input modes.
            _firstName = new UniversalInputBuilder(imageRepository)
                    .WithLabel("NAME")
                    .WithHint("Enter your name")
                    .WithEditableInput()
                    .Build();

            _lastName = new UniversalInputBuilder(imageRepository)
                    .WithLabel("LAST NAME")
                    .WithHint("Enter your last name")
                    .WithEditableInput()
                    .Build();

            // The Email input type is set here; actual format checking happens in the controller.
            _email = new CheckoutInputWidget(imageRepository)
            {
                Label = "EMAIL ADDRESS",
                Hint = "Enter your email",
                InputType = TextInputWidget.InputTypes.Email
            };

            _phone = new CheckoutInputWidget(imageRepository)
            {
                Label = "PHONE",
                Hint = "e.g. 333-333-3333",
                InputType = TextInputWidget.InputTypes.Phone
            };

            // Next first removes focus from every input, so no field is still being edited when
            // the controller reads and validates the text.
            var nextButton = new ButtonWidget
            {
                Constraints = 
                {
                    Height = 46,
                    Top = 5
                },
                StyleId = "Primary",
                Text = "Next",
                ClickAction = () =>
                {
                    UnfocusAll();
                    Listener?.Next();
                }
            };

            // Email is placed before phone in the layout even though the fields are created in the
            // opposite order.
            _stack = new VerticalStackWidget
                {
                    CollapseInvisible = true,
                    Padding = 15,
                    Spacing = 15,
                    Widgets =
                    {
                        headerText,
                        _firstName,
                        _lastName,
                        _email,
                        _phone,
                        nextButton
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

            // The outer grid also drops focus on tap, so taps outside the scroll area close
            // editing too.
            var foreGrid = new VerticalGridWidget
            {
                Widgets =
                {
                    topMenu,
                    progressImage,
                    scrollWidget,
                    gradient
                },
                Gestures =
                {
                    new UnfocusGesture(UnfocusAll)
                }
            };

            // The loading and no-internet overlays from the base class are listed after the page
            // content.
            Widgets = (backgrounLayout, foreGrid, _loading, _noInternet);
        }
    }
}
