using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Misalio.Core.Models;
using Misalio.Core.Services;
using Services;
using Utils;

namespace Misalio.Model
{
    /// <summary>
    /// The books the user is about to sell.
    /// </summary>
    public interface ICart
    {
        IReadOnlyList<CartItem2> Items { get; }

        /// <summary>
        /// Raised when a book is added or removed, or the cart is cleared.
        /// </summary>
        event Action Changed;

        /// <summary>
        /// Raised when a book's quantity, condition or cart state really changes.
        /// </summary>
        event Action ItemChanged;

        bool Contains(ISBN13 isbn);
        void Add(CartItem2 item);
        void Remove(ISBN13 isbn);
        void Clear();
    }

    public class CartItem2
    {
        public ISBN13 ISBN13 { get; }
        public int Quantity { get; private set; }
        public ConditionTypes Condition { get; private set; }
        public EditionTypes Edition { get; }
        public CartStateSave CartState { get; private set; }

        /// <summary>
        /// Set by the cart that holds the item.
        /// </summary>
        internal Action? OnChanged;

        public CartItem2(ISBN13 isbn, int quantity, ConditionTypes condition, EditionTypes edition, CartStateSave cartState)
        {
            ISBN13 = isbn;
            Quantity = quantity;
            Condition = condition;
            Edition = edition;
            CartState = cartState;
        }

        /// <summary>
        /// Reports only a real change: every price refresh writes its result back here, and a
        /// change report starts another refresh, so an unchanged write must stay silent.
        /// </summary>
        public void Update(int quantity, ConditionTypes condition, CartStateSave cartState)
        {
            if (Quantity == quantity && Condition == condition && CartState.Value == cartState.Value)
                return;
            Quantity = quantity;
            Condition = condition;
            CartState = cartState;
            OnChanged?.Invoke();
        }
    }

    /// <summary>
    /// The cart, kept in storage after every change so it survives a restart. The list is replaced
    /// rather than changed, so a reader's copy never changes under it.
    /// </summary>
    public class Cart : ICart
    {
        private const string StorageKey = "Cart.Items";

        private readonly IStorage _storage;
        private IReadOnlyList<CartItem2> _items = [];

        public IReadOnlyList<CartItem2> Items => _items;
        public event Action Changed;
        public event Action ItemChanged;

        private record Saved(string Isbn13, int Quantity, ConditionTypes Condition, EditionTypes Edition, int CartState);

        public Cart(IStorage storage)
        {
            _storage = storage;
            var json = storage.LoadString(StorageKey, null);
            var saved = string.IsNullOrEmpty(json) ? [] : JsonSerializer.Deserialize<List<Saved>>(json);
            foreach (var it in saved)
            {
                if (ISBN13.TryParse(it.Isbn13, out var isbn))
                    _items = [.. _items, Track(new CartItem2(isbn, it.Quantity, it.Condition, it.Edition, new CartStateSave(it.CartState)))];
            }
        }

        public bool Contains(ISBN13 isbn) => _items.Any(it => it.ISBN13 == isbn);

        /// <summary>
        /// A book already in the cart is replaced, so one ISBN is never listed twice.
        /// </summary>
        public void Add(CartItem2 item)
        {
            _items = [.. _items.Where(it => it.ISBN13 != item.ISBN13), Track(item)];
            Save();
            Changed?.Invoke();
        }

        public void Remove(ISBN13 isbn)
        {
            _items = _items.Where(it => it.ISBN13 != isbn).ToList();
            Save();
            Changed?.Invoke();
        }

        public void Clear()
        {
            _items = [];
            Save();
            Changed?.Invoke();
        }

        private CartItem2 Track(CartItem2 item)
        {
            item.OnChanged = () =>
            {
                Save();
                ItemChanged?.Invoke();
            };
            return item;
        }

        private void Save()
        {
            var saved = _items.Select(it => new Saved(it.ISBN13.Value, it.Quantity, it.Condition, it.Edition, it.CartState.Value));
            _storage.SaveString(StorageKey, JsonSerializer.Serialize(saved));
        }
    }
}
