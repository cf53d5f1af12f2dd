/*
 * Looks up book offers through a mockable API call and caches each offer for two minutes. Offers
 * are keyed by ISBN, quantity, condition and cart state, and a per-ISBN title and image
 * description is cached as well. SearchAsync always downloads with tracking. GetPriceAsync first
 * checks the cache and downloads without tracking on a miss. Downloads are serialized by a
 * one-slot semaphore, and ParseResult then builds the offer and stores it under the quantity and
 * cart state the server returned.
 */
using Misalio;
using Misalio.Misalio.Model.Requests;
using Misalio.Core.Models;
using Misalio.Model;
using Misalio.Responses;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Utils;

namespace Misalio.Core.Services {

	public class BookInfoService: IBookInfoService {
		/// <summary>
		/// One slot, so only one download-and-parse runs at a time.
		/// </summary>
		private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);
		private readonly TimeoutCache<OfferKey, BookOfferInfo> _offerCache;
		private readonly FreezeIdFeature _freezeIdFeature;
		private readonly ICart _cart;
		/// <summary>
		/// Only touched in ParseResult, which runs while the semaphore scope is held, so it has no
		/// lock of its own.
		/// </summary>
		private readonly Dictionary<ISBN13, BookDescription> _descCache = new();

		/// <summary>
		/// Default struct equality compares all four fields, so an offer is reused only when every
		/// one matches.
		/// </summary>
		private struct OfferKey {
			public readonly ISBN13 ISBN;
			public readonly int Quantity;
			public readonly ConditionTypes Condition;
			public readonly CartStateSave CartState;

			public OfferKey(ISBN13 isbn, int quantity, ConditionTypes condition, CartStateSave cartState) {
				ISBN = isbn;
				Quantity = quantity;
				Condition = condition;
				CartState = cartState;
			}
		}

		public BookInfoService(FreezeIdFeature freezeIdFeature, ICart cart, Func<DateTimeOffset>? dateTimeProvider = null) {
			_freezeIdFeature = freezeIdFeature;
			_cart = cart;
			// Offers expire two minutes after being stored; the optional clock is handed straight
			// to the cache.
			_offerCache = new(TimeSpan.FromMinutes(2), dateTimeProvider);
		}

		public void ClearCache() {
			_offerCache.Clear();
		}

		public async Task<BookOfferInfo> SearchAsync(ISBN13 isbn) {
			// Search never reads the cache, but its result is still stored by ParseResult.
			OfferKey key = new(isbn, 1, ConditionTypes.BookCondition_UsedVeryGood, CartStateSave.Search);

			CartStateRequest cartState = MakeCartStateReq(key.CartState);

			return await DownloadAndUpdateCacheAsync(key, TrackModes.Track, cartState);
		}

		public async Task<BookOfferInfo> GetPriceAsync(ISBN13 isbn, int quantity,
				ConditionTypes condition, CartStateSave cartState) {
			OfferKey key = new(isbn, quantity, condition, cartState);

			// Locked because ParseResult writes the same cache under this lock.
			lock (_offerCache) {
				if (_offerCache.TryGetValue(key, out BookOfferInfo? offer)) {
					return offer;
				}
			}

			CartStateRequest cartStateRequest = MakeCartStateReq(key.CartState);


			// For the regular state the regular count is lowered by one, e.g. a cart with 3
			// regular items sends 2.
			if (key.CartState.Value == CartStateRequest.CartStateRegularValue) {
				cartStateRequest = new(
						cartStateRequest.CartState,
						cartStateRequest.Low,
						cartStateRequest.Regular - 1);
			}

			return await DownloadAndUpdateCacheAsync(key, TrackModes.NoTrack, cartStateRequest);
		}

		private CartStateRequest MakeCartStateReq(CartStateSave cartStateSave) {
			// Sums item quantities per state, e.g. regular items of quantity 2 and 1 send a
			// regular count of 3.
			return new CartStateRequest(cartStateSave.Value,
						_cart.Items.Where(it => it.CartState.Value == CartStateRequest.CartStateLowValue)
							.Sum(it => it.Quantity),
						_cart.Items.Where(it => it.CartState.Value == CartStateRequest.CartStateRegularValue)
							.Sum(it => it.Quantity));
		}

		private async Task<BookOfferInfo> DownloadAndUpdateCacheAsync(OfferKey key,
				TrackModes trackMode, CartStateRequest cartState) {
			using IDisposable scope = await _semaphore.ScopeGuardAsync();

			FullPriceSellResponse.Result apiResult =
					await InternetStatusMonitor.Run<FullPriceSellResponse.Result>(() => {
				return MisalioApi_GetFullPriceSell(
						key.ISBN,
						count: key.Quantity,
						condition: key.Condition,
						cartState: cartState,
						freezeId: _freezeIdFeature.GetId(),
						trackMode);
			});

			return ParseResult(key, apiResult);
		}

		/// <summary>
		/// Mockable method to wrap the API call.
		/// </summary>
		protected virtual Task<FullPriceSellResponse.Result> MisalioApi_GetFullPriceSell(ISBN13 isbn,
				int count, ConditionTypes condition, CartStateRequest cartState, string freezeId, TrackModes trackMode) {
			return MisalioApi.GetFullPriceSell(isbn,
						count: count,
						condition: condition,
						cartState: cartState,
						freezeId: freezeId,
						trackMode);
		}

		private BookOfferInfo ParseResult(OfferKey key, FullPriceSellResponse.Result result) {
			// The description is replaced only when the title or image changed, otherwise the
			// cached instance is reused.
			if (_descCache.TryGetValue(key.ISBN, out BookDescription? desc)) {
				if (desc.Title != result.title ||
						desc.ImageUrl != result.image) {
					desc = new BookDescription(key.ISBN, result.title, result.image);
					_descCache[key.ISBN] = desc;
				}
			} else {
				desc = new BookDescription(key.ISBN, result.title, result.image);
				_descCache[key.ISBN] = desc;
			}


			DollarPrice price = DollarPrice.FromDollars(result.price);
			DollarPrice initialPrice = DollarPrice.FromDollars(result.initial_price);

			BookOfferInfo info = new BookOfferInfo(desc,
						price,
						initialPrice,
						result.next_level_available,
						result.items_count,
						new CartStateSave(result.cartstate));

			// Keyed by the returned quantity and cart state, so a later request for different
			// values misses the cache.
			OfferKey infoKey = new OfferKey(key.ISBN, info.Quantity, key.Condition, info.CartState);
			lock (_offerCache) {
				_offerCache.SetValue(infoKey, info);
			}
			return info;
		}
	}
}
