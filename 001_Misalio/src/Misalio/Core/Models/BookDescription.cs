namespace Misalio.Core.Models
{
    public enum EditionTypes
    {
        /// <summary>
        /// Explicit zero makes UsEdition the default for an unset field.
        /// </summary>
        UsEdition          = 0,
        InternationalEdition,
        InstructorEdition,
        /// <summary>
        /// The edition is not known, as for a book added without a search.
        /// </summary>
        Unspecified,
        /// <summary>
        /// The edition sent with an order; the offer does not depend on it.
        /// </summary>
        Regular,
    }

    public enum ConditionTypes
    {
        /// <summary>
        /// Acceptable is zero, so it is the default for an unset condition.
        /// </summary>
        Acceptable = 0,
        Good,
        New,
        /// <summary>
        /// Worn but readable; offered only when the book's initial price is high enough.
        /// </summary>
        SignificantWear,
        /// <summary>
        /// The same grade as Good, which is shown as "Very Good".
        /// </summary>
        VeryGood = Good,
        /// <summary>
        /// The grade a search asks for, so its offer is cached under the key later price lookups
        /// use.
        /// </summary>
        BookCondition_UsedVeryGood = VeryGood,
    }
}

namespace Misalio.Core.Services
{
    /// <summary>
    /// What the service tells about a book: its title and cover. Immutable, so a cached instance
    /// can be shared by every offer for the book.
    /// </summary>
    public class BookDescription
    {
        public Utils.ISBN13 ISBN13 { get; }
        public string Title { get; }
        public string ImageUrl { get; }

        public BookDescription(Utils.ISBN13 isbn13, string title, string imageUrl)
        {
            ISBN13 = isbn13;
            Title = title;
            ImageUrl = imageUrl;
        }
    }
}
