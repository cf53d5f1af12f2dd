/*
 * Checks that DollarPrice keeps whole cents through arithmetic and comparison, that the USD text
 * helpers format with two decimals, and that TimeoutCache expires entries by an injected clock.
 */
using Utils;
using Xunit;

namespace RenraRa.Tests;

public class UtilsTests
{
    [Fact]
    public void DollarPriceRoundsToCentsAndComparesByCents()
    {
        // 19.99 scales to just under 1999.0; the rounding keeps it at 1999 cents.
        var price = DollarPrice.FromDollars(19.99);
        Assert.Equal(1999, price.TotalCents);
        Assert.Equal(DollarPrice.FromDollars(20.00), price + DollarPrice.FromDollars(0.01));
        // Subtraction can go below zero: 1999 − 2000 = −1 cent.
        Assert.Equal(-1, (price - DollarPrice.FromDollars(20)).TotalCents);
        Assert.True(price < DollarPrice.FromDollars(20));
        Assert.True(price >= DollarPrice.FromDollars(19.99));
        Assert.True(price != DollarPrice.Zero);
        // An unset price equals Zero.
        Assert.Equal(DollarPrice.Zero, default(DollarPrice));
    }

    [Fact]
    public void UsdTextHasTwoDecimalsNoGroupingAndAKeptTogetherCode()
    {
        // No group separator in 1234.50.
        Assert.Equal("$1234.50", 1234.5.ToUsdString());
        // A non-breaking space joins the code to the amount so the two cannot wrap apart.
        Assert.Equal("$0.07\u00A0USD", 0.07.ToUsdStringWithCode());
        Assert.Equal("$5.00", DollarPrice.FromDollars(5).ToUsdString());
        Assert.Equal("$19.99\u00A0USD", DollarPrice.FromDollars(19.99).ToUsdStringWithCode());
    }

    [Fact]
    public void TimeoutCacheEntryLivesUntilItsExpiryTimeInclusive()
    {
        var now = new DateTimeOffset(2026, 1, 1, 10, 0, 0, TimeSpan.Zero);
        // The clock lambda captures the local now, so the test moves time by reassigning it.
        var cache = new TimeoutCache<string, int>(TimeSpan.FromMinutes(5), () => now);
        cache.SetValue("a", 1);
        // A per-entry lifetime overrides the cache's default of 5 minutes.
        cache.SetValue("b", 2, TimeSpan.FromMinutes(1));

        // At exactly 10:05, a still lives because expiry is inclusive, while b expired at 10:01.
        now = now.AddMinutes(5);
        Assert.True(cache.TryGetValue("a", out var a));
        Assert.Equal(1, a);
        Assert.False(cache.TryGetValue("b", out _));

        // Setting again restarts the lifetime.
        cache.SetValue("a", 3);
        // After the reset at 10:05, a lives to 10:10; one tick beyond that it is gone.
        now = now.AddMinutes(5).AddTicks(1);
        Assert.False(cache.TryGetValue("a", out _));
    }
}
