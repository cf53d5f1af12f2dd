// Stand-in replacing the Misalio web API and site: accounts, catalogue offers, coupons and orders,
// kept in memory and computed from the data files and each request.
using System.Net.Mail;
using System.Text.Json;

namespace MisalioServer;

/// <summary>
/// A refusal: its text is what the app shows to the user.
/// </summary>
public class Refusal(string text, int statusCode = 400) : Exception(text)
{
    public int StatusCode => statusCode;
}

/// <summary>
/// Every request body of the API in one shape; each call reads the fields it needs.
/// </summary>
public class Req
{
    public string? userId { get; set; }
    public string? token { get; set; }
    public string? email { get; set; }
    public string? password { get; set; }
    public string? code { get; set; }
    public double total { get; set; }
    public int itemsCount { get; set; }
    public int page { get; set; }
    public int perPage { get; set; }
    public string? firstName { get; set; }
    public string? lastName { get; set; }
    public string? phone { get; set; }
    public string? country { get; set; }
    public string? state { get; set; }
    public string? address1 { get; set; }
    public string? address2 { get; set; }
    public string? city { get; set; }
    public string? zip { get; set; }
    public string? payType { get; set; }
    public string? paypalEmail { get; set; }
    public string? bonusId { get; set; }
    public string? baseAff { get; set; }
    public List<Product>? products { get; set; }
}

public record Product(string isbn13, string condition, string edition, int qty, int cartstate);

public record Book(string isbn13, string title, Dictionary<string, double> prices, int regular, int low);

public record Address(string street, string city, string state, string country, string zip)
{
    public string Description => $"{street}, {city}, {state}, {(country == "CA" ? "Canada" : "USA")}";
}

public class Account
{
    public string UserId, Email, Password;
    public string FirstName, LastName, Phone, Country, State, Address1, Address2, City, Zip, PaypalEmail;
    public readonly HashSet<string> Tokens = new();

    /// <summary>
    /// What an order needs that the account may lack.
    /// </summary>
    public bool Incomplete => new[] { FirstName, LastName, Phone, Country, State, Address1, City, Zip }.Any(string.IsNullOrEmpty);
}

public record OrderItem(string isbn13, string title, int count, double price);

public class Order
{
    public string Id, UserId, StatusId, PayType, BaseAff;
    public DateTime Placed;
    public List<OrderItem> Items;
    public double Bonus;
    public double Price => Math.Round(Items.Sum(it => it.price) + Bonus, 2);
}

public class Store
{
    /// <summary>
    /// Copies past the regular level of a book are bought at this share of the regular offer.
    /// </summary>
    private const double LowLevelShare = 0.6;
    public const string CouponCode = "BOOKS10";
    private const double CouponShare = 0.10;
    public const string ApprovedForShipping = "1", Canceled = "7", OnHold = "101";

    public static readonly (string id, string name)[] Statuses =
    [
        (ApprovedForShipping, "Approved for shipping"), ("2", "Received"), ("3", "Processed"), ("5", "Paid"),
        (Canceled, "Canceled"), (OnHold, "On hold"), ("102", "Rejected")
    ];

    /// <summary>
    /// The smallest order in dollars, by account country; null is the default.
    /// </summary>
    public static double MinTotal(string? country) => country switch
    {
        null or "" or "USA" => 8,
        "CA" => 15,
        _ => throw new Refusal("Unknown country " + country)
    };

    public readonly IReadOnlyDictionary<string, Book> Books;
    public readonly IReadOnlyList<Address> Addresses;
    private readonly Dictionary<string, int> _sold = new();
    private readonly Dictionary<string, Account> _accounts = new();
    private readonly List<Order> _orders = new();
    private int _nextUserId = 1001, _nextOrderId = 500001;

    public Store()
    {
        Books = Load<Book>("catalogue.json", "books").ToDictionary(it => it.isbn13);
        Addresses = Load<Address>("addresses.json", "addresses");
    }

    private static List<T> Load<T>(string file, string key)
    {
        using var stream = typeof(Store).Assembly.GetManifestResourceStream("MisalioServer.Data." + file)!;
        return JsonDocument.Parse(stream).RootElement.GetProperty(key).Deserialize<List<T>>()!;
    }

    public static bool IsEmail(string? text) => MailAddress.TryCreate(text, out var a) && a.Address == text && a.Host.Contains('.');

    public object Register(Req r)
    {
        lock (this)
        {
            if (!IsEmail(r.email))
                throw new Refusal("Email is incorrect");
            if ((r.password ?? "").Length < 6)
                throw new Refusal("The password must have at least 6 characters");
            if (FindByEmail(r.email) != null)
                throw new Refusal("An account with this email already exists");
            var account = new Account { UserId = (_nextUserId++).ToString(), Email = r.email, Password = r.password };
            _accounts[account.UserId] = account;
            return new { userId = account.UserId };
        }
    }

    public object Login(Req r)
    {
        lock (this)
        {
            var account = FindByEmail(r.email);
            if (account == null || account.Password != r.password)
                throw new Refusal("Wrong email or password");
            var token = Guid.NewGuid().ToString("N");
            account.Tokens.Add(token);
            return new { userId = account.UserId, token };
        }
    }

    private Account? FindByEmail(string? email) =>
        _accounts.Values.FirstOrDefault(it => string.Equals(it.Email, email, StringComparison.OrdinalIgnoreCase));

    public Account Auth(string? userId, string? token)
    {
        lock (this)
        {
            if (userId != null && _accounts.TryGetValue(userId, out var account) && token != null && account.Tokens.Contains(token))
                return account;
            throw new Refusal("Your session has expired, please sign in again", 401);
        }
    }

    public object Validate(Req r)
    {
        var a = Auth(r.userId, r.token);
        return new
        {
            incomplete = a.Incomplete,
            data = new
            {
                email = a.Email, firstName = a.FirstName, lastName = a.LastName, phone = a.Phone, country = a.Country,
                state = a.State, address1 = a.Address1, address2 = a.Address2, city = a.City, zip = a.Zip,
                paypalEmail = a.PaypalEmail, paypalEmailConfirmed = a.PaypalEmail != null
            }
        };
    }

    /// <summary>
    /// A new country cancels the account's orders that are approved for shipping, as the app
    /// warns before it sends the change.
    /// </summary>
    public object Update(Req r)
    {
        var a = Auth(r.userId, r.token);
        lock (this)
        {
            if (r.country is not ("USA" or "CA"))
                throw new Refusal("We buy books only in the USA and Canada");
            if (!IsEmail(r.email))
                throw new Refusal("Email is incorrect");
            if (FindByEmail(r.email) is { } other && other != a)
                throw new Refusal("This email is used by another account");
            if (a.Country != null && a.Country != r.country)
            {
                foreach (var order in _orders.Where(it => it.UserId == a.UserId && it.StatusId == ApprovedForShipping))
                    order.StatusId = Canceled;
            }
            (a.Email, a.FirstName, a.LastName, a.Phone, a.Country, a.State) = (r.email, r.firstName, r.lastName, r.phone, r.country, r.state);
            (a.Address1, a.Address2, a.City, a.Zip) = (r.address1, r.address2, r.city, r.zip);
            return new { };
        }
    }

    /// <summary>
    /// Links the PayPal address the site confirmed; the app then allows the PayPal payout.
    /// </summary>
    public void LinkPaypal(Account a, string email)
    {
        if (!IsEmail(email))
            throw new Refusal("PayPal email is incorrect");
        lock (this)
            a.PaypalEmail = email;
    }

    /// <summary>
    /// The offer for count copies from the next copy the service still wants: copies within the
    /// regular level get the condition's price, later ones LowLevelShare of it. The line is in the
    /// low cart state once it reaches past the regular level.
    /// </summary>
    public (Book book, double price, double initialPrice, int count, bool next, int cartstate) Offer(string? isbn, string? condition, int count)
    {
        lock (this)
        {
            if (isbn == null || !Books.TryGetValue(isbn, out var book))
                throw new Refusal("We are not buying this book at the moment");
            if (condition == null || !book.prices.TryGetValue(condition, out var perCopy))
                throw new Refusal("Unknown condition " + condition);
            var sold = _sold.GetValueOrDefault(isbn);
            var left = book.regular + book.low - sold;
            if (left <= 0)
                throw new Refusal("We have enough copies of this book right now");
            count = Math.Clamp(count, 1, left);
            var price = 0.0;
            for (var copy = sold; copy < sold + count; copy++)
                price += copy < book.regular ? perCopy : perCopy * LowLevelShare;
            var cartstate = sold + count > book.regular ? 1 : 0;
            return (book, Math.Round(price, 2), book.prices["very_good"], count, count < left, cartstate);
        }
    }

    public object CheckPromo(Req r)
    {
        lock (this)
        {
            if (r.userId == null || !_accounts.ContainsKey(r.userId))
                throw new Refusal("Please sign in to apply the coupon code");
            if (!string.Equals(r.code, CouponCode, StringComparison.OrdinalIgnoreCase))
                throw new Refusal($"Coupon code “{r.code}” is not valid");
            if (r.itemsCount < 1 || r.total <= 0)
                throw new Refusal("Add books to your cart to use the coupon code");
            return new { bonusId = CouponCode, bonusAmount = Math.Round(r.total * CouponShare, 2) };
        }
    }

    /// <summary>
    /// Prices every line at the current offer and takes those copies from stock. A line asking
    /// for more copies than are still wanted gets what is left, and the order waits on hold until
    /// the user accepts the recalculated offer.
    /// </summary>
    public object Submit(Req r)
    {
        var a = Auth(r.userId, r.token);
        lock (this)
        {
            if (r.products is not { Count: > 0 })
                throw new Refusal("Your cart is empty");
            if (a.Incomplete)
                throw new Refusal("Please complete your address before selling");
            if (r.payType == "paypal" ? !IsEmail(r.paypalEmail) || r.paypalEmail != a.PaypalEmail : r.payType != "check")
                throw new Refusal("Please choose a confirmed PayPal account or a check");
            if (r.payType == "check" && a.Country == "CA")
                throw new Refusal("Payment by check is not available in Canada");
            var offers = r.products.Select(p => (p, offer: Offer(p.isbn13, p.condition, p.qty))).ToList();
            var items = offers.Select(it => new OrderItem(it.p.isbn13, it.offer.book.title, it.offer.count, it.offer.price)).ToList();
            // In cents once, as the app sends the total to /api/promo, so the bonus is the one it was offered.
            var total = Math.Round(items.Sum(it => it.price), 2);
            var bonus = string.Equals(r.bonusId, CouponCode, StringComparison.OrdinalIgnoreCase) ? Math.Round(total * CouponShare, 2) : 0;
            var min = MinTotal(a.Country);
            if (total + bonus < min)
                throw new Refusal($"Order minimum total is ${min:0.00}");
            foreach (var it in items)
                _sold[it.isbn13] = _sold.GetValueOrDefault(it.isbn13) + it.count;
            var order = new Order
            {
                Id = (_nextOrderId++).ToString(), UserId = a.UserId, Placed = DateTime.UtcNow, Items = items, Bonus = bonus,
                StatusId = offers.Any(it => it.offer.count < it.p.qty) ? OnHold : ApprovedForShipping,
                PayType = r.payType, BaseAff = r.baseAff
            };
            _orders.Add(order);
            return new { orderId = order.Id };
        }
    }

    /// <summary>
    /// The user's orders, newest first, that have the status (if given) and contain the text in
    /// their number, a book title or an ISBN (if given).
    /// </summary>
    public object Orders(Req r, string? search, string? status)
    {
        var a = Auth(r.userId, r.token);
        lock (this)
        {
            var perPage = r.perPage > 0 ? r.perPage : 6;
            var found = _orders.Where(it => it.UserId == a.UserId)
                .Where(it => string.IsNullOrEmpty(status) || it.StatusId == status)
                .Where(it => string.IsNullOrEmpty(search) || it.Id.Contains(search) ||
                             it.Items.Any(i => i.isbn13.Contains(search) || i.title.Contains(search, StringComparison.OrdinalIgnoreCase)))
                .Reverse().ToList();
            var page = Math.Max(r.page, 1);
            return new
            {
                orders = found.Skip((page - 1) * perPage).Take(perPage).Select(ToJson).ToList(),
                pagination = new { current_page = page, per_page = perPage, total = found.Count, total_pages = (found.Count + perPage - 1) / perPage }
            };
        }
    }

    private static object ToJson(Order o) => new
    {
        orderId = o.Id, orderPlaced = o.Placed.ToString("yyyy-MM-dd"), shipBy = o.Placed.AddDays(7).ToString("yyyy-MM-dd"),
        status = StatusName(o.StatusId), statusV2 = o.StatusId, price = o.Price, allowToRecalculate = o.StatusId == OnHold,
        items = o.Items.Select(i => new { i.isbn13, i.title, i.count, i.price, openedDisputeMessages = 0, closedDisputeMessages = 0 })
    };

    public static string StatusName(string id) => Statuses.First(it => it.id == id).name;

    public Order FindOrder(Account a, string orderId)
    {
        lock (this)
            return _orders.FirstOrDefault(it => it.Id == orderId && it.UserId == a.UserId) ?? throw new Refusal("Order not found", 404);
    }

    /// <summary>
    /// Accepts the recalculated offer of an order on hold, which sends it on for shipping.
    /// </summary>
    public object Recalculate(Req r, string orderId)
    {
        var order = FindOrder(Auth(r.userId, r.token), orderId);
        lock (this)
        {
            if (order.StatusId != OnHold)
                throw new Refusal("Only an order on hold can be recalculated");
            order.StatusId = ApprovedForShipping;
            return new { };
        }
    }

    /// <summary>
    /// Addresses in the country whose street starts with the input (typing), or whose street and
    /// city both appear in it (a full address looked up for its ZIP).
    /// </summary>
    public object Autocomplete(Req r, string? input, string? country)
    {
        Auth(r.userId, r.token);
        if ((input ?? "").Trim().Length < 3)
            throw new Refusal("Type at least 3 characters");
        input = input!.Trim();
        return Addresses.Select((it, i) => (it, placeId: "place-" + i))
            .Where(x => x.it.country == country &&
                        (x.it.street.StartsWith(input, StringComparison.OrdinalIgnoreCase) ||
                         input.Contains(x.it.street, StringComparison.OrdinalIgnoreCase) && input.Contains(x.it.city, StringComparison.OrdinalIgnoreCase)))
            .Select(x => new { description = x.it.Description, x.it.city, x.it.state, x.it.country, place_id = x.placeId })
            .ToList();
    }

    public object Zip(Req r, string? placeId)
    {
        Auth(r.userId, r.token);
        var index = placeId?.StartsWith("place-") == true && int.TryParse(placeId[6..], out var i) ? i : -1;
        if (index < 0 || index >= Addresses.Count)
            throw new Refusal("Unknown place");
        return new { zip = Addresses[index].zip };
    }
}
