using System;
using Widgets.Core;

namespace Utils
{
    /// <summary>
    /// Keeps a view value and one bindable of the current widget in step. It follows the widget as
    /// it is swapped, pushes model changes to the view, and takes view changes without echoing them
    /// back. While there is no widget it does nothing.
    /// </summary>
    public class TwoWayBinding<TWidget, TValue> where TWidget : class
    {
        private readonly Action<TValue> _toView;
        private BindableValue<TValue>? _value;
        private IDisposable? _subscription;
        private bool _fromView;

        public TwoWayBinding(BindableValue<TWidget> widget, Func<TWidget, BindableValue<TValue>> select, Action<TValue> toView)
        {
            _toView = toView;
            widget.Subscribe(it =>
            {
                _subscription?.Dispose();
                _value = it == null ? null : select(it);
                _subscription = _value?.Subscribe(OnModelChanged);
            });
        }

        private void OnModelChanged()
        {
            if (!_fromView)
            {
                _toView(_value!.Value);
            }
        }

        public void SetValueFromView(TValue value)
        {
            if (_value == null)
            {
                return;
            }
            _fromView = true;
            try
            {
                _value.Value = value;
            }
            finally
            {
                _fromView = false;
            }
        }
    }
}
