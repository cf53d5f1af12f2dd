/*
 * Book offer lookup: a search by ISBN, a price query by quantity, condition and cart state, and
 * cache clearing.
 */
using Misalio.Core.Models;
using System.Threading.Tasks;
using Utils;

namespace Misalio.Core.Services {

	public interface IBookInfoService {
		Task<BookOfferInfo> SearchAsync(ISBN13 isbn);

		Task<BookOfferInfo> GetPriceAsync(ISBN13 isbn, int quantity,
			ConditionTypes condition, CartStateSave cartState);

		void ClearCache();
	}
}
