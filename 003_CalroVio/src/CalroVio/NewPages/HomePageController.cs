using System;
using System.Linq;
using System.Threading.Tasks;
using Misalio;
using Misalio.Core.Models;
using Misalio.Core.Services;
using Misalio.Model;
using Services;
using Utils;
using Widgets.Camera;
using Widgets.Core;
using Widgets.Ext;
using static Misalio.Storyboards.MainStoryboardTemplate2;

namespace CalroVio.NewPages;

/// <summary>
/// The start page, the scanner: each book barcode the camera reads goes into the cart at the
/// service's offer, as the debug page's Fill Cart adds books. Back is left to Android, which
/// closes the app.
/// </summary>
internal class HomePageController : DefaultPageControllerBase
{
    private readonly MisalioServicesContainer _servicesContainer;
    private readonly HomePageWidget _page;
    private HomeState _state;

    /// <summary>
    /// The camera reports a barcode in every frame while it is in view, so a book is looked up
    /// once until the camera sees something else or the page is shown again.
    /// </summary>
    private string? _lastBarcode;

    public override DefaultPageWidgetBase Page => _page;

    /// <summary>
    /// The cart's totals come from the controller the cart and checkout share, so the minimum is
    /// fetched and the totals worked out once.
    /// </summary>
    public HomePageController(MisalioServicesContainer servicesContainer, CartFullDetailsController cartFullDetailsController)
    {
        _servicesContainer = servicesContainer;
        _page = new HomePageWidget(servicesContainer.ImageRepository, servicesContainer.PlatformInfo) { Listener = this };
        cartFullDetailsController.ObserveMinPriceDetails().Subscribe(_page.UpdateCart);
    }

    internal async Task RunAsync(HomeState state)
    {
        _state = state;
        _lastBarcode = null;
        await state.GetResult();
    }

    internal void OpenCart()
    {
        _state.CompleteWithOpenCart();
    }

    internal void OnFrame(FrameResult? frame)
    {
        // A frame the detector has not read yet tells nothing about what is in view.
        if (frame?.Detector == null) return;
        var barcode = frame.Detector.Barcodes.Select(it => it.Value).FirstOrDefault(it => ISBN13.TryParse(it, out _));
        if (barcode == _lastBarcode) return;
        _lastBarcode = barcode;
        if (barcode != null)
        {
            AddBook(ISBN13.Parse(barcode));
        }
    }

    /// <summary>
    /// async void, as a camera callback: a book the service refuses shows its message.
    /// </summary>
    private async void AddBook(ISBN13 isbn)
    {
        var cart = _servicesContainer.Cart;
        if (cart.Contains(isbn)) return;
        try
        {
            using (LoadingUsing())
            {
                await _servicesContainer.BookInfo.SearchAsync(isbn);
            }
            cart.Add(new CartItem2(isbn, 1, ConditionTypes.VeryGood, EditionTypes.Unspecified, CartStateSave.Search));
        }
        catch (Exception e)
        {
            await ShowFailure(e, isbn.Value);
        }
    }
}

/// <summary>
/// The camera fills the page under the scanner's top menu, which holds the flash and the cart.
/// </summary>
internal class HomePageWidget : DefaultPageWidgetBase
{
    public HomePageController Listener { get; init; }

    private readonly HomeTopMenuWidget _topMenu;
    private readonly CameraScannerWidget _scanner = new() { ScanMode = CameraScannerWidgetMode.Barcodes };
    private bool _cartShown;

    public HomePageWidget(ImageRepository imageRepository, IPlatformInfo platformInfo) : base(imageRepository, platformInfo)
    {
        _topMenu = new HomeTopMenuWidget(imageRepository, on => _scanner.Torch = on, () => Listener?.OpenCart());
        _scanner.FrameValue.SubscribeToChanges(frame => Listener?.OnFrame(frame));
        SafeAreaValue.Subscribe(area => _topMenu.SafeArea = area);
        Widgets = (_scanner, _topMenu, _loading, _alert, _noInternet);
    }

    /// <summary>
    /// The first update, made while the page is built, shows the cart without the animation.
    /// </summary>
    internal void UpdateCart(MinCartPriceDetails details)
    {
        _topMenu.UpdateCart(details.Quantity, details.TotalPrice, details.MinPrice, _cartShown);
        _cartShown = true;
    }
}
