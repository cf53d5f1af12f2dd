// Stand-in for the Android platform: Android.Webkit and Android.Print (a web view that loads no content).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;

namespace Android.Webkit
{
    /// <summary>
    /// Keeps the history of the pages it was sent to and tells its clients when each one starts and
    /// finishes loading. Page content is not fetched or run; a link the user taps is first offered
    /// to the client, as on a phone.
    /// </summary>
    public class WebView : ViewGroup
    {
        private readonly List<string> _history = new();
        private int _index = -1;
        private WebViewClient? _client;
        private WebChromeClient? _chromeClient;

        public WebView(Context? context) : base(context)
        {
        }

        public WebSettings Settings { get; } = new();

        /// <summary>The page on show, or null before the first load.</summary>
        public string? Url => _index < 0 ? null : _history[_index];

        public void SetWebChromeClient(WebChromeClient? client) => _chromeClient = client;

        public void SetWebViewClient(WebViewClient client) => _client = client;

        /// <summary>
        /// The body is empty, so no object becomes visible to page script; the Android WebView
        /// injects it under interfaceName for pages loaded afterwards.
        /// </summary>
        public void AddJavascriptInterface(Java.Lang.Object obj, string interfaceName)
        {
        }

        /// <summary>No script runs: a result callback gets the value of an empty script, "null".</summary>
        public void EvaluateJavascript(string script, IValueCallback? resultCallback)
        {
            if (resultCallback != null)
            {
                Post(() => resultCallback.OnReceiveValue(new Java.Lang.Object("null")));
            }
        }

        /// <summary>
        /// Only a history entry is kept: data, mimeType and encoding are ignored and nothing is
        /// rendered, unlike Android, which shows the given data.
        /// </summary>
        public void LoadDataWithBaseURL(string? baseUrl, string data, string? mimeType, string? encoding, string? historyUrl)
            => Navigate(historyUrl ?? (string.IsNullOrEmpty(baseUrl) ? "about:blank" : baseUrl));

        public void LoadUrl(string url) => Navigate(url);

        public void StopLoading()
        {
        }

        public bool CanGoBack() => _index > 0;

        public void GoBack()
        {
            if (CanGoBack())
            {
                Load(_history[--_index]);
            }
        }

        public bool CanGoForward() => _index < _history.Count - 1;

        public void GoForward()
        {
            if (CanGoForward())
            {
                Load(_history[++_index]);
            }
        }

        public void Reload()
        {
            if (Url is { } url)
            {
                Load(url);
            }
        }

        /// <summary>
        /// Returns an empty adapter that lays out and writes nothing, where Android's adapter
        /// renders the page for printing.
        /// </summary>
        public Print.PrintDocumentAdapter CreatePrintDocumentAdapter(string documentName) => new();

        /// <summary>A link tapped in the page: followed unless the client takes it over.</summary>
        internal void TapLink(string url)
        {
            if (!(_client?.ShouldOverrideUrlLoading(this, url) ?? false))
            {
                Navigate(url);
            }
        }

        private void Navigate(string url)
        {
            _history.RemoveRange(_index + 1, _history.Count - _index - 1);
            _history.Add(url);
            _index++;
            Load(url);
        }

        /// <summary>
        /// All callbacks come in one posted step, with progress reported only as 100 and a null
        /// favicon; ShouldInterceptRequest and OnLoadResource are never called, while Android
        /// reports these per resource as it loads.
        /// </summary>
        private void Load(string url) => Post(() =>
        {
            _client?.OnPageStarted(this, url, null);
            _chromeClient?.OnProgressChanged(this, 100);
            _client?.OnPageFinished(this, url);
        });

        protected override void OnDraw(Canvas canvas)
        {
            var density = Content.Context.SystemResources.DisplayMetrics!.Density;
            canvas.DrawText($"[web page {Url}]", 0, 14 * density, new Paint { TextSize = 12 * density });
        }

        public class WebViewTransport : Java.Lang.Object
        {
            public WebView? WebView { get; set; }
        }
    }

    public class WebSettings : Java.Lang.Object
    {
        internal WebSettings()
        {
        }

        public bool DomStorageEnabled { get; set; }
        public bool JavaScriptEnabled { get; set; }
        public bool BuiltInZoomControls { get; set; }
        public bool DisplayZoomControls { get; set; }
        public bool LoadWithOverviewMode { get; set; }
        public bool UseWideViewPort { get; set; }

        public void SetSupportMultipleWindows(bool support)
        {
        }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual bool ShouldOverrideUrlLoading(WebView? view, string? url) => false;

        public virtual WebResourceResponse? ShouldInterceptRequest(WebView? view, IWebResourceRequest? request) => null;

        public virtual void OnLoadResource(WebView? view, string? url)
        {
        }

        public virtual void OnPageStarted(WebView? view, string? url, Bitmap? favicon)
        {
        }

        public virtual void OnPageFinished(WebView? view, string? url)
        {
        }

        public virtual void OnReceivedHttpAuthRequest(WebView? view, HttpAuthHandler? handler, string? host, string? realm)
        {
        }
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual bool OnConsoleMessage(ConsoleMessage? consoleMessage) => false;

        public virtual bool OnCreateWindow(WebView? view, bool isDialog, bool isUserGesture, Message? resultMsg) => false;

        public virtual void OnCloseWindow(WebView? window)
        {
        }

        public virtual void OnProgressChanged(WebView? view, int newProgress)
        {
        }
    }

    public class ConsoleMessage : Java.Lang.Object
    {
    }

    public interface IWebResourceRequest
    {
    }

    public class WebResourceResponse : Java.Lang.Object
    {
    }

    public class HttpAuthHandler : Java.Lang.Object
    {
        public void Proceed(string? username, string? password)
        {
        }

        public void Cancel()
        {
        }
    }

    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object? value);
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JavascriptInterfaceAttribute : Attribute
    {
    }
}

namespace Android.Print
{
    public class PrintManager : Java.Lang.Object
    {
        internal static readonly PrintManager Instance = new();

        public PrintJob? Print(string printJobName, PrintDocumentAdapter documentAdapter, PrintAttributes? attributes) => new();
    }

    public class PrintAttributes : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            public PrintAttributes Build() => new();
        }
    }

    public class PrintDocumentAdapter : Java.Lang.Object
    {
        internal PrintDocumentAdapter()
        {
        }
    }

    public class PrintJob : Java.Lang.Object
    {
        internal PrintJob()
        {
        }
    }
}
