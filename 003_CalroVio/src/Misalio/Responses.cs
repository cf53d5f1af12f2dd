using AKJson;

namespace Misalio
{
    // Every answer of the service is { "result": { "status", "text", "payload" } }; MisalioApi
    // checks status and text, so these classes carry only what the app reads.

    /// <summary>
    /// The envelope of the answers whose payload is one of the classes below.
    /// </summary>
    [Serializable(SerializableModes.Fields)]
    public class ApiResponse<T>
    {
        public Result result;

        [Serializable(SerializableModes.Fields)]
        public class Result
        {
            public T payload;
        }
    }

    [Serializable(SerializableModes.Fields)]
    public class LoginPayload
    {
        public string userId;
        public string token;
    }

    [Serializable(SerializableModes.Fields)]
    public class CheckPromoPayload
    {
        /// <summary>
        /// Empty when the code gives no bonus for this cart.
        /// </summary>
        public string bonusId;
        public double bonusAmount;
    }

    [Serializable(SerializableModes.Fields)]
    public class MinTotalPayload
    {
        public double total;
    }

    [Serializable(SerializableModes.Fields)]
    public class ValidateUserPayload
    {
        /// <summary>
        /// True while the account lacks something an order needs (name, phone, address).
        /// </summary>
        public bool incomplete;
        public UserData data;
    }

    [Serializable(SerializableModes.Fields)]
    public class UserData
    {
        public string email;
        public string firstName;
        public string lastName;
        public string phone;
        /// <summary>
        /// Country and state are codes, e.g. "USA" and "IL".
        /// </summary>
        public string country;
        public string state;
        public string address1;
        public string address2;
        public string city;
        public string zip;
        public string paypalEmail;
        public bool paypalEmailConfirmed;
    }

    [Serializable(SerializableModes.Fields)]
    public class SubmitResponse
    {
        public Result result;

        [Serializable(SerializableModes.Fields)]
        public class Result
        {
            public Payload payload;

            [Serializable(SerializableModes.Fields)]
            public class Payload
            {
                public string orderId;
            }
        }
    }
}

namespace Misalio.Responses
{
    /// <summary>
    /// The offer for a book; its fields sit in result itself rather than in a payload.
    /// </summary>
    [Serializable(SerializableModes.Fields)]
    public class FullPriceSellResponse
    {
        public Result result;

        [Serializable(SerializableModes.Fields)]
        public class Result
        {
            public string title;
            public string image;
            /// <summary>
            /// The offer for all items_count copies together, not for one.
            /// </summary>
            public double price;
            /// <summary>
            /// The offer before adjustments for quantity and condition.
            /// </summary>
            public double initial_price;
            public bool next_level_available;
            public int items_count;
            public int cartstate;
        }
    }
}
