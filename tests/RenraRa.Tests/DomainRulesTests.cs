/*
 * Checks domain rules that need no server: ISBN-13 parsing and its conversion to ISBN-10, and the
 * lookups that turn country and state names or codes into codes, names and zip checks. Each
 * assertion pins one case of a rule, so a failing line shows which rule changed.
 */
using Misalio;
using Utils;
using Xunit;

namespace RenraRa.Tests;

public class DomainRulesTests
{
    [Fact]
    public void Isbn13NeedsItsCheckDigitAndConvertsTo10()
    {
        var isbn = ISBN13.Parse("9780062457714");
        Assert.True(isbn == ISBN13.Parse("9780062457714"));
        // The 978 prefix is dropped and the mod-11 check digit is recomputed, so 9780062457714
        // gives 0062457713.
        Assert.Equal("0062457713", isbn.ToIsbn10().Value);
        // A mod-11 check value of 10 is written as X.
        Assert.Equal("013468592X", ISBN13.Parse("9780134685922").ToIsbn10().Value);
        // A 979 prefix has no ISBN-10 form, so the result is null.
        Assert.Null(ISBN13.Parse("9798684123450").ToIsbn10());
        Assert.False(ISBN13.TryParse("9780062457715", out _));
        Assert.False(ISBN13.TryParse("978006245771", out _));
        // Separators are refused, not stripped.
        Assert.False(ISBN13.TryParse("978-006245771", out _));
        Assert.Throws<FormatException>(() => ISBN13.Parse("9780062457710"));
    }

    /// <summary>
    /// Country and state come as codes or names in any case; the state is looked up inside the
    /// country, and an unknown country is the USA.
    /// </summary>
    [Fact]
    public void StatesResolveWithinTheirCountry()
    {
        Assert.Equal("ON", StateCodes.GetCode("Canada", "ontario"));
        Assert.Equal("ON", StateCodes.GetCode(CountryCodes.CanadaCode, "ON"));
        Assert.Equal("NL", StateCodes.GetCode("CA", "Newfoundland and Labrador"));
        // Ontario is not looked up outside Canada.
        Assert.Null(StateCodes.GetCode("USA", "Ontario"));
        Assert.Equal("Illinois", StateCodes.GetName(null, "il"));
        Assert.Equal("CA", StateCodes.GetCode("USA", "California"));
        Assert.Equal(13, StateCodes.GetAllNames("Canada").Count);
        // Mexico is unknown, so it falls back to the USA list.
        Assert.Contains("Texas", StateCodes.GetAllNames("Mexico"));
    }

    [Fact]
    public void ZipAndCountryCodesFollowTheCountryCode()
    {
        Assert.True(ZipCodes.IsValidForCountry("USA", "12345-6789"));
        Assert.False(ZipCodes.IsValidForCountry("USA", "1234"));
        Assert.True(ZipCodes.IsValidForCountry("CA", "k1a 0b1"));
        // Unlike StateCodes, the zip check takes only a country code, so the name Canada fails.
        Assert.False(ZipCodes.IsValidForCountry("Canada", "K1A 0B1"));
        Assert.False(ZipCodes.IsValidForCountry("CA", null));
        Assert.Equal("Canada", CountryCodes.GetNameOrNull("CA"));
        Assert.Null(CountryCodes.GetNameOrNull("MX"));
        Assert.Equal("CA", CountryCodes.GetCodeOrUSA("canada"));
        Assert.Equal("USA", CountryCodes.GetCodeOrUSA("Mexico"));
    }
}
