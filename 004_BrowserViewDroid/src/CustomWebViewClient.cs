/*
 * Routes WebView navigation, page-lifecycle and HTTP auth callbacks to delegates supplied by the
 * hosting view. A URL load is cancelled whenever the delegate returns true. The page-start and
 * page-finish delegates run before the base handlers. Auth challenges either proceed with the
 * credentials the delegate provides or are cancelled.
 */
using Android.Graphics;
using Android.Webkit;

namespace BrowserView.Droid;

class CustomWebViewClient : WebViewClient
{
    private readonly Func<string, bool> _shouldOverrideUrlLoading;
    private readonly Action<string?> _onPageStarted;
    private readonly Action<string?> _onPageFinished;
    private readonly Action<string?, Action<string,string>> _onReceivedHttpAuthRequest;

    public CustomWebViewClient(Func<string, bool> shouldOverrideUrlLoading, Action<string?> onPageStarted, Action<string?> onPageFinished, Action<string?, Action<string,string>> onReceivedHttpAuthRequest)
    {
        _shouldOverrideUrlLoading = shouldOverrideUrlLoading;
        _onPageStarted = onPageStarted;
        _onPageFinished = onPageFinished;
        _onReceivedHttpAuthRequest = onReceivedHttpAuthRequest;
    }

    public override bool ShouldOverrideUrlLoading(WebView? view, string url)
    {
        // True cancels the navigation; false lets WebView load the URL itself.
        return _shouldOverrideUrlLoading(url);
    }

    public override WebResourceResponse? ShouldInterceptRequest(WebView? view, IWebResourceRequest? request)
    {
        return base.ShouldInterceptRequest(view, request);
    }

    public override void OnLoadResource(WebView? view, string? url)
    {
        base.OnLoadResource(view, url);
    }

    public override void OnPageStarted(WebView? view, string? url, Bitmap? favicon)
    {
        _onPageStarted(url);
        base.OnPageStarted(view, url, favicon);
    }

    public override void OnPageFinished(WebView? view, string? url)
    {
        _onPageFinished(url);
        base.OnPageFinished(view, url);
    }

    /// <summary>
    /// Without matching credentials the handler is cancelled, so the request does not stay pending.
    /// </summary>
    public override void OnReceivedHttpAuthRequest(WebView? view, HttpAuthHandler? handler, string? host, string? realm)
    {
        // Credentials handling isn't very portable, and you need to
        // know the container, so turn over to the platform binding for this one

        var proceeded = false;
        // The flag is read right after the delegate returns, so only a synchronous call to the
        // proceed callback counts; a later call would come after Cancel.
        _onReceivedHttpAuthRequest(host, (username, password) =>
        {
            proceeded = true;
            handler!.Proceed(username, password);
        });
        if (!proceeded)
        {
            handler!.Cancel();
        }
    }
}
