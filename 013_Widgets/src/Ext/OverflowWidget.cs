using Widgets.Core;

namespace Widgets.Ext
{
    /// <summary>
    /// Free layout: each child is placed by its own constraints inside the bounds less Padding.
    /// Children overlap in list order and are not clipped.
    /// </summary>
    public class OverflowWidget : ContainerWidget
    {
        private Thickness _padding;

        public Thickness Padding
        {
            get => _padding;
            set
            {
                _padding = value;
                Layout();
            }
        }

        protected override void OnLayout()
        {
            float width = Width - _padding.Left - _padding.Right;
            float height = Height - _padding.Top - _padding.Bottom;
            foreach (var child in Widgets)
            {
                var h = AxisConstraints.Of(child, false);
                var v = AxisConstraints.Of(child, true);
                child.Size = (h.Place(child.Width, width).Size, v.Place(child.Height, height).Size);
                // Placed from the size the child ended with: one that sizes itself may have changed
                // it in answer, and its answer stands.
                var x = h.Place(child.Width, width).Position;
                var y = v.Place(child.Height, height).Position;
                child.Position = (_padding.Left + x, _padding.Top + y);
            }
        }
    }

    /// <summary>
    /// A child's constraints along one axis: its two edges, its fixed size, and whether it keeps
    /// its actual size.
    /// </summary>
    internal readonly record struct AxisConstraints(float? Start, float? End, float? Size, bool UseActual)
    {
        public static AxisConstraints Of(AWidget widget, bool vertical)
        {
            var c = widget.Constraints;
            return vertical
                ? new AxisConstraints(c.Top, c.Bottom, c.Height, c.UseActualHeight || widget.SizesItself(true))
                : new AxisConstraints(c.Left, c.Right, c.Width, c.UseActualWidth || widget.SizesItself(false));
        }

        public bool IsSized => UseActual || Size != null;

        /// <summary>
        /// Places a child within a span of the given length. A sized child sits at its start edge,
        /// else at its end edge, else in the middle. An unsized child stretches between its edges,
        /// an unset edge counting as 0, so with no constraints it fills the span.
        /// </summary>
        public (float Position, float Size) Place(float actual, float available)
        {
            float size = UseActual ? actual : Size ?? available - (Start ?? 0) - (End ?? 0);
            float position = Start ?? (End is float end ? available - end - size : IsSized ? (available - size) / 2 : 0);
            return (position, size);
        }
    }
}
