/*
 * Registers Camera2WidgetView as the Android view that the view factory creates for
 * CameraScannerWidget.
 */
using Widgets.Camera;
using Widgets.Droid;

namespace Widgets.Camera2.Droid
{
    public class Camera2WidgetModule
    {
        public static void Register(ViewFactory viewFactory)
        {
            viewFactory.RegisterView<CameraScannerWidget, Camera2WidgetView>(vf => new Camera2WidgetView(vf));
        }
    }
}
