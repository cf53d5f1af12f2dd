/*
 * Calls back when a press is released within one second of going down.
 */
using System;
using Widgets.Core;

namespace CalroVio.NewPages;

internal class UnfocusGesture : AGesture
{
    private readonly Action _callback;
    /// <summary>
    /// Starts at the default value, so a release with no earlier press never fires.
    /// </summary>
    private DateTime _downTime;

    public UnfocusGesture(Action callback)
    {
        _callback = callback;
    }

    public override void OnEvent(AGestureEvent gestureEvent)
    {
        if (gestureEvent is FingerDownEvent or MouseDownEvent)
        {
            _downTime = DateTime.Now;
            return;
        }

        // Events other than press and release pass through with no effect.
        if (gestureEvent is FingerUpEvent or MouseUpEvent)
        {
            if (DateTime.Now < _downTime.AddSeconds(1))
            {
                _callback?.Invoke();
                return;
            }
        }
    }
}
