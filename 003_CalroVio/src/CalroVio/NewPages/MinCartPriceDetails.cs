/*
 * Snapshot of the cart's minimum price, total, item count and item limit, compared field by field
 * so that unchanged carts can be ignored.
 */
namespace CalroVio.NewPages;

internal class MinCartPriceDetails
{
    public readonly Utils.DollarPrice MinPrice;
    public readonly Utils.DollarPrice TotalPrice;
    public readonly int Quantity;
    public readonly int MaxQuantity;

    public MinCartPriceDetails(Utils.DollarPrice minPrice, Utils.DollarPrice totalPrice, int quantity, int maxQuantity)
    {
        MinPrice = minPrice;
        TotalPrice = totalPrice;
        Quantity = quantity;
        MaxQuantity = maxQuantity;
    }

    /// <summary>
    /// Same instance or two nulls are equal, and a single null is not; otherwise all four fields
    /// must match.
    /// </summary>
    public static bool Equals(MinCartPriceDetails a, MinCartPriceDetails b)
    {
        if (a == b)
        {
            return true;
        }

        if (a == null || b == null)
        {
            return false;
        }

        return a.MinPrice == b.MinPrice
            && a.TotalPrice == b.TotalPrice
            && a.Quantity == b.Quantity
            && a.MaxQuantity == b.MaxQuantity;
    }
}
