using System;
using System.Collections;
using System.Collections.Generic;
using Utils;

namespace Widgets.Core
{
    /// <summary>
    /// A value that tells when it changes. Changed is raised only when a different value is set, so
    /// two-way bindings that write a value back do not echo forever.
    /// </summary>
    public class BindableValue<T>
    {
        private T _value;

        public event Action? Changed;

        public BindableValue() : this(default!)
        {
        }

        public BindableValue(T value)
        {
            _value = value;
        }

        public static implicit operator BindableValue<T>(T value) => new BindableValue<T>(value);

        public T Value
        {
            get => _value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value))
                {
                    return;
                }
                _value = value;
                Changed?.Invoke();
            }
        }

        /// <summary>
        /// Raises Changed for a value that changed inside, such as a widget list that was added to.
        /// </summary>
        internal void RaiseChanged() => Changed?.Invoke();

        /// <summary>
        /// Runs the handler now with the current value and again on every change, so a view bound
        /// late still shows what the model already holds.
        /// </summary>
        public IDisposable Subscribe(Action handler)
        {
            var subscription = SubscribeToChanges(handler);
            handler();
            return subscription;
        }

        public IDisposable Subscribe(Action<T> handler) => Subscribe(() => handler(_value));

        public void Subscribe(Action handler, CompositeDisposable disposables) => disposables.Add(Subscribe(handler));

        public void Subscribe(Action<T> handler, CompositeDisposable disposables) => disposables.Add(Subscribe(handler));

        /// <summary>
        /// Runs the handler only on later changes; disposing the result stops it.
        /// </summary>
        public IDisposable SubscribeToChanges(Action handler)
        {
            Changed += handler;
            return Actions.Using(() => Changed -= handler);
        }

        public IDisposable SubscribeToChanges(Action<T> handler) => SubscribeToChanges(() => handler(_value));

        /// <summary>
        /// Add forms let an initializer set the value and attach handlers: Checked = { false, handler }.
        /// </summary>
        public void Add(T value) => Value = value;

        public void Add(Action<T> handler) => Subscribe(handler);
    }

    /// <summary>
    /// A command with many handlers: Fire runs every handler added, and disposing what Add returned
    /// removes that handler again.
    /// </summary>
    public class BindableCallback : IEnumerable
    {
        private readonly List<Action> _handlers = new List<Action>();

        public IDisposable Add(Action handler)
        {
            _handlers.Add(handler);
            return Actions.Using(() => _handlers.Remove(handler));
        }

        public IDisposable Subscribe(Action handler) => Add(handler);

        /// <summary>
        /// Runs a copy of the list, so a handler may add or remove handlers while it runs.
        /// </summary>
        public void Fire()
        {
            foreach (var handler in _handlers.ToArray())
            {
                handler();
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => _handlers.GetEnumerator();
    }
}
