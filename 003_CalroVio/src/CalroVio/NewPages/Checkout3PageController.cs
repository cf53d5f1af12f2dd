/*
 * Drives the third checkout step. RunAsync picks the payout method from the user's country and
 * confirmed PayPal email, then refreshes cart offers to fill the book strip. It then subscribes to
 * the cart-details streams and waits until the storyboard state completes. The page widget calls
 * back into the public and internal methods on taps, and each navigation choice ends the step
 * through one of the CompleteWith methods on the shared _state. SellBooks validates the order and
 * submits it through MisalioApi; on success it opens the thank-you step and clears cart, coupon,
 * affiliate, freeze and book-info data. RunAsync must run first, because every handler reads the
 * _state and _checkoutParams it stores.
 */
using Misalio;
using Misalio.Core.Models;
using Misalio.Core.Services;
using Misalio.Model;
using Misalio.Storyboards;
using Services;
using Utils;
using static System.Threading.Tasks.Task;

namespace CalroVio.NewPages;

internal class Checkout3PageController : DefaultPageControllerBase
{
    private static readonly Logger Log = CalroVioLoggerBuilder.Get();

    private readonly Checkout3PageWidget _page;

    private readonly MisalioServicesContainer _servicesContainer;
    private readonly CartFullDetailsController _cartFullDetailsController;
    private readonly TrackerComponent _eventTracker;
    private readonly AffilateInitialFeature _affilateInitialFeature;
    private readonly IAlertService _alertService;
    private readonly CartWithPricesViewModel _cartWithPrices;
    private readonly IBookInfoService _bookInfoService;
    public override DefaultPageWidgetBase Page => _page;
    private MainStoryboardTemplate2.CheckoutState _state;
    private CheckoutParams _checkoutParams;
    private string _paypalEmail;
    /// <summary>
    /// Holds the coupon bonus id from the latest summary emission, or null when the summary has no
    /// coupon; SellBooks copies it before submitting.
    /// </summary>
    private string _bonusId;

    public Checkout3PageController(
        MisalioServicesContainer servicesContainer,
        CartFullDetailsController cartFullDetailsController,
        TrackerComponent eventTracker,
        AffilateInitialFeature affilateInitialFeature,
        IAlertService alertService)
    {
        _servicesContainer = servicesContainer;
        _cartFullDetailsController = cartFullDetailsController;
        _eventTracker = eventTracker;
        _affilateInitialFeature = affilateInitialFeature;
        _alertService = alertService;
        _cartWithPrices = servicesContainer.CartWithPrices;
        _bookInfoService = servicesContainer.BookInfo;
        _page = new(servicesContainer.ImageRepository, servicesContainer.PlatformInfo)
        {
            Listener = this
        };
    }

    internal async Task RunAsync(MainStoryboardTemplate2.CheckoutState state, CheckoutParams checkoutParams)
    {
        _state = state;
        _checkoutParams = checkoutParams;

        // An unconfirmed PayPal email is replaced by an empty string, so every later IsEmail check
        // treats it as missing.
        _paypalEmail = checkoutParams.Payload.data.paypalEmailConfirmed ? checkoutParams.Payload.data.paypalEmail : "";

        // Canadian users ("CA") get PayPal only and the check button is hidden. With no valid
        // email the step ends at once, either to change PayPal (confirm) or going back (cancel),
        // and the method returns without awaiting the state result below.
        if (checkoutParams.User.country == "CA")
        {
            _page.IsCheckMethodAvailable = false;
            _page.IsPaypalMethod = true;
            if (!_paypalEmail.IsEmail())
            {
                if (await _alertService.DisplayAlert(
                        "Connect your PayPal account",
                        "Please link your PayPal account to receive payments from MisaLio.",
                        "Connect PayPal", "Cancel")
                   )
                    _state.CompleteWithChangePaypal();
                else
                    _state.CompleteWithBack();
                return;
            }
        }
        else
        {
            _page.IsCheckMethodAvailable = true;
            // Elsewhere PayPal starts selected only when the email is valid and the saved
            // Checkout_IsPaypalMethod preference is true; otherwise check is shown as selected.
            _page.IsPaypalMethod = _paypalEmail.IsEmail() && _servicesContainer.Config.Checkout_IsPaypalMethod;
        }

        _page.PayPalEmail = _paypalEmail;

        // The agreement box is cleared on each run, so SellBooks does nothing until the user ticks
        // it again.
        _page.IsAgreed = false;
        using (LoadingUsing())
        {
            await _cartWithPrices.RefreshOffersAsync();

            List<(string ImageUrl, string Title)> elems = [];
            foreach (var it in _cartWithPrices.Items)
            {
                elems.Add((it.Desc.ImageUrl, it.Desc.Title));
            }

            _page.SetBooks(elems);
        }


        // These subscriptions push coupon, total-offer and bonus-text updates to the page while it
        // is shown. They are disposed when RunAsync returns, that is after state.GetResult()
        // completes.
        using var summary = _cartFullDetailsController.ObserveSummaryDetails().Subscribe(it =>
        {
            _bonusId = it.coupon?.BonusId;
            _page.SetCouponInfo(it.coupon);
        });
        using var offer = _cartFullDetailsController.ObserveTotalOfferWithBonus().Subscribe(it =>
        {
            _page.OfferPrice = it.totalOffer.ToUsdStringWithCode();
        });

        using var bonus = _cartFullDetailsController.ObserveBonusInfo().Subscribe(it =>
        {
            _page.BonusDescription = it;
        });
        await state.GetResult();
    }

    /// <summary>
    /// Hardware back behaves like the back arrow; returning true reports the event as handled.
    /// </summary>
    public override bool HardwareClose()
    {
        _state.CompleteWithBack();
        return true;
    }

    public void IsAgreedChanged()
    {
        _eventTracker.TrackEvent("IAgreePressed", "selected", _page.IsAgreed);
    }

    public void UseCheckPayment()
    {
        _eventTracker.TrackEvent("CheckSelected");

        // Choosing check stores the preference in config, so the next run for a non-CA user starts
        // with check selected.
        _servicesContainer.Config.Checkout_IsPaypalMethod = false;

        _page.IsPaypalMethod = false;
    }

    /// <summary>
    /// PayPal can only be selected with a valid confirmed email. Otherwise confirming the alert
    /// leaves checkout to change PayPal, and cancelling keeps the current method unchanged.
    /// </summary>
    public async void UsePaypalPayment()
    {
        _eventTracker.TrackEvent("PaypalSelected");

        if (_paypalEmail.IsEmail())
        {
            _servicesContainer.Config.Checkout_IsPaypalMethod = true;
            _page.IsPaypalMethod = true;
            return;
        }

        if (await _alertService.DisplayAlert(null,
                "PayPal email has not been confirmed, go to the website for confirmation", "Confirm", "Cancel"))
            _state.CompleteWithChangePaypal();
    }

    internal void ChangePaypalEmail()
    {
        _state.CompleteWithChangePaypal();
    }

    internal void Back()
    {
        _state.CompleteWithBack();
    }

    internal async void SellBooks()
    {
        // Taps are ignored until the agreement box is ticked.
        if (!_page.IsAgreed) return;

        Session session = _checkoutParams.Session;
        // The bonus id is copied before any await, so tracking and the submit request use the same
        // value even if a later summary emission changes _bonusId.
        var bonusId = _bonusId;
        TrackPressed(bonusId);
        
        try
        {
            using (LoadingUsing())
            {
                await Delay(1);
                await _cartFullDetailsController.SetCountryAsync(_checkoutParams.User.country);
                // Both validation failures throw, so their messages reach the user through the
                // alert in the catch block.
                if (!_cartFullDetailsController.IsMinOfferForCountryAccepted)
                    throw new Exception("Order minimum total is " +
                                        _cartFullDetailsController.MinOfferForCountry.ToUsdStringWithCode());
                if (_page.IsPaypalMethod && !_paypalEmail.IsEmail())
                    throw new Exception("PayPal email is incorrect");
                List<SubmitV2Request.Product> products = [];
                foreach (var it in _cartWithPrices.Items)
                {
                    // Every cart item is sent as the Regular edition with its own condition,
                    // ISBN-13, quantity and cart state.
                    SubmitV2Request.Product product = new()
                    {
                        edition = MisalioApi.GetApiEdition(EditionTypes.Regular),
                        condition = MisalioApi.GetApiCondition(it.Condition),
                        isbn13 = it.ISBN13.Value,
                        qty = it.Quantity,
                        cartstate = it.CartState.Value,
                    };
                    products.Add(product);
                }

                // payType is "paypal" or "check" from the page's current selection; paypalEmail is
                // sent either way and may be empty for check.
                SubmitResponse.Result.Payload result = await MisalioApi.SubmitV2(new()
                {
                    bonusId = bonusId,
                    paypalEmail = _paypalEmail,
                    payType = _page.IsPaypalMethod ? "paypal" : "check",
                    token = session.token,
                    userId = session.userId,
                    baseAff = _affilateInitialFeature.GetAfk(),
                    trafficSource = _affilateInitialFeature.GetTrafficSource(),
                    freezeId = _servicesContainer.Freeze.GetId(),
                    products = products
                }, _servicesContainer.Config.MarketRef);
                // The thank-you step gets the total offer including bonus in dollars and the
                // returned order id; the state is completed before the cleanup below runs.
                _state.CompleteWithOpenThankYou(new(session,
                    _cartFullDetailsController.TotalOfferWithBonus.TotalDollars,
                    result.orderId));
                // Subscribing and disposing at once tracks a price only if the observable delivers
                // a value during Subscribe.
                _cartFullDetailsController.ObserveSummaryDetails()
                    .Subscribe(it => _eventTracker.TrackPriceInCheckout(it.details.TotalPrice)).Dispose();
                _eventTracker.TrackPriceValue(_cartFullDetailsController.TotalOfferWithBonus);
                // After a successful order the coupon, cart, affiliate values, freeze id and
                // book-info cache are cleared, so the next sale starts fresh.
                _cartFullDetailsController.RemoveCoupon();
                _eventTracker.TrackSellBooksSuccess();
                _servicesContainer.Cart.Clear();
                _affilateInitialFeature.ConsumeAfk();
                _affilateInitialFeature.ConsumeTrafficSource();
                _servicesContainer.Freeze.Clear();
                _servicesContainer.BookInfo.ClearCache();
            }
        }
        catch (Exception e)
        {
            // Any failure, including the two validation messages, is logged, tracked and shown in
            // an alert titled Submit. A failure before CompleteWithOpenThankYou leaves the user on
            // checkout.
            Log.Error(e);
            _eventTracker.TrackSellBooksFailed();
            await _alertService.DisplayAlert("Submit", e.Message, "OK");
        }
    }

    /// <summary>
    /// Errors while reading notification reactions or tracking are logged and swallowed, so they
    /// never stop the submit that follows.
    /// </summary>
    private void TrackPressed(string bonusId)
    {
        try
        {
            var notificationsAllowed = _servicesContainer.Notifications.NotificationReactions.Any(it =>
                it.Reaction == ReactionEnum.AllowNotifications);
            _eventTracker.TrackSellBooksPressed(notificationsAllowed, bonusId.IsNotEmpty(), _cartFullDetailsController.BonusSource);
        }
        catch (Exception e)
        {
            Log.Error(e);
        }
    }

    internal void ChangeBonus()
    {
        _cartFullDetailsController.SaveCoupon(_page.CouponCode, false, "checkout");
    }

    internal async void ApplyBonus()
    {
        // An empty BonusId in the result puts focus back in the coupon field so the user can
        // retype the code.
        var info = await _cartFullDetailsController.SaveCouponAsync(_page.CouponCode, true, "checkout");
        if (info.BonusId.IsEmpty())
            _page.CouponCodeFocused = true;
    }

    internal void RemoveBonus()
    {
        _cartFullDetailsController.RemoveCoupon();
    }

    internal void ShowMore()
    {
        _eventTracker.TrackEvent("ShowMoreButtonPressed");
        _state.CompleteWithOpenOrderDetails(_checkoutParams.Session);
    }

    internal void OpenSellingPolicy()
    {
        _eventTracker.TrackEvent("BookSellingPolicyPressed");
        _state.CompleteWithOpenTerms(_checkoutParams.Session);
    }
}
