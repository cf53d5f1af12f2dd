using Widgets.Ext;

namespace CalroVio.NewPages;

/// <summary>
/// The bar that DefaultContentPageLayoutWidget keeps under the content. No page has one yet, so it
/// holds only what its callers give it.
/// </summary>
internal class BottomMenuWidget : OverflowWidget
{
}
