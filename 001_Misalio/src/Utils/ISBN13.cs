using System;

namespace Utils
{
    /// <summary>
    /// A 13-digit ISBN whose check digit has been verified. A class, not a struct, so a book that
    /// is not known yet can be null; two instances with the same digits are equal.
    /// </summary>
    public sealed class ISBN13 : IEquatable<ISBN13>
    {
        public string Value { get; }

        private ISBN13(string value)
        {
            Value = value;
        }

        /// <summary>
        /// Throws FormatException when the text is not 13 digits or the check digit is wrong.
        /// </summary>
        public static ISBN13 Parse(string text)
        {
            return TryParse(text, out var isbn) ? isbn : throw new FormatException($"'{text}' is not a valid ISBN-13");
        }

        /// <summary>
        /// Only the 13 bare digits are accepted; a barcode reader hands them over without hyphens.
        /// </summary>
        public static bool TryParse(string? text, out ISBN13 isbn)
        {
            isbn = null;
            if (text == null || text.Length != 13)
                return false;
            foreach (var c in text)
            {
                if (!char.IsAsciiDigit(c))
                    return false;
            }
            if (CheckDigit(text) != text[12] - '0')
                return false;
            isbn = new ISBN13(text);
            return true;
        }

        /// <summary>
        /// The first twelve digits weigh 1 and 3 in turn; the check digit tops their sum up to a
        /// multiple of ten.
        /// </summary>
        private static int CheckDigit(string digits)
        {
            var sum = 0;
            for (var i = 0; i < 12; i++)
                sum += (digits[i] - '0') * (i % 2 == 0 ? 1 : 3);
            return (10 - sum % 10) % 10;
        }

        /// <summary>
        /// Only 978 numbers have a 10-digit form; 979 ones give null.
        /// </summary>
        public ISBN10? ToIsbn10()
        {
            if (!Value.StartsWith("978"))
                return null;
            var body = Value.Substring(3, 9);
            var sum = 0;
            for (var i = 0; i < 9; i++)
                sum += (body[i] - '0') * (10 - i);
            var check = (11 - sum % 11) % 11;
            return new ISBN10(body + (check == 10 ? "X" : check.ToString()));
        }

        public bool Equals(ISBN13? other) => other is not null && Value == other.Value;
        public override bool Equals(object? obj) => Equals(obj as ISBN13);
        public override int GetHashCode() => Value.GetHashCode();
        public static bool operator ==(ISBN13? a, ISBN13? b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ISBN13? a, ISBN13? b) => !(a == b);
        public override string ToString() => Value;
    }

    /// <summary>
    /// The older 10-character ISBN; its last character may be 'X' for a check value of 10.
    /// </summary>
    public sealed class ISBN10
    {
        public string Value { get; }

        internal ISBN10(string value)
        {
            Value = value;
        }

        public override string ToString() => Value;
    }
}
