using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using AKJson;
using Misalio.Core.Models;
using Misalio.Responses;
using Utils;

namespace Misalio
{
    /// <summary>
    /// A refusal or error told by the service; its message is the service's text for the user.
    /// </summary>
    public class MisalioApiException : Exception
    {
        public MisalioApiException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The Misalio web API over HTTP and JSON. The base URL is the MISALIO_API setting, so runs and
    /// tests can point the app at a local server. A refusal throws MisalioApiException; a request
    /// that gets no answer throws the transport's exception, which IsNoInternetConnection
    /// recognises.
    /// </summary>
    public static class MisalioApi
    {
        private const string DefaultBaseUrl = "https://misalio.com";

        private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(30) };

        /// <summary>
        /// Read on every call, so a changed setting applies to the next request.
        /// </summary>
        public static string BaseUrl =>
            (Environment.GetEnvironmentVariable("MISALIO_API") is { Length: > 0 } url ? url : DefaultBaseUrl).TrimEnd('/');

        /// <summary>
        /// host[:port] of the base URL, e.g. "misalio.com".
        /// </summary>
        public static string Host => new Uri(BaseUrl).Authority;

        public static async Task<LoginPayload> Login(string email, string password) =>
            (await PostAsync<ApiResponse<LoginPayload>>("/api/login", new { email, password })).result.payload;

        public static Task Register(string email, string password, string marketRef) =>
            PostAsync<JsonObject>("/api/register", new { email, password, marketRef });

        /// <summary>
        /// The offer for count copies in the given condition; the cart state parameters say how
        /// many copies of other books the cart holds at each stock level.
        /// </summary>
        public static async Task<FullPriceSellResponse.Result> GetFullPriceSell(ISBN13 isbn, int count,
            ConditionTypes condition, CartStateRequest cartState, string freezeId, TrackModes trackMode)
        {
            var query = Query(("isbn13", isbn.Value), ("count", count), ("condition", GetApiCondition(condition)),
                ("freezeId", freezeId), ("track", trackMode == TrackModes.Track ? 1 : 0)) + cartState.ToParams();
            return (await SendAsync<FullPriceSellResponse>(HttpMethod.Get, "/api/offer" + query, null)).result;
        }

        public static async Task<IEnumerable<OrderStatusesResponse.Payload>?> GetOrderStatusesAsync(Session session) =>
            (await PostAsync<OrderStatusesResponse>("/api/orders/statuses", Auth(session))).result.payload;

        /// <summary>
        /// page counts from 1; sort is the text the orders are filtered by, and statuses the status
        /// to keep (null or AllStatuses keeps all).
        /// </summary>
        public static async Task<OrderListResponse.Result.PayloadData> GetOrdersAsync(Session session, int page,
            int limit, string? sort, OrderStatus statuses)
        {
            var request = new OrderListRequest { userId = session.userId, token = session.token, page = page, perPage = limit };
            var query = Query(("search", sort), ("status", statuses?.Id));
            return (await PostAsync<OrderListResponse>("/api/orders" + query, request)).result.payload;
        }

        public static Task RecalculateAsync(Session session, string orderId) =>
            PostAsync<JsonObject>("/api/orders/" + Uri.EscapeDataString(orderId) + "/recalculate", Auth(session));

        /// <summary>
        /// Throws with the service's reason when the code is not accepted for this cart.
        /// </summary>
        public static async Task<CheckPromoPayload> CheckPromo(string code, string userId,
            double totalDollars, int itemsCount) =>
            (await PostAsync<ApiResponse<CheckPromoPayload>>("/api/promo", new { code, userId, total = totalDollars, itemsCount }))
            .result.payload;

        /// <summary>
        /// The smallest order total in dollars for a country code; null gives the default.
        /// </summary>
        public static async Task<double> MinTotal(string? country) =>
            (await SendAsync<ApiResponse<MinTotalPayload>>(HttpMethod.Get, "/api/min-total" + Query(("country", country)), null))
            .result.payload.total;

        public static Task UserUpdate(Session session, string email, string firstName, string lastName,
            string country, string address1, string address2, string city, string state, string zip, string phone) =>
            PostAsync<JsonObject>("/api/user/update", new
            {
                session.userId, session.token, email, firstName, lastName, country, address1, address2, city,
                state, zip, phone
            });

        public static async Task<ValidateUserPayload> ValidateUser(Session session) =>
            (await PostAsync<ApiResponse<ValidateUserPayload>>("/api/user/validate", Auth(session))).result.payload;

        public static string GetApiEdition(EditionTypes edition) => edition switch
        {
            EditionTypes.UsEdition => "us",
            EditionTypes.InternationalEdition => "international",
            EditionTypes.InstructorEdition => "instructor",
            EditionTypes.Regular => "regular",
            _ => "unspecified"
        };

        /// <summary>
        /// VeryGood and Good are one grade, so both give "very_good".
        /// </summary>
        public static string GetApiCondition(ConditionTypes condition) => condition switch
        {
            ConditionTypes.Acceptable => "acceptable",
            ConditionTypes.New => "new",
            ConditionTypes.SignificantWear => "significant_wear",
            _ => "very_good"
        };

        public static async Task<SubmitResponse.Result.Payload> SubmitV2(SubmitV2Request request, string marketRef) =>
            (await PostAsync<SubmitResponse>("/api/orders/submit" + Query(("marketRef", marketRef)), request))
            .result.payload;

        public static async Task<IEnumerable<AddressAutocompleteResponse.Payload>> GetAddressAutocompleteAsync(
            Session session, string input, string countryCode) =>
            (await PostAsync<AddressAutocompleteResponse>(
                "/api/address/autocomplete" + Query(("input", input), ("country", countryCode)), Auth(session)))
            .result.payload;

        public static async Task<string> GetZipCodeAsync(Session session, string placeId) =>
            (await PostAsync<ZipCodeResponse>("/api/address/zip" + Query(("placeId", placeId)), Auth(session)))
            .result.payload.zip;

        private static DefaultRequest Auth(Session session) => new() { userId = session.userId, token = session.token };

        /// <summary>
        /// "?a=1&amp;b=x" from the pairs whose value is set, escaped.
        /// </summary>
        private static string Query(params (string key, object? value)[] pairs) =>
            "?" + string.Join("&", pairs.Where(p => p.value != null)
                .Select(p => p.key + "=" + Uri.EscapeDataString(p.value.ToString())));

        private static Task<T> PostAsync<T>(string pathAndQuery, object body) =>
            SendAsync<T>(HttpMethod.Post, pathAndQuery, body);

        /// <summary>
        /// Any answer whose result.status is not "ok" is a refusal carrying result.text; an answer
        /// without that envelope (a proxy's error page) is told by its HTTP status.
        /// </summary>
        private static async Task<T> SendAsync<T>(HttpMethod method, string pathAndQuery, object? body)
        {
            using var request = new HttpRequestMessage(method, BaseUrl + pathAndQuery);
            if (body != null)
                request.Content = JsonContent.Create(body, body.GetType(), options: Json.Options);
            using var response = await Http.SendAsync(request);
            var text = await response.Content.ReadAsStringAsync();
            JsonNode? node = null, result = null;
            try
            {
                node = JsonNode.Parse(text);
                result = node?["result"];
            }
            catch (JsonException)
            {
            }
            if ((string?)result?["status"] != "ok")
                throw new MisalioApiException((string?)result?["text"] ?? $"{(int)response.StatusCode} {response.ReasonPhrase}");
            return node.Deserialize<T>(Json.Options);
        }
    }
}
