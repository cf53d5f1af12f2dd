using System;
using System.Linq;
using Widgets.Core;

namespace Widgets.Ext
{
    /// <summary>
    /// Children one after another along a direction, sorted by Constraints.Order (the list index
    /// when unset; list order stays the drawing order), with Spacing between them inside Padding.
    /// Along the direction a child's edges (Top/Bottom in a column) are extra margins, negative
    /// ones included, so rows may overlap; across it the child is placed as in an OverflowWidget.
    /// A grid gives each child without a size an equal share of the space left over; a stack sizes
    /// every child by its own size and takes the total as its own extent.
    /// </summary>
    public abstract class GridWidget : ContainerWidget
    {
        private readonly bool _vertical;
        private readonly bool _stack;
        private float _spacing;
        private Thickness _padding;
        private bool _collapseInvisible;

        protected GridWidget(bool vertical, bool stack)
        {
            _vertical = vertical;
            _stack = stack;
        }

        public float Spacing
        {
            get => _spacing;
            set
            {
                _spacing = value;
                Layout();
            }
        }

        public Thickness Padding
        {
            get => _padding;
            set
            {
                _padding = value;
                Layout();
            }
        }

        /// <summary>
        /// Invisible children take no space and no spacing.
        /// </summary>
        public bool CollapseInvisible
        {
            get => _collapseInvisible;
            set
            {
                _collapseInvisible = value;
                Layout();
            }
        }

        internal override bool SizesItself(bool vertical) => _stack && vertical == _vertical;

        protected override void OnLayout()
        {
            var p = _padding;
            float start = _vertical ? p.Top : p.Left;
            float end = _vertical ? p.Bottom : p.Right;
            float crossStart = _vertical ? p.Left : p.Top;
            float crossLength = _vertical ? Width - p.Left - p.Right : Height - p.Top - p.Bottom;
            var children = Widgets
                .Select((widget, index) => (widget, index))
                .Where(it => !_collapseInvisible || it.widget.Visible)
                .OrderBy(it => it.widget.Constraints.Order ?? it.index)
                .Select(it => it.widget)
                .ToList();

            // Sizes the child across the direction and to main along it, and returns where it
            // goes across. The child may resize itself in answer (wrapped text grows when its
            // width shrinks), so what it ends with is read back.
            float Arrange(AWidget child, float main)
            {
                var across = AxisConstraints.Of(child, !_vertical);
                child.Size = Compose(main, across.Place(Cross(child.Size), crossLength).Size);
                return across.Place(Cross(child.Size), crossLength).Position;
            }

            // Children with a size of their own are sized first, so that the others can share
            // what is left.
            var sizes = new float?[children.Count];
            float left = Main(Size) - start - end - _spacing * Math.Max(0, children.Count - 1);
            int sharing = 0;
            for (int i = 0; i < children.Count; i++)
            {
                var along = AxisConstraints.Of(children[i], _vertical);
                left -= (along.Start ?? 0) + (along.End ?? 0);
                if (_stack || along.IsSized)
                {
                    bool own = along.UseActual || along.Size == null;
                    Arrange(children[i], own ? Main(children[i].Size) : along.Size!.Value);
                    sizes[i] = own ? Main(children[i].Size) : along.Size!.Value;
                    left -= sizes[i]!.Value;
                }
                else
                {
                    sharing++;
                }
            }
            float share = sharing > 0 ? Math.Max(0, left / sharing) : 0;

            float position = start;
            for (int i = 0; i < children.Count; i++)
            {
                var along = AxisConstraints.Of(children[i], _vertical);
                position += along.Start ?? 0;
                float size = sizes[i] ?? share;
                float across = Arrange(children[i], size);
                children[i].Position = Compose(position, crossStart + across);
                position += size + (along.End ?? 0) + _spacing;
            }

            if (_stack)
            {
                float extent = position - (children.Count > 0 ? _spacing : 0) + end;
                Size = Compose(extent, Cross(Size));
            }
        }

        private float Main(Vector2 v) => _vertical ? v.Y : v.X;

        private float Cross(Vector2 v) => _vertical ? v.X : v.Y;

        private Vector2 Compose(float main, float cross) => _vertical ? (cross, main) : (main, cross);
    }

    public class VerticalGridWidget() : GridWidget(true, false);

    public class HorizontalGridWidget() : GridWidget(false, false);

    public class VerticalStackWidget() : GridWidget(true, true);

    public class HorizontalStackWidget() : GridWidget(false, true);
}
