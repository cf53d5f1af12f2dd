/*
 * Holds settings loaded once a session exists, the request and response shapes exchanged with the
 * server, and helpers for countries, Canadian provinces and postal codes. RemoteConfig loads order
 * statuses after a session appears and until then serves a fallback list with one entry; the cart
 * pricing code reads its SignificantWearLimit. The request and response classes are plain field
 * holders marked for the AKJson serializer, nested to follow the layout of the data. CountryCodes
 * and CanadaStateCodes map between codes and names through StateCodes.Find, and ZipCodes checks a
 * postal code against a regex chosen by country code.
 */
using System.Collections.Generic;
using System.Linq;
using AKJson;

namespace Misalio
{
    public class RemoteConfig
    {
        /// <summary>
        /// Until a fetch succeeds, this returns a list that holds only AllStatuses, so consumers
        /// always have at least the catch-all entry.
        /// </summary>
        public IReadOnlyList<OrderStatus> OrderStatuses => _orderStatuses ?? _emptyOrderStatuses;
        private readonly SessionManager _sessionManager;
        private readonly IReadOnlyList<OrderStatus> _emptyOrderStatuses =
            new List<OrderStatus> { OrderStatus.AllStatuses };
        private IReadOnlyList<OrderStatus> _orderStatuses;

        public RemoteConfig(SessionManager sessionManager)
        {
            _sessionManager = sessionManager;
            // Subscribes first and then runs once now, in case a session already exists.
            _sessionManager.Changed += OnSessionManagerChanged;
            OnSessionManagerChanged();
        }

        /// <summary>
        /// It is async void because it serves as an event handler; it returns at once when there is
        /// no session, and once statuses are loaded, later session changes do nothing.
        /// </summary>
        private async void OnSessionManagerChanged()
        {
            if (_sessionManager.CurrentSession == null)
                return;
            if (_orderStatuses == null)
            {
                await global::Misalio.Misalio.Model.Requests.InternetStatusMonitor.Run2(async () =>
                {
                    // The session is read again inside the delegate, since it may have ended
                    // between the event and this run; in that case the delegate returns false.
                    var session = _sessionManager.CurrentSession;
                    if (session == null)
                        return false;
                    // A null result leaves _orderStatuses unset, so the next session change tries
                    // again, and the delegate still returns true.
                    var statuses = await MisalioApi.GetOrderStatusesAsync(session);
                    if (statuses != null)
                    {
                        var result = new List<OrderStatus>();
                        // The catch-all entry goes first, and null entries or entries with an
                        // empty id or name are skipped.
                        result.Add(OrderStatus.AllStatuses);
                        foreach (var item in statuses)
                        {
                            if (string.IsNullOrEmpty(item?.id))
                                continue;
                            if (string.IsNullOrEmpty(item?.name))
                                continue;
                            result.Add(new OrderStatus(item.id, item.name));
                        }
                        _orderStatuses = result;
                    }
                    return true;
                });
            }
        }

        /// <summary>
        /// Set to ten dollars; the cart allows significant wear only when a book's initial price is
        /// at least this amount.
        /// </summary>
        public static readonly Utils.DollarPrice SignificantWearLimit =
            Utils.DollarPrice.FromDollars(10);
    }

    public struct CartStateRequest
    {
        public readonly int CartState;
        public readonly int Low;
        public readonly int Regular;

        public CartStateRequest(int cartState, int low, int regular)
        {
            CartState = cartState;
            Low = low;
            Regular = regular;
        }

        public readonly string ToParams()
        {
            // The output starts with '&', so it is meant to follow an existing query string. With
            // state 1, low 2 and regular 3 it gives "&cartstate=1&low=2&regular=3".
            return $"&cartstate={CartState}&low={Low}&regular={Regular}";
        }

        /// <summary>
        /// These two values match the convention noted on SubmitV2Request.Product.cartstate, where
        /// 0 is regular and 1 is low.
        /// </summary>
        public const int CartStateLowValue = 1;
        public const int CartStateRegularValue = 0;
    }

    [Serializable(SerializableModes.Fields)]
    public class DefaultRequest
    {
        [Serializable(SerializableModes.Fields)]
        public string token;
        [Serializable(SerializableModes.Fields)]
        public string userId;
    }

    /// <summary>
    /// The class is marked to serialize its public fields, while the nested Product is marked to
    /// serialize properties, which is why Product's members are auto-properties.
    /// </summary>
    [Serializable(SerializableModes.Fields)]
    public class SubmitV2Request
    {
        [Serializable(SerializableModes.Fields)]
        public string userId;
        [Serializable(SerializableModes.Fields)]
        public string token;
        [Serializable(SerializableModes.Fields)]
        public string payType;
        [Serializable(SerializableModes.Fields)]
        public string paypalEmail;
        [Serializable(SerializableModes.Fields)]
        public string bonusId;
        [Serializable(SerializableModes.Fields)]
        public string baseAff;
        [Serializable(SerializableModes.Fields)]
        public string trafficSource;
        [Serializable(SerializableModes.Fields)]
        public string freezeId;
        [Serializable(SerializableModes.Fields)]
        public List<Product> products;

        [Serializable(SerializableModes.Properties)]
        public class Product
        {
            public string isbn13 { get; set; }
            public string condition { get; set; }
            public string edition { get; set; }
            public int qty { get; set; }
            public int cartstate { get; set; } // 0 - regular; 1 - low
        }
    }

    [Serializable(SerializableModes.Properties)]
    public class OrderListRequest
    {
        [Serializable(SerializableModes.Fields)]
        public string token;
        [Serializable(SerializableModes.Fields)]
        public string userId;
        [Serializable(SerializableModes.Fields)]
        public int page;
        /// <summary>
        /// The page size defaults to six unless the caller sets it.
        /// </summary>
        [Serializable(SerializableModes.Fields)]
        public int perPage = 6;
    }

    /// <summary>
    /// The nesting follows the response shape: result holds status, text and a payload that carries
    /// the orders together with pagination data.
    /// </summary>
    [Serializable(SerializableModes.Properties)]
    public class OrderListResponse
    {
        [Serializable(SerializableModes.Fields)]
        public Result result;

        [Serializable(SerializableModes.Fields)]
        public class Result
        {
            [Serializable(SerializableModes.Fields)]
            public string status;
            [Serializable(SerializableModes.Fields)]
            public string text;
            [Serializable(SerializableModes.Fields)]
            public PayloadData payload;

            [Serializable(SerializableModes.Fields)]
            public class ItemData
            {
                [Serializable(SerializableModes.Fields)]
                public string isbn13;
                [Serializable(SerializableModes.Fields)]
                public string title;
                [Serializable(SerializableModes.Fields)]
                public int count;
                [Serializable(SerializableModes.Fields)]
                public double price;
                [Serializable(SerializableModes.Fields)]
                public int openedDisputeMessages;
                [Serializable(SerializableModes.Fields)]
                public int closedDisputeMessages;
            }

            [Serializable(SerializableModes.Fields)]
            public class OrderData
            {
                [Serializable(SerializableModes.Fields)]
                public string orderId;
                [Serializable(SerializableModes.Fields)]
                public string shipBy;
                [Serializable(SerializableModes.Fields)]
                public string status;
                [Serializable(SerializableModes.Fields)]
                public string statusV2;
                [Serializable(SerializableModes.Fields)]
                public double price;
                [Serializable(SerializableModes.Fields)]
                public string orderPlaced;
                [Serializable(SerializableModes.Fields)]
                public bool allowToRecalculate;
                [Serializable(SerializableModes.Fields)]
                public List<ItemData> items;
            }

            [Serializable(SerializableModes.Fields)]
            public class PaginationData
            {
                [Serializable(SerializableModes.Fields)]
                public int current_page;
                [Serializable(SerializableModes.Fields)]
                public int per_page;
                [Serializable(SerializableModes.Fields)]
                public int total;
                [Serializable(SerializableModes.Fields)]
                public int total_pages;
            }

            [Serializable(SerializableModes.Fields)]
            public class PayloadData
            {
                [Serializable(SerializableModes.Fields)]
                public List<OrderData> orders;
                [Serializable(SerializableModes.Fields)]
                public PaginationData pagination;
            }
        }
    }

    /// <summary>
    /// Uses the same envelope of status, text and payload as the other responses, here with a list
    /// of suggestions.
    /// </summary>
    [Serializable(SerializableModes.Fields)]
    public class AddressAutocompleteResponse
    {
        [Serializable(SerializableModes.Fields)]
        public Result result;

        [Serializable(SerializableModes.Fields)]
        public class Payload
        {
            [Serializable(SerializableModes.Fields)]
            public string description;
            [Serializable(SerializableModes.Fields)]
            public string city;
            [Serializable(SerializableModes.Fields)]
            public string state;
            [Serializable(SerializableModes.Fields)]
            public string country;

            [Serializable(SerializableModes.Fields)]
            public string place_id;
        }

        [Serializable(SerializableModes.Fields)]
        public class Result
        {
            [Serializable(SerializableModes.Fields)]
            public string status;
            [Serializable(SerializableModes.Fields)]
            public string text;
            [Serializable(SerializableModes.Fields)]
            public List<Payload> payload;
        }
    }

    /// <summary>
    /// Unlike the other responses, the payload here is a single object that holds one zip, not a
    /// list.
    /// </summary>
    [Serializable(SerializableModes.Fields)]
    public class ZipCodeResponse
    {
        [Serializable(SerializableModes.Fields)]
        public Result result;

        [Serializable(SerializableModes.Fields)]
        public class Payload
        {
            [Serializable(SerializableModes.Fields)]
            public string zip;
        }

        [Serializable(SerializableModes.Fields)]
        public class Result
        {
            [Serializable(SerializableModes.Fields)]
            public string status;
            [Serializable(SerializableModes.Fields)]
            public string text;
            [Serializable(SerializableModes.Fields)]
            public Payload payload;
        }
    }

    /// <summary>
    /// Uses the same envelope again, with the payload as a list of id and name pairs.
    /// </summary>
    [Serializable(SerializableModes.Fields)]
    public class OrderStatusesResponse
    {
        [Serializable(SerializableModes.Fields)]
        public Result result;

        [Serializable(SerializableModes.Fields)]
        public class Payload
        {
            [Serializable(SerializableModes.Fields)]
            public string id;
            [Serializable(SerializableModes.Fields)]
            public string name;
        }

        [Serializable(SerializableModes.Fields)]
        public class Result
        {
            [Serializable(SerializableModes.Fields)]
            public string status;
            [Serializable(SerializableModes.Fields)]
            public string text;
            [Serializable(SerializableModes.Fields)]
            public List<Payload> payload;
        }
    }

    public static class CountryCodes
    {
        public const string USACode = "USA";
        public const string CanadaCode = "CA";
        /// <summary>
        /// Maps each country code to its display name; only USA uses the same string for its code
        /// and its name.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, string> All =
            new Dictionary<string, string>
            {
                {USACode, "USA"},
                {CanadaCode, "Canada"}
            };

        /// <summary>
        /// Built once from the dictionary values when the type initializes.
        /// </summary>
        public static readonly IReadOnlyList<string> AllNames = All.Values.ToList();

        /// <summary>
        /// Passes the value selector first and the key selector second, the reverse of
        /// GetCodeOrUSA, so the two look up in opposite directions; a null from Find is returned as
        /// is.
        /// </summary>
        internal static string GetNameOrNull(string country)
        {
            return StateCodes.Find(
                All,
                country,
                (p) => p.Value,
                (p) => p.Key);
        }

        /// <summary>
        /// Any null from Find becomes USACode, so callers always get a non-null string.
        /// </summary>
        internal static string GetCodeOrUSA(string country)
        {
            return StateCodes.Find(
                All,
                country,
                (p) => p.Key,
                (p) => p.Value) ?? CountryCodes.USACode;
        }
    }

    public static class CanadaStateCodes
    {
        public static readonly IReadOnlyDictionary<string, string> All =
            new Dictionary<string, string>
            {
                {"AB", "ALBERTA"},
                {"BC", "BRITISH COLUMBIA"},
                {"MB", "MANITOBA"},
                {"NB", "NEW BRUNSWICK"},
                {"NL", "NEWFOUNDLAND and LABRADOR "},
                {"NT", "NORTHWEST TERRITORIES"},
                {"NS", "NOVA SCOTIA"},
                {"NU", "NUNAVUT"},
                {"ON", "ONTARIO"},
                {"PE", "PRINCE EDWARD ISLAND"},
                {"QC", "QUEBEC"},
                {"SK", "SASKATCHEWAN"},
                {"YT", "YUKON"}
            };

        public static readonly IReadOnlyList<string> AllNames = All.Values.ToList();

        /// <summary>
        /// Matches on the province name and returns its code.
        /// </summary>
        internal static string GetCode(string name)
        {
            return StateCodes.Find(
                All,
                name,
                (p) => p.Key,
                (p) => p.Value);
        }

        /// <summary>
        /// Passes its selectors in the reverse order from GetCode, so it maps the other way, and
        /// unlike CountryCodes.GetCodeOrUSA it adds no fallback.
        /// </summary>
        internal static string GetName(string code)
        {
            return StateCodes.Find(
                All,
                code,
                (p) => p.Value,
                (p) => p.Key);
        }
    }

    public class OrderStatus
    {
        /// <summary>
        /// A null Id marks the catch-all entry, which RemoteConfig places first in both the
        /// fallback list and the loaded list.
        /// </summary>
        public static readonly OrderStatus AllStatuses = new OrderStatus(id: null, name: "All statuses");
        public readonly string Id;
        public readonly string Name;

        public OrderStatus(string id, string name)
        {
            Id = id;
            Name = name;
        }
    }

    public class ZipCodes
    {
        /// <summary>
        /// Both patterns are built once when the type initializes and are shared by all calls.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex _regexZipUSA = CreateZipUSA();
        private static readonly System.Text.RegularExpressions.Regex _regexZipCanada = CreateZipCanada();
        private static System.Text.RegularExpressions.Regex CreateZipUSA()
        {
            // Accepts five digits, optionally followed by a space or hyphen and four more digits,
            // as in 12345 or 12345-6789; the anchors reject any extra characters.
            return new System.Text.RegularExpressions.Regex("^\\d{5}([ \\-]\\d{4})?$|^\\d{5}$", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.ExplicitCapture);
        }
        private static System.Text.RegularExpressions.Regex CreateZipCanada()
        {
            // Matches letter, digit, letter, an optional single space, then digit, letter, digit,
            // with each letter taken from a restricted set; because of IgnoreCase, a1b 2c3 passes
            // as well as A1B 2C3.
            return new System.Text.RegularExpressions.Regex("^[ABCEGHJKLMNPRSTVXY]\\d[ABCEGHJ-NPRSTV-Z][ ]?\\d[ABCEGHJ-NPRSTV-Z]\\d$", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.ExplicitCapture);
        }

        /// <summary>
        /// country must be a code such as CountryCodes.CanadaCode, not a display name, so passing
        /// Canada returns false; any other country, and a zip that StringExtensions.IsEmpty reports
        /// as empty, also give false.
        /// </summary>
        public static bool IsValidForCountry(string country, string zip)
        {
            if (Utils.StringExtensions.IsEmpty(zip))
                return false;
            System.Text.RegularExpressions.Regex regex;
            switch (country)
            {
                case CountryCodes.USACode:
                    regex = _regexZipUSA;
                    break;
                case CountryCodes.CanadaCode:
                    regex = _regexZipCanada;
                    break;
                default:
                    return false;
            }
            if (regex == null)
                return false;
            var match = regex.Match(zip);
            return match.Success && match.Length > 0;
        }
    }
}
