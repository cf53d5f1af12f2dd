// Stand-in for the Android platform: Android.Widget (frame and scroll layouts, text views, text fields).
using System;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context? context) : base(context)
        {
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }
        }
    }

    /// <summary>Scrolls its child vertically when a finger drags it further than the touch slop.</summary>
    public class ScrollView : FrameLayout
    {
        /// <summary>
        /// Fixed at 16 pixels, where the platform scales its slop by screen density.
        /// </summary>
        private const int TouchSlop = 16;
        private float _lastY;
        private bool _dragging;

        public ScrollView(Context? context) : base(context)
        {
        }

        internal override bool ChildrenWrapHeight => true;

        /// <summary>Kept between the top and the end of the content, as the platform's ScrollView does.</summary>
        public override void ScrollTo(int x, int y)
        {
            var content = GetChildAt(0);
            var max = content == null ? 0 : Math.Max(0, content.Height - (Height - PaddingTop - PaddingBottom));
            base.ScrollTo(x, Math.Clamp(y, 0, max));
        }

        internal override void OnLayout()
        {
            base.OnLayout();
            ScrollTo(0, ScrollY);
        }

        internal override bool OnInterceptTouchEvent(MotionEvent e)
        {
            if (e.Action == MotionEventActions.Down)
            {
                (_lastY, _dragging) = (e.GetY(), false);
            }
            else if (e.Action == MotionEventActions.Move && Math.Abs(e.GetY() - _lastY) > TouchSlop)
            {
                _dragging = true;
            }
            return _dragging;
        }

        /// <summary>
        /// Scrolls only on Move, by the finger's travel; there is no fling on release as on the
        /// platform.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            if (e.Action == MotionEventActions.Move)
            {
                ScrollTo(0, ScrollY + (int)(_lastY - e.GetY()));
            }
            _lastY = e.GetY();
            return true;
        }
    }

    /// <summary>Draws its text, or its hint in grey while empty; a password is drawn as dots.</summary>
    public class TextView : View
    {
        private string? _text;
        private float _textSize;
        private Color _textColor = new(0, 0, 0);

        public TextView(Context? context) : base(context)
        {
            _textSize = 14 * Context!.Resources!.DisplayMetrics!.Density;
        }

        public string? Text
        {
            get => _text;
            set
            {
                if (_text != value)
                {
                    _text = value;
                    TextChanged?.Invoke(this, new TextChangedEventArgs());
                }
            }
        }

        public event EventHandler<TextChangedEventArgs>? TextChanged;

        public string? Hint { get; set; }

        public GravityFlags Gravity { get; set; }

        public InputTypes InputType { get; set; } = InputTypes.ClassText;

        public void SetTextColor(Color color) => _textColor = color;

        /// <summary>
        /// The unit is ignored and size is taken as pixels, where Android converts it by unit.
        /// </summary>
        public void SetTextSize(ComplexUnitType unit, float size) => _textSize = size;

        public void SetTypeface(Typeface? tf, TypefaceStyle style)
        {
        }

        internal override int WrapSize(bool vertical) => (int)Math.Ceiling(vertical
            ? _textSize * 1.17f
            : new Paint { TextSize = _textSize }.MeasureText(_text ?? "", 0, _text?.Length ?? 0));

        protected override void OnDraw(Canvas canvas)
        {
            var (text, color) = string.IsNullOrEmpty(_text) ? (Hint, new Color(128, 128, 128)) : (_text, _textColor);
            if (!string.IsNullOrEmpty(text))
            {
                var password = text == _text && InputType.HasFlag(InputTypes.TextVariationPassword);
                canvas.DrawText(password ? new string('•', text.Length) : text, PaddingLeft, PaddingTop + _textSize, new Paint { TextSize = _textSize, Color = color });
            }
        }
    }

    /// <summary>Takes the focus when tapped; the driver types into the focused one.</summary>
    public class EditText : TextView
    {
        public EditText(Context? context) : base(context)
        {
        }

        /// <summary>
        /// Only the range is checked and no selection is kept, where Android moves the cursor or
        /// selects the text.
        /// </summary>
        public void SetSelection(int start, int stop)
        {
            if (start > (Text?.Length ?? 0) || stop > (Text?.Length ?? 0))
            {
                throw new IndexOutOfRangeException($"setSpan ({start} ... {stop}) ends beyond length {Text?.Length ?? 0}");
            }
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            if (e.Action == MotionEventActions.Up)
            {
                RequestFocus();
            }
            return true;
        }
    }
}
