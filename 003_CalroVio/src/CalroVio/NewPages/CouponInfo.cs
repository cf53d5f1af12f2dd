/*
 * Immutable result of one coupon check, holding the cart details it was computed for. Both
 * factories build results with a zero amount and no bonus id: one for no code, the other for a
 * code that was not checked or failed with a message.
 */
namespace CalroVio.NewPages;

using System.Globalization;

internal class CouponInfo
{
    public readonly MinCartPriceDetails MinPriceDetails;
    public readonly string BonusId;
    public readonly string Code;
    public readonly Utils.DollarPrice Amount;
    public readonly Utils.DollarPrice TotalPrice;
    public readonly string ErrorMessage;
    public readonly bool Applied;

    public CouponInfo(MinCartPriceDetails minPrice, string id, string code, Utils.DollarPrice amount, Utils.DollarPrice totalPrice, string errorMessage, bool applied)
    {
        MinPriceDetails = minPrice;
        BonusId = id;
        Code = code;
        Amount = amount;
        TotalPrice = totalPrice;
        ErrorMessage = errorMessage;
        Applied = applied;
    }

    /// <summary>
    /// Shows the bonus as a share of the cart total with at most one decimal. For example, 250 of
    /// 1000 cents gives "25%" and 333 of 1000 gives "33.3%".
    /// </summary>
    public string GetPercentStr()
    {
        return (100.0 * Amount.TotalCents / TotalPrice.TotalCents).ToString("0.#", CultureInfo.InvariantCulture) + "%";
    }

    public static CouponInfo FromEmpty(MinCartPriceDetails minPriceDetails)
    {
        return new CouponInfo(minPriceDetails,
            null,
            "",
            Utils.DollarPrice.Zero,
            Utils.DollarPrice.Zero,
            null,
            false);
    }

    public static CouponInfo FromCode(MinCartPriceDetails minPriceDetails, string code, bool applied, string error = null)
    {
        return new CouponInfo(minPriceDetails,
            null,
            code,
            Utils.DollarPrice.Zero,
            Utils.DollarPrice.Zero,
            error,
            applied);
    }
}
