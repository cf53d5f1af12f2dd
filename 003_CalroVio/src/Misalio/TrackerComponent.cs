using System;
using System.Globalization;
using System.Linq;
using Services;
using Utils;

namespace Misalio
{
    /// <summary>
    /// The app's analytics events. Tracking never throws: a failing sink must not break the page
    /// action that reports to it.
    /// </summary>
    public class TrackerComponent
    {
        private static readonly Logger Log = MisalioCoreLoggerBuilder.Get();

        private readonly IAnalyticsService _analytics;

        public TrackerComponent(IAnalyticsService analytics)
        {
            _analytics = analytics;
        }

        /// <summary>
        /// keyValues are parameter names and values in turn; values are written invariantly and
        /// bools in lower case, e.g. ("Registered", "success", true) sends success=true.
        /// </summary>
        public void TrackEvent(string eventName, params object[] keyValues)
        {
            var pairs = Enumerable.Range(0, keyValues.Length / 2)
                .Select(i => (keyValues[2 * i].ToString(), ToText(keyValues[2 * i + 1])))
                .ToArray();
            Track(eventName, pairs);
        }

        public void TrackPriceInCheckout(DollarPrice price) =>
            Track("PriceInCheckout", ("price", ToText(price.TotalDollars)));

        /// <summary>
        /// The value of a completed sale, coupon included, in US dollars.
        /// </summary>
        public void TrackPriceValue(DollarPrice price) =>
            Track("SellBooksValue", ("value", ToText(price.TotalDollars)), ("currency", "USD"));

        public void TrackSellBooksSuccess() => Track("SellBooksSuccess");

        public void TrackSellBooksFailed() => Track("SellBooksFailed");

        public void TrackSellBooksPressed(bool notificationsAllowed, bool hasCoupon, string couponSource) =>
            Track("SellBooksPressed",
                ("notifications_allowed", ToText(notificationsAllowed)),
                ("has_coupon", ToText(hasCoupon)),
                ("coupon_source", couponSource ?? ""));

        private void Track(string eventName, params (string, string)[] args)
        {
            try
            {
                _analytics.Track(eventName, args);
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        private static string ToText(object value) => value switch
        {
            bool b => b ? "true" : "false",
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => value?.ToString() ?? ""
        };
    }
}
