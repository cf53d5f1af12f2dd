using System;
using System.Threading.Tasks;
using CalroVio;
using CalroVio.NewPages;
using Services;
using Utils;

namespace Misalio.Storyboards
{
    /// <summary>
    /// The way a page was left; each state offers the ones its page can take.
    /// </summary>
    public enum Outcome
    {
        Close, Back, Next, OpenCart, Checkout, OpenRegistration, LoginSuccess, RegistrationCompleted,
        AppleSignIn, GoogleSignIn, FacebookSignIn, ChangePaypal, OpenThankYou, OpenOrderDetails,
        OpenTerms, OpenOrder, OpenMyOrders,
    }

    /// <summary>
    /// Starts the storyboard once the platform is ready. It is called from a static constructor,
    /// so nothing waits for it; a fault escaping a page flow crashes the app, as on the phone.
    /// </summary>
    public static class MainStoryboardRunner
    {
        public static async void Run(MisalioServicesContainer container, Action<IPageController> onControllerActivated, Func<Task> waitStartup)
        {
            await waitStartup();
            await new MainStoryboardTemplate2(container, onControllerActivated).RunAsync();
        }
    }

    /// <summary>
    /// Moves between the pages: Home (the scanner) and the cart, the sign-in and checkout flow
    /// started from the cart, and the orders reached from the thank-you page. Each page is built
    /// once and shown again on each visit; each visit gets a new state, which its page completes.
    /// </summary>
    public class MainStoryboardTemplate2
    {
        /// <summary>
        /// A "not now" to the review prompt holds for 30 days.
        /// </summary>
        private const long NotNowExpirySeconds = 2592000;

        private enum Screen { Home, Cart, MyOrders }

        private readonly MisalioServicesContainer _container;
        private readonly Action<IPageController> _activate;
        private readonly SessionManager _sessionManager;
        private readonly HomePageController _home;
        private readonly CartPageController _cart;
        private readonly LoginPageController _login;
        private readonly RegistrationPageController _registration;
        private readonly Checkout1PageController _checkout1;
        private readonly Checkout2PageController _checkout2;
        private readonly Checkout3PageController _checkout3;
        private readonly OrderDetailsPageController _orderDetails;
        private readonly ThankYouPageController _thankYou;
        private readonly MyOrdersPageController _myOrders;

        /// <summary>
        /// The service has no social sign-in, so a provider's profile only prefills checkout.
        /// </summary>
        private GoogleUserProfile? _googleProfile;
        private FacebookUserProfile? _facebookProfile;

        internal MainStoryboardTemplate2(MisalioServicesContainer container, Action<IPageController> activate)
        {
            _container = container;
            _activate = activate;
            _sessionManager = new SessionManager(container.Storage);
            var tracker = new TrackerComponent(container.Analytics);
            var affilate = new AffilateInitialFeature(container.Deeplink, container.Storage);
            // Home, the cart and the checkout steps share one coupon and one minimum.
            var cartFullDetails = new CartFullDetailsController(container, _sessionManager);
            _home = new HomePageController(container, cartFullDetails);
            _cart = new CartPageController(container, cartFullDetails);
            _login = new LoginPageController(container, _sessionManager, tracker);
            _registration = new RegistrationPageController(container, _sessionManager, tracker);
            _checkout1 = new Checkout1PageController(container, tracker);
            _checkout2 = new Checkout2PageController(container, new AutocompleteAddressController(), cartFullDetails, tracker, container.Alert);
            _checkout3 = new Checkout3PageController(container, cartFullDetails, tracker, affilate, container.Alert);
            _orderDetails = new OrderDetailsPageController(container);
            _thankYou = new ThankYouPageController(container);
            _myOrders = new MyOrdersPageController(container, _sessionManager, new RemoteConfig(_sessionManager));
        }

        internal async Task RunAsync()
        {
            var screen = Screen.Home;
            while (true)
            {
                screen = screen switch
                {
                    Screen.Home => await HomeAsync(),
                    Screen.Cart => await CartAsync(),
                    _ => await MyOrdersAsync(),
                };
            }
        }

        /// <summary>
        /// Makes the page the shown one, then runs it until its state completes.
        /// </summary>
        private async Task<Outcome> Show(IPageController page, StoryboardState state, Func<Task> run)
        {
            _activate(page);
            await run();
            return await state.GetResult();
        }

        private async Task<Screen> HomeAsync()
        {
            var state = new HomeState();
            await Show(_home, state, () => _home.RunAsync(state));
            return Screen.Cart;
        }

        private async Task<Screen> CartAsync()
        {
            var state = new CartState();
            if (await Show(_cart, state, () => _cart.RunAsync(state)) == Outcome.Close)
                return Screen.Home;
            var session = _sessionManager.CurrentSession ?? await SignInAsync(showLastStepEarn: true);
            if (session == null)
                return Screen.Cart;
            var payload = await ValidateAsync(session);
            if (payload == null)
                return Screen.Cart;
            var model = new CheckoutParams(session, payload) { GoogleProfile = _googleProfile, FacebookProfile = _facebookProfile };
            return await CheckoutAsync(model);
        }

        /// <summary>
        /// Null when the user leaves the sign-in page.
        /// </summary>
        private async Task<Session?> SignInAsync(bool showLastStepEarn)
        {
            while (true)
            {
                var state = new LoginState();
                switch (await Show(_login, state, () => _login.RunAsync(state, showLastStepEarn)))
                {
                    case Outcome.Close:
                        return null;
                    case Outcome.LoginSuccess:
                        return state.Session;
                    case Outcome.OpenRegistration:
                        var registration = new RegistrationState();
                        if (await Show(_registration, registration, () => _registration.RunAsync(registration, showLastStepEarn)) == Outcome.RegistrationCompleted)
                            return registration.Session;
                        break;
                    case Outcome.AppleSignIn:
                        await _container.AppleSignIn.SignInAsync();
                        break;
                    case Outcome.GoogleSignIn:
                        _googleProfile = await _container.GoogleHelper.SignInAsync() ?? _googleProfile;
                        break;
                    case Outcome.FacebookSignIn:
                        _facebookProfile = await _container.FacebookSdk.Login() ?? _facebookProfile;
                        break;
                }
            }
        }

        /// <summary>
        /// The account as the service has it now; null after an alert when it can't be had.
        /// </summary>
        private async Task<ValidateUserPayload?> ValidateAsync(Session session)
        {
            try
            {
                return await MisalioApi.ValidateUser(session);
            }
            catch (Exception e)
            {
                await _container.Alert.DisplayAlert("Checkout", e.ExtractMessage(), "OK");
                return null;
            }
        }

        /// <summary>
        /// Steps 1 to 3, each Back one step back; leaving step 1 returns to the cart.
        /// </summary>
        private async Task<Screen> CheckoutAsync(CheckoutParams model)
        {
            var step = 1;
            while (step > 0)
            {
                if (step == 1)
                {
                    var state = new CheckoutStep1State();
                    step = await Show(_checkout1, state, () => _checkout1.RunAsync(state, model)) == Outcome.Next ? 2 : 0;
                }
                else if (step == 2)
                {
                    var state = new CheckoutStep2State();
                    step = await Show(_checkout2, state, () => _checkout2.RunAsync(state, model)) == Outcome.Next ? 3 : 1;
                }
                else
                {
                    var state = new CheckoutState();
                    switch (await Show(_checkout3, state, () => _checkout3.RunAsync(state, model)))
                    {
                        case Outcome.Back:
                            step = 2;
                            break;
                        case Outcome.ChangePaypal:
                            // PayPal is linked on the site; the account is read again for the
                            // address it confirms.
                            _container.ExternalApp.OpenBrowser(_sessionManager.AutorizeWebUrl("/user/paypal"));
                            model.Payload = await ValidateAsync(model.Session) ?? model.Payload;
                            break;
                        case Outcome.OpenTerms:
                            _container.ExternalApp.OpenBrowser(MisalioApi.BaseUrl + "/terms");
                            break;
                        case Outcome.OpenOrderDetails:
                            var details = new OrderDetailsState();
                            await Show(_orderDetails, details, () => _orderDetails.RunAsync(details, details.CompleteWithClose));
                            break;
                        case Outcome.OpenThankYou:
                            return await ThankYouAsync(state.ThankYou);
                    }
                }
            }
            return Screen.Cart;
        }

        private async Task<Screen> ThankYouAsync(ThankYouParams sale)
        {
            // The review prompt becomes due with the first sale.
            if (_container.Config.ReviewEnabledTimestamp == 0)
                _container.Config.ReviewEnabledTimestamp = Cfg.CurentTimestamp;
            var state = new ThankYouState();
            return await Show(_thankYou, state, () => _thankYou.RunAsync(state, sale)) == Outcome.OpenMyOrders ? Screen.MyOrders : Screen.Home;
        }

        /// <summary>
        /// The orders list, and an order's web page opened from it, until the list is closed or
        /// the web page leads to the cart.
        /// </summary>
        private async Task<Screen> MyOrdersAsync()
        {
            while (true)
            {
                var state = new MyOrdersState();
                if (await Show(_myOrders, state, () => _myOrders.RunAsync(state, Review())) == Outcome.Close)
                    return Screen.Home;
                var web = new WebOrderPageController(state.OrderId, _container, _sessionManager, null);
                var left = new TaskCompletionSource<Screen>(TaskCreationOptions.RunContinuationsAsynchronously);
                _activate(web);
                await web.Run(() => left.TrySetResult(Screen.MyOrders), () => left.TrySetResult(Screen.MyOrders), Review(), () => left.TrySetResult(Screen.Cart));
                if (await left.Task == Screen.Cart)
                    return Screen.Cart;
            }
        }

        /// <summary>
        /// Asks for a store review once it is due and not yet asked, unless "not now" was answered
        /// in the last 30 days.
        /// </summary>
        private ReviewPresenter Review()
        {
            var config = _container.Config;
            var now = Cfg.CurentTimestamp;
            if (config.IsReviewed || config.ReviewEnabledTimestamp == 0 || config.ReviewEnabledTimestamp > now
                || now - config.LastNotNowTimestamp < NotNowExpirySeconds)
                return ReviewPresenter.Empty;
            return new ReviewPresenter(() =>
            {
                config.IsReviewed = true;
                return _container.ReviewHelper.LaunchReviewAsync();
            });
        }

        /// <summary>
        /// What a page completes. The first CompleteWith call wins and later ones are ignored: the
        /// back key, the back arrow and a button can all fire, and a page may complete before the
        /// user acts. Continuations run later, so the caller of CompleteWith goes on undisturbed.
        /// </summary>
        public abstract class StoryboardState
        {
            private readonly TaskCompletionSource<Outcome> _result = new(TaskCreationOptions.RunContinuationsAsynchronously);

            public Task<Outcome> GetResult() => _result.Task;

            /// <summary>
            /// keep stores what the outcome carries, only when this call wins.
            /// </summary>
            protected void Complete(Outcome outcome, Action? keep = null)
            {
                if (_result.Task.IsCompleted)
                    return;
                keep?.Invoke();
                _result.SetResult(outcome);
            }
        }

        public class HomeState : StoryboardState
        {
            public void CompleteWithOpenCart() => Complete(Outcome.OpenCart);
        }

        public class CartState : StoryboardState
        {
            public void CompleteWithClose() => Complete(Outcome.Close);
            public void CompleteWithCheckout() => Complete(Outcome.Checkout);
        }

        public class LoginState : StoryboardState
        {
            public Session Session { get; private set; }
            public void CompleteWithClose() => Complete(Outcome.Close);
            public void CompleteWithOpenRegistration() => Complete(Outcome.OpenRegistration);
            public void CompleteWithLoginSuccess(Session session) => Complete(Outcome.LoginSuccess, () => Session = session);
            public void CompleteWithAppleSignIn() => Complete(Outcome.AppleSignIn);
            public void CompleteWithGoogleSignIn() => Complete(Outcome.GoogleSignIn);
            public void CompleteWithFacebookSignIn() => Complete(Outcome.FacebookSignIn);
        }

        public class RegistrationState : StoryboardState
        {
            public Session Session { get; private set; }
            public void CompleteWithClose() => Complete(Outcome.Close);
            public void CompleteWithRegistrationCompleted(Session session) => Complete(Outcome.RegistrationCompleted, () => Session = session);
        }

        public class CheckoutStep1State : StoryboardState
        {
            public void CompleteWithBack() => Complete(Outcome.Back);
            public void CompleteWithNext() => Complete(Outcome.Next);
        }

        public class CheckoutStep2State : StoryboardState
        {
            public void CompleteWithBack() => Complete(Outcome.Back);
            public void CompleteWithNext() => Complete(Outcome.Next);
        }

        public class CheckoutState : StoryboardState
        {
            public ThankYouParams ThankYou { get; private set; }
            public void CompleteWithBack() => Complete(Outcome.Back);
            public void CompleteWithChangePaypal() => Complete(Outcome.ChangePaypal);
            public void CompleteWithOpenThankYou(ThankYouParams sale) => Complete(Outcome.OpenThankYou, () => ThankYou = sale);
            public void CompleteWithOpenOrderDetails(Session session) => Complete(Outcome.OpenOrderDetails);
            public void CompleteWithOpenTerms(Session session) => Complete(Outcome.OpenTerms);
        }

        public class OrderDetailsState : StoryboardState
        {
            public void CompleteWithClose() => Complete(Outcome.Close);
        }

        public class ThankYouState : StoryboardState
        {
            public void CompleteWithClose() => Complete(Outcome.Close);
            public void CompleteWithOpenMyOrders() => Complete(Outcome.OpenMyOrders);
        }

        public class MyOrdersState : StoryboardState
        {
            public string OrderId { get; private set; }
            public void CompleteWithClose() => Complete(Outcome.Close);
            public void CompleteWithOpenOrder(string orderId) => Complete(Outcome.OpenOrder, () => OrderId = orderId);
        }

        public class DebugPageState : StoryboardState
        {
            public void CompleteWithClose() => Complete(Outcome.Close);
        }
    }
}
