using System.Linq;
using Widgets.Core;

namespace Widgets.Droid
{
    partial class ContainerWidgetView
    {
        /// <summary>
        /// Makes the child views those of the widget's children, in list order (the drawing
        /// order). Views whose widget stays in the list are kept attached, so a focused field or a
        /// running camera keeps its state when siblings come and go.
        /// </summary>
        private void SyncChildren()
        {
            var widgets = WidgetValue.Value?.Widgets.ToList() ?? new();
            for (var i = ChildCount - 1; i >= 0; i--)
            {
                if (GetChildAt(i) is IWidgetView view && !widgets.Contains(view.Widget))
                {
                    this.ReturnChild(view, _factory);
                }
            }
            for (var i = 0; i < widgets.Count; i++)
            {
                if ((GetChildAt(i) as IWidgetView)?.Widget == widgets[i])
                {
                    continue;
                }
                var view = Enumerable.Range(i, ChildCount - i).Select(GetChildAt).OfType<IWidgetView>().FirstOrDefault(v => v.Widget == widgets[i]);
                if (view != null)
                {
                    RemoveView(view.AndroidView);
                }
                AddView((view ?? _factory.GetView(widgets[i])).AndroidView, i);
            }
        }
    }
}
