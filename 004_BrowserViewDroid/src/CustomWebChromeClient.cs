/*
 * Forwards progress updates and window open and close requests from WebView to delegates supplied
 * by the hosting view.
 */
using Android.OS;
using Android.Webkit;

namespace BrowserView.Droid;

class CustomWebChromeClient : WebChromeClient
{
    private readonly Action<int> _onProgressChanged;
    private readonly Func<WebView> _createWebView;
    private readonly Action<WebView?>? _closeWebView;

    public CustomWebChromeClient(Action<int> onProgress, Func<WebView> createWebView, Action<WebView?> closeWebView)
    {
        _onProgressChanged = onProgress;
        _createWebView = createWebView;
        _closeWebView = closeWebView;
    }

    public override bool OnConsoleMessage(ConsoleMessage? consoleMessage)
    {
        return base.OnConsoleMessage(consoleMessage);
    }

    /// <summary>
    /// Only pop-ups started by a user gesture are honoured; returning false refuses the window.
    /// </summary>
    public override bool OnCreateWindow(WebView? view, bool isDialog, bool isUserGesture, Message? resultMsg)
    {
        if (!isUserGesture)
            return false;

        var newWebView = _createWebView();
        
        ((WebView.WebViewTransport) resultMsg.Obj).WebView = newWebView;
        resultMsg.SendToTarget();
        return true;
    }

    public override void OnCloseWindow(WebView? window)
    {
        _closeWebView?.Invoke(window);
    }

    public override void OnProgressChanged(WebView? view, int newProgress)
    {
        _onProgressChanged(newProgress);
        base.OnProgressChanged(view, newProgress);
    }
}
