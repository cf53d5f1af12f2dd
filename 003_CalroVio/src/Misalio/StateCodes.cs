using System;
using System.Collections.Generic;
using System.Linq;

namespace Misalio
{
    /// <summary>
    /// States and provinces of the countries the service buys from. A country may be given by
    /// code or by name, and so may a state; an unknown country is taken as the USA, as the
    /// address form does.
    /// </summary>
    public static class StateCodes
    {
        public static readonly IReadOnlyDictionary<string, string> USA = new Dictionary<string, string>
        {
            {"AL", "Alabama"}, {"AK", "Alaska"}, {"AZ", "Arizona"}, {"AR", "Arkansas"}, {"CA", "California"},
            {"CO", "Colorado"}, {"CT", "Connecticut"}, {"DE", "Delaware"}, {"DC", "District of Columbia"},
            {"FL", "Florida"}, {"GA", "Georgia"}, {"HI", "Hawaii"}, {"ID", "Idaho"}, {"IL", "Illinois"},
            {"IN", "Indiana"}, {"IA", "Iowa"}, {"KS", "Kansas"}, {"KY", "Kentucky"}, {"LA", "Louisiana"},
            {"ME", "Maine"}, {"MD", "Maryland"}, {"MA", "Massachusetts"}, {"MI", "Michigan"}, {"MN", "Minnesota"},
            {"MS", "Mississippi"}, {"MO", "Missouri"}, {"MT", "Montana"}, {"NE", "Nebraska"}, {"NV", "Nevada"},
            {"NH", "New Hampshire"}, {"NJ", "New Jersey"}, {"NM", "New Mexico"}, {"NY", "New York"},
            {"NC", "North Carolina"}, {"ND", "North Dakota"}, {"OH", "Ohio"}, {"OK", "Oklahoma"}, {"OR", "Oregon"},
            {"PA", "Pennsylvania"}, {"RI", "Rhode Island"}, {"SC", "South Carolina"}, {"SD", "South Dakota"},
            {"TN", "Tennessee"}, {"TX", "Texas"}, {"UT", "Utah"}, {"VT", "Vermont"}, {"VA", "Virginia"},
            {"WA", "Washington"}, {"WV", "West Virginia"}, {"WI", "Wisconsin"}, {"WY", "Wyoming"}
        };

        /// <summary>
        /// resultSelector of the first pair whose matchSelector equals text, or null. The match
        /// ignores case and outer spaces, since codes come from typed or parsed text.
        /// </summary>
        public static string? Find(IReadOnlyDictionary<string, string> dict, string? text,
            Func<KeyValuePair<string, string>, string> resultSelector,
            Func<KeyValuePair<string, string>, string> matchSelector)
        {
            if (text == null)
                return null;
            foreach (var p in dict)
            {
                if (string.Equals(matchSelector(p).Trim(), text.Trim(), StringComparison.OrdinalIgnoreCase))
                    return resultSelector(p);
            }
            return null;
        }

        public static string? GetName(string? country, string? state) =>
            Find(States(country), state, p => p.Value, p => p.Key) ?? Find(States(country), state, p => p.Value, p => p.Value);

        public static string? GetCode(string? country, string? state) =>
            Find(States(country), state, p => p.Key, p => p.Key) ?? Find(States(country), state, p => p.Key, p => p.Value);

        public static IReadOnlyList<string> GetAllNames(string? country) => States(country).Values.ToList();

        private static IReadOnlyDictionary<string, string> States(string? country) =>
            CountryCodes.GetCodeOrUSA(CountryCodes.GetNameOrNull(country) ?? country) == CountryCodes.CanadaCode
                ? CanadaStateCodes.All
                : USA;
    }
}
