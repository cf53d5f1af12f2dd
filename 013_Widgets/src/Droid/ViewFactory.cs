using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Widgets.Core;
using Widgets.Ext;

namespace Widgets.Droid
{
    /// <summary>
    /// Makes the Android view of each widget and takes views back for reuse. The view is that of
    /// the nearest registered type up the widget's base-type chain, so app widgets get the view of
    /// the framework class they derive from; a widget with none shows as a magenta box. Modules add
    /// their widgets through RegisterView.
    /// </summary>
    public class ViewFactory
    {
        private readonly Dictionary<Type, (Type View, Func<ViewFactory, IWidgetView> Create)> _views = new();
        private readonly Dictionary<Type, Stack<IWidgetView>> _returned = new();
        private readonly Stack<RootWidgetView> _returnedRoots = new();

        public ViewFactory(Context context)
        {
            Context = context;
            Density = context.Resources!.DisplayMetrics!.Density;
            RegisterView<ContainerWidget, ContainerWidgetView>(vf => new ContainerWidgetView(vf));
            RegisterView<ScrollWidget, ScrollWidgetView>(vf => new ScrollWidgetView(vf));
            RegisterView<CanvasWidget, CanvasWidgetView>(vf => new CanvasWidgetView(vf));
            RegisterView<TextInputWidget, TextInputWidgetView>(vf => new TextInputWidgetView(vf));
        }

        public Context Context { get; }

        /// <summary>
        /// The activity when the factory was made for one; views that need it otherwise look up
        /// their context.
        /// </summary>
        public Activity? Activity => Context as Activity;

        /// <summary>
        /// Pixels per dp: widgets are laid out in dp, views in pixels.
        /// </summary>
        public float Density { get; }

        /// <summary>
        /// Widgets of TWidget and of its subclasses get views from create; a later registration of
        /// the same type replaces the earlier one.
        /// </summary>
        public void RegisterView<TWidget, TView>(Func<ViewFactory, TView> create)
            where TWidget : AWidget
            where TView : IWidgetView
        {
            _views[typeof(TWidget)] = (typeof(TView), vf => create(vf));
        }

        public RootWidgetView GetView(RootWidget widget)
        {
            var view = _returnedRoots.Count > 0 ? _returnedRoots.Pop() : new RootWidgetView(this);
            view.Widget = widget;
            return view;
        }

        /// <summary>
        /// A view bound to the widget: one given back earlier if there is one of the right kind,
        /// else a new one.
        /// </summary>
        public IWidgetView GetView(AWidget widget)
        {
            var (viewType, create) = FindView(widget.GetType());
            var view = _returned.TryGetValue(viewType, out var returned) && returned.Count > 0 ? returned.Pop() : create(this);
            view.Widget = widget;
            return view;
        }

        /// <summary>
        /// Takes back a view that is off the screen and bound to no widget.
        /// </summary>
        public void ReturnView(RootWidgetView view) => _returnedRoots.Push(view);

        public void ReturnView(IWidgetView view)
        {
            if (!_returned.TryGetValue(view.GetType(), out var returned))
            {
                _returned[view.GetType()] = returned = new Stack<IWidgetView>();
            }
            returned.Push(view);
        }

        private (Type View, Func<ViewFactory, IWidgetView> Create) FindView(Type widgetType)
        {
            for (var type = widgetType; type != null; type = type.BaseType)
            {
                if (_views.TryGetValue(type, out var view))
                {
                    return view;
                }
            }
            return (typeof(MagentaWidgetView), vf => new MagentaWidgetView(vf));
        }
    }
}
