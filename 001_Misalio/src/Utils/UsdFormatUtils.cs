/*
 * Formats a double as a dollar string with two decimals, optionally followed by a USD code.
 */
using System.Globalization;

namespace Utils;

public static class UsdFormatUtils
{
    public static string ToUsdString(this double price)
    {
        // Invariant culture forces a dot decimal and no digit grouping, so 1234.5 gives
        // "$1234.50".
        return "$" + price.ToString("0.00", CultureInfo.InvariantCulture);
    }

    public static string ToUsdStringWithCode(this double price)
    {
        // The non-breaking space keeps "USD" on the same line as the amount.
        return "$" + price.ToString("0.00", CultureInfo.InvariantCulture) + "\u00A0USD";
    }
}
