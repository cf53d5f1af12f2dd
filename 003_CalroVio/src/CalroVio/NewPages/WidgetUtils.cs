/*
 * Helpers that walk a widget tree through InnerWidgets. One finds the offset between two widgets
 * in the same tree, one finds a widget by id and type, and one wraps change subscriptions.
 */
using System;
using System.Collections.Generic;
using Widgets.Core;

namespace CalroVio.NewPages;

internal class WidgetUtils
{
    /// <summary>
    /// A breadth-first walk from rootWidget records each widget's parent. As soon as both widgets
    /// have been seen, their positions relative to the root are subtracted, so a widget at (10, 50)
    /// and a target at (10, 20) give (0, 30). Returns false when either widget is not in the tree.
    /// </summary>
    public static bool TryProjectWidget(AWidget widget, AWidget targetWidget, AWidget rootWidget, out Vector2 position)
    {
        var foundWidget = widget == rootWidget;
        var foundTaget = targetWidget == rootWidget;
        var queue = new List<AWidget>() { rootWidget };
        var parents = new Dictionary<AWidget, AWidget>();
        for (var i = 0; i < queue.Count; ++i)
        {
            var current = queue[i];
            foreach (var it in current.InnerWidgets)
            {
                // A widget that already has a recorded parent is skipped, so a widget reachable
                // twice keeps its first parent and is visited once.
                if (parents.ContainsKey(it))
                {
                    continue;
                }

                queue.Add(it);
                parents.Add(it, current);
                if (it == widget)
                {
                    foundWidget = true;
                }

                if (it == targetWidget)
                {
                    foundTaget = true;
                }

                if (foundWidget & foundTaget)
                {
                    var widgetPosition = GetPosition(widget, rootWidget, parents);
                    var targetWidgetPosition = GetPosition(targetWidget, rootWidget, parents);
                    position = widgetPosition - targetWidgetPosition;
                    return true;
                }
            }
        }

        position = default;
        return false;
    }

    /// <summary>
    /// Finds the first widget of type T with this id, breadth first from root through InnerWidgets.
    /// </summary>
    public static T? FindById<T>(AWidget root, string id) where T : AWidget
    {
        var queue = new Queue<AWidget>();
        queue.Enqueue(root);
        while (queue.Count > 0)
        {
            var current = queue.Dequeue();
            if (current.Id == id && current is T found)
            {
                return found;
            }
            foreach (var it in current.InnerWidgets)
            {
                queue.Enqueue(it);
            }
        }
        // Returns null when no widget of type T has the id.
        return null;
    }

    /// <summary>
    /// Calls handler on later changes only; callers hand over the current value themselves.
    /// </summary>
    public static IDisposable Subscribe<T>(BindableValue<T> value, Action<T> handler) => value.SubscribeToChanges(handler);

    /// <summary>
    /// Sums Position from widget up to topWidget and subtracts the scroll offset of each
    /// ScrollWidget ancestor. For example, a child at y 300 inside a scroll at y 100 that is
    /// scrolled by 250 ends at y 150. Every widget on the path needs an entry in parents, and
    /// widget equal to topWidget gives (0, 0).
    /// </summary>
    private static Vector2 GetPosition(AWidget widget, AWidget topWidget, Dictionary<AWidget, AWidget> parents)
    {
        Vector2 position = (0, 0);
        var it = widget;
        while (it != topWidget)
        {
            position += it.Position;
            it = parents[it];
            if (it is ScrollWidget scroll)
            {
                position += (Vector2)(0, -scroll.ScrollYValue.Value);
            }
        }

        return position;
    }
}
