/*
 * Turns the shared bonus code settings and the current cart totals into a stream of CouponInfo
 * values. A session change, save or removal pushes a new CouponSourceInfo into _couponSourceInfo.
 * Each ObserveCouponInfo subscriber re-checks the coupon when the source or the cart price details
 * change, and calls the server only for an applied code with a signed-in session. SaveCouponAsync
 * writes the settings first, then awaits the check started by its own source. The TimeoutCache and
 * _lastCouponInfo are shared by all subscribers.
 */
namespace CalroVio.NewPages;

using System;
using System.Threading.Tasks;
using Misalio;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Disposables;
using Utils;

internal class CouponCodeController
{
    public string CouponSource
    {
        get => _servicesContainer.Config.SharedBonusCodeSource;
        private set => _servicesContainer.Config.SharedBonusCodeSource = value;
    }

    private readonly MisalioServicesContainer _servicesContainer;
    private readonly SessionManager _sessionManager;
    private readonly IObservable<MinCartPriceDetails> _cartPrice;

    /// <summary>
    /// Server answers keyed by user, code, cart total and item count, built with a two-minute
    /// timeout; any cart change forms a new key.
    /// </summary>
    private readonly TimeoutCache<(string userId, string couponName, Utils.DollarPrice cartPrice, int cartQuantity), CouponInfo> _cache =
        new(TimeSpan.FromMinutes(2));

    /// <summary>
    /// Latest server answer, emitted as an interim value while a new request is running.
    /// </summary>
    private CouponInfo _lastCouponInfo;

    private class CouponSourceInfo
    {
        public readonly Session Session;
        public readonly string Code;
        public readonly bool Applied;
        public readonly TaskCompletionSource<CouponInfo> Completion;

        public CouponSourceInfo(Session session, string code, bool applied, TaskCompletionSource<CouponInfo> completion)
        {
            Session = session;
            Code = code;
            Applied = applied;
            Completion = completion;
        }

        /// <summary>
        /// Every field is compared by reference. Each save brings a new TaskCompletionSource, so it
        /// always differs from the previous source. A session event that leaves session, code and
        /// applied unchanged, with no completion, counts as equal and starts no check.
        /// </summary>
        public static bool Equals(CouponSourceInfo a, CouponSourceInfo b)
        {
            if (a == b)
            {
                return true;
            }

            if (a == null || b == null)
            {
                return false;
            }

            return a.Session == b.Session
                && a.Code == b.Code
                && a.Applied == b.Applied
                && a.Completion == b.Completion;
        }
    }

    private readonly BehaviorSubject<CouponSourceInfo> _couponSourceInfo = new(null);

    public CouponCodeController(
        MisalioServicesContainer servicesContainer,
        SessionManager sessionManager,
        MinPriceController minPriceController)
    {
        _servicesContainer = servicesContainer;
        _sessionManager = sessionManager;
        _cartPrice = minPriceController.ObserveDetails();

        _sessionManager.Changed += () => UpdateCouponInfoSource(null);
        UpdateCouponInfoSource(null);

        // When a newer source arrives, the previous source's completion is resolved with null, so
        // a superseded SaveCouponAsync caller does not wait forever. TrySetResult does nothing if
        // a result is already set.
        var lost = (CouponSourceInfo)null;
        _couponSourceInfo
            .Subscribe(it =>
            {
                lost?.Completion?.TrySetResult(null);
                lost = it;
            });
    }

    private void UpdateCouponInfoSource(TaskCompletionSource<CouponInfo> completion)
    {
        var code = _servicesContainer.Config.SharedBonusCode;
        var applied = _servicesContainer.Config.SharedBonusCodeApplied;
        var session = _sessionManager.CurrentSession;
        _couponSourceInfo.OnNext(new CouponSourceInfo(session, code, applied, completion));
    }

    public IObservable<CouponInfo> ObserveCouponInfo() => Observable
        .Create<CouponInfo>(obs =>
        {
            var source = (CouponSourceInfo)null;
            var minPriceDetails = (MinCartPriceDetails)null;

            // Snapshots the source and cart first; if either changes while the server call runs,
            // the result or error is discarded and null is returned.
            async Task<CouponInfo> CheckCoupon()
            {
                var localMinPriceDetails = minPriceDetails;
                var localSource = source;
                // Until the cart stream has given a value there is nothing to price; any
                // completion waiting on this check then resolves with null.
                if (localMinPriceDetails == null)
                {
                    return null;
                }

                // Code and applied flag are read from the settings at run time, not from the
                // snapshotted source.
                var code = _servicesContainer.Config.SharedBonusCode;
                // With no code the result is an empty coupon; an unapplied code is reported back
                // without a server call.
                if (string.IsNullOrEmpty(code))
                {
                    var result = CouponInfo.FromEmpty(localMinPriceDetails);
                    obs.OnNext(result);
                    return result;
                }

                var applied = _servicesContainer.Config.SharedBonusCodeApplied;
                if (!applied)
                {
                    var result = CouponInfo.FromCode(localMinPriceDetails, code, applied);
                    obs.OnNext(result);
                    return result;
                }

                try
                {
                    var session = _sessionManager.CurrentSession;
                    if (session == null)
                    {
                        var result = CouponInfo.FromCode(localMinPriceDetails, code, applied, "Please sign in or register to apply the coupon code");
                        obs.OnNext(result);
                        return result;
                    }

                    var itemsCount = localMinPriceDetails.Quantity;
                    var totalPrice = localMinPriceDetails.TotalPrice;
                    var key = (session.userId, code, totalPrice, itemsCount);
                    if (_cache.TryGetValue(key, out var cached))
                    {
                        obs.OnNext(cached);
                        return cached;
                    }

                    if (_lastCouponInfo != null)
                    {
                        obs.OnNext(_lastCouponInfo);
                    }

                    var promo = await MisalioApi.CheckPromo(code, session.userId, totalPrice.TotalDollars, itemsCount);
                    if (localSource != source || localMinPriceDetails != minPriceDetails)
                    {
                        return null;
                    }

                    var bonusAmount = DollarPrice.FromDollars(promo.bonusAmount);
                    var couponInfo = new CouponInfo(
                        localMinPriceDetails,
                        promo.bonusId,
                        code,
                        bonusAmount,
                        totalPrice,
                        null,
                        applied);
                    _cache.SetValue(key, couponInfo);
                    _lastCouponInfo = couponInfo;

                    obs.OnNext(couponInfo);
                    return couponInfo;
                }
                catch (Exception ex)
                {
                    if (localSource != source || localMinPriceDetails != minPriceDetails)
                    {
                        return null;
                    }

                    // The exception message becomes ErrorMessage, with a zero amount.
                    var result = CouponInfo.FromCode(localMinPriceDetails, code, applied, ex.Message);
                    obs.OnNext(result);
                    return result;
                }
            }

            // Hands the result, possibly null, to the completion of the source that triggered the
            // check; cart-triggered checks pass no completion.
            async void CheckCouponAndComplete(TaskCompletionSource<CouponInfo> completion)
            {
                var result = await CheckCoupon();
                completion?.TrySetResult(result);
            }

            return new System.Reactive.Disposables.CompositeDisposable()
            {
                _couponSourceInfo.Subscribe(it =>
                {
                    // Equal values are ignored, so a replayed or repeated source or cart starts no
                    // new check.
                    if (!CouponSourceInfo.Equals(source, it))
                    {
                        source = it;
                        CheckCouponAndComplete(it?.Completion);
                    }
                }),
                _cartPrice.Subscribe(it =>
                {
                    if (!MinCartPriceDetails.Equals(minPriceDetails, it))
                    {
                        minPriceDetails = it;
                        CheckCouponAndComplete(null);
                    }
                }),
            };
        });

    /// <summary>
    /// The settings must be written before the source is pushed, because CheckCoupon reads them
    /// from config. The task resolves with the check's result, or with null if the check was
    /// superseded or had no cart yet.
    /// </summary>
    public async Task<CouponInfo> SaveCouponAsync(string code, bool applied, string source)
    {
        _servicesContainer.Config.SharedBonusCode = code;
        _servicesContainer.Config.SharedBonusCodeApplied = applied;
        CouponSource = source;
        var completion = new TaskCompletionSource<CouponInfo>();
        UpdateCouponInfoSource(completion);
        return await completion.Task;
    }

    /// <summary>
    /// Pushes a source without a completion; subscribers then emit an empty coupon.
    /// </summary>
    public void RemoveCoupon()
    {
        _servicesContainer.Config.SharedBonusCode = null;
        _servicesContainer.Config.SharedBonusCodeApplied = false;
        CouponSource = null;
        UpdateCouponInfoSource(null);
    }
}
