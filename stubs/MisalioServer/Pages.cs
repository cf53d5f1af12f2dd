// Stand-in replacing the Misalio web site: the pages the app opens, as plain HTML.
using System.Net;

namespace MisalioServer;

/// <summary>
/// The site's pages that the app opens, as plain HTML. A page for an account takes the userId
/// and token that SessionManager.AutorizeWebUrl adds to its URL.
/// </summary>
public static class Pages
{
    public static void Map(WebApplication app, Store store)
    {
        app.MapGet("/user/sell/order/{id}", (string id, string? userId, string? token) => Page(() =>
        {
            var order = store.FindOrder(store.Auth(userId, token), id);
            var rows = string.Concat(order.Items.Select(it =>
                $"<tr><td>{E(it.title)}</td><td>{it.isbn13}</td><td>{it.count}</td><td>${it.price:0.00}</td></tr>"));
            return $"""
                <h1>Order #{E(order.Id)}</h1>
                <p>Status: {E(Store.StatusName(order.StatusId))}</p>
                <p>Placed: {order.Placed:yyyy-MM-dd}. Ship by: {order.Placed.AddDays(7):yyyy-MM-dd}</p>
                <table><tr><th>Title</th><th>ISBN</th><th>Copies</th><th>Offer</th></tr>{rows}</table>
                <p>Bonus: ${order.Bonus:0.00}. Total: ${order.Price:0.00}. Payout: {E(order.PayType)}</p>
                <p>Affiliate: {E(order.BaseAff ?? "none")}</p>
                <p><a href="/user/orders/buyback">All buyback orders</a></p>
                <p><a href="/user/sell/order/cancel-and-keep-items/{E(order.Id)}">Cancel and keep items</a></p>
                """;
        }));

        app.MapGet("/password/recovery", (string? email) => Page(() => email == null
            ? """
              <h1>Password recovery</h1>
              <form method="get"><input name="email" type="email"><button>Send reset link</button></form>
              """
            : $"<h1>Password recovery</h1><p>If an account uses {E(email)}, a reset link is on its way there.</p>"));

        app.MapGet("/user/paypal", (string? userId, string? token, string? paypalEmail) => Page(() =>
        {
            var account = store.Auth(userId, token);
            if (paypalEmail == null)
                return $"""
                    <h1>PayPal</h1>
                    <form method="get"><input type="hidden" name="userId" value="{E(userId)}"><input type="hidden" name="token" value="{E(token)}">
                    <input name="paypalEmail" type="email"><button>Link PayPal</button></form>
                    """;
            store.LinkPaypal(account, paypalEmail);
            return $"<h1>PayPal</h1><p>Payouts go to {E(paypalEmail)}.</p>";
        }));

        app.MapGet("/terms", () => Page(() => $"""
            <h1>Book selling policy</h1>
            <p>We pay the offer shown in the app for books that arrive in the condition chosen. Orders must total at least
            ${Store.MinTotal("USA"):0.00} in the USA and ${Store.MinTotal("CA"):0.00} in Canada.</p>
            """));
    }

    private static string E(string? text) => WebUtility.HtmlEncode(text ?? "");

    private static IResult Page(Func<string> body)
    {
        string html;
        var status = 200;
        try
        {
            html = body();
        }
        catch (Refusal e)
        {
            (html, status) = ($"<h1>Misalio</h1><p>{E(e.Message)}</p>", e.StatusCode);
        }
        return Results.Content($"<!DOCTYPE html><html><body>{html}</body></html>", "text/html", statusCode: status);
    }
}
