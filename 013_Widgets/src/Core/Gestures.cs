using System;

namespace Widgets.Core
{
    public abstract class AGestureEvent
    {
    }

    /// <summary>
    /// A single-finger touch in dp, local to the container whose gestures get it.
    /// </summary>
    public abstract class AFingerEvent : AGestureEvent
    {
        protected AFingerEvent(float x, float y, int fingerId)
        {
            X = x;
            Y = y;
            FingerId = fingerId;
        }

        public float X { get; }
        public float Y { get; }
        public int FingerId { get; }
    }

    public class FingerDownEvent(float x, float y, int fingerId) : AFingerEvent(x, y, fingerId);

    public class FingerMoveEvent(float x, float y, int fingerId) : AFingerEvent(x, y, fingerId);

    public class FingerUpEvent(float x, float y, int fingerId) : AFingerEvent(x, y, fingerId);

    public class FingerCancelEvent(float x, float y, int fingerId) : AFingerEvent(x, y, fingerId);

    public class MouseDownEvent : AGestureEvent
    {
    }

    public class MouseUpEvent : AGestureEvent
    {
    }

    /// <summary>
    /// A phone key. The shared Back instance is reset by the host before each dispatch, and a
    /// gesture sets Handled to keep the system from acting on the key.
    /// </summary>
    public class PhoneKeyPressed : AGestureEvent
    {
        public static readonly PhoneKeyPressed Back = new PhoneKeyPressed();

        public bool Handled { get; set; }
    }

    /// <summary>
    /// Reacts to the events a container or root passes to each of its gestures.
    /// </summary>
    public abstract class AGesture
    {
        public virtual void OnEvent(AGestureEvent gestureEvent)
        {
        }
    }

    public class WheelGesture : AGesture
    {
    }

    public class MouseMoveGesture : AGesture
    {
    }

    /// <summary>
    /// Back key: onBack returns whether it dealt with the key.
    /// </summary>
    public class PhoneBackKeyPressedGesture(Func<bool> onBack) : AGesture
    {
        public override void OnEvent(AGestureEvent gestureEvent)
        {
            if (gestureEvent == PhoneKeyPressed.Back && onBack())
            {
                PhoneKeyPressed.Back.Handled = true;
            }
        }
    }

    /// <summary>
    /// A tap: a finger that goes down and comes up again without being cancelled. Any such gesture
    /// also makes its container take the touch, which is what Empty is for: it swallows taps.
    /// </summary>
    public class SimpleClickGesture : AGesture
    {
        public static readonly SimpleClickGesture Empty = new SimpleClickGesture(() => { });

        private readonly Action? _onClick;
        private bool _down;

        public SimpleClickGesture(Action onClick)
        {
            _onClick = onClick;
        }

        public override void OnEvent(AGestureEvent gestureEvent)
        {
            switch (gestureEvent)
            {
                case FingerDownEvent:
                    _down = true;
                    break;
                case FingerUpEvent up when _down:
                    _down = false;
                    if (Contains(up.X, up.Y))
                    {
                        OnClick();
                    }
                    break;
                case FingerCancelEvent:
                    _down = false;
                    break;
            }
        }

        /// <summary>
        /// Whether a release at this point still counts as a tap.
        /// </summary>
        protected virtual bool Contains(float x, float y) => true;

        protected virtual void OnClick() => _onClick?.Invoke();
    }

    /// <summary>
    /// A button tap on target: the release must be inside the target, so sliding off it before
    /// lifting the finger cancels the click.
    /// </summary>
    public class DefaultButtonGesture : SimpleClickGesture
    {
        private readonly AWidget _target;

        public DefaultButtonGesture(AWidget target) : base(null!)
        {
            _target = target;
        }

        public Action? Click { get; set; }

        protected override bool Contains(float x, float y) => x >= 0 && y >= 0 && x <= _target.Width && y <= _target.Height;

        protected override void OnClick() => Click?.Invoke();
    }
}
