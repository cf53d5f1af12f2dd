using System;
using System.Collections.Generic;
using System.Linq;
using Widgets.Core;

namespace Widgets.Ext
{
    /// <summary>
    /// Fluent helpers for building pages.
    /// </summary>
    public static class WidgetExtensions
    {
        /// <summary>
        /// Hugs the text now and again whenever its text or font changes.
        /// </summary>
        public static TextWidget AutoHug(this TextWidget widget)
        {
            widget.AutoHugging = true;
            widget.Hug();
            return widget;
        }

        public static ButtonWidget AutoHug(this ButtonWidget widget)
        {
            widget.AutoHugging = true;
            widget.Hug();
            return widget;
        }

        /// <summary>
        /// Keeps the height that of the text wrapped at the current width, as text or width change.
        /// </summary>
        public static TextWidget AutoWrap(this TextWidget widget)
        {
            widget.AutoWrapping = true;
            widget.WrapText2();
            return widget;
        }

        public static ButtonWidget OnClick(this ButtonWidget widget, Action action)
        {
            widget.Command.Add(action);
            return widget;
        }

        public static TextInputWidget OnFocusedChanged(this TextInputWidget widget, Action<bool> handler)
        {
            widget.FocusedValue.SubscribeToChanges(handler);
            return widget;
        }

        /// <summary>
        /// Snapshots the widgets into a new list, since a container's list is replaced rather than
        /// changed.
        /// </summary>
        public static WidgetCollection ToImmutableList<T>(this IEnumerable<T> widgets) where T : AWidget?
        {
            return new WidgetCollection(widgets.Cast<AWidget>());
        }

        /// <summary>
        /// Subscribes for the owner's sake: the handler runs now and on every change.
        /// </summary>
        public static IDisposable Subscribe<T>(this AWidget owner, BindableValue<T> value, Action handler) => value.Subscribe(handler);

        public static IDisposable Subscribe<T>(this AWidget owner, BindableValue<T> value, Action<T> handler) => value.Subscribe(handler);

        public static IDisposable SubscribeToValue<T>(this AWidget owner, BindableValue<T> value, Action<T> handler) => value.Subscribe(handler);
    }
}
