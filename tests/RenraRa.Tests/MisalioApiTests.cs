/*
 * Drives MisalioApi, SessionManager and the cart pricing view model against the in-process server
 * that MisalioServerFixture shares through the MisalioServer collection. Accounts come from
 * NewUserAsync and orders from SubmitAsync, so each test sets up its own server state in a few
 * calls. The server keeps state between tests in the collection, so tests use distinct emails, and
 * order tests read only the accounts they created.
 */
using Misalio;
using Misalio.Core.Models;
using Misalio.Core.Services;
using Misalio.Model;
using Services;
using Utils;
using Xunit;

namespace RenraRa.Tests;

[Collection("MisalioServer")]
public class MisalioApiTests(MisalioServerFixture server)
{
    /// <summary>
    /// Counts accounts made by NewUserAsync, so each call gets a new email on the shared server.
    /// </summary>
    private static int _accounts;

    /// <summary>
    /// A new account with a complete US address, signed in through SessionManager.
    /// </summary>
    private static async Task<(SessionManager manager, Session session, string email)> NewUserAsync(IStorage storage)
    {
        // Interlocked gives each call its own number, so a second call cannot collide with an
        // existing account.
        var email = $"reader{Interlocked.Increment(ref _accounts)}@example.com";
        await MisalioApi.Register(email, "secret1", "");
        var login = await MisalioApi.Login(email, "secret1");
        var manager = new SessionManager(storage);
        var session = await manager.UpdateSessionAsync(login.userId, login.token);
        // The full address is what lets ValidateUser report the account as complete; a bare
        // registration reports it as incomplete.
        await MisalioApi.UserUpdate(session, email, "Ann", "Reader", "USA", "100 Main St", "", "Springfield", "IL", "62701", "5551234567");
        return (manager, session, email);
    }

    [Fact]
    public async Task RegisterLoginAndTheirRefusals()
    {
        await MisalioApi.Register("kim@example.com", "secret1", "ref");
        // The same address in another case is still refused.
        var duplicate = await Assert.ThrowsAsync<MisalioApiException>(() => MisalioApi.Register("KIM@example.com", "other12", ""));
        Assert.Equal("An account with this email already exists", duplicate.ExtractMessage());
        // A refusal from the server is not mistaken for a lost connection.
        Assert.False(duplicate.IsNoInternetConnection());

        var login = await MisalioApi.Login("kim@example.com", "secret1");
        Assert.NotEmpty(login.userId);
        Assert.NotEmpty(login.token);
        var wrong = await Assert.ThrowsAsync<MisalioApiException>(() => MisalioApi.Login("kim@example.com", "secret2"));
        Assert.Equal("Wrong email or password", wrong.Message);
    }

    [Fact]
    public async Task UnreachableServerIsNoInternetConnection()
    {
        // Binding to port 0 lets the OS pick a free port. Stopping the listener leaves nothing
        // listening there, so connections to it fail.
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        var closedPort = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Environment.SetEnvironmentVariable("MISALIO_API", "http://127.0.0.1:" + closedPort);
        try
        {
            // Any exception type is accepted, because a failed connection need not surface as
            // MisalioApiException.
            var e = await Assert.ThrowsAnyAsync<Exception>(() => MisalioApi.Login("kim@example.com", "secret1"));
            Assert.True(e.IsNoInternetConnection());
        }
        finally
        {
            // Restores the fixture's address, so later tests in the collection reach the server
            // again.
            Environment.SetEnvironmentVariable("MISALIO_API", server.BaseUrl);
        }
    }

    [Fact]
    public async Task SessionIsKeptAcrossANewSessionManager()
    {
        var storage = new MemoryStorage();
        var changes = 0;
        var manager = new SessionManager(storage);
        // Counts Changed events to check that one update raises exactly one.
        manager.Changed += () => changes++;
        Assert.Null(manager.CurrentSession);
        await MisalioApi.Register("sam@example.com", "secret1", "");
        var login = await MisalioApi.Login("sam@example.com", "secret1");
        var session = await manager.UpdateSessionAsync(login.userId, login.token);
        Assert.Equal(1, changes);

        // A second manager on the same storage stands for an app restart; it must read the session
        // and email back from storage alone.
        var restarted = new SessionManager(storage);
        Assert.Equal(session.userId, restarted.CurrentSession.userId);
        Assert.Equal(session.token, restarted.CurrentSession.token);
        Assert.Equal("sam@example.com", restarted.GetEmail());
        // The account was only registered, with no address, so the server reports it as
        // incomplete.
        Assert.True((await MisalioApi.ValidateUser(restarted.CurrentSession)).incomplete);
    }

    /// <summary>
    /// The cart is priced as the app prices it: the quantity is capped at the copies the service
    /// wants, copies past the regular level move the line to the low cart state, and significant
    /// wear falls back to very good for a book whose offer is under $10.
    /// </summary>
    [Fact]
    public async Task CartOffersFollowQuantityConditionAndStock()
    {
        var cart = new Cart(new MemoryStorage());
        var books = new BookInfoService(new FreezeIdFeature(), cart);
        var prices = new CartWithPricesViewModel(cart, books);
        // Five copies are asked for, but only three are wanted, so the line is capped at 3.
        var wanted3 = ISBN13.Parse("9780062457714");   // $6.40 very good; 2 regular + 1 low copies
        var cheap = ISBN13.Parse("9781416936473");     // $1.80 very good
        cart.Add(new CartItem2(wanted3, 5, ConditionTypes.VeryGood, EditionTypes.Unspecified, CartStateSave.Search));
        cart.Add(new CartItem2(cheap, 1, ConditionTypes.SignificantWear, EditionTypes.Unspecified, CartStateSave.Search));
        await prices.RefreshOffersAsync();

        var line = prices.Items.Single(it => it.ISBN13 == wanted3);
        Assert.Equal(3, line.Quantity);
        // Two regular copies at $6.40 plus one low-state copy at 60% give 12.80 + 3.84 = $16.64.
        Assert.Equal(DollarPrice.FromDollars(6.40 * 2 + 6.40 * 0.6), line.Price);
        Assert.False(line.CanIncrease);
        // A CartState value of 1 is the low state the third copy moved the line into.
        Assert.Equal(1, cart.Items.Single(it => it.ISBN13 == wanted3).CartState.Value);
        var worn = prices.Items.Single(it => it.ISBN13 == cheap);
        // The line asked for significant wear, but the offer is under $10, so it comes back as
        // very good at the very good price.
        Assert.Equal(ConditionTypes.VeryGood, worn.Condition);
        Assert.Equal(DollarPrice.FromDollars(1.80), worn.Price);

        // A single acceptable copy stays in the regular state 0, at $4.80, and another price level
        // is still available.
        var offer = await books.GetPriceAsync(wanted3, 1, ConditionTypes.Acceptable, CartStateSave.Search);
        Assert.Equal((DollarPrice.FromDollars(4.80), 1, true, 0), (offer.Price, offer.Quantity, offer.NextPriceAvailable, offer.CartState.Value));
        Assert.Equal("The Quiet Art of Caring Less", offer.Description.Title);
        // This ISBN is one the service already has enough copies of, so the search itself throws.
        var refused = await Assert.ThrowsAsync<MisalioApiException>(() => books.SearchAsync(ISBN13.Parse("9780199535569")));
        Assert.Equal("We have enough copies of this book right now", refused.Message);
    }

    [Fact]
    public async Task CouponIsAcceptedOrRefusedWithItsReason()
    {
        var (_, session, _) = await NewUserAsync(new MemoryStorage());
        var bonus = await MisalioApi.CheckPromo("books10", session.userId, 42.50, 3);
        // The code is matched in any case and returned upper-cased; the bonus is 10% of 42.50.
        Assert.Equal(("BOOKS10", 4.25), (bonus.bonusId, bonus.bonusAmount));
        var refused = await Assert.ThrowsAsync<MisalioApiException>(() => MisalioApi.CheckPromo("FREE", session.userId, 42.50, 3));
        Assert.Equal("Coupon code “FREE” is not valid", refused.Message);

        // The order keeps the bonus offered for the same cart: The Animal Council $0.95 + Eloquent Scripts $11.20.
        var offered = await MisalioApi.CheckPromo("BOOKS10", session.userId, 12.15, 2);
        // Only the coupon's id goes into the order; the test then checks the order total against
        // the amount CheckPromo offered.
        await SubmitAsync(session, "9780451526342,9781593275846", 1, "BOOKS10");
        var order = Assert.Single((await MisalioApi.GetOrdersAsync(session, 1, 10, null, OrderStatus.AllStatuses)).orders);
        // Compared to two decimal places, so rounding of the bonus does not fail the test.
        Assert.Equal(12.15 + offered.bonusAmount, order.price, 2);
    }

    /// <summary>
    /// An order of qty copies in very good condition of each of the comma-separated ISBNs.
    /// </summary>
    private static Task<SubmitResponse.Result.Payload> SubmitAsync(Session session, string isbns, int qty, string bonusId = null) =>
        MisalioApi.SubmitV2(new SubmitV2Request
        {
            userId = session.userId, token = session.token, payType = "check", bonusId = bonusId, freezeId = "f",
            products = isbns.Split(',').Select(isbn => new SubmitV2Request.Product { isbn13 = isbn, qty = qty, condition = MisalioApi.GetApiCondition(ConditionTypes.VeryGood), edition = MisalioApi.GetApiEdition(EditionTypes.Regular) }).ToList()
        }, "");

    /// <summary>
    /// Covers the order list from submission to recalculation: minimum total, paging, text search,
    /// status filter, taking an order off hold, and the signed web link to an order page.
    /// </summary>
    [Fact]
    public async Task SubmittedOrdersArePagedFilteredAndRecalculated()
    {
        var (manager, session, _) = await NewUserAsync(new MemoryStorage());
        Assert.False((await MisalioApi.ValidateUser(session)).incomplete);
        // This single book alone is under the order minimum, so the submit is refused.
        var small = await Assert.ThrowsAsync<MisalioApiException>(() => SubmitAsync(session, "9798684123450", 1));
        Assert.Equal("Order minimum total is $8.00", small.Message);

        var first = (await SubmitAsync(session, "9781593275846", 1)).orderId;   // Eloquent Scripts, $11.20
        var second = (await SubmitAsync(session, "9780321573513", 1, "BOOKS10")).orderId;
        // Five copies are submitted but three are wanted, so the order goes on hold with its count
        // cut to 3.
        var held = (await SubmitAsync(session, "9780134685991", 5)).orderId;    // only 3 copies wanted

        var page1 = await MisalioApi.GetOrdersAsync(session, page: 1, limit: 2, sort: null, statuses: OrderStatus.AllStatuses);
        Assert.Equal((3, 2), (page1.pagination.total, page1.pagination.total_pages));
        // Orders come newest first, so page 1 holds the last two.
        Assert.Equal([held, second], page1.orders.Select(it => it.orderId));
        Assert.Equal(26.40, page1.orders[1].price, 2);
        // Passing null statuses returns the same orders as AllStatuses.
        var page2 = await MisalioApi.GetOrdersAsync(session, 2, 2, null, null);
        Assert.Equal([first], page2.orders.Select(it => it.orderId));
        // The search text matches the book title regardless of case.
        var byTitle = await MisalioApi.GetOrdersAsync(session, 1, 10, "eloquent", OrderStatus.AllStatuses);
        Assert.Equal([first], byTitle.orders.Select(it => it.orderId));

        var statuses = await MisalioApi.GetOrderStatusesAsync(session);
        var onHold = statuses.Single(it => it.name == "On hold");
        // The filter is built from the id and name the server lists, not from a constant.
        var heldOnly = await MisalioApi.GetOrdersAsync(session, 1, 10, null, new OrderStatus(onHold.id, onHold.name));
        var order = Assert.Single(heldOnly.orders);
        Assert.True(order.allowToRecalculate);
        Assert.Equal(3, order.items[0].count);

        await MisalioApi.RecalculateAsync(session, held);
        Assert.Empty((await MisalioApi.GetOrdersAsync(session, 1, 10, null, new OrderStatus(onHold.id, onHold.name))).orders);
        // Once the order is off hold, a second recalculation is refused.
        await Assert.ThrowsAsync<MisalioApiException>(() => MisalioApi.RecalculateAsync(session, held));

        using var http = new HttpClient();
        // A plain HttpClient holds no cookies, so the page opens only because AutorizeWebUrl puts
        // the session into the URL.
        var page = await http.GetStringAsync(manager.AutorizeWebUrl("/user/sell/order/" + first + "?is_mobile_app=true"));
        Assert.Contains("Eloquent Scripts", page);
        // The order page carries the link the app later follows to cancel an order and keep its
        // items.
        Assert.Contains("/user/sell/order/cancel-and-keep-items/" + first, page);
    }
}
