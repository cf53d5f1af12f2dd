/*
 * Lays out the orders page: a search input, a status dropdown and a scrolling stack of order
 * cards, plus a status picker popup and the shared overlays from the base page. The controller set
 * as Listener reads FilterText and FilterStatus and subscribes to them. This widget only writes
 * those values from user input and rebuilds the card list when the controller calls SetOrders.
 * Card clicks, recalculate and "Show more" are forwarded to Listener and are dropped while it is
 * null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Misalio;
using static Misalio.OrderListResponse.Result;
using Services;
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages;

internal class MyOrdersPageWidget : DefaultPageWidgetBase
{
    public MyOrdersPageController Listener { get; internal set; }

    /// <summary>
    /// Both filters start as null, and the controller sends them to the orders request as they are
    /// until the user changes them.
    /// </summary>
    public readonly BindableValue<string> FilterText = new((string)null);
    public readonly BindableValue<OrderStatus> FilterStatus = new((OrderStatus)null);
    /// <summary>
    /// Must be filled before the popup opens; the empty default gives an empty popup.
    /// </summary>
    public IReadOnlyList<OrderStatus> Statuses = Array.Empty<OrderStatus>();

    private readonly PopupChooseOneWithScrollWidget _statusesPopup;
    private readonly VerticalStackWidget _items;
    private readonly ImageRepository _imageRepository;

    public MyOrdersPageWidget(ImageRepository imageRepository, IPlatformInfo platformInfo) : base(imageRepository, null)
    {
            _imageRepository = imageRepository;
            var background = new BorderWidget { FillColor = (255, 255, 255) };

            var textInput = new IsbnInputWidget(imageRepository, OnTextChanged)
            {
                InputType = TextInputWidget.InputTypes.Normal,
                Constraints = { LeftRight = 15, Height = 40 }
            };

            var dropdown = new DropdownWidget(imageRepository)
            {
                HorizontalTextAlignment = TextAlignment.Start,
                Constraints = { LeftRight = 15, Height = 46 }
            };
            dropdown.Command.Add(OnShowStatusesPopup);

            _items = new VerticalStackWidget
            {
                Spacing = 16,
                Padding = 16,
                Gestures = { new UnfocusGesture(UnfocusAll) }
            };

            var scroll = new ScrollWidget
            {
                Content = _items,
            };

            var grid = new VerticalGridWidget
            {
                Padding = (0, 16, 0, 0),
                Spacing = 16,
                Widgets = (textInput, dropdown, scroll)
            };

            var topMenu = new DefaultTopMenuWidget(imageRepository)
            {
                Title = "My buyback orders",
                BackArrowAction = () => Listener?.OnClose()
            };

            _statusesPopup = new PopupChooseOneWithScrollWidget(imageRepository)
            {
                Header = "Statuses",
                Visible = false
            };

            var pageLayout = new DefaultContentPageLayoutWidget(platformInfo, topMenu, grid);

            // The overlays from the base page come last in this tuple, after the status popup.
            Widgets = (background, pageLayout, _statusesPopup, (_loading, _alert, _noInternet, _reviewHost));

            // A null status shows the name of OrderStatus.AllStatuses in the dropdown.
            FilterStatus.Subscribe(status => { dropdown.Text = (status ?? OrderStatus.AllStatuses).Name; });
        }

    private void OnShowStatusesPopup()
    {
        UnfocusAll();
        
        // Every status is listed unselected, so the popup does not mark the current filter.
        var strings = Statuses.Select(it => (it.Name, false)).ToList();
        _statusesPopup.SetItems(strings);
        _statusesPopup.SelectItemAction = OnStatusChanged;
        _statusesPopup.Visible = true;
    }

    private void OnStatusChanged(string name)
    {
        // The first status with a matching name wins. An unknown or null name falls back to
        // AllStatuses rather than null.
        var status = Statuses.FirstOrDefault(it => it.Name == name);
        FilterStatus.Value = status ?? OrderStatus.AllStatuses;
    }

    private void OnTextChanged(string value)
    {
        FilterText.Value = value;
    }

    /// <summary>
    /// Rebuilds every card on each call, including cards for orders already shown, and replaces the
    /// whole stack content.
    /// </summary>
    public void SetOrders(RemoteConfig remoteConfig, List<OrderData> orders, bool showMore)
    {
        var items = new List<AWidget>();
        foreach (var order in orders)
        {
            // MyOrdersItemWidget sums over order.items, so orders that fail this check are dropped
            // here before a card is built.
            if (IsInvalidOrder(order))
            {
                continue;
            }
        
            items.Add(new MyOrdersItemWidget(_imageRepository, remoteConfig, order, OnOrder, OnRecalculate));
        }

        // "Show more" is always the last entry, below all cards.
        if (showMore)
        {
            items.Add(new ButtonWidget
            {
                Text = "Show more",
                StyleId = "Primary",
                Command = { () => Listener?.LoadMoreOrdersAsync() },
                Constraints = { Height = 46 }
            });
        }
        
        _items.Widgets = items.ToImmutableList();
    }

    private void OnOrder(OrderData order)
    {
        Listener?.OnOrder(order);
    }

    private void OnRecalculate(OrderData order)
    {
        Listener?.OnRecalculate(order);
    }

    /// <summary>
    /// A null order, null items or a null status each mark the order as invalid.
    /// </summary>
    private static bool IsInvalidOrder(OrderData order)
    {
        if (order == null)
        {
            return true;
        }

        if (order.items == null)
        {
            return true;
        }

        if (order.status == null)
        {
            return true;
        }

        return false;
    }
}
