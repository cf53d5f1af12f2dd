/*
 * Drives the app as a user would, through PhoneProcess text commands (camera, tap, type, swipe,
 * back, web). Each command returns the screen text, and After reads the value that follows a
 * label. Server state the app cannot set up itself, such as accounts and past sales, is made
 * directly through phone.Api and Sell. The internal helpers at the end chain into each other, from
 * ScanAndOpenCart through SignIn and ToStep3 to Checkout, and other tests reuse them.
 */
using Xunit;
using static RenraRa.Tests.PhoneProcess;

namespace RenraRa.Tests;

/// <summary>
/// One test a page flow, each started from MainActivity in an app process of its own (see
/// PhoneProcess), on a server whose catalogue wants three copies of the book on the barcode.
/// </summary>
public class PageFlowTests
{
    /// <summary>
    /// The account email shared by the tests and the sign-in helpers.
    /// </summary>
    internal const string Email = "ann@example.com";

    [Fact]
    public async Task ScanAddsTheBookToTheCart()
    {
        await using var phone = await StartAsync();
        // With an empty cart, the start page shows the checkout minimum.
        Assert.Contains("minimum to check out", phone.Screen);

        phone.Do("camera " + Barcode);
        // The scanned book is offered at $18.50, which meets the minimum, so the encouraging
        // message shows.
        Assert.Contains("$18.50", phone.Screen);
        Assert.Contains("Great! Add more books or check out now!", phone.Screen);
        // Tapping the 1 that shows after one scan opens the cart.
        phone.Do("tap 1");
        Assert.Contains("9780134685991", phone.Screen);
        Assert.Contains("Effective Patterns", phone.Screen);
    }

    [Fact]
    public async Task AStartWithoutTheServicePricesTheCartOnceItAnswers()
    {
        var first = await StartAsync();
        first.Do("camera " + Barcode);
        // The first process is not disposed here; RestartOfflineAsync hands back the process the
        // test goes on with, started with no server.
        await using var phone = await first.RestartOfflineAsync();
        // Gives the offline start time to settle before the screen is read.
        await Task.Delay(3000);
        Assert.Contains("Scanner", phone.Do(""));
        Assert.DoesNotContain("$18.50", phone.Screen);

        await phone.ServerUpAsync();
        // Polls for up to 40 × 500 ms = 20 s; the empty command only refreshes the screen text.
        for (var tries = 0; tries < 40 && !phone.Screen.Contains("$18.50"); tries++)
        {
            await Task.Delay(500);
            phone.Do("");
        }
        Assert.Contains("$18.50", phone.Screen);
    }

    [Fact]
    public async Task AStartWithABookTheServiceNoLongerWantsShowsHome()
    {
        var first = await StartAsync();
        first.Do("camera " + Barcode);
        var (userId, token) = await first.AccountAsync(Email);
        // Selling the three wanted copies through the API makes the service stop wanting the book
        // already in the cart.
        await Sell(first, userId, token, "9780134685991", 3);

        await using var phone = first.Restart();
        await Task.Delay(2000);
        // The restarted app opens on the scanner rather than the cart.
        Assert.Contains("Scanner", phone.Do(""));
    }

    [Fact]
    public async Task ABookTheServiceRefusesShowsItsMessage()
    {
        await using var phone = await StartAsync();
        var (userId, token) = await phone.AccountAsync(Email);
        // The service's wants are filled before the scan, so the scan is refused.
        await Sell(phone, userId, token, "9780134685991", 3);

        phone.Do("camera " + Barcode);
        Assert.Contains("We have enough copies of this", phone.Screen);
        // After OK the book has not been added, so no encouragement shows.
        Assert.DoesNotContain("Great!", phone.Do("tap OK"));
    }

    [Fact]
    public async Task CartEditsChangeTheOfferAndTheTotals()
    {
        await using var phone = await StartAsync();
        ScanAndOpenCart(phone);
        Assert.Equal("$18.50", phone.After("Total:"));

        phone.Do("tap +");
        Assert.Equal("2", phone.After("Books:"));
        // Two copies at $18.50 give $37.00.
        Assert.Equal("$37.00", phone.After("Total:"));
        phone.Do("tap Significant wear");
        // With the condition switched to significant wear, the same two copies total $18.50.
        Assert.Equal("$18.50", phone.After("Total:"));
        // The remove button is the icon at the right end of the title's line.
        var title = phone.Screen.Split('\n').First(it => it.Contains("Effective Patterns"));
        // Taps at x 666 and at the second comma- or space-separated field of the title's screen
        // line.
        phone.Do("tap 666 " + title.Split(',', ' ')[1]);
        Assert.DoesNotContain("Effective Patterns", phone.Screen);
        Assert.Equal("0", phone.After("Books:"));
        Assert.Equal("$0.00", phone.After("Total:"));
    }

    [Fact]
    public async Task SignInChecksTheEmailAndThePassword()
    {
        await using var phone = await StartAsync();
        await phone.AccountAsync(Email);
        ScanAndOpenCart(phone);
        // An unsigned user who taps Checkout is asked to sign in first.
        Assert.Contains("Last step to earn", phone.Do("tap Checkout"));

        // The address has no @, so the app rejects it before contacting the server.
        SignIn(phone, "ann.example.com", Password);
        Assert.Contains("Email is incorrect", phone.Screen);
        phone.Do("tap OK");
        // Fields are tapped by the text they show: the typed email, and dots for the password.
        phone.Do("tap ann.example.com");
        phone.Do("type " + Email);
        phone.Do("tap •••••••");
        phone.Do("type wrong-1");
        Assert.Contains("Wrong email or password", phone.Do("tap Sign In"));
        phone.Do("tap OK");
        // The recovery page opens in the browser, on the site the app uses.
        Assert.Contains("/password/recovery", phone.Do("tap Forgot password?"));
        phone.Do("tap •••••••");
        phone.Do("type " + Password);
        // A correct sign-in moves on to the first checkout step.
        Assert.Contains("Step 1. Personal details", phone.Do("tap Sign In"));
    }

    [Fact]
    public async Task RegistrationSignsInAndGoesOnToCheckout()
    {
        await using var phone = await StartAsync();
        ScanAndOpenCart(phone);
        phone.Do("tap Checkout");
        phone.Do("tap Register");

        // Each field is tapped by its placeholder, then filled.
        foreach (var (field, text) in new[] { ("Enter your email", Email), ("Repeat your email", Email), ("Enter your password", Password), ("Repeat your password", Password) })
        {
            phone.Do("tap " + field);
            phone.Do("type " + text);
        }
        Assert.Contains("Step 1. Personal details", phone.Do("tap Register"));
        // Logs in through the API to check that the account exists on the server with this
        // password.
        await phone.Api("/api/login", new { email = Email, password = Password });
    }

    [Fact]
    public async Task CheckoutStepsEndOnTheThankYouPage()
    {
        await using var phone = await StartAsync();
        await phone.AccountAsync(Email);
        Checkout(phone);

        // The first order on a fresh server is numbered 500001.
        Assert.Contains("Order #500001", phone.Screen);
        Assert.Equal("$18.50", phone.After("Our total offer:"));
        // The sale empties the cart.
        Assert.Contains("minimum to check out", phone.Do("back"));
    }

    /// <summary>
    /// Covers the My orders page: the status filter, recalculating a held order, search by order
    /// number, and loading a second page.
    /// </summary>
    [Fact]
    public async Task MyOrdersListsFiltersAndShowsMore()
    {
        await using var phone = await StartAsync();
        var (userId, token) = await phone.AccountAsync(Email);
        // Ten orders before the app's own: one more than a page of the list holds. The one for
        // more copies than are wanted waits on hold.
        foreach (var (isbn, copies) in new[] { ("9780321573513", 1), ("9780321573513", 1), ("9780321573513", 2), ("9781593275846", 1), ("9781593275846", 1), ("9781593275846", 1), ("9780062457714", 2), ("9781915454287", 5), ("9780134685991", 1), ("9780134685991", 1) })
        {
            await Sell(phone, userId, token, isbn, copies);
        }
        Checkout(phone);

        // The app's own order, the eleventh, is numbered 500011 and shows first.
        Assert.Contains("500011", phone.Do("tap My orders"));
        phone.Do("tap All statuses");
        Assert.Contains("500003", phone.Do("tap On hold"));
        // Recalculating takes the held order off hold, so it leaves the On hold list.
        Assert.DoesNotContain("500003", phone.Do("tap Recalculate"));
        phone.Do("tap On hold");
        Assert.Contains("500011", phone.Do("tap All statuses"));

        phone.Do("tap Order # or ISBN");
        phone.Do("type 500005");
        // The list reloads once typing has paused for 1.5 s.
        Thread.Sleep(2000);
        Assert.DoesNotContain("500011", phone.Do(""));
        Assert.Contains("500005", phone.Screen);
        // Typing nothing here brings back the full list once the same pause has passed.
        phone.Do("type");
        Thread.Sleep(2000);
        phone.Do("");
        // Swipes up to ten times until Show more comes into view.
        for (var i = 0; i < 10 && !phone.Screen.Contains("Show more"); i++)
        {
            phone.Do("swipe 360 1100 360 300");
        }
        // Eleven orders are more than one page holds, so the oldest order is only reached through
        // Show more.
        Assert.DoesNotContain("500001", phone.Screen);
        Assert.Contains("500001", phone.Do("tap Show more"));
    }

    [Fact]
    public async Task WebOrderPageLinksLeadBackToTheAppPages()
    {
        await using var phone = await StartAsync();
        await phone.AccountAsync(Email);
        Checkout(phone);
        phone.Do("tap My orders");

        // The order number opens the web order page flagged as inside the mobile app.
        Assert.Contains("/user/sell/order/500001?is_mobile_app=true", phone.Do("tap Order#"));
        // A web link to the buyback list lands on the app's own My orders page.
        Assert.Contains("My buyback orders", phone.Do("web /user/orders/buyback"));
        phone.Do("tap Order#");
        // Back from a web order page returns to the app page below it.
        Assert.Contains("My buyback orders", phone.Do("back"));
        phone.Do("tap Order#");
        // The cancel-and-keep-items link leads to the cart, recognised by its coupon field.
        Assert.Contains("COUPON CODE", phone.Do("web /user/sell/order/cancel-and-keep-items/500001"));
    }

    [Fact]
    public async Task BackKeyLeavesEachPageForTheOneBefore()
    {
        await using var phone = await StartAsync();
        ScanAndOpenCart(phone);
        phone.Do("tap Checkout");

        // From sign-in, back returns to the cart, recognised by its coupon field.
        Assert.Contains("COUPON CODE", phone.Do("back"));
        Assert.Contains("Scanner", phone.Do("back"));
        // Back from the start page closes the app.
        Assert.Contains("(the app has closed)", phone.Do("back"));
    }

    internal static void ScanAndOpenCart(PhoneProcess phone)
    {
        phone.Do("camera " + Barcode);
        // The scan leaves a count of 1 to tap, and the cart then lists the book.
        Assert.Contains("Effective Patterns", phone.Do("tap 1"));
    }

    internal static void SignIn(PhoneProcess phone, string email, string password)
    {
        phone.Do("tap Enter your email");
        phone.Do("type " + email);
        phone.Do("tap Enter your password");
        phone.Do("type " + password);
        phone.Do("tap Sign In");
    }

    /// <summary>
    /// From the start page to the thank-you page, for an account with its address: steps 1 and
    /// 2 show what the account holds, step 3 pays by check once the policy is agreed to.
    /// </summary>
    internal static void Checkout(PhoneProcess phone)
    {
        ToStep3(phone);
        phone.Do("tap Check");
        // Brings the payment and policy controls into view.
        phone.Do("swipe 360 1100 360 300");
        // The policy opens in the browser and the order details in the app; both come back here.
        Assert.Contains("/terms", phone.Do("tap Book Selling Policy"));
        Assert.Contains("Books:", phone.Do("tap Show more"));
        // Back from the order details returns to step 3, not to the start.
        Assert.Contains("Step 3. Checkout", phone.Do("back"));
        phone.Do("swipe 360 1100 360 300");
        // Selling without agreeing to the policy does not complete the order.
        Assert.DoesNotContain("Thank you", phone.Do("tap Sell books"));
        phone.Do("tap I agree");
        Assert.Contains("Thank you for selling your", phone.Do("tap Sell books"));
    }

    internal static void ToStep3(PhoneProcess phone)
    {
        ScanAndOpenCart(phone);
        phone.Do("tap Checkout");
        SignIn(phone, Email, Password);
        // Step 1 is filled from the account, so the signed-in user's name shows.
        Assert.Contains("Ann", phone.Screen);
        // Step 2 shows the stored address.
        Assert.Contains("Springfield", phone.Do("tap Next"));
        phone.Do("swipe 360 1100 360 300");
        Assert.Contains("Step 3. Checkout", phone.Do("tap Next"));
    }

    /// <summary>
    /// Posts a sale straight to the server, outside the app, in very good condition and paid by
    /// check.
    /// </summary>
    internal static Task Sell(PhoneProcess phone, string userId, string token, string isbn, int copies) =>
        phone.Api("/api/orders/submit", new { userId, token, payType = "check", products = new[] { new { isbn13 = isbn, condition = "very_good", qty = copies } } });
}
