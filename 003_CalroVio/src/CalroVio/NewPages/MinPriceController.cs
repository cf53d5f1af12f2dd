/*
 * Publishes cart price details by combining a minimum order price with the summed cart items. The
 * minimum starts at $8 and is replaced when the server's minimum total arrives. The cart sum is
 * recomputed for every item list the cart view model emits. Both inputs are BehaviorSubjects, so
 * each ObserveDetails subscriber gets a value at once from their current values.
 */
namespace CalroVio.NewPages;

using System;
using System.Collections.Generic;
using Misalio;
using Misalio.Model;
using Misalio.Misalio.Model.Requests;
using System.Reactive.Linq;
using System.Reactive.Subjects;

internal class MinPriceController
{
    private static readonly Utils.DollarPrice DefaultMinPrice = Utils.DollarPrice.FromDollars(8);

    public const int MaxBooks = 100;
    
    private readonly BehaviorSubject<Utils.DollarPrice> _minPrice = new(DefaultMinPrice);
    private readonly BehaviorSubject<(Utils.DollarPrice itemPrice, int itemsCount)> _totalOffer = new((Utils.DollarPrice.Zero, 0));
    private readonly CartWithPricesViewModel _cartWithPrices;
    private readonly IObservable<MinCartPriceDetails> _details;

    public IObservable<MinCartPriceDetails> ObserveDetails() => _details;

    public MinPriceController(MisalioServicesContainer servicesContainer)
    {
        _cartWithPrices = servicesContainer.CartWithPrices;
        _details = _minPrice.CombineLatest(_totalOffer, (minPrice, totalOffer) 
            => new MinCartPriceDetails(minPrice, totalOffer.itemPrice, totalOffer.itemsCount, MaxBooks));

        _cartWithPrices.ObserveItems().Subscribe(items =>
        {
            UpdateTotalOffer(items);
        });

        InitAsync();
    }

    private async void InitAsync()
    {
        var minPrice = await InternetStatusMonitor.Run2(() => MisalioApi.MinTotal(null));
        _minPrice.OnNext(Utils.DollarPrice.FromDollars(minPrice));
    }

    /// <summary>
    /// Adds each item's Price once and its Quantity to the count. For example, $3 with quantity 1
    /// and $4 with quantity 2 give ($7, 3).
    /// </summary>
    private void UpdateTotalOffer(IReadOnlyList<CartItemViewModel> items)
    {
        var cartPrice = Utils.DollarPrice.Zero;
        var itemsCount = 0;
        foreach (var it in items)
        {
            cartPrice += it.Price;
            itemsCount += it.Quantity;
        }

        _totalOffer.OnNext((cartPrice, itemsCount));
    }
}
