using System;
using System.Collections.Generic;

namespace Utils
{
    /// <summary>
    /// A bag of subscriptions that views empty whenever they are bound to another widget; Clear
    /// disposes everything in it, and an added action runs on Clear.
    /// </summary>
    public class CompositeDisposable
    {
        private readonly List<IDisposable> _items = new List<IDisposable>();

        public void Add(IDisposable item) => _items.Add(item);

        public void Add(Action onClear) => _items.Add(Actions.Using(onClear));

        /// <summary>
        /// Empties the bag before disposing, so a disposal that adds to the bag keeps its addition.
        /// </summary>
        public void Clear()
        {
            var items = _items.ToArray();
            _items.Clear();
            foreach (var item in items)
            {
                item.Dispose();
            }
        }
    }
}
