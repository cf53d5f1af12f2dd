/*
 * Hosts a ContainerWidget in a FrameLayout: binding a widget returns the previous child views to
 * the factory, applies the basic subscriptions, and keeps the children in sync with the widget's
 * list. Touches are translated into finger events in density-independent units and passed to each
 * gesture on the widget. When the widget has no gestures, touch handling falls back to the base
 * FrameLayout.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using System;
using System.Collections.Generic;
using Utils;
using Widgets.Core;

namespace Widgets.Droid
{
    partial class ContainerWidgetView : Android.Widget.FrameLayout, IWidgetView
    {
        private readonly ViewFactory _factory;

        public Android.Views.View AndroidView => this;
        public AWidget Widget { get => WidgetValue.Value; set => WidgetValue.Value = (ContainerWidget)value; }
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        public readonly BindableValue<ContainerWidget> WidgetValue = new BindableValue<ContainerWidget>(null!);

        private readonly List<WheelGesture> _wheelGestures = new List<WheelGesture>();
        private readonly List<MouseMoveGesture> _mouseMoveGestures = new List<MouseMoveGesture>();

        public ContainerWidgetView(ViewFactory factory)
            : base(factory.Context)
        {
            _factory = factory;
            this.LayoutParameters = new LayoutParams(0, 0);

            WidgetValue.Changed += OnWidgetChanged;
        }

        private void OnWidgetChanged()
        {
            _disposables.Clear();
            // Child views go back to the factory pool on every rebind, before the null check, so
            // binding null also empties the container.
            this.ReturnViewChildren(_factory);
            var widget = WidgetValue.Value;
            if (widget == null)
            {
                return;
            }

            this.BasicSubscriptions(widget, _factory, _disposables);
            // SyncChildren runs on later list changes through the subscription, and it is called
            // once directly for the current list.
            widget.WidgetsValue.Subscribe(SyncChildren, _disposables);
            SyncChildren();
        }

        public override bool OnTouchEvent(Android.Views.MotionEvent e)
        {
            var widget = WidgetValue.Value;
            // Returning true on Down is what makes Android deliver the rest of the gesture's Move
            // and Up events to this view.
            if (widget != null && widget.Gestures.Count > 0)
            {
                // Every event carries the same id -1; the pointer index of the MotionEvent is not
                // read.
                int fingerId = -1;
                float x = e.GetX() / _factory.Density;
                float y = e.GetY() / _factory.Density;
                // Actions that carry extra bits, such as the pointer index on secondary pointer
                // events, match none of these cases; they are still consumed.
                switch (e.Action)
                {
                    case Android.Views.MotionEventActions.Down:
                        {
                            var fingerEvent = new FingerDownEvent(x, y, fingerId);
                            foreach (var gesture in widget.Gestures)
                            {
                                gesture.OnEvent(fingerEvent);
                            }
                            break;
                        }
                    case Android.Views.MotionEventActions.Move:
                        {
                            var fingerEvent = new FingerMoveEvent(x, y, fingerId);
                            foreach (var gesture in widget.Gestures)
                            {
                                gesture.OnEvent(fingerEvent);
                            }
                            break;
                        }
                    case Android.Views.MotionEventActions.Up:
                        {
                            var fingerEvent = new FingerUpEvent(x, y, fingerId);
                            foreach (var gesture in widget.Gestures)
                            {
                                gesture.OnEvent(fingerEvent);
                            }
                            break;
                        }
                    case Android.Views.MotionEventActions.Cancel:
                        {
                            var fingerEvent = new FingerCancelEvent(x, y, fingerId);
                            foreach (var gesture in widget.Gestures)
                            {
                                gesture.OnEvent(fingerEvent);
                            }
                            break;
                        }
                }
                return true;
            }
            return base.OnTouchEvent(e);
        }
    }
}
