/*
 * Exposes a bindable safe-area thickness that starts at zero; the property and SetSafeArea both
 * write through to SafeAreaValue.
 */
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages;

public class PageWidgetBase : OverflowWidget
{
    public readonly BindableValue<Thickness> SafeAreaValue = new(new Thickness(0));

    public Thickness SafeArea
    {
        get => SafeAreaValue.Value;
        set => SafeAreaValue.Value = value;
    }

    public void SetSafeArea(Thickness area)
    {
        SafeArea = area;
    }
}
