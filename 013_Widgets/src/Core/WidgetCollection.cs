using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Widgets.Core
{
    /// <summary>
    /// An ordered widget list; list order is drawing order. Nested collections and tuples are
    /// flattened, so tuples can group widgets in code without adding a level to the tree.
    /// </summary>
    public class WidgetCollection : IEnumerable<AWidget>
    {
        private readonly List<AWidget> _items = new List<AWidget>();

        /// <summary>
        /// Raised by Add, so the owning container sees widgets added by an initializer.
        /// </summary>
        internal event Action? Changed;

        public WidgetCollection(params WidgetCollection[] items)
        {
            foreach (var item in items)
            {
                _items.AddRange(item);
            }
        }

        internal WidgetCollection(IEnumerable<AWidget> items)
        {
            _items.AddRange(items);
        }

        public void Add(WidgetCollection items)
        {
            _items.AddRange(items);
            Changed?.Invoke();
        }

        public IEnumerator<AWidget> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public static implicit operator WidgetCollection(AWidget widget) => new WidgetCollection(new[] { widget });

        public static implicit operator WidgetCollection((WidgetCollection, WidgetCollection) t) => new WidgetCollection(t.Item1, t.Item2);

        public static implicit operator WidgetCollection((WidgetCollection, WidgetCollection, WidgetCollection) t) => new WidgetCollection(t.Item1, t.Item2, t.Item3);

        public static implicit operator WidgetCollection((WidgetCollection, WidgetCollection, WidgetCollection, WidgetCollection) t) => new WidgetCollection(t.Item1, t.Item2, t.Item3, t.Item4);

        public static implicit operator WidgetCollection((WidgetCollection, WidgetCollection, WidgetCollection, WidgetCollection, WidgetCollection) t) => new WidgetCollection(t.Item1, t.Item2, t.Item3, t.Item4, t.Item5);

        public static implicit operator WidgetCollection((WidgetCollection, WidgetCollection, WidgetCollection, WidgetCollection, WidgetCollection, WidgetCollection) t) => new WidgetCollection(t.Item1, t.Item2, t.Item3, t.Item4, t.Item5, t.Item6);
    }
}
