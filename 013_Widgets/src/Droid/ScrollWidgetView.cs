/*
 * Wraps a ScrollWidget in a vertical ScrollView and binds the widget's ScrollY to the view's
 * scroll position both ways, converting between pixels and density-independent units. Content
 * views sit inside one FrameLayout wrapper and are swapped when the widget's content changes.
 * OnScrollChanged accepts a scroll only during a touch event, within 400 ms after one, or while
 * this code calls ScrollTo itself. Any other scroll is undone by scrolling back to the previous
 * position.
 */
using Android.Content;
using Android.Runtime;
using Android.Widget;
using System;
using Utils;
using Widgets.Core;

namespace Widgets.Droid
{
    class ScrollWidgetView : ScrollView, IWidgetView
    {
        private readonly ViewFactory _factory;
        /// <summary>
        /// A ScrollView takes a single child, so content views are swapped inside this wrapper
        /// instead.
        /// </summary>
        private readonly FrameLayout _contentWrapperView;
        private readonly TwoWayBinding<ScrollWidget, float> _scrollTWB;

        public Android.Views.View AndroidView => this;
        public AWidget Widget { get => WidgetValue.Value; set => WidgetValue.Value = (ScrollWidget)value; }
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        public readonly BindableValue<ScrollWidget> WidgetValue = new BindableValue<ScrollWidget>(null!);

        public ScrollWidgetView(ViewFactory factory)
            : base(factory.Context)
        {
            _factory = factory;
            LayoutParameters = new LayoutParams(0, 0);
            _contentWrapperView = new FrameLayout(factory.Context);
            _contentWrapperView.LayoutParameters = new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
            AddView(_contentWrapperView);
            WidgetValue.Changed += OnWidgetChanged;
            // When the widget's ScrollY changes, the view scrolls to that value times density: 50
            // at density 2 scrolls to 100 px.
            _scrollTWB = new TwoWayBinding<ScrollWidget, float>(WidgetValue, w => w.ScrollYValue, (v) => AllowedScrollTo(v * _factory.Density));
        }

        private void OnWidgetChanged()
        {
            _disposables.Clear();
            var widget = WidgetValue.Value;
            if (widget == null)
            {
                return;
            }

            this.BasicSubscriptions(widget, _factory, _disposables);
            widget.ContentValue.Subscribe(OnWidgetContentChanged, _disposables);
            // After a size change, the view's current scroll position is written back to the
            // widget.
            widget.SizeValue.Subscribe(() => _scrollTWB.SetValueFromView(ScrollY / _factory.Density), _disposables);
        }

        private void OnWidgetContentChanged()
        {
            _contentWrapperView.ReturnViewChildren(_factory);
            var widget = WidgetValue.Value;
            if (widget == null || widget.Content == null)
            {
                return;
            }
            _contentWrapperView.AddView(_factory.GetView(widget.Content).AndroidView);
        }

        private bool _allowScroll;
        private DateTime _allowedTime = DateTime.MinValue;

        public override bool OnTouchEvent(Android.Views.MotionEvent e)
        {
            bool result;
            try
            {
                _allowScroll = true;
                // Scrolls that continue after the finger lifts, such as a fling, are accepted for
                // 400 ms after the last touch event.
                _allowedTime = DateTime.Now.AddMilliseconds(400);
                result = base.OnTouchEvent(e);
            }
            finally
            {
                _allowScroll = false;
            }
            return result;
        }

        private void AllowedScrollTo(float y)
        {
            try
            {
                _allowScroll = true;
                // Negative targets are clamped to 0, and the flag lets OnScrollChanged accept this
                // scroll; finally resets it even if ScrollTo throws.
                ScrollTo(0, (int)Math.Max(0, y));
            }
            finally
            {
                _allowScroll = false;
            }
        }

        protected override void OnScrollChanged(int l, int t, int oldl, int oldt)
        {
            // A rejected scroll is reverted to oldt, and that reverting scroll is let through by
            // AllowedScrollTo's flag.
            if (!_allowScroll && _allowedTime < DateTime.Now)
            {
                AllowedScrollTo(oldt);
                return;
            }
            base.OnScrollChanged(l, t, oldl, oldt);
            _scrollTWB.SetValueFromView(t / _factory.Density);
        }
    }
}
