/*
 * Builds the card for one order in the orders list: a colored strip on the left, a clickable white
 * button behind the text, and a vertical stack of label and value lines on top. The status code
 * picks both the strip color and the status text color, while the status name is looked up in the
 * remote config list. Optional lines add a dispute alert count and a recalculate button with its
 * hint. The card's height follows the measured height of the stack, so it grows with the number of
 * lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Misalio;
using static Misalio.OrderListResponse.Result;
using Utils;
using Widgets.Core;
using Widgets.Ext;
using static CalroVio.NewPages.ImageRepository;

namespace CalroVio.NewPages;

internal class MyOrdersItemWidget : OverflowWidget
{
    private static readonly RgbaColor Black = (0, 0, 0);
    private static readonly RgbaColor Blue = ColorBlueMain;
    private static readonly RgbaColor Green = ColorGreen;
    private static readonly RgbaColor Orange = ColorOrange;
    private static readonly RgbaColor Red = ColorRed;

    public readonly OrderData Order;

    public MyOrdersItemWidget(ImageRepository imageRepository, RemoteConfig remoteConfig, OrderData order, Action<OrderData> onClick, Action<OrderData> onRecalculate)
    {
        Order = order;
        // The height set here is only a starting value; the subscription on the content stack
        // overwrites it once the stack reports its size.
        Size = (300, 250);

        // Both colors come from statusV2. For example, "5" gives a green strip and green status
        // text, and an unlisted code gives black for both.
        var (borderWidgetColor, statusColor) = GetColorsFor(order);
        var borderWidget = new BorderWidget { FillColor = borderWidgetColor, Radius = 6 };
        // The strip is pinned to the left edge, 18 wide and inset 1 from top and bottom. The
        // button starts at Left 3, so it overlaps all of the strip except its leftmost 3 units.
        borderWidget.Constraints.Left = 0;
        borderWidget.Constraints.Width = 18;
        borderWidget.Constraints.TopBottom = 1;

        var button = new ButtonWidget
        {
            BorderFillColor = (255, 255, 255),
            BorderStrokeColor = (0, 0, 0, 25),
            BorderStrokeThickness = 1,
            BorderRadius = 6
        };
        button.Constraints.Left = 3;
        // The click passes back the order captured when the card was built.
        button.Command.Add(() => onClick(order));

        // Takes the first status whose Id equals statusV2. If no status matches, or the matched
        // name is null, the line shows "-".
        var status = remoteConfig.OrderStatuses.Where(it => it.Id == order.statusV2).Select(it => it.Name).FirstOrDefault() ?? "-";

        // The Items line sums the count of every item, so two items with counts 2 and 3 show 5.
        // The page skips orders with null items before building cards, so the sum never runs on
        // null.
        var lines = new List<AWidget>
        {
            new MyOrdersItemLineWiget("Order#", order.orderId, Blue),
            new MyOrdersItemLineWiget("Order placed:", ToDateString(order.orderPlaced), Black),
            new MyOrdersItemLineWiget("Items:", order.items.Sum(it => it.count).ToString(), Black),
            new MyOrdersItemLineWiget("Ship by:", ToDateString(order.shipBy), Black),
            new MyOrdersItemLineWiget("Status:", status, statusColor),
            new MyOrdersItemLineWiget("Total:", DollarPrice.FromDollars(order.price).ToUsdString(), Black)
        };

        // Unread (open dispute) messages win over read ones. With 2 open and 5 closed the line
        // reads "2 Alert" in red with the red icon. With 0 open and 5 closed it reads "5 Alert" in
        // blue. With none of either, no alert line is added.
        var messageCountUnread = order.items.Sum(it => it.openedDisputeMessages);
        var messageCountRead = order.items.Sum(it => it.closedDisputeMessages);
        var showAlerts = messageCountUnread > 0 || messageCountRead > 0;
        if (showAlerts)
        {
            var color = messageCountUnread > 0 ? Red : Blue;
            var count = messageCountUnread > 0 ? messageCountUnread : messageCountRead;
            var text = new TextWidget
            {
                Text = $"{count} Alert", TextColor = color, FontSize = 14, Font = imageRepository.OpenSans600
            };
            text.AutoHug();
            var icon = new ImageWidget
            {
                Constraints = { Size = (20, 20) }, Image = imageRepository.GetImage(color == Red ? "my_orders_alert_icon_red.png" : "my_orders_alert_icon_blue.png")
            };
            var messageWidget = new HorizontalStackWidget
            {
                Spacing = 4,
                Widgets = (text, icon),
                Constraints = { UseActualWidth = true, Height = 20 }
            };
            lines.Add(messageWidget);
        }

        // The recalculate button and its explanatory text are added only when the order allows
        // recalculation, and they come after any alert line.
        if (order.allowToRecalculate)
        {
            lines.Add(new ButtonWidget
            {
                Text = "Recalculate",
                BorderRadius = 6,
                BorderStrokeColor = ImageRepository.ColorBlue_d4e8fe,
                StyleId = "Secondary",
                Constraints =
                {
                    Top = 14,
                    Height = 46
                },
                Command =
                {
                    () => onRecalculate(order)
                }
            });

            var recalculateWidget = new TextWidget
            {
                Text = "Recalculate to enable order with an extended shipping date",
                TextColor = 0x999999ff, Multiline = true, Font = imageRepository.OpenSans400, FontSize = 14
            };
            recalculateWidget.AutoWrap();
            lines.Add(recalculateWidget);
        }

        var content = new VerticalStackWidget
        {
            Spacing = 2,
            Padding = 16,
            Widgets = lines.ToImmutableList()
        };
        // Height tracks the stack's measured height, so the alert and recalculate lines make the
        // card taller than its starting 250.
        content.SizeValue.Subscribe(sz => Height = sz.Y);

        // The order of widgets here puts the strip first, then the button over it, then the text
        // stack.
        Widgets = (borderWidget, button, content);
    }

    /// <summary>
    /// Maps a status code to the strip color and the status text color. "102" and "7" share red,
    /// and anything unlisted, including null, falls to black.
    /// </summary>
    private static (RgbaColor BorderWidgetColor, RgbaColor StatusColor) GetColorsFor(OrderData order) => order.statusV2 switch
    {
        "101" => (Orange, Orange),
        "102" or "7" => (Red, Red),
        "5" => (Green, Green),
        _ => (Black, Black)
    };

    private static string ToDateString(string text)
    {
        // Only a strict year-month-day form with dashes is parsed. It is written back as
        // abbreviated month, two-digit day, comma and four-digit year, using the invariant culture
        // so the output doesn't vary with the device locale.
        if (DateTime.TryParseExact(text, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var time))
        {
            return time.ToString("MMM dd, yyyy", System.Globalization.CultureInfo.InvariantCulture);
        }

        // Any text that doesn't parse, including null or an empty string, is shown unchanged.
        return text;
    }
}
