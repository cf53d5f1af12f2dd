// Stand-in replacing the Misalio web API and site: the endpoints the app calls and the pages it
// opens. Start: dotnet run --project stubs/MisalioServer -- --urls http://127.0.0.1:5080
namespace MisalioServer;

public static class Program
{
    public static void Main(string[] args) => Build(args).Run();

    /// <summary>
    /// The server with fresh in-memory state; tests start it on "--urls http://127.0.0.1:0" and
    /// read the bound address from Urls.
    /// </summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
        var app = builder.Build();
        var store = new Store();

        app.MapPost("/api/register", (Req r) => Answer(() => store.Register(r)));
        app.MapPost("/api/login", (Req r) => Answer(() => store.Login(r)));
        app.MapPost("/api/user/validate", (Req r) => Answer(() => store.Validate(r)));
        app.MapPost("/api/user/update", (Req r) => Answer(() => store.Update(r)));
        app.MapPost("/api/promo", (Req r) => Answer(() => store.CheckPromo(r)));
        app.MapGet("/api/min-total", (string? country) => Answer(() => new { total = Store.MinTotal(country) }));
        app.MapPost("/api/orders/statuses", (Req r) => Answer(() =>
        {
            store.Auth(r.userId, r.token);
            return Store.Statuses.Select(it => new { it.id, it.name });
        }));
        app.MapPost("/api/orders", (Req r, string? search, string? status) => Answer(() => store.Orders(r, search, status)));
        app.MapPost("/api/orders/submit", (Req r) => Answer(() => store.Submit(r)));
        app.MapPost("/api/orders/{id}/recalculate", (Req r, string id) => Answer(() => store.Recalculate(r, id)));
        app.MapPost("/api/address/autocomplete", (Req r, string? input, string? country) => Answer(() => store.Autocomplete(r, input, country)));
        app.MapPost("/api/address/zip", (Req r, string? placeId) => Answer(() => store.Zip(r, placeId)));

        // The offer's fields sit in result itself, next to status and text.
        app.MapGet("/api/offer", (HttpRequest http, string? isbn13, int count, string? condition) =>
        {
            try
            {
                var o = store.Offer(isbn13, condition, count);
                var image = $"{http.Scheme}://{http.Host}/covers/{o.book.isbn13}.png";
                return Results.Json(new
                {
                    result = new
                    {
                        status = "ok", text = "", o.book.title, image, o.price, initial_price = o.initialPrice,
                        next_level_available = o.next, items_count = o.count, o.cartstate
                    }
                });
            }
            catch (Refusal e)
            {
                return Fail(e);
            }
        });

        var cover = typeof(Store).Assembly.GetManifestResourceStream("MisalioServer.Data.cover.png")!;
        var coverBytes = new BinaryReader(cover).ReadBytes((int)cover.Length);
        app.MapGet("/covers/{isbn13}.png", (string isbn13) =>
            store.Books.ContainsKey(isbn13) ? Results.Bytes(coverBytes, "image/png") : Results.NotFound());

        Pages.Map(app, store);
        return app;
    }

    /// <summary>
    /// Wraps a payload in the envelope; a refusal becomes status "error" with its text.
    /// </summary>
    private static IResult Answer(Func<object> payload)
    {
        try
        {
            return Results.Json(new { result = new { status = "ok", text = "", payload = payload() } });
        }
        catch (Refusal e)
        {
            return Fail(e);
        }
    }

    private static IResult Fail(Refusal e) =>
        Results.Json(new { result = new { status = "error", text = e.Message } }, statusCode: e.StatusCode);
}
