/*
 * Drives the order-details page. RunAsync copies the priced cart into the page as a total price, a
 * summed quantity and one entry per item, then waits on the storyboard state. Both the hardware
 * back button and the page's back arrow only call the action passed to RunAsync, so before
 * RunAsync runs they do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Misalio;
using Misalio.Storyboards;
using Widgets.Core;

namespace CalroVio.NewPages
{
    class OrderDetailsPageController : DefaultPageControllerBase
    {
        public override DefaultPageWidgetBase Page => _page;

        private readonly MisalioServicesContainer _servicesContainer;
        private readonly OrderDetailsPageWidget _page;

        private Action _onCloseAction;

        public OrderDetailsPageController(MisalioServicesContainer servicesContainer)
        {
            _servicesContainer = servicesContainer;
            _page = new OrderDetailsPageWidget(servicesContainer.ImageRepository, servicesContainer.PlatformInfo)
            {
                Listener = this
            };
        }

        internal async Task RunAsync(
            MainStoryboardTemplate2.OrderDetailsState state, Action onCloseAction)
        {
            _onCloseAction = onCloseAction;
            var cart = _servicesContainer.CartWithPrices;
            var bookInfo = _servicesContainer.BookInfo;

            var totalPrice = cart.GetTotalOffer();
            // Each tuple carries an item's description, the item itself and its price, in the
            // order OrderDetailsItemWidget takes them.
            var books = new List<(Misalio.Core.Services.BookDescription, CartItemViewModel, Utils.DollarPrice)>();
            foreach (var item in cart.Items)
            {
                books.Add((item.Desc, item, item.Price));
            }

            // The total quantity sums each item's Quantity, so two copies of one book count as
            // two.
            _page.SetPrice(totalPrice, cart.Items.Sum(it => it.Quantity));
            _page.SetBooks(books);

            // Keeps the task pending until the state yields its result.
            await state.GetResult();
        }

        public override bool HardwareClose()
        {
            _onCloseAction?.Invoke();
            // Returns true after invoking the close action, whether or not an action was set.
            return true;
        }

        public void Back()
        {
            _onCloseAction?.Invoke();
        }
    }
}
