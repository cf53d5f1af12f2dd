// Stand-in for the Android platform: Android.Views (views, layout, touch, windows, insets).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;

namespace Android.Views
{
    /// <summary>
    /// Imitates Android.Views for a phone with no display. Layout sets each view's position and
    /// size, every group lays out its children the way a FrameLayout does, Draw records onto a
    /// Canvas, and a finger going down is sent to the deepest child that takes it. A Window owns a
    /// FrameLayout decor view that is attached when the window is created. The Looper's Frame hook
    /// lays out every open window, and closing a window detaches its views, which clears focus and
    /// destroys any TextureView surface. Focus is one static view shared by all windows, whereas on
    /// Android each window keeps its own.
    /// </summary>
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    public interface IViewParent
    {
    }

    public class View : Java.Lang.Object
    {
        private static View? _focused;
        private Color? _background;
        private int _scrollY;

        public View(Context? context)
        {
            Context = context;
        }

        public Context? Context { get; }

        public ViewGroup.LayoutParams? LayoutParameters { get; set; }

        public IViewParent? Parent { get; internal set; }

        public ViewStates Visibility { get; set; }

        /// <summary>Position in the parent and size, as the last layout pass set them.</summary>
        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }

        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }

        public int MeasuredWidth { get; private set; }
        public int MeasuredHeight { get; private set; }

        public int ScrollY => _scrollY;

        internal bool IsAttached { get; private set; }

        internal static View? Focused => _focused;

        public WindowInsets? RootWindowInsets => IsAttached ? WindowInsets.Current : null;

        public event EventHandler<FocusChangeEventArgs>? FocusChange;

        public bool Post(Action action)
        {
            Looper.MainLooper.Post(action);
            return true;
        }

        public virtual void SetPadding(int left, int top, int right, int bottom)
            => (PaddingLeft, PaddingTop, PaddingRight, PaddingBottom) = (left, top, right, bottom);

        public virtual void SetBackgroundColor(Color color) => _background = color;

        /// <summary>
        /// This stub has an empty body and drops the layer type, whereas Android stores it and uses
        /// it when drawing the view.
        /// </summary>
        public virtual void SetLayerType(LayerType layerType, Paint? paint)
        {
        }

        /// <summary>The screen is drawn when it is looked at, so there is nothing to schedule.</summary>
        public void Invalidate()
        {
        }

        /// <summary>Measures as with unspecified specs, the only ones the app passes: the size the view wants.</summary>
        public void Measure(int widthMeasureSpec, int heightMeasureSpec)
            => (MeasuredWidth, MeasuredHeight) = (WrapSize(false), WrapSize(true));

        /// <summary>The size the view wants when its layout params say wrap content.</summary>
        internal virtual int WrapSize(bool vertical) => 0;

        /// <summary>
        /// Only y is kept and x is ignored, so horizontal scrolling does nothing here, unlike
        /// Android's scrollTo, which sets both offsets.
        /// </summary>
        public virtual void ScrollTo(int x, int y)
        {
            if (y != _scrollY)
            {
                var old = _scrollY;
                _scrollY = y;
                OnScrollChanged(0, y, 0, old);
            }
        }

        /// <summary>
        /// This stub drops the listener and never calls it, whereas Android calls it in place of
        /// OnApplyWindowInsets when insets are dispatched.
        /// </summary>
        public void SetOnApplyWindowInsetsListener(IOnApplyWindowInsetsListener? listener)
        {
        }

        public virtual WindowInsets OnApplyWindowInsets(WindowInsets insets) => insets;

        /// <summary>
        /// Any view takes focus and gets true here, focusable or not, whereas Android returns false
        /// for a view that cannot take focus.
        /// </summary>
        public bool RequestFocus()
        {
            if (_focused != this)
            {
                var old = _focused;
                _focused = this;
                old?.FocusChange?.Invoke(old, new FocusChangeEventArgs(false));
                FocusChange?.Invoke(this, new FocusChangeEventArgs(true));
            }
            return true;
        }

        public void ClearFocus()
        {
            if (_focused == this)
            {
                _focused = null;
                FocusChange?.Invoke(this, new FocusChangeEventArgs(false));
            }
        }

        protected virtual void OnDraw(Canvas canvas)
        {
        }

        /// <summary>A plain view does not take the touch; the views that do override this.</summary>
        public virtual bool OnTouchEvent(MotionEvent e) => false;

        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
        }

        protected virtual void OnScrollChanged(int l, int t, int oldl, int oldt)
        {
        }

        internal virtual void OnLayout()
        {
        }

        /// <summary>Places the view in its parent; a new size is reported through OnSizeChanged first.</summary>
        public void Layout(int l, int t, int r, int b)
        {
            var (oldw, oldh) = (Width, Height);
            (Left, Top, Width, Height) = (l, t, r - l, b - t);
            if (Width != oldw || Height != oldh)
            {
                OnSizeChanged(Width, Height, oldw, oldh);
            }
            OnLayout();
        }

        /// <summary>Draws the view and its children; the canvas is at the view's top left.</summary>
        public void Draw(Canvas canvas)
        {
            if (Visibility != ViewStates.Visible)
            {
                return;
            }
            canvas.Save();
            canvas.ClipRect(0, 0, Width, Height);
            if (_background is { } background)
            {
                canvas.DrawRect(new Rect(0, 0, Width, Height), new Paint { Color = background });
            }
            OnDraw(canvas);
            if (this is ViewGroup group)
            {
                canvas.Translate(0, -ScrollY);
                foreach (var child in group.Children.ToArray())
                {
                    canvas.Save();
                    canvas.Translate(child.Left, child.Top);
                    child.Draw(canvas);
                    canvas.Restore();
                }
            }
            canvas.Restore();
        }

        internal virtual bool DispatchTouchEvent(MotionEvent e) => OnTouchEvent(e);

        internal virtual void DispatchAttached(bool attached)
        {
            IsAttached = attached;
            if (!attached)
            {
                ClearFocus();
            }
        }

        public static class MeasureSpec
        {
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & 0x3FFFFFFF) | (int)mode;
        }

        public interface IOnApplyWindowInsetsListener
        {
            WindowInsets? OnApplyWindowInsets(View? v, WindowInsets? insets);
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus)
            {
                HasFocus = hasFocus;
            }

            public bool HasFocus { get; }
        }
    }

    /// <summary>
    /// Keeps its children in z-order and lays them out the way a FrameLayout does: at their top and
    /// left margins, sized by their layout params (match parent, wrap content, or pixels).
    /// </summary>
    public abstract class ViewGroup : View, IViewParent
    {
        private readonly List<View> _children = new();
        private View? _touchTarget;

        protected ViewGroup(Context? context) : base(context)
        {
        }

        internal IReadOnlyList<View> Children => _children;

        public int ChildCount => _children.Count;

        public View? GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;

        public virtual void AddView(View? child) => AddView(child, -1);

        /// <summary>At the index in the z-order, or last with -1.</summary>
        public virtual void AddView(View? child, int index)
        {
            // A null child fails here with a NullReferenceException, where Android throws
            // IllegalArgumentException.
            if (child!.Parent != null)
            {
                throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            }
            _children.Insert(index < 0 ? _children.Count : index, child);
            child.Parent = this;
            if (IsAttached)
            {
                child.DispatchAttached(true);
            }
        }

        public virtual void RemoveView(View? view)
        {
            if (view != null && _children.Remove(view))
            {
                view.Parent = null;
                if (_touchTarget == view)
                {
                    _touchTarget = null;
                }
                if (view.IsAttached)
                {
                    view.DispatchAttached(false);
                }
            }
        }

        public virtual void RemoveAllViews()
        {
            foreach (var child in _children.ToArray())
            {
                RemoveView(child);
            }
        }

        /// <summary>True makes the group take the rest of a touch from the child that has it.</summary>
        internal virtual bool OnInterceptTouchEvent(MotionEvent e) => false;

        /// <summary>True when children are as tall as they want whatever the group's height (a scroll view).</summary>
        internal virtual bool ChildrenWrapHeight => false;

        internal override int WrapSize(bool vertical)
        {
            var size = 0;
            foreach (var child in _children.Where(c => c.Visibility != ViewStates.Gone))
            {
                var lp = child.LayoutParameters;
                var m = lp as MarginLayoutParams;
                var spec = vertical ? lp?.Height ?? -1 : lp?.Width ?? -1;
                var margins = vertical ? (m?.TopMargin ?? 0) + (m?.BottomMargin ?? 0) : (m?.LeftMargin ?? 0) + (m?.RightMargin ?? 0);
                size = Math.Max(size, margins + (spec >= 0 ? spec : child.WrapSize(vertical)));
            }
            return size + (vertical ? PaddingTop + PaddingBottom : PaddingLeft + PaddingRight);
        }

        internal override void OnLayout()
        {
            var width = Width - PaddingLeft - PaddingRight;
            var height = Height - PaddingTop - PaddingBottom;
            foreach (var child in _children.ToArray())
            {
                if (child.Visibility == ViewStates.Gone)
                {
                    continue;
                }
                var lp = child.LayoutParameters;
                var m = lp as MarginLayoutParams;
                var (left, top) = (PaddingLeft + (m?.LeftMargin ?? 0), PaddingTop + (m?.TopMargin ?? 0));
                var w = Size(lp?.Width ?? -1, width - (m?.LeftMargin ?? 0) - (m?.RightMargin ?? 0), child, false);
                var heightSpec = lp?.Height ?? LayoutParams.MatchParent;
                var h = Size(ChildrenWrapHeight && heightSpec < 0 ? LayoutParams.WrapContent : heightSpec, height - (m?.TopMargin ?? 0) - (m?.BottomMargin ?? 0), child, true);
                child.Layout(left, top, left + w, top + h);
            }
        }

        private static int Size(int spec, int match, View child, bool vertical)
            => spec == LayoutParams.MatchParent ? Math.Max(0, match) : spec == LayoutParams.WrapContent ? child.WrapSize(vertical) : spec;

        /// <summary>
        /// A finger going down reaches the deepest child under it that takes it; the rest of that touch
        /// goes to the same child, unless this group intercepts it (the child then gets Cancel).
        /// </summary>
        internal override bool DispatchTouchEvent(MotionEvent e)
        {
            if (e.Action == MotionEventActions.Down)
            {
                _touchTarget = null;
            }
            if ((e.Action == MotionEventActions.Down || _touchTarget != null) && OnInterceptTouchEvent(e))
            {
                if (_touchTarget != null)
                {
                    _touchTarget.DispatchTouchEvent(ForChild(e, _touchTarget, MotionEventActions.Cancel));
                    _touchTarget = null;
                }
                return base.DispatchTouchEvent(e);
            }
            if (e.Action == MotionEventActions.Down)
            {
                for (var i = _children.Count - 1; i >= 0; i--)
                {
                    var child = _children[i];
                    var local = ForChild(e, child, e.Action);
                    if (child.Visibility == ViewStates.Visible
                        && local.GetX() >= 0 && local.GetY() >= 0 && local.GetX() < child.Width && local.GetY() < child.Height
                        && child.DispatchTouchEvent(local))
                    {
                        _touchTarget = child;
                        return true;
                    }
                }
            }
            else if (_touchTarget is { } target)
            {
                if (e.Action is MotionEventActions.Up or MotionEventActions.Cancel)
                {
                    _touchTarget = null;
                }
                return target.DispatchTouchEvent(ForChild(e, target, e.Action));
            }
            return base.DispatchTouchEvent(e);
        }

        private MotionEvent ForChild(MotionEvent e, View child, MotionEventActions action)
            => new(action, e.GetX() - child.Left, e.GetY() + ScrollY - child.Top);

        internal override void DispatchAttached(bool attached)
        {
            base.DispatchAttached(attached);
            foreach (var child in _children.ToArray())
            {
                child.DispatchAttached(attached);
            }
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }

            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }
        }
    }

    /// <summary>An activity's window: a decor view the size of the screen, laid out on every frame.</summary>
    public class Window : Java.Lang.Object
    {
        private static readonly List<Window> Open = new();

        static Window()
        {
            Looper.Frame = () =>
            {
                foreach (var window in Open.ToArray())
                {
                    window.LayoutDecor();
                }
            };
        }

        internal Window(Activity activity)
        {
            DecorView = new Widget.FrameLayout(activity);
            DecorView.DispatchAttached(true);
            Open.Add(this);
        }

        public View DecorView { get; }

        /// <summary>
        /// SetSoftInputMode, AddFlags and ClearFlags do nothing in this stub. Fullscreen therefore
        /// does not hide the status bar, and WindowInsets still report its height, unlike Android.
        /// </summary>
        public void SetSoftInputMode(SoftInput mode)
        {
        }

        public void AddFlags(WindowManagerFlags flags)
        {
        }

        public void ClearFlags(WindowManagerFlags flags)
        {
        }

        internal void SetContent(View? view)
        {
            var decor = (ViewGroup)DecorView;
            decor.RemoveAllViews();
            if (view != null)
            {
                decor.AddView(view);
            }
        }

        internal void LayoutDecor()
        {
            var metrics = Context.SystemResources.DisplayMetrics!;
            DecorView.Layout(0, 0, metrics.WidthPixels, metrics.HeightPixels);
        }

        /// <summary>The window leaves the screen: its views are detached, which releases a camera preview's surface.</summary>
        internal void Close()
        {
            Open.Remove(this);
            DecorView.DispatchAttached(false);
        }
    }

    public class WindowInsets : Java.Lang.Object
    {
        /// <summary>A 24 dp status bar at the top and nothing else (gesture navigation).</summary>
        internal static WindowInsets Current => new((int)(24 * Context.SystemResources.DisplayMetrics!.Density));

        private WindowInsets(int top)
        {
            SystemWindowInsetTop = top;
        }

        public int SystemWindowInsetLeft => 0;
        public int SystemWindowInsetTop { get; }
        public int SystemWindowInsetRight => 0;
        public int SystemWindowInsetBottom => 0;
        public Insets SystemWindowInsets => new(0, SystemWindowInsetTop, 0, 0);
        public Insets StableInsets => SystemWindowInsets;
    }

    public class MotionEvent : Java.Lang.Object
    {
        private readonly float _x;
        private readonly float _y;

        internal MotionEvent(MotionEventActions action, float x, float y)
        {
            Action = action;
            (_x, _y) = (x, y);
        }

        public MotionEventActions Action { get; }

        public float GetX() => _x;

        public float GetY() => _y;
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
    }

    public class KeyEvent : Java.Lang.Object
    {
        /// <summary>
        /// This stub ignores the action and does not store it, unlike Android's KeyEvent, which
        /// reports it through getAction.
        /// </summary>
        public KeyEvent(KeyEventActions action, Keycode code)
        {
            KeyCode = code;
        }

        public Keycode KeyCode { get; }
    }

    public enum KeyEventActions
    {
        Down = 0,
        Up = 1,
    }

    public enum Keycode
    {
        Back = 4,
    }

    [Flags]
    public enum SoftInput
    {
        AdjustResize = 0x10,
    }

    [Flags]
    public enum WindowManagerFlags
    {
        Fullscreen = 0x400,
        HardwareAccelerated = 0x1000000,
    }

    [Flags]
    public enum GravityFlags
    {
        CenterHorizontal = 0x1,
        Left = 0x3,
        Right = 0x5,
        CenterVertical = 0x10,
    }

    public enum LayerType
    {
        Hardware = 2,
    }

    public enum MeasureSpecMode
    {
        Unspecified = 0,
    }

    /// <summary>Shows the camera preview; its surface exists while it is on screen with a size.</summary>
    public class TextureView : View
    {
        public TextureView(Context context) : base(context)
        {
        }

        public ISurfaceTextureListener? SurfaceTextureListener { get; set; }

        public SurfaceTexture? SurfaceTexture { get; private set; }

        /// <summary>
        /// The surface is created once, when the attached view first gets a size. A later resize
        /// never calls OnSurfaceTextureSizeChanged and no frame calls OnSurfaceTextureUpdated,
        /// though Android calls both.
        /// </summary>
        internal override void OnLayout()
        {
            if (IsAttached && Width > 0 && Height > 0 && SurfaceTexture == null)
            {
                var surface = SurfaceTexture = new SurfaceTexture();
                var (w, h) = (Width, Height);
                Post(() => SurfaceTextureListener?.OnSurfaceTextureAvailable(surface, w, h));
            }
        }

        internal override void DispatchAttached(bool attached)
        {
            base.DispatchAttached(attached);
            if (!attached && SurfaceTexture is { } surface)
            {
                SurfaceTexture = null;
                SurfaceTextureListener?.OnSurfaceTextureDestroyed(surface);
            }
        }

        /// <summary>
        /// Draws a fixed "[camera]" label in place of the preview frames that Android's TextureView
        /// shows.
        /// </summary>
        protected override void OnDraw(Canvas canvas)
            => canvas.DrawText("[camera]", 0, 14 * Context.SystemResources.DisplayMetrics!.Density, new Paint { TextSize = 12 * Context.SystemResources.DisplayMetrics.Density });

        public interface ISurfaceTextureListener
        {
            void OnSurfaceTextureAvailable(SurfaceTexture surface, int width, int height);
            bool OnSurfaceTextureDestroyed(SurfaceTexture surface);
            void OnSurfaceTextureSizeChanged(SurfaceTexture surface, int width, int height);
            void OnSurfaceTextureUpdated(SurfaceTexture surface);
        }
    }

    public class Surface : Java.Lang.Object
    {
        internal readonly Media.ImageReader? Reader;

        /// <summary>
        /// The surface texture is ignored and Reader stays null, so this Surface is tied to
        /// nothing, unlike Android, where it draws into that texture.
        /// </summary>
        public Surface(SurfaceTexture? surfaceTexture)
        {
        }

        internal Surface(Media.ImageReader reader)
        {
            Reader = reader;
        }
    }
}
