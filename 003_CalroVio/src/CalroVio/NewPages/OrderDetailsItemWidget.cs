/*
 * Builds one fixed-height order row from a book description, its cart item and a price. A 62-wide
 * cover image sits beside the title, price and ISBN lines, with quantity and a wear note below and
 * a faint stripe along the bottom edge. All content is set once in the constructor.
 */
using Misalio;
using Misalio.Core.Services;
using Misalio.Model;
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages
{
    class OrderDetailsItemWidget : OverflowWidget
    {
        public OrderDetailsItemWidget(ImageRepository imageRepository, BookDescription desc, CartItemViewModel item,
            Utils.DollarPrice price)
        {
            var title = new TextWidget
            {
                Text = desc.Title,
                Font = imageRepository.OpenSans600,
                FontSize = 16,
                Ellipsize = true,
                HorizontalTextAlignment = TextAlignment.Begin
            };
            // The price hugs its own text width, while the title ellipsizes when it runs long.
            var priceWidget = new TextWidget
            {
                Text = price.ToUsdString(),
                Font = imageRepository.OpenSans600,
                FontSize = 16,
                Constraints = { UseActualWidth = true },
            }.AutoHug();
            var titleRow = new HorizontalGridWidget
            {
                Widgets = { title, priceWidget }
            };
            // ISBN13 comes from the cart item, while the ISBN10 line below is derived from the
            // description's ISBN13.
            var kv1 = new KeyValuePairWidget
            {
                LabelText = "ISBN13",
                ValueText = item.ISBN13.Value,
            };
            // Falls back to "N/A" when the conversion returns null.
            var kv2 = new KeyValuePairWidget
            {
                LabelText = "ISBN10",
                ValueText = desc.ISBN13.ToIsbn10()?.Value ?? "N/A",
            };

            var desc2 = new VerticalGridWidget
            {
                Spacing = 3,
                Widgets = { titleRow, kv1, kv2 }
            };
            var image = new ImageWithAutoLoadWidget(imageRepository)
            {
                ImageUrl = desc.ImageUrl,
                Constraints = { Width = 62, },
            };
            var row1 = new HorizontalGridWidget
            {
                Spacing = 10,
                Constraints = { Height = 78 },
                Widgets = { image, desc2 }
            };

            var kv3 = new KeyValuePairWidget
            {
                LabelText = "Quantity",
                ValueText = item.Quantity.ToString(),
            };
            // Empty text when the item is not marked as significantly worn.
            var wearText = new TextWidget
            {
                Text = item.IsSignificantWear ? "Significant wear" : "",
                HorizontalTextAlignment = TextAlignment.Begin,
                FontSize = 14,
                TextColor = ImageRepository.ColorBlackText40
            };
            var conditionWidget = new VerticalGridWidget
            {
                Widgets = { kv3, wearText }
            };
            // The bottom padding of 24 leaves space above the stripe.
            var content = new VerticalGridWidget
            {
                Spacing = 10,
                Widgets = { row1, conditionWidget },
                Padding = (0, 0, 0, 24),
            };

            // A 1-high black stripe at low alpha, pinned to the bottom edge.
            var stripe = new BorderWidget
            {
                FillColor = (0, 0, 0, 25),
                Constraints = { Bottom = 0, Height = 1 }
            };
            Widgets = (content, stripe);
            Constraints.Height = 149;
        }
    }
}
