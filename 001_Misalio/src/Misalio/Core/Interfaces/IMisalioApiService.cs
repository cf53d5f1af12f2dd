/*
 * Declares the factory for the two kinds of book-info request and a direct price lookup, which
 * BookInfoService caches by ISBN, quantity, condition and cart flag.
 */
using Misalio.Core.Interfaces.Requests;
using Misalio.Core.Models;
using Utils;

namespace Misalio.Core.Interfaces
{
    public interface IMisalioApiService
    {
        IGetBookInfoRequest2 CreateGetBookInfo2(ISBN13 isbn, bool firstInCart, int count, ConditionTypes condition);
        IGetBookInfoRequest CreateGetBookInfo(ISBN13 isbn, int level, bool firstInCart);
        IGetBookInfoRequest CreateSearch(ISBN13 isbn, bool firstInCart);
        Task<(double price, int count)> GetPriceAsync(ISBN13 isbn, int quantity, ConditionTypes condition, bool firstInCart);
    }
}
