using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Misalio;
using Misalio.Core.Models;
using Services;
using Utils;
using Widgets.Core;
using Widgets.Ext;
using static Misalio.Storyboards.MainStoryboardTemplate2;

namespace CalroVio.NewPages;

/// <summary>
/// The cart: its books with their offers, the coupon and the totals. Edits go to the cart and
/// come back as new offers through the cart's view models.
/// </summary>
internal class CartPageController : DefaultPageControllerBase
{
    private readonly MisalioServicesContainer _servicesContainer;
    private readonly CartFullDetailsController _cartFullDetailsController;
    private readonly CartPageWidget _page;
    private CartState _state;
    private bool _canCheckout;

    public override DefaultPageWidgetBase Page => _page;

    public CartPageController(MisalioServicesContainer servicesContainer, CartFullDetailsController cartFullDetailsController)
    {
        _servicesContainer = servicesContainer;
        _cartFullDetailsController = cartFullDetailsController;
        _page = new CartPageWidget(servicesContainer.ImageRepository, servicesContainer.PlatformInfo) { Listener = this };
    }

    /// <summary>
    /// The page follows the cart and the coupon only while it is shown.
    /// </summary>
    internal async Task RunAsync(CartState state)
    {
        _state = state;
        using var items = _servicesContainer.CartWithPrices.ObserveItems().Subscribe(_page.SetBookItems);
        using var summary = _cartFullDetailsController.ObserveSummaryDetails().Subscribe(it => _page.SetSummary(it.details, it.coupon));
        using var canCheckout = _cartFullDetailsController.ObserveCanCheckout().Subscribe(it => _page.CanCheckout = _canCheckout = it);
        using var error = _cartFullDetailsController.ObserveCheckoutErrorMessage().Subscribe(it => _page.CheckoutErrorMessage = it);
        await state.GetResult();
    }

    public override bool HardwareClose()
    {
        _state.CompleteWithClose();
        return true;
    }

    internal void Back()
    {
        _state.CompleteWithClose();
    }

    internal void Checkout()
    {
        if (_canCheckout)
        {
            _state.CompleteWithCheckout();
        }
    }

    internal void RemoveBook(ISBN13 isbn)
    {
        _servicesContainer.Cart.Remove(isbn);
    }

    internal void ChangeQuantity(ISBN13 isbn, int quantity)
    {
        UpdateItem(isbn, quantity, null);
    }

    /// <summary>
    /// Gets the checked value from before the toggle, so the new condition is its opposite.
    /// </summary>
    internal void ChangeSignificantWear(ISBN13 isbn, bool checkedBeforeToggle)
    {
        UpdateItem(isbn, null, checkedBeforeToggle ? ConditionTypes.VeryGood : ConditionTypes.SignificantWear);
    }

    internal void ChangeBonus()
    {
        _cartFullDetailsController.SaveCoupon(_page.CouponCode, false, "cart");
    }

    /// <summary>
    /// A code the service refuses shows its message under the field, through the summary.
    /// </summary>
    internal void ApplyBonus()
    {
        _cartFullDetailsController.SaveCoupon(_page.CouponCode, true, "cart");
    }

    internal void RemoveBonus()
    {
        _cartFullDetailsController.RemoveCoupon();
    }

    /// <summary>
    /// async void, as a page callback: an offer the service can't give shows as an alert, or as
    /// the no-internet panel.
    /// </summary>
    private async void UpdateItem(ISBN13 isbn, int? quantity, ConditionTypes? condition)
    {
        try
        {
            using (LoadingUsing())
            {
                await _servicesContainer.CartWithPrices.UpdateItemAsync(isbn, quantity, condition);
            }
        }
        catch (Exception e)
        {
            await ShowFailure(e);
        }
    }
}

/// <summary>
/// The book cards over the coupon, the totals, the progress to the minimum and the Checkout
/// button, which scroll with the list.
/// </summary>
internal class CartPageWidget : DefaultPageWidgetBase
{
    public CartPageController Listener { get; init; }

    private readonly ScrollableCartItemsWidget3 _items;
    private readonly ConditionGuidelinePopupWidget _conditionPopup;
    private readonly CouponCodeWidget _coupon;
    private readonly CartDetailsWidget _details = new();
    private readonly CartProgressBarWidget _progress;
    private readonly TextWidget _error;
    private readonly ButtonWidget _checkout;

    public CartPageWidget(ImageRepository imageRepository, IPlatformInfo platformInfo) : base(imageRepository, platformInfo)
    {
        var background = new BorderWidget { FillColor = ImageRepository.ColorBlue_f2f5fa };
        var topMenu = new DefaultTopMenuWidget(imageRepository)
        {
            Title = "Cart",
            BackArrowAction = () => Listener?.Back()
        };
        _coupon = new CouponCodeWidget(
            imageRepository,
            () => Listener?.ChangeBonus(),
            () =>
            {
                UnfocusAll();
                Listener?.ApplyBonus();
            },
            () => Listener?.RemoveBonus());
        // The progress bar draws white on the blue of the scanner's top menu.
        _progress = new CartProgressBarWidget(imageRepository);
        var progressRow = new OverflowWidget
        {
            Widgets = (new BorderWidget { FillColor = ImageRepository.ColorBlueMain, Radius = 6 }, _progress),
            Constraints = { Height = 43 }
        };
        _error = new TextWidget { TextColor = ImageRepository.ColorRed, FontSize = 14, Visible = false, Constraints = { Height = 20 } };
        _checkout = new ButtonWidget
        {
            StyleId = "Primary",
            Text = "Checkout",
            Constraints = { Height = 46 },
            ClickAction = () => Listener?.Checkout()
        };
        var summary = new VerticalStackWidget
        {
            Padding = 15,
            Spacing = 15,
            CollapseInvisible = true,
            Widgets = (_coupon, _details, progressRow, _error, _checkout)
        };
        _items = new ScrollableCartItemsWidget3(imageRepository, summary, UnfocusAll);
        _conditionPopup = new ConditionGuidelinePopupWidget(imageRepository);
        var layout = new DefaultContentPageLayoutWidget(platformInfo, topMenu, _items);
        Widgets = (background, layout, _conditionPopup, (_loading, _alert, _noInternet));
        AutoScrollToFocusedInputs(_items.Scroll);
    }

    public string CouponCode => _coupon.Code;

    /// <summary>
    /// The button only looks disabled; the controller checks again on the tap.
    /// </summary>
    public bool CanCheckout
    {
        set => _checkout.StyleId = value ? "Primary" : "PrimaryDisabled";
    }

    public string? CheckoutErrorMessage
    {
        set
        {
            _error.Text = value;
            _error.Visible = value.IsNotEmpty();
        }
    }

    internal void SetBookItems(IReadOnlyList<CartItemViewModel> items)
    {
        _items.SetBookItems(items, Listener, ShowConditionGuidelinePopup);
    }

    internal void SetSummary(MinCartPriceDetails details, CouponInfo coupon)
    {
        _coupon.SetCouponInfo(coupon);
        _details.SetInfo(details.TotalPrice, details.Quantity);
        _progress.UpdateProgress(details.Quantity, details.TotalPrice, details.MinPrice, false);
    }

    /// <summary>
    /// Shows the popup first, so its card is laid out before it is placed at the help icon.
    /// </summary>
    private void ShowConditionGuidelinePopup(AWidget helpIcon)
    {
        _conditionPopup.Visible = true;
        if (WidgetUtils.TryProjectWidget(helpIcon, _conditionPopup, this, out var position))
        {
            _conditionPopup.MoveAtPosition(position, helpIcon.Size);
        }
    }
}
