/*
 * Shows a cart's book items in a scrolling list with a fixed block of other content below it. Size
 * changes of the list, scroll area or fixed block all run one layout step, and SetBookItems
 * rebuilds the list while reusing item widgets keyed by ISBN13 value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Misalio;
using Misalio.Model;
using Widgets.Core;
using Widgets.Ext;
using Grid = Widgets.Ext.GridWidget;
using Spacer = Widgets.Ext.SpacerWidget;
using Text = Widgets.Ext.TextWidget;
using TextInput = Widgets.Ext.TextInputWidget;
using Toggle = Widgets.Ext.ToggleWidget;

namespace CalroVio.NewPages;

using VerticalStack = Widgets.Ext.VerticalStackWidget;

internal class ScrollableCartItemsWidget2 : OverflowWidget
{
    private readonly ScrollWidget _scroll;
    private readonly VerticalStack _listHost;
    private readonly VerticalStack _nonScrolledContent;

    public ScrollableCartItemsWidget2(ImageRepository imageRepository, VerticalStack nonScrolledContent)
    {
        _scroll = new ScrollWidget();
        _nonScrolledContent = nonScrolledContent;

        _listHost = new VerticalStack()
        {
            Padding = (0f, 8f, 0f, 8f),
            Spacing = 8f,
            Gestures = { new UnfocusGesture(DropdownWidget.Unfocus) },
        };

        _scroll.Content = _listHost;
        Widgets = (_scroll, nonScrolledContent);

        // All three sources share one handler, so any size change recomputes both bottom
        // constraints together.
        _listHost.SizeValue.Subscribe(OnScrollChanged);
        _scroll.SizeValue.Subscribe(OnScrollChanged);
        _nonScrolledContent.SizeValue.Subscribe(OnScrollChanged);
    }

    private void OnScrollChanged(Vector2 vector)
    {
        // The scroll area ends where the fixed block begins, so items never sit under it.
        _scroll.Constraints.Bottom = _nonScrolledContent.Height;
        // Leftover space lifts the block to sit just below a short list: Height 600, list 300,
        // block 100 gives 200; a 550 list gives -50, clamped to 0, pinning it to the bottom.
        _nonScrolledContent.Constraints.Bottom = Math.Max(Height - _listHost.Height - _nonScrolledContent.Height, 0f);
    }

    internal void SetBookItems(
        IReadOnlyList<CartItem2> items,
        MisalioServicesContainer servicesContainer,
        CartPageController listener
    )
    {
        var existingWidgets = new Dictionary<string, CartBookItemWidget>();
        foreach (AWidget w in _listHost.Widgets)
        {
            if (w is CartBookItemWidget cartWidget)
            {
                existingWidgets[cartWidget.CartItem.ISBN13.Value] = cartWidget;
            }
        }

        List<AWidget> newWidgets = new List<AWidget>();
        foreach (CartItem2 item in items)
        {
            // A widget is reused only if its ISBN13 matches and it has the same listener;
            // otherwise a new one is built. Widgets absent from items are dropped, and order
            // follows items.
            if (
                !existingWidgets.TryGetValue(item.ISBN13.Value, out CartBookItemWidget? widget)
                || widget.Listener != listener
            )
            {
                widget = new CartBookItemWidget(servicesContainer) { Listener = listener };
            }

            widget.CartItem = item;
            newWidgets.Add(widget);
        }

        _listHost.Widgets = newWidgets.ToImmutableList();
    }

    internal CartBookItemWidget? GetWidgetFor(CartItem2 item) =>
        _listHost.Widgets.OfType<CartBookItemWidget>().Where(it => it.CartItem == item).FirstOrDefault();
}
