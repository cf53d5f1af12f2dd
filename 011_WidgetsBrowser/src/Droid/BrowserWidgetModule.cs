/*
 * Registers BrowserWidgetView with the view factory as the native view it builds for each
 * BrowserWidget.
 */
using Widgets.Droid;

namespace Widgets.Browser.Droid
{
    public class BrowserWidgetModule
    {
        public static void Register(ViewFactory viewFactory)
        {
            viewFactory.RegisterView<BrowserWidget, BrowserWidgetView>(vf => new BrowserWidgetView(vf));
        }
    }
}
