using Utils;
using Widgets.Ext;

namespace CalroVio.NewPages;

/// <summary>
/// The totals row above a book list: what the books bring and how many there are.
/// </summary>
internal class CartDetailsWidget : OverflowWidget
{
    private readonly KeyValuePairWidget _total = new() { LabelText = "Total", Constraints = { Top = 12, Height = 20 } };
    private readonly KeyValuePairWidget _quantity = new() { LabelText = "Books", Constraints = { Top = 34, Height = 20 } };

    public CartDetailsWidget()
    {
        Padding = (15, 0, 15, 0);
        Constraints.Height = 66;
        Widgets = (_total, _quantity);
    }

    public void SetInfo(DollarPrice totalPrice, int totalQuantity)
    {
        _total.ValueText = totalPrice.ToUsdString();
        _quantity.ValueText = totalQuantity.ToString();
    }
}
