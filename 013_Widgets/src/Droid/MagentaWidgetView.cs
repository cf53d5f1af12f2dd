/*
 * Draws any bound widget as a solid magenta rectangle filling the view's bounds. Binding a widget
 * only applies the shared basic subscriptions. It accepts any AWidget, with no cast to a specific
 * type.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using System;
using Utils;
using Widgets.Core;

namespace Widgets.Droid
{
    class MagentaWidgetView : Android.Views.View, IWidgetView
    {
        private readonly ViewFactory _factory;

        public Android.Views.View AndroidView => this;
        /// <summary>
        /// Unlike the other widget views, any widget type can be assigned without a cast.
        /// </summary>
        public AWidget Widget { get => WidgetValue.Value; set => WidgetValue.Value = value; }
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        public readonly BindableValue<AWidget> WidgetValue = new BindableValue<AWidget>(null!);
        private readonly Paint _paint = new Paint();

        public MagentaWidgetView(ViewFactory factory)
            : base(factory.Context)
        {
            _factory = factory;
            this.LayoutParameters = new Android.Widget.FrameLayout.LayoutParams(0, 0);

            WidgetValue.Changed += OnWidgetChanged;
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
        }

        private Paint PrepareFillPaint(RgbaColor color)
        { 
            _paint.Color = color.ToAndroidColor();

            _paint.SetStyle(Paint.Style.Fill);
            _paint.TextAlign = Paint.Align.Left;
            _paint.Flags = 0;
            _paint.AntiAlias = true;
            _paint.FilterBitmap = true;
            _paint.Dither = true;
            return _paint;
        }

        protected override void OnDraw(Canvas canvas)
        {
            PrepareFillPaint(RgbaColors.Magenta);
            // Width and Height are the view's laid-out pixel size, so the rectangle covers the
            // whole view.
            canvas.DrawRect(new Android.Graphics.Rect(0, 0, Width, Height), _paint);
        }
    }
}
