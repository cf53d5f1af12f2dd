/*
 * Drives the orders page: it loads the first page of orders for the current filter text and
 * status, then appends further pages on demand. _orderPages holds one slot per server page, and a
 * null slot marks a page not yet fetched; both the next page number and the "Show more" button
 * come from these slots. Text edits reach a reload only after a 1.5 second throttle, while status
 * changes reload at once, and every reload replaces the whole slot array. RunAsync has to run
 * before any handler because the handlers use _state, and it keeps awaiting until the state
 * completes by a close or by opening an order.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Misalio;
using static Misalio.OrderListResponse.Result;
using static Misalio.Storyboards.MainStoryboardTemplate2;
using Utils;
using Widgets.Core;

namespace CalroVio.NewPages;

internal class MyOrdersPageController : DefaultPageControllerBase
{
    /// <summary>
    /// Page size sent with every orders request, for the first page and for later pages alike.
    /// </summary>
    public const int PerPage = 10;
    
    private readonly SessionManager _sessionManager;
    private readonly RemoteConfig _remoteConfig;

    private readonly MyOrdersPageWidget _page;
    private readonly RunAfterDelayThrottler<string> _throttler;

    private MyOrdersState _state;

    public override DefaultPageWidgetBase Page => _page;

    /// <summary>
    /// One slot per server page, sized from total_pages. Slot i holds server page i + 1 once it is
    /// loaded.
    /// </summary>
    private PayloadData[] _orderPages = Array.Empty<PayloadData>();

    public MyOrdersPageController(MisalioServicesContainer servicesContainer, SessionManager sessionManager, RemoteConfig remoteConfig)
    {
        _sessionManager = sessionManager;
        _remoteConfig = remoteConfig;
        _page = new MyOrdersPageWidget(servicesContainer.ImageRepository, servicesContainer.PlatformInfo) { Listener = this };
        // Text edits pass through this throttler, which calls OnThrottledTextChanged after a 1.5
        // second delay.
        _throttler = new RunAfterDelayThrottler<string>(TimeSpan.FromSeconds(1.5), OnThrottledTextChanged);
    }

    internal async Task RunAsync(MyOrdersState state, ReviewPresenter reviewPresenter)
    {
        _state = state;
        // Statuses are handed to the page before loading, so the status popup has items to list.
        _page.Statuses = _remoteConfig.OrderStatuses;
        using (LoadingUsing())
        {
            await LoadOrdersAsync();
        }

        // The filter subscriptions start only after the first load has finished, and they are
        // disposed when RunAsync returns, so filter edits after completion start no loads.
        using var textSubscription = _page.FilterText.SubscribeToChanges(_throttler.Next);
        using var statusSubscription = _page.FilterStatus.SubscribeToChanges(OnFilterStatusChanged);
        
        await reviewPresenter.PresentAsync();
        await state.GetResult();
    }

    private async Task LoadOrdersAsync()
    {
        try
        {
            var filterText = _page.FilterText.Value;
            var filterStatus = _page.FilterStatus.Value;
            // This method always requests page 1. Later pages are fetched by LoadMoreOrdersAsync.
            var result = await MisalioApi.GetOrdersAsync(_sessionManager.CurrentSession, 1, PerPage, filterText, filterStatus);
            // The filter changed meanwhile; the load it started shows its orders.
            if (filterText != _page.FilterText.Value || filterStatus != _page.FilterStatus.Value)
            {
                return;
            }
            // The array is replaced rather than cleared; a pending LoadMoreOrdersAsync detects the
            // change by comparing references. With total_pages 3 there are slots 0 to 2, only slot
            // 0 is filled, and "Show more" appears. With 0 pages nothing is filled and the list
            // becomes empty.
            _orderPages = new PayloadData[result.pagination.total_pages];
            if (_orderPages.Length > 0)
            {
                _orderPages[0] = result;
            }

            UpdateOrders();
        }
        catch (Exception exception)
        {
            ShowError(exception);
        }
    }

    internal async Task LoadMoreOrdersAsync()
    {
        using var loading = LoadingUsing();
        try
        {      
            var filterText = _page.FilterText.Value;
            var filterStatus = _page.FilterStatus.Value;
            // Keeps the array that exists before the await, so the result can be checked against
            // the current array afterwards.
            var orderPages = _orderPages;
            // The first empty slot is the next page to fetch: slot 1 is requested as page 2. When
            // every slot is filled there is nothing more to load, and the method returns quietly.
            var page = orderPages.IndexOf(it => it == null);
            if (page == -1)
            {
                return;
            }
            
            var result = await MisalioApi.GetOrdersAsync(_sessionManager.CurrentSession, page + 1, PerPage, filterText, filterStatus);
            // A filter change meanwhile replaced the pages, so this page belongs to no list.
            if (orderPages != _orderPages)
            {
                return;
            }
            // This only runs when _orderPages is still the array captured before the await.
            _orderPages[page] = result;
            UpdateOrders();
        }
        catch (Exception exception)
        {
            ShowError(exception);
        }
    }

    private void ShowError(Exception ex)
    {
        // A lost connection switches the page to its no-internet state; any other error is shown
        // as an alert with the extracted message.
        if (ex.IsNoInternetConnection())
        {
            _page.NoInternet = true;
        }
        else
        {
            _page.DisplayAlert(null, ex.ExtractMessage(), "OK");
        }
    }

    private void UpdateOrders()
    {
        // Flattens the loaded pages in slot order. Pages are always fetched at the first empty
        // slot, so the list keeps server order.
        var orders = _orderPages.Where(it => it != null).SelectMany(it => it.orders).ToList();
        // "Show more" stays visible while any slot is still empty.
        var showMore = _orderPages.Any(it => it == null);
        _page.SetOrders(_remoteConfig, orders, showMore);
    }

    private async Task OnThrottledTextChanged(string _)
    {
        using (LoadingUsing())
        {
            await LoadOrdersAsync();
        }
    }

    /// <summary>
    /// Status changes reload straight away, without the throttle that text edits go through.
    /// </summary>
    private async void OnFilterStatusChanged()
    {
        using (LoadingUsing())
        {
            await LoadOrdersAsync();
        }
    }

    public override bool HardwareClose()
    {
        // Returning true reports the hardware back press as handled after completing the state
        // with close.
        _state.CompleteWithClose();
        return true;
    }

    internal void OnOrder(OrderData order)
    {
        _state.CompleteWithOpenOrder(order.orderId);
    }

    /// <summary>
    /// Recalculates the order, then reloads from page 1 with the current filters, all under one
    /// loading indicator.
    /// </summary>
    internal async void OnRecalculate(OrderData order)
    {
        try
        {
            using (LoadingUsing())
            {
                await MisalioApi.RecalculateAsync(_sessionManager.CurrentSession, order.orderId);
                await LoadOrdersAsync();
            }
        }
        catch (Exception exception)
        {
            // A failed recalculate shows its message as an alert and skips the no-internet check
            // that ShowError makes.
            _page.DisplayAlert(null, exception.ExtractMessage(), "OK");
        }
    }

    internal void OnClose()
    {
        _state.CompleteWithClose();
    }
}
