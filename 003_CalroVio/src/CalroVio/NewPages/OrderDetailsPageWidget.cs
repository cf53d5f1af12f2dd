/*
 * A white page with a top menu titled "Order details", a cart summary, a gradient and a scrolling
 * stack of order rows. The controller is set as Listener and fills the page through SetPrice and
 * SetBooks. The back arrow calls Listener.Back, so the closing logic stays in the controller.
 */
using System.Linq;
using Misalio.Core.Services;
using Utils;
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages
{
    class OrderDetailsPageWidget : DefaultPageWidgetBase
    {
        public OrderDetailsPageController Listener;

        private readonly ImageRepository _imageRepository;
        private readonly VerticalStackWidget _stack;
        private readonly CartDetailsWidget _cartDetails;
        public OrderDetailsPageWidget(ImageRepository imageRepository, Services.IPlatformInfo platformInfo)
        : base(imageRepository)
        {
            _imageRepository = imageRepository;

            // The safe-area top inset is passed to the top menu for its layout.
            var top = (float)platformInfo.SafeAreaInsetsTop;

            var bg = new BorderWidget
            {
                FillColor = (255, 255, 255),
            };

            var topMenu =
                new DefaultWhiteTopMenuWidget(imageRepository, top)
                {
                    Title = "Order details",
                    BackArrowAction = () =>
                    {
                        // The null-conditional call makes a tap before Listener is assigned do
                        // nothing.
                        Listener?.Back();
                    }
                };

            var gradient = new GradientWidget();

            _cartDetails = new CartDetailsWidget();

            // Spacing of 24 between rows matches the bottom padding of 24 inside each row.
            _stack = new VerticalStackWidget
            {
                Spacing = 24,
                Padding = (15, 24, 15, -10),
            };

            var scroll = new ScrollWidget { Content = _stack };

            var content = new VerticalGridWidget
            {
                Widgets = { _cartDetails, gradient, scroll }
            };

            var layout = new DefaultContentPageLayoutWidget(platformInfo, topMenu, content);

            // _loading comes from the base class and is listed last, after the layout.
            Widgets = (bg, layout, _loading);
        }

        internal void SetBooks(
            System.Collections.Generic.List<(BookDescription, CartItemViewModel, DollarPrice)> books)
        {
            // Builds a new OrderDetailsItemWidget for each tuple and replaces the stack's
            // children, so each call discards the earlier rows. The generic argument types the
            // list as AWidget.
            _stack.Widgets = books.Select(it => new OrderDetailsItemWidget(_imageRepository,
                it.Item1, it.Item2, it.Item3)).ToImmutableList<AWidget>();
        }

        internal void SetPrice(DollarPrice totalPrice, int totalQuantity)
        {
            // Forwards the total and quantity to the summary shown above the scrolling rows.
            _cartDetails.SetInfo(totalPrice, totalQuantity);
        }
    }
}
