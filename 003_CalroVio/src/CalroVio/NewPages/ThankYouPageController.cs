/*
 * Shows a finished sale and waits for the user to leave. RunAsync stores the state, fills the
 * order line and total, and then awaits the state's result. The back arrow, the hardware back and
 * the My orders button each complete that state through the controller, which ends the wait. Close
 * and HardwareClose rely on RunAsync having run first, because _state is set only there.
 */
using System.Threading.Tasks;
using Misalio;
using Services;
using Utils;
using Widgets.Core;
using Widgets.Ext;
using static Misalio.Storyboards.MainStoryboardTemplate2;

namespace CalroVio.NewPages;

/// <summary>
/// Shown after a sale: the order id and the total as it stood when the order was sent.
/// </summary>
internal class ThankYouPageController : DefaultPageControllerBase
{
    private readonly ThankYouPageWidget _page;
    private ThankYouState _state;

    public override DefaultPageWidgetBase Page => _page;

    public ThankYouPageController(MisalioServicesContainer servicesContainer)
    {
        _page = new ThankYouPageWidget(servicesContainer.ImageRepository, servicesContainer.PlatformInfo) { Listener = this };
    }

    internal async Task RunAsync(ThankYouState state, ThankYouParams sale)
    {
        _state = state;
        // The sale's total is a double in dollars; it is turned into a DollarPrice so the page can
        // format it.
        _page.SetSale(sale.OrderId, DollarPrice.FromDollars(sale.TotalOffer));
        await state.GetResult();
    }

    public override bool HardwareClose()
    {
        _state.CompleteWithClose();
        // Completes the state as a close, the same outcome as the back arrow, and returns true.
        return true;
    }

    internal void Close()
    {
        _state.CompleteWithClose();
    }

    internal void OpenMyOrders()
    {
        _state.CompleteWithOpenMyOrders();
    }
}

internal class ThankYouPageWidget : DefaultPageWidgetBase
{
    /// <summary>
    /// The click actions read Listener with ?., so a click while it is unset does nothing.
    /// </summary>
    public ThankYouPageController Listener { get; init; }

    private readonly TextWidget _order;
    /// <summary>
    /// The label is fixed here; SetSale fills in the value.
    /// </summary>
    private readonly KeyValuePairWidget _total = new() { LabelText = "Our total offer", Constraints = { Height = 28 } };

    public ThankYouPageWidget(ImageRepository imageRepository, IPlatformInfo platformInfo) : base(imageRepository, platformInfo)
    {
        var topMenu = new DefaultWhiteTopMenuWidget(imageRepository, (float)platformInfo.SafeAreaInsetsTop)
        {
            Title = "Thank you",
            BackArrowAction = () => Listener?.Close()
        };
        var heading = new TextWidget
        {
            Text = "Thank you for selling your books!",
            TextColor = ImageRepository.ColorBlackText80,
            FontSize = 20,
            Font = imageRepository.OpenSans600,
            Multiline = true,
        }.AutoWrap();
        _order = new TextWidget { TextColor = ImageRepository.ColorBlackText80, FontSize = 16, Font = imageRepository.OpenSans400, Constraints = { Height = 24 } };
        // The "Primary" style that ImageRepository registers supplies this button's colours,
        // border and font.
        var myOrders = new ButtonWidget
        {
            StyleId = "Primary",
            Text = "My orders",
            Constraints = { Height = 46 },
            ClickAction = () => Listener?.OpenMyOrders()
        };
        var content = new VerticalStackWidget
        {
            Padding = 15,
            Spacing = 15,
            Widgets = (heading, _order, _total, myOrders)
        };
        var layout = new DefaultContentPageLayoutWidget(platformInfo, topMenu, content);
        Widgets = (new BorderWidget { FillColor = (255, 255, 255) }, layout);
    }

    internal void SetSale(string orderId, DollarPrice total)
    {
        _order.Text = "Order #" + orderId;
        _total.ValueText = total.ToUsdString();
    }
}
