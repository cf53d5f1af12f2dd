/*
 * Shows a RootWidget's content in a FrameLayout and keeps the widget's size equal to the view's
 * size in density-independent units. When the widget or its content changes, the previous child
 * views go back to the ViewFactory and a view for the new content is added. Size changes reach the
 * widget on a later UI-loop pass, and only if that widget is still bound.
 */
using Utils;
using Widgets.Core;

namespace Widgets.Droid
{
    public class RootWidgetView : Android.Widget.FrameLayout
    {
        private readonly ViewFactory _factory;

        public Android.Views.View AndroidView => this;
        public ViewFactory Factory => _factory;
        public RootWidget Widget { get => WidgetValue.Value; set => WidgetValue.Value = value; }

        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        public readonly BindableValue<RootWidget> WidgetValue = new BindableValue<RootWidget>(null!);

        internal RootWidgetView(ViewFactory factory)
            : base(factory.Context)
        {
            _factory = factory;

            WidgetValue.Changed += OnWidgetChanged;
        }

        private void OnWidgetChanged()
        {
            _disposables.Clear();
            this.ReturnViewChildren(_factory);
            var widget = WidgetValue.Value;
            if (widget == null)
            {
                return;
            }

            int w = this.Width;
            int h = this.Height;
            // While the view is not yet laid out (zero size), the widget keeps its own size, which
            // SingleWindowHost may have copied from the previous root.
            if (w > 0 && h > 0)
            {
                widget.Size = (w / _factory.Density, h / _factory.Density);
            }

            widget.ContentValue.Changed += OnWidgetContentChanged;
            // Unsubscribing through the disposable detaches the handler when the next widget is
            // bound.
            _disposables.Add(() => widget.ContentValue.Changed -= OnWidgetContentChanged);
            OnWidgetContentChanged();
        }

        private void OnWidgetContentChanged()
        {
            this.ReturnViewChildren(_factory);
            var widget = WidgetValue.Value;
            if (widget == null || widget.Content == null)
            {
                return;
            }
            var view = _factory.GetView(widget.Content);
            AddView(view.AndroidView);
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);
            var widget = WidgetValue.Value;
            if (widget == null)
            {
                return;
            }

            // The size update is posted so it runs outside the current layout pass. It checks the
            // widget is still bound, and any exception it throws is swallowed. At density 3, a
            // 1080 px width becomes 360.
            this.Post(() =>
            {
                try
                {
                if (widget != WidgetValue.Value)
                {
                    return;
                }
                widget.Size = (w / _factory.Density, h / _factory.Density);
                }
                catch (System.Exception)
                {
                }
            });
        }
    }
}
