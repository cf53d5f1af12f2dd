/*
 * Vertical stack drawn over a border widget, with both exposed for configuration. This widget's
 * height is kept equal to the stack's height.
 */
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages;

internal class VerticalStackBorderWidget : OverflowWidget
{
    public readonly VerticalStackWidget Stack;
    public readonly BorderWidget Border;

    public VerticalStackBorderWidget()
    {
        Border = new BorderWidget();
        Stack = new VerticalStackWidget();

        Widgets = new WidgetCollection(Border, Stack);

        Stack.SizeValue.Subscribe(() =>
        {
            Height = Stack.Height;
        });
    }
}
