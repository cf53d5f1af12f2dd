using System;
using Services;

namespace Misalio
{
    /// <summary>
    /// The app's settings and remembered choices, every one kept in storage. Bools and
    /// timestamps go through the storage's doubles, which hold Unix seconds exactly.
    /// </summary>
    public class Cfg
    {
        private readonly IStorage _storage;

        public Cfg(IStorage storage)
        {
            _storage = storage;
        }

        /// <summary>
        /// Now, in Unix seconds, the unit of the timestamps below.
        /// </summary>
        public static long CurentTimestamp => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        /// <summary>
        /// The store's install reference, sent with registrations and orders; empty when the store
        /// gave none.
        /// </summary>
        public string MarketRef => _storage.LoadString("Cfg.MarketRef", "");

        public bool IsReviewed
        {
            get => GetBool("Cfg.IsReviewed");
            set => SetBool("Cfg.IsReviewed", value);
        }

        /// <summary>
        /// From when the review prompt may be shown; 0 while it is not due.
        /// </summary>
        public long ReviewEnabledTimestamp
        {
            get => (long)_storage.LoadDouble("Cfg.ReviewEnabledTimestamp", 0);
            set => _storage.SaveDouble("Cfg.ReviewEnabledTimestamp", value);
        }

        /// <summary>
        /// When the user last answered "not now" to the review prompt.
        /// </summary>
        public long LastNotNowTimestamp
        {
            get => (long)_storage.LoadDouble("Cfg.LastNotNowTimestamp", 0);
            set => _storage.SaveDouble("Cfg.LastNotNowTimestamp", value);
        }

        public bool Checkout_IsPaypalMethod
        {
            get => GetBool("Cfg.Checkout_IsPaypalMethod");
            set => SetBool("Cfg.Checkout_IsPaypalMethod", value);
        }

        /// <summary>
        /// The coupon code shared by the cart and checkout pages, with whether it is applied and
        /// which page it came from.
        /// </summary>
        public string? SharedBonusCode
        {
            get => _storage.LoadString("Cfg.SharedBonusCode", null);
            set => _storage.SaveString("Cfg.SharedBonusCode", value);
        }

        public bool SharedBonusCodeApplied
        {
            get => GetBool("Cfg.SharedBonusCodeApplied");
            set => SetBool("Cfg.SharedBonusCodeApplied", value);
        }

        public string? SharedBonusCodeSource
        {
            get => _storage.LoadString("Cfg.SharedBonusCodeSource", null);
            set => _storage.SaveString("Cfg.SharedBonusCodeSource", value);
        }

        private bool GetBool(string key) => _storage.LoadDouble(key, 0) != 0;

        private void SetBool(string key, bool value) => _storage.SaveDouble(key, value ? 1 : 0);
    }
}
