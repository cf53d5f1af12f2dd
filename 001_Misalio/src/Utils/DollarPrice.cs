/*
 * Stores a US dollar amount as a whole number of cents in a long, so equality, ordering, hashing,
 * addition and subtraction are exact integer operations on that count. Outside the type, values
 * come from Zero, FromDollars or arithmetic on existing values, and they turn back into text
 * through TotalDollars.
 */
using System;
using System.Diagnostics;
using System.Globalization;

namespace Utils;

[DebuggerDisplay("Cents = {_cents}")]
public struct DollarPrice : IEquatable<DollarPrice>
{
    public static readonly DollarPrice Zero = new DollarPrice(0);

    readonly long _cents;

    DollarPrice(long cents)
    {
        this._cents = cents;
    }

    public readonly bool Equals(DollarPrice other)
    {
        return _cents == other._cents;
    }

    public override readonly bool Equals(object? obj)
    {
        if (obj is DollarPrice other)
            return Equals(other);
        return false;
    }

    public override readonly int GetHashCode() => _cents.GetHashCode();

    public double TotalDollars => _cents / 100.0;
    public long TotalCents => _cents;

    public static DollarPrice FromDollars(double dollars)
    {
        // Adding 0.5 before truncating rounds non-negative amounts half up: 0.126 dollars gives
        // 12.6 + 0.5 = 13.1, stored as 13 cents.
        return new DollarPrice((long)(dollars * 100.0 + 0.5));
    }

    public static DollarPrice operator +(DollarPrice a, DollarPrice b) =>
        new DollarPrice(a._cents + b._cents);

    public static DollarPrice operator -(DollarPrice a, DollarPrice b) =>
        new DollarPrice(a._cents - b._cents);

    public static bool operator <(DollarPrice a, DollarPrice b) => a._cents < b._cents;
    public static bool operator <=(DollarPrice a, DollarPrice b) => a._cents <= b._cents;
    public static bool operator >(DollarPrice a, DollarPrice b) => a._cents > b._cents;
    public static bool operator >=(DollarPrice a, DollarPrice b) => a._cents >= b._cents;
    public static bool operator ==(DollarPrice a, DollarPrice b) => a._cents == b._cents;
    public static bool operator !=(DollarPrice a, DollarPrice b) => a._cents != b._cents;

    // USD formatting options
    public string ToUsdString() => "$" + TotalDollars.ToString("0.00", CultureInfo.InvariantCulture);

    /// <summary>
    /// The separator is a non-breaking space, so 1999 cents renders as "$19.99 USD" without a line
    /// break before the code.
    /// </summary>
    public string ToUsdStringWithCode() =>
        "$" + TotalDollars.ToString("0.00", CultureInfo.InvariantCulture) + "\u00A0USD";
}
