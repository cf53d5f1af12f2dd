/*
 * Keeps a priced list of cart line view models in step with a cart and publishes it through a
 * BehaviorSubject, which Items reads and ObserveItems exposes. Cart change events start a full
 * refresh that reprices every cart entry through the book info service, and UpdateItemAsync
 * reprices a single entry on request. A one-slot semaphore makes the two run one at a time, so
 * their reads of Items and their writes to cart entries never interleave. Repricing also writes
 * the settled quantity, condition and cart state back onto the cart entry. It clamps the quantity
 * and switches significant wear to very good when the price is too low.
 */
using Misalio.Core;
using Misalio.Core.Models;
using Misalio.Core.Services;
using CalroVio.NewPages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Misalio.Model
{
    public class CartWithPricesViewModel
    {
        /// <summary>
        /// This is the subject's current snapshot, which stays empty until the first refresh
        /// publishes.
        /// </summary>
        public IReadOnlyList<CartItemViewModel> Items => _items.Value;

        /// <summary>
        /// A BehaviorSubject replays its current value, so a new subscriber gets the latest list at
        /// once and then each later publication.
        /// </summary>
        internal IObservable<IReadOnlyList<CartItemViewModel>> ObserveItems()
        {
            return _items;
        }

        private readonly ICart _cart;
        private readonly IBookInfoService _bookInfoService;
        /// <summary>
        /// Its initial and maximum counts are both one, so it works as an async mutex shared by
        /// RefreshOffersAsync and UpdateItemAsync.
        /// </summary>
        private readonly System.Threading.SemaphoreSlim _semaphore =
            new System.Threading.SemaphoreSlim(1, 1);
        private readonly System.Reactive.Subjects.BehaviorSubject<IReadOnlyList<CartItemViewModel>> _items =
            new System.Reactive.Subjects.BehaviorSubject<IReadOnlyList<CartItemViewModel>>(Array.Empty<CartItemViewModel>());

        public CartWithPricesViewModel(ICart cart, IBookInfoService bookInfoService)
        {
            _cart = cart;
            _bookInfoService = bookInfoService;
            // Both cart events run the same full refresh, and triggers that overlap wait on the
            // semaphore instead of running at the same time.
            cart.Changed += StartRefreshOffers;            
            cart.ItemChanged += StartRefreshOffers;
            // Starts the first load at once, so Items fills without waiting for a cart event.
            StartRefreshOffers();
        }

        /// <summary>
        /// async void as an event handler, so an exception thrown by the refresh is logged here
        /// and not seen by the caller.
        /// </summary>
        private async void StartRefreshOffers()
        {
            await Utils.TaskExtensions.DoNotThrow(RefreshOffersAsync());
        }

        public Utils.DollarPrice GetTotalOffer()
        {
            // Adds up each line's Price starting from DollarPrice.Zero, so an empty list gives
            // zero instead of the exception that Aggregate throws on an empty sequence with no
            // seed.
            return Items.Select(it => it.Price).Aggregate(Utils.DollarPrice.Zero, (a, b) => a + b);
        }

        public async Task RefreshOffersAsync()
        {
            using var _lock = await Utils.Tasks.ScopeGuardAsync(_semaphore);

            // Indexes the view models published last time by ISBN, so unchanged lines can keep
            // their old instances.
            var cache = new Dictionary<Utils.ISBN13, CartItemViewModel>();
            foreach (var item in Items)
            {
                cache[item.ISBN13] = item;
            }

            var changed = false;
            var result = new List<CartItemViewModel>();
            // ToList copies the cart entries first, so the awaits inside the loop don't enumerate
            // a collection that changes meanwhile.
            foreach (var book in _cart.Items.ToList())
            {
                var vm = await UpdateItemViewModelAsync(book, book.Quantity, book.Condition);
                // When the new view model compares equal to the old one, the old instance is
                // reused, so observers keep the same object for an unchanged line; anything else
                // counts as a change.
                if (cache.TryGetValue(book.ISBN13, out var oldVm) &&
                    CartItemViewModel.Equals(vm, oldVm))
                {
                    result.Add(oldVm);
                }
                else
                {
                    changed = true;
                    result.Add(vm);
                }
                // After each handled ISBN is removed, the cache holds only lines that have left
                // the cart.
                cache.Remove(book.ISBN13);
            }
            // Example: the old list holds A and B, and the cart now holds only A at the same
            // price; A is reused, but B stays in the cache, so the shorter list is still
            // published.
            if (cache.Count > 0)
            {
                changed = true;
            }

            // Nothing is published when every line was reused and none was dropped, which spares
            // observers a redundant update.
            if (changed)
            {
                _items.OnNext(result);
            }
        }

        public async Task UpdateItemAsync(
            Utils.ISBN13 isbn,
            int? quantity,
            ConditionTypes? condition)
        {
            // With nothing to change, the call returns before it takes the lock.
            if (!quantity.HasValue && !condition.HasValue)
                return;

            using var _lock = await Utils.Tasks.ScopeGuardAsync(_semaphore);

            // An ISBN that is not in the cart is ignored.
            var book = _cart.Items.FirstOrDefault(it => it.ISBN13 == isbn);
            if (book == null)
                return;

            // A missing argument keeps the entry's current value, so a caller can change quantity
            // or condition alone.
            if (!quantity.HasValue)
                quantity = book.Quantity;

            if (!condition.HasValue)
                condition = book.Condition;

            var vm = await UpdateItemViewModelAsync(book, quantity.Value, condition.Value);

            // Replaces only the line with the same ISBN and always publishes; if Items has no such
            // line yet, the unchanged list is published again.
            var list = Items.Select(it =>
                it.ISBN13 == vm.ISBN13 ? vm : it).ToList();

            _items.OnNext(list);
        }

        private async Task<CartItemViewModel> UpdateItemViewModelAsync(
            CartItem2 book,
            int quantity,
            ConditionTypes condition)
        {
            // Raises the requested quantity to at least one before asking for a price.
            if (quantity < 1)
                quantity = 1;

            var offer = await _bookInfoService.GetPriceAsync(book.ISBN13, quantity, condition, book.CartState);
            var desc = offer.Description;
            var offerQuantity = offer.Quantity;
            var offerCartState = offer.CartState;
            var offerPrice = offer.Price;
            var offerNextPriceAvailable = offer.NextPriceAvailable;
            // Significant wear is offered only when the initial price reaches
            // RemoteConfig.SignificantWearLimit.
            var isSignificantWearAllowed = offer.InitialPrice >= RemoteConfig.SignificantWearLimit;
            if (!isSignificantWearAllowed && condition == ConditionTypes.SignificantWear)
            {
                // if can't be significant wear, try very good condition
                var veryGoodOffer = await _bookInfoService.GetPriceAsync(book.ISBN13, quantity, ConditionTypes.VeryGood, book.CartState);
                // If the very good price reaches the limit, significant wear stays selected with
                // the first offer's values. Otherwise the condition becomes very good and that
                // offer's quantity, state, price and next-price flag replace the first ones, while
                // the description still comes from the first offer.
                if (veryGoodOffer.InitialPrice >= RemoteConfig.SignificantWearLimit)
                {
                    isSignificantWearAllowed = true;
                }
                else
                {
                    condition = ConditionTypes.VeryGood;
                    offerQuantity = veryGoodOffer.Quantity;
                    offerCartState = veryGoodOffer.CartState;
                    offerPrice = veryGoodOffer.Price;
                    offerNextPriceAvailable = veryGoodOffer.NextPriceAvailable;
                }
            }

            // Caps the quantity at what the offer allows and then raises it to at least one again;
            // for example, a request of 5 with an offer quantity of 3 gives 3, and an offer
            // quantity of 0 gives 1.
            if (quantity > offerQuantity)
                quantity = offerQuantity;

            if (quantity < 1)
                quantity = 1;

            // Writes the settled values back to the cart entry, and the view model then reads
            // quantity, condition and cart state from that entry so the two agree; CanDecrease is
            // true only above one, which matches the floor applied earlier.
            book.Update(quantity, condition, offerCartState);

            return new CartItemViewModel
            {
                Desc = desc,
                ISBN13 = book.ISBN13,
                Quantity = book.Quantity,
                Price = offerPrice,
                Condition = book.Condition,
                IsSignificantWearAllowed = isSignificantWearAllowed,
                IsSignificantWear = book.Condition == ConditionTypes.SignificantWear,
                CanIncrease = offerNextPriceAvailable,
                CanDecrease = book.Quantity > 1,
                CartState = book.CartState,
            };
        }
    }
}
