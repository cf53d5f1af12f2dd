using System;
using Android.Views;
using Utils;
using Widgets.Core;

namespace Widgets.Droid
{
    public static class ViewExtensions
    {
        /// <summary>
        /// Mirrors the widget's place, size and visibility onto the view: margins in the parent
        /// frame and layout size, in pixels. Edges are rounded rather than sizes, so widgets that
        /// touch in dp touch on the screen.
        /// </summary>
        public static void BasicSubscriptions(this View view, AWidget widget, ViewFactory factory, CompositeDisposable disposables)
        {
            void Place()
            {
                var density = factory.Density;
                var (left, top) = ((int)MathF.Round(widget.Position.X * density), (int)MathF.Round(widget.Position.Y * density));
                var lp = (ViewGroup.MarginLayoutParams)view.LayoutParameters!;
                lp.LeftMargin = left;
                lp.TopMargin = top;
                lp.Width = (int)MathF.Round((widget.Position.X + widget.Size.X) * density) - left;
                lp.Height = (int)MathF.Round((widget.Position.Y + widget.Size.Y) * density) - top;
                // Setting the params again asks the parent for a new layout pass.
                view.LayoutParameters = lp;
            }

            disposables.Add(widget.PositionValue.SubscribeToChanges(Place));
            disposables.Add(widget.SizeValue.SubscribeToChanges(Place));
            Place();
            widget.VisibleValue.Subscribe(visible => view.Visibility = visible ? ViewStates.Visible : ViewStates.Gone, disposables);
        }

        public static void BasicSubscriptions(this AWidget widget, View view, ViewFactory factory, CompositeDisposable disposables)
            => view.BasicSubscriptions(widget, factory, disposables);

        /// <summary>
        /// Unbinds and removes every child view and gives it back to the factory.
        /// </summary>
        public static void ReturnViewChildren(this ViewGroup group, ViewFactory factory)
        {
            for (var i = group.ChildCount - 1; i >= 0; i--)
            {
                if (group.GetChildAt(i) is IWidgetView view)
                {
                    group.ReturnChild(view, factory);
                }
            }
        }

        /// <summary>
        /// The widget is cleared before the view leaves its parent, so the teardown writes nothing
        /// (a lost focus, say) back into the widget.
        /// </summary>
        internal static void ReturnChild(this ViewGroup group, IWidgetView view, ViewFactory factory)
        {
            view.Widget = null!;
            group.RemoveView(view.AndroidView);
            factory.ReturnView(view);
        }

        public static Android.Graphics.Color ToAndroidColor(this RgbaColor color) => new Android.Graphics.Color(color.R, color.G, color.B, color.A);
    }
}
