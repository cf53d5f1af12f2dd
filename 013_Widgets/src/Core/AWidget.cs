using System;
using System.Collections.Generic;

namespace Widgets.Core
{
    /// <summary>
    /// A node of the retained widget tree. Geometry is in dp, computed by the parent's layout, and
    /// mirrored by the platform views through PositionValue, SizeValue and VisibleValue. There is no
    /// public Parent: code that needs the path walks InnerWidgets from a root.
    /// </summary>
    public abstract class AWidget
    {
        public readonly BindableValue<Vector2> PositionValue = new BindableValue<Vector2>();
        public readonly BindableValue<Vector2> SizeValue = new BindableValue<Vector2>();
        public readonly BindableValue<bool> VisibleValue = new BindableValue<bool>(true);

        /// <summary>
        /// The container that lays this widget out; told when anything its layout reads changes.
        /// </summary>
        internal ContainerWidget? Parent;

        protected AWidget()
        {
            Constraints = new WidgetConstraints(NotifyParent);
            SizeValue.Changed += NotifyParent;
            VisibleValue.Changed += NotifyParent;
        }

        public string? Id { get; set; }

        public WidgetConstraints Constraints { get; }

        public Vector2 Position
        {
            get => PositionValue.Value;
            set => PositionValue.Value = value;
        }

        public Vector2 Size
        {
            get => SizeValue.Value;
            set => SizeValue.Value = value;
        }

        public float Width
        {
            get => Size.X;
            set => Size = (value, Size.Y);
        }

        public float Height
        {
            get => Size.Y;
            set => Size = (Size.X, value);
        }

        public bool Visible
        {
            get => VisibleValue.Value;
            set => VisibleValue.Value = value;
        }

        /// <summary>
        /// The children as seen by a tree walk: a container's widgets, or the content of a scroll
        /// or root widget.
        /// </summary>
        public virtual IEnumerable<AWidget> InnerWidgets => Array.Empty<AWidget>();

        /// <summary>
        /// True when the widget computes its own extent along that axis (a stack along its
        /// direction), so parents keep it as if UseActualWidth/Height were set.
        /// </summary>
        internal virtual bool SizesItself(bool vertical) => false;

        private void NotifyParent() => Parent?.OnChildChanged();
    }

    /// <summary>
    /// Where a widget wants to be in its parent. Unset edges and sizes are null: an edge is a
    /// distance from that side of the parent (negative means outside it), and what each value means
    /// depends on the parent's layout. Every change relays out the parent.
    /// </summary>
    public class WidgetConstraints
    {
        private readonly Action _changed;
        private float? _left, _top, _right, _bottom, _width, _height;
        private bool _useActualWidth, _useActualHeight;
        private int? _order;

        internal WidgetConstraints(Action changed)
        {
            _changed = changed;
        }

        public float? Left { get => _left; set => Set(ref _left, value); }
        public float? Top { get => _top; set => Set(ref _top, value); }
        public float? Right { get => _right; set => Set(ref _right, value); }
        public float? Bottom { get => _bottom; set => Set(ref _bottom, value); }
        public float? Width { get => _width; set => Set(ref _width, value); }
        public float? Height { get => _height; set => Set(ref _height, value); }

        /// <summary>
        /// Keep the widget's own current width (or height) instead of the one the parent would
        /// give; the edges then only position it.
        /// </summary>
        public bool UseActualWidth { get => _useActualWidth; set => Set(ref _useActualWidth, value); }
        public bool UseActualHeight { get => _useActualHeight; set => Set(ref _useActualHeight, value); }

        /// <summary>
        /// Sort key in stacks and grids; unset, it is the widget's index in the list. List order
        /// stays the drawing order.
        /// </summary>
        public int? Order { get => _order; set => Set(ref _order, value); }

        public Vector2 Size
        {
            get => (Width ?? 0, Height ?? 0);
            set
            {
                Width = value.X;
                Height = value.Y;
            }
        }

        public float LeftRight
        {
            set
            {
                Left = value;
                Right = value;
            }
        }

        public float TopBottom
        {
            set
            {
                Top = value;
                Bottom = value;
            }
        }

        private void Set<T>(ref T field, T value)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }
            field = value;
            _changed();
        }
    }
}
