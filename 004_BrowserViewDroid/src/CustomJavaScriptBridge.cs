/*
 * Exposes a print method to page JavaScript that runs the print action it was given.
 */
using Android.Runtime;
using Android.Webkit;
using Java.Interop;

namespace BrowserView.Droid
{
    public class CustomJavaScriptBridge : Java.Lang.Object
    {
        private readonly Action _printAction;

        public CustomJavaScriptBridge(Action printAction)
        {
            _printAction = printAction;
        }

        [Export("print"), JavascriptInterface]
        public void Print()
        {
            _printAction();
        }
    }
}
