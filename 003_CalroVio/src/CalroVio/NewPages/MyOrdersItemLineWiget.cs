/*
 * Draws one order detail row 20 units high: a grey name aligned to the near side and a semi-bold
 * value aligned to the far side in the caller's color, both laid out by the OverflowWidget base.
 */
using Widgets.Ext;
using Widgets.Core;

namespace CalroVio.NewPages
{
    internal class MyOrdersItemLineWiget : OverflowWidget
    {
        public MyOrdersItemLineWiget(string name, string value, RgbaColor color)
        {
            var nameWidget = new TextWidget
            {
                Text = name,
                TextColor = 0x999999FFu,
                FontSize = 14,
                HorizontalTextAlignment = TextAlignment.Near
            };

            var valueWidget = new TextWidget
            {
                StyleId = "semi-bold",
                Text = value,
                TextColor = color,
                FontSize = 14,
                HorizontalTextAlignment = TextAlignment.Far
            };

            Height = 20;
            Widgets = (nameWidget, valueWidget);
        }
    }
}
