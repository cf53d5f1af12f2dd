/*
 * Wraps a vertical list of cart book rows, plus caller-supplied extra content, in a scroll view.
 * It raises Changed whenever the list, the extra content or the viewport resizes, or the scroll
 * offset moves. SetBookItems rebuilds the list from view models and reuses existing row widgets,
 * keyed by ISBN13.
 */
using System;
using System.Collections.Generic;
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages {
internal class ScrollableCartItemsWidget3 : OverflowWidget {
    readonly ImageRepository _imageRepository;
    readonly VerticalStackWidget _listHost;
    readonly VerticalStackWidget _additionalContent;
    readonly ScrollWidget _scroll;
    public ScrollWidget Scroll => _scroll;
    public event Action? Changed;

    public ScrollableCartItemsWidget3(ImageRepository imageRepository, VerticalStackWidget additionalContent, Action unfocusAll) {
        _imageRepository = imageRepository;
        _additionalContent = additionalContent;
        _scroll = new ScrollWidget();
        _listHost = new VerticalStackWidget() {
            Padding = (0f, 8f, 0f, 8f),
            Spacing = 8f,
        };
        var content = new VerticalStackWidget {
            Widgets = (_listHost, additionalContent),
            Gestures = { new UnfocusGesture(unfocusAll) }
        };
        _scroll.Content = content;
        Widgets = _scroll;
        _listHost.SizeValue.Subscribe(OnScrollChanged);
        _scroll.SizeValue.Subscribe(OnScrollChanged);
        _additionalContent.SizeValue.Subscribe(OnScrollChanged);
        // All four subscriptions share one handler, so Changed does not say which value moved;
        // listeners must re-read the layout themselves.
        _scroll.ScrollYValue.Subscribe(OnScrollChanged);
    }
    
    void OnScrollChanged() {
        Changed?.Invoke();
    }

    internal void SetBookItems(IReadOnlyList<CartItemViewModel> items,
        CartPageController listener,
        Action<AWidget> showConditionGuidelinePopup) {
        // If two current rows share an ISBN13, the later one overwrites the earlier, so only the
        // later one can be reused.
        var existing = new Dictionary<string, CartBookItemWidget2>();
        foreach (var w in _listHost.Widgets) {
            if (w is CartBookItemWidget2 bookItem) {
                existing[bookItem.ISBN13.Value] = bookItem;
            }
        }
        var newChildren = new List<AWidget>();
        foreach (var item in items) {
            // Listener is set only when a row is created, so a row with a different listener is
            // rebuilt; a reused row keeps its original ShowConditionGuidelinePopup.
            if (!existing.TryGetValue(item.ISBN13.Value, out var bookWidget) || bookWidget.Listener != listener) {
                bookWidget = new CartBookItemWidget2(_imageRepository) {
                    Listener = listener,
                    ShowConditionGuidelinePopup = showConditionGuidelinePopup,
                };
            }
            bookWidget.SetCartItem(item);
            newChildren.Add(bookWidget);
        }
        // Replacing the whole list drops any row whose ISBN13 is no longer in items.
        _listHost.Widgets = newChildren.ToImmutableList();
    }
}
}
