/*
 * Derives the checkout summary from the coupon stream of a CouponCodeController, which is built
 * over this instance's own MinPriceController. Each exposed observable is a projection of
 * ObserveCouponInfo, whose values always carry a non-null MinPriceDetails, so the Select helpers
 * can dereference it. SelectTotalOfferWithBonus also stores its result in TotalOfferWithBonus,
 * which SetCountryAsync later compares against the country minimum. Coupon saves and removals are
 * passed through to the coupon controller.
 */
namespace CalroVio.NewPages;

using System;
using System.Threading.Tasks;
using Misalio;
using System.Reactive.Linq;
using Utils;

internal class CartFullDetailsController
{
    private readonly CouponCodeController _couponCodeController;
    private readonly MinPriceController _minPriceController;

    public bool IsMinOfferForCountryAccepted { get; private set; }
    public Utils.DollarPrice TotalOfferWithBonus { get; private set; }
    public Utils.DollarPrice MinOfferForCountry { get; private set; }

    public string BonusSource => _couponCodeController.CouponSource;

    private readonly IObservable<(MinCartPriceDetails details, CouponInfo coupon)> _summaryDetails;
    private readonly IObservable<(Utils.DollarPrice totalOffer, Utils.DollarPrice minPrice)> _totalOfferWithBonus;
    private readonly IObservable<string> _checkoutErrorMessage;
    private readonly IObservable<bool> _canCheckout;
    private readonly IObservable<string> _bonusInfo;

    public IObservable<(MinCartPriceDetails details, CouponInfo coupon)> ObserveSummaryDetails() => _summaryDetails;
    public IObservable<(Utils.DollarPrice totalOffer, Utils.DollarPrice minPrice)> ObserveTotalOfferWithBonus() => _totalOfferWithBonus;
    public IObservable<string> ObserveCheckoutErrorMessage() => _checkoutErrorMessage;
    public IObservable<bool> ObserveCanCheckout() => _canCheckout;
    public IObservable<string> ObserveBonusInfo() => _bonusInfo;
    public IObservable<MinCartPriceDetails> ObserveMinPriceDetails() => _minPriceController.ObserveDetails();

    public CartFullDetailsController(MisalioServicesContainer servicesContainer, SessionManager sessionManager)
    {
        _minPriceController = new MinPriceController(servicesContainer);
        _couponCodeController = new CouponCodeController(servicesContainer, sessionManager, _minPriceController);
        // ObserveCouponInfo uses Observable.Create, so each subscriber of each derived stream
        // below starts its own coupon checks. They share only the coupon controller's cache and
        // last result.
        var summary = _couponCodeController.ObserveCouponInfo();
        _summaryDetails = summary.Select(it => (it.MinPriceDetails, it));
        _totalOfferWithBonus = summary
            .Select(it => SelectTotalOfferWithBonus(it.MinPriceDetails, it))
            .DistinctUntilChanged();
        _checkoutErrorMessage = summary.Select(it => SelectCheckoutErrorMessage(it.MinPriceDetails, it));
        _canCheckout = summary.Select(it => SelectCanCheckout(it.MinPriceDetails, it));
        _bonusInfo = summary
            .Select(it => SelectBonusInfo(it.MinPriceDetails, it))
            .DistinctUntilChanged();
    }

    private string SelectBonusInfo(MinCartPriceDetails details, CouponInfo coupon)
    {
        if (coupon == null || coupon.BonusId.IsEmpty())
        {
            return null;
        }

        return $"{coupon.GetPercentStr()} bonus included\n{coupon.Amount.ToUsdString()}";
    }

    private (Utils.DollarPrice totalOffer, Utils.DollarPrice minPrice) SelectTotalOfferWithBonus(MinCartPriceDetails details, CouponInfo coupon)
    {
        // Keeps the last total for SetCountryAsync. It is updated only while _totalOfferWithBonus
        // or _canCheckout has a subscriber.
        TotalOfferWithBonus = details.TotalPrice + coupon.Amount;
        return (TotalOfferWithBonus, details.MinPrice);
    }

    /// <summary>
    /// Checkout needs the quantity to be within MaxQuantity and the total plus bonus to reach the
    /// minimum. For example, a $6 cart with a $1 bonus against an $8 minimum gives false.
    /// </summary>
    private bool SelectCanCheckout(MinCartPriceDetails details, CouponInfo coupon)
    {
        if (details.Quantity > details.MaxQuantity)
        {
            return false;
        }

        var (totalPriceWithBonus, minPrice) = SelectTotalOfferWithBonus(details, coupon);
        if (totalPriceWithBonus.TotalDollars < minPrice.TotalDollars)
        {
            return false;
        }

        return true;
    }

    private string SelectCheckoutErrorMessage(MinCartPriceDetails details, CouponInfo coupon)
    {
        if (details.Quantity > details.MaxQuantity)
        {
            return "You’ve reached the item limit";
        }

        return null;
    }

    internal async Task SetCountryAsync(string country)
    {
        MinOfferForCountry = Utils.DollarPrice.FromDollars(await MisalioApi.MinTotal(country));
        // Uses whatever total the last SelectTotalOfferWithBonus call stored; before any such call
        // the property holds its default value.
        IsMinOfferForCountryAccepted = TotalOfferWithBonus >= MinOfferForCountry;
    }

    internal async Task<CouponInfo> SaveCouponAsync(string code, bool applied, string source)
    {
        return await _couponCodeController.SaveCouponAsync(code, applied, source);
    }

    /// <summary>
    /// Same as SaveCouponAsync, but the caller cannot await it and the resulting CouponInfo is
    /// discarded.
    /// </summary>
    internal async void SaveCoupon(string code, bool applied, string source)
    {
        await _couponCodeController.SaveCouponAsync(code, applied, source);
    }

    internal void RemoveCoupon()
    {
        _couponCodeController.RemoveCoupon();
    }
}
