using System.Text.RegularExpressions;

namespace Utils
{
    /// <summary>
    /// Null-safe checks for form input, which is often null before the user has typed.
    /// </summary>
    public static class StringExtensions
    {
        private static readonly Regex EmailRegex = new(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        public static bool IsEmpty(this string? s) => string.IsNullOrEmpty(s);

        public static bool IsNotEmpty(this string? s) => !string.IsNullOrEmpty(s);

        /// <summary>
        /// A plain shape check (name, '@', a dotted domain, no spaces); the service decides
        /// whether the address exists.
        /// </summary>
        public static bool IsEmail(this string? s) => s != null && EmailRegex.IsMatch(s);
    }
}
