/*
 * Each test starts its own app process on a fresh local server with StartAsync, often sets up an
 * account on that server first, then drives the app with text commands through Do, which returns
 * the screen the app prints next. The checks read that screen, the device log, a preferences file,
 * or the server's site and API. Flow helpers such as ToStep3, ScanAndOpenCart, SignIn and Checkout
 * come from PageFlowTests. Each process is disposed at the end of its test, which quits the app,
 * disposes the server and deletes the data folder.
 */
using Xunit;
using static RenraRa.Tests.PageFlowTests;
using static RenraRa.Tests.PhoneProcess;

namespace RenraRa.Tests;

/// <summary>
/// The jobs beside the page flows, one test a job, each in an app process of its own as in
/// PageFlowTests; a class of its own, so that the two classes run side by side. What shows only
/// in the device log (analytics, the review flow, sign-in) is read there, as on a phone.
/// </summary>
public class PhoneJobTests
{
    [Fact]
    public async Task CouponIsRefusedWithItsReasonOrAddsItsBonus()
    {
        // await using runs DisposeAsync even when an assert throws, so no app process or server
        // outlives the test.
        await using var phone = await StartAsync();
        // Signs in on the server only, with name, phone and a US address filled in; the app itself
        // still has to sign in.
        await phone.AccountAsync(Email);
        ToStep3(phone);

        phone.Do("tap Enter your coupon code");
        phone.Do("type BOOKS11");
        // A wrong code is refused with its reason on screen, and the field keeps the typed text.
        Assert.Contains("Coupon code “BOOKS11” is not valid", phone.Do("tap Apply"));
        // The field now shows BOOKS11 as its text, so tapping that text focuses the field again
        // for retyping.
        phone.Do("tap BOOKS11");
        phone.Do("type BOOKS10");
        Assert.Contains("10% bonus included", phone.Do("tap Apply"));
        // After joins the texts drawn right of the label on its screen line, so StartsWith
        // tolerates whatever follows the amount.
        Assert.StartsWith("$20.35", phone.After("Our total offer"));
    }

    [Fact]
    public async Task SocialSignInCancelledLeavesTheSignInPage()
    {
        await using var phone = await StartAsync();
        ScanAndOpenCart(phone);
        phone.Do("tap Checkout");

        // Google's and Facebook's buttons are the icons under "or Sign In with".
        Assert.Contains("Sign in to MisaLio", phone.Do("tap 305 1257"));
        Assert.Contains("Sign in to MisaLio", phone.Do("tap 415 1257"));
        // The cancelled sign-ins show only in the device log, one line from each SDK.
        Assert.Contains("I/GoogleSignIn:", phone.Log);
        Assert.Contains("I/Facebook:", phone.Log);
        // Back leaves the sign-in page for the checkout page, which shows the coupon field.
        Assert.Contains("COUPON CODE", phone.Do("back"));
    }

    [Fact]
    public async Task PersonalDetailsStepAsksForWhatTheAccountLacks()
    {
        await using var phone = await StartAsync();
        // details: false leaves the account without name, phone and address, so the step has to
        // ask for them.
        await phone.AccountAsync(Email, details: false);
        ScanAndOpenCart(phone);
        phone.Do("tap Checkout");
        SignIn(phone, Email, Password);

        // With every field empty, the first name is the first error shown; OK dismisses the alert.
        Assert.Contains("First name is required", phone.Do("tap Next"));
        phone.Do("tap OK");
        foreach (var (field, text) in new[] { ("Enter your name", "Ann"), ("Enter your last name", "Lee"), ("e.g. 333-333-3333", "12") })
        {
            phone.Do("tap " + field);
            phone.Do("type " + text);
        }
        // A phone of just "12" still draws "Phone is required", so a short number counts as
        // missing.
        Assert.Contains("Phone is required", phone.Do("tap Next"));
        phone.Do("tap OK");
        // The field now displays 12, so tapping that text refocuses it.
        phone.Do("tap 12");
        phone.Do("type 312-555-0199");
        Assert.Contains("Step 2. Address", phone.Do("tap Next"));
    }

    [Fact]
    public async Task AddressStepSuggestsLooksUpTheZipAndWarnsOfANewCountry()
    {
        await using var phone = await StartAsync();
        var (userId, token) = await phone.AccountAsync(Email);
        await Sell(phone, userId, token, "9780321573513", 1);
        ScanAndOpenCart(phone);
        phone.Do("tap Checkout");
        SignIn(phone, Email, Password);
        // Next passes the personal details step, which this account already filled in on the
        // server.
        phone.Do("tap Next");

        phone.Do("tap USA");
        // Picking Canada replaces the state choice with a prompt to select one.
        Assert.Contains("Select state", phone.Do("tap Canada"));
        phone.Do("tap 100 Main St");
        phone.Do("type 301");
        // Choosing the suggested address fills in its postal code.
        Assert.Contains("M5V 2T6", phone.Do("tap 301 Front St W, Toronto"));
        phone.Do("tap M5V 2T6");
        phone.Do("type 12345");
        // The swipe scrolls the form up so that Next is on screen.
        phone.Do("swipe 360 1100 360 300");
        // A five-digit US ZIP in a Canadian address is refused as missing.
        Assert.Contains("ZIP is required", phone.Do("tap Next"));
        phone.Do("tap OK");
        // An emptied ZIP is looked up once the apartment is entered and left.
        phone.Do("tap 12345");
        // "type" with no text empties the focused field.
        phone.Do("type");
        phone.Do("tap Apt, unit, ste, floor, etc");
        phone.Do("type 5");
        Assert.Contains("M5V 2T6", phone.Do("tap Toronto"));
        phone.Do("swipe 360 1100 360 300");
        Assert.Contains("Change country", phone.Do("tap Next"));

        // The account is now in Canada, where only PayPal pays out.
        Assert.Contains("Connect your PayPal account", phone.Do("tap Yes, change country"));
        // Reads the account back through the API to show the server stored the new country and
        // code.
        var account = (await phone.Api("/api/user/validate", new { userId, token })).GetProperty("data");
        Assert.Equal(("CA", "M5V 2T6"), (account.GetProperty("country").GetString(), account.GetProperty("zip").GetString()));
    }

    [Fact]
    public async Task DeepLinkAffiliateCodeIsSentWithTheOrder()
    {
        await using var phone = await StartAsync();
        var (userId, token) = await phone.AccountAsync(Email);

        // The deep link arrives as if opened outside the app; its afk value must survive until
        // checkout.
        phone.Do("link renrara://open?afk=PARTNER7&traffic_source=1");
        Checkout(phone);

        // The server's order page shows the affiliate code that came with the order.
        Assert.Contains("Affiliate: PARTNER7", await phone.PageAsync($"/user/sell/order/500001?userId={userId}&token={token}"));
    }

    [Fact]
    public async Task PushMessageIsShownAndStoredWithItsReaction()
    {
        await using var phone = await StartAsync();

        // The push command delivers a message with title, body and an offer field; the app posts
        // it as a notification.
        Assert.Contains("notification Price up: Now $20", phone.Do("push title=Price up body=Now $20 offer=42"));
        // Reads the JSON preferences file the notification service writes in the app's data
        // folder.
        var stored = phone.Prefs("local_notification_service");
        Assert.Contains("Delivered", stored);
        Assert.Contains("offer", stored);
    }

    [Fact]
    public async Task ReviewIsAskedForOnceAfterTheFirstSale()
    {
        await using var phone = await StartAsync();
        await phone.AccountAsync(Email);
        Checkout(phone);
        // Checkout alone does not ask for a review.
        Assert.DoesNotContain("review flow launched", phone.Log);

        phone.Do("tap My orders");
        phone.Do("tap Order#");
        phone.Do("back");
        // Splitting the log into lines lets Assert.Single prove exactly one launch.
        Assert.Single(phone.Log.Split('\n'), it => it.Contains("I/PlayCore: review flow launched"));
    }

    [Fact]
    public async Task FlashButtonSwitchesTheTorch()
    {
        await using var phone = await StartAsync();

        Assert.Contains("(the torch is on)", phone.Do("tap 44 92"));
        // The same tap switches the torch off again.
        Assert.DoesNotContain("(the torch is on)", phone.Do("tap 44 92"));
    }

    [Fact]
    public async Task AnalyticsEventsReachFirebaseAppsFlyerAndClarity()
    {
        await using var phone = await StartAsync();
        ScanAndOpenCart(phone);
        phone.Do("tap Checkout");
        phone.Do("tap Register");

        Assert.Contains("I/FA: Logging event: RegisterFromSignInPressed", phone.Log);
        Assert.Contains("I/AppsFlyer: event RegisterFromSignInPressed", phone.Log);
        // This event comes from app start, not from the Register tap.
        Assert.Contains("I/Clarity: custom event ak_android_app_start", phone.Log);
    }
}
