/*
 * Lays its children out in one row and lets the user drag that row sideways. Layout places each
 * child at its running x minus Shift and records the total content width. It runs again whenever
 * the children, the size, Shift or Spacing change. The nested gesture reads that width to clamp
 * Shift, and each Shift write triggers Layout through the subscription.
 */
using Widgets.Core;
using System;
using System.Linq;

namespace CalroVio.NewPages
{
    class HorizontalScrollWidget : ContainerWidget
    {
        public float Spacing
        {
            get => SpacingValue.Value;
            set => SpacingValue.Value = value;
        }

        public readonly BindableValue<float> SpacingValue = new BindableValue<float>(0);

        public readonly BindableValue<float> Shift = new BindableValue<float>(0);

        /// <summary>
        /// The right edge of the last child, without trailing spacing; zero when there are no
        /// children.
        /// </summary>
        private float _contentWidth = 0;

        public HorizontalScrollWidget()
        {
            WidgetsValue.Subscribe(Layout);
            SizeValue.Subscribe(Layout);
            Shift.Subscribe(Layout);
            SpacingValue.Subscribe(Layout);

            Gestures.Add(new ScrollGesture(this));
        }

        /// <summary>
        /// Example: children 100 and 50 wide with Spacing 10 and Shift 0 go to x 0 and 110, and
        /// _contentWidth ends at 160. With Shift 30 they move to -30 and 80. Each child is also
        /// stretched to this widget's height.
        /// </summary>
        private void Layout()
        {
            _contentWidth = 0;
            /// Layout items
            float pos = 0;
            float shift = Shift.Value;
            var height = Height;
            var spacing = Spacing;
            foreach (var w in Widgets)
            {
                w.Height = height;
                w.Position = new Vector2(pos - shift, 0);
                pos += w.Width;
                _contentWidth = pos;
                pos += spacing;
            }
        }

        /// <summary>
        /// This class drags the content horizontally while a finger
        /// is down, keeping the shift within the content width.
        /// </summary>
        private class ScrollGesture : AGesture
        {
            private readonly HorizontalScrollWidget _widget;
            private bool _down = false;
            private float _downX = 0;

            public ScrollGesture(HorizontalScrollWidget widget)
            {
                _widget = widget;
            }

            public override void OnEvent(AGestureEvent gestureEvent)
            {
                switch (gestureEvent)
                {
                    case FingerDownEvent fingerDownEvent:
                        _down = true;
                        _downX = fingerDownEvent.X;
                        break;
                    case FingerMoveEvent fingerMoveEvent when _down:
                        {
                            // With content 160 and a widget width of 120, shiftMax is 40. Content
                            // that fits gives zero or less and pins Shift at 0.
                            float shiftMax = _widget._contentWidth - _widget.Width;
                            if (shiftMax <= 0)
                            {
                                _widget.Shift.Value = 0;
                            }
                            else
                            {
                                // dX is measured from the previous event, because _downX is reset
                                // below. A drag left by 30 therefore adds 30 to Shift, clamped
                                // into 0..shiftMax.
                                float dX = fingerMoveEvent.X - _downX;
                                _widget.Shift.Value = Math.Max(0, Math.Min(shiftMax, _widget.Shift.Value - dX));
                            }
                            _downX = fingerMoveEvent.X;
                            break;
                        }
                    // A cancel ends the drag just like a lift, and moves are ignored until the
                    // next finger down.
                    case FingerUpEvent _:
                    case FingerCancelEvent _:
                        _down = false;
                        break;
                }
            }
        }
    }
}
