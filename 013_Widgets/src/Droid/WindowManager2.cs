/*
 * Shows one root widget view at a time: each ShowWindow takes a view from the factory, marks its
 * widget open and passes it to the start callback, then closes, detaches and returns the previous
 * view.
 */
using Android.Content;
using Android.Content.Res;
using Android.Views;

using Widgets.Core;

namespace Widgets.Droid;

public class WindowManager2 : ISingleWindowHost
{
    readonly Context _context;
    readonly Action<View> _startActivity;

    readonly ViewFactory _viewFactory;
    public ViewFactory ViewFactory => _viewFactory;

    RootWidgetView? _documentView;

    public Context ConfiguredContext => _context;

    public WindowManager2 (Context context, Action<View> startActivity)
    {
        Configuration configuration = context.Resources.Configuration;
        // Font scale is pinned to 1.0 in the derived context, so the system font size setting does
        // not scale the factory's views.
        configuration.FontScale = 1.0f;

        _context = context.CreateConfigurationContext (configuration);
        _startActivity = startActivity;
        _viewFactory = new ViewFactory (_context);
    }

    public void ShowWindow (RootWidget content)
    {
        RootWidgetView view = _viewFactory.GetView (content);
        view.Widget.IsClosedValue.Value = false;

        _startActivity.Invoke (view);

        // The previous view is torn down only after the new one has been started.
        if (_documentView is not null) {
            if (_documentView.Widget is not null) {
                _documentView.Widget.IsClosedValue.Value = true;
            }

            _documentView.Widget = null;
            if (_documentView.Parent is ViewGroup parent) {
                parent.RemoveView (_documentView);
            }
            _viewFactory.ReturnView (_documentView);
        }

        _documentView = view;
    }
}
