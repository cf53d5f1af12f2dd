/*
 * Carries one book offer: a shared description, the current and initial dollar prices, whether
 * another price is available, a quantity and a cart-state tag. Every field is readonly and is set
 * once by the constructor.
 */
using Misalio.Core.Services;
using Utils;

namespace Misalio.Core.Services
{
    public struct CartStateSave
    {
        public readonly int Value;

        public CartStateSave(int value)
        {
            Value = value;
        }

        /// <summary>
        /// This is the state with value 0, so default(CartStateSave) also has the same Value as
        /// Search.
        /// </summary>
        public static readonly CartStateSave Search = new(0);
    }

    public class BookOfferInfo
    {
        public readonly BookDescription Description;
        public readonly DollarPrice     Price;
        public readonly DollarPrice     InitialPrice;
        public readonly bool            NextPriceAvailable;
        public readonly int             Quantity;
        public readonly CartStateSave   CartState;

        public BookOfferInfo(BookDescription description,
                             DollarPrice     price,
                             DollarPrice     initialPrice,
                             bool            nextPriceAvailable,
                             int             quantity,
                             CartStateSave  cartState)
        {
            Description        = description;
            Price              = price;
            InitialPrice       = initialPrice;
            NextPriceAvailable = nextPriceAvailable;
            Quantity           = quantity;
            CartState          = cartState;
        }
    }
}
