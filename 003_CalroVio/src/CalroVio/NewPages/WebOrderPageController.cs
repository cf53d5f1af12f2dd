/*
 * Shows one order's web page inside a WebPageWidget, using a URL authorized through the session.
 * Navigations are checked for two URL fragments, and each fragment ends the page through its own
 * callback. Every navigation is still allowed. The callbacks are set only by Run, so matching
 * navigations before that do nothing.
 */
using System;
using System.Threading.Tasks;
using Misalio;
using CalroVio;

namespace CalroVio.NewPages;

internal class WebOrderPageController : DefaultPageControllerBase
{
    private readonly WebPageWidget _page;
    private Action _completeWithOrderList;
    private Action _completeWithOpenCart;

    public override DefaultPageWidgetBase Page => _page;

    public WebOrderPageController(string orderId, MisalioServicesContainer servicesContainer, SessionManager sessionManager, ExtensionController extension)
    {
        var title = "Order #" + orderId;
        // The mobile-app query flag is added to the order path before the session authorizes the
        // URL.
        var url = sessionManager.AutorizeWebUrl("/user/sell/order/" + orderId + "?is_mobile_app=true");
        _page = new WebPageWidget(title, servicesContainer, extension?.Widget) { Url = url, OnNavigating = OnNavigating };
    }

    private bool OnNavigating(string url)
    {
        Console.WriteLine("OnNavigating(" + url + ")");
        // The two checks are independent, so a URL containing both fragments fires both callbacks.
        if (url.Contains("/user/orders/buyback"))
        {
            _completeWithOrderList?.Invoke();
        }

        if (url.Contains("/user/sell/order/cancel-and-keep-items/"))
        {
            _completeWithOpenCart?.Invoke();
        }

        // Returns true for every URL, including the ones that fired a callback.
        return true;
    }

    public async Task Run(Action completeWithClose, Action completeWithOrderList, ReviewPresenter reviewPresenter, Action completeWithOpenCart)
    {
        // The callbacks are stored before presenting, so navigations during presentation can
        // already end the page.
        _completeWithOrderList = completeWithOrderList;
        _completeWithOpenCart = completeWithOpenCart;
        _page.CloseAction = completeWithClose;
        await reviewPresenter.PresentAsync();
    }

    public override bool HardwareClose()
    {
        // Hardware back uses the same close action as the page and does nothing if Run has not set
        // it yet.
        _page.CloseAction?.Invoke();
        return true;
    }
}
