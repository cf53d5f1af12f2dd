/*
 * Holds the init-only data for one cart line and compares two such snapshots field by field.
 */
using Misalio.Core.Models;
using Misalio.Core.Services;
using Utils;

namespace CalroVio.NewPages;

public class CartItemViewModel
{
    public required BookDescription Desc { get; init; }
    public required ISBN13 ISBN13 { get; init; }
    public required int Quantity { get; init; }
    public required DollarPrice Price { get; init; }
    public required ConditionTypes Condition { get; init; }
    public required bool IsSignificantWearAllowed { get; init; }
    public required bool IsSignificantWear { get; init; }
    public required bool CanIncrease { get; init; }
    public required bool CanDecrease { get; init; }
    public required CartStateSave CartState { get; init; }

    /// <summary>
    /// Two references to the same instance, including two nulls, are equal, while a single null is
    /// not. Desc is not compared, so models that differ only in title or cover image count as
    /// equal. CartState is compared by its Value.
    /// </summary>
    public static bool Equals(CartItemViewModel a, CartItemViewModel b)
    {
        if ((object)a == (object)b)
        {
            return true;
        }
        if (a == null || b == null)
        {
            return false;
        }
        return a.CanDecrease == b.CanDecrease
               && a.CanIncrease == b.CanIncrease
               && a.Condition == b.Condition
               && a.CartState.Value == b.CartState.Value
               && a.ISBN13 == b.ISBN13
               && a.IsSignificantWear == b.IsSignificantWear
               && a.IsSignificantWearAllowed == b.IsSignificantWearAllowed
               && a.Price == b.Price
               && a.Quantity == b.Quantity;
    }
}
