/*
 * Hosts a stack of WebViews inside a FrameLayout and treats the last child as the page the user
 * sees. Loading HTML or a URL closes every existing WebView and starts one fresh view, while
 * pop-ups opened by a user gesture push another WebView on top, and window.close removes it again.
 * Callbacks from each WebView's clients update CurrentUrl, CanGoBack and Progress, and each of
 * these raises its change event only when the value actually differs. Page navigation passes
 * through the CanNavigateTo filter, and HTTP auth challenges are answered from Credentials. The
 * page's window.print is replaced with a JavaScript bridge call that ends in PrintPage.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Print;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Java.Interop;
using Console = System.Console;

namespace BrowserView.Droid
{
    public class BrowserView : FrameLayout
    {
        /// <summary>
        /// Backing field for CanGoBack, refreshed from the active WebView's history on every page
        /// start and finish.
        /// </summary>
        private bool _canGoBack;

        public bool CanGoBack
        {
            get => _canGoBack;
            private set
            {
                Setter(ref _canGoBack, value, CanGoBackChanged);
            }
        }

        public event Action? CanGoBackChanged;

        private int _progress;

        public int Progress
        {
            get => _progress;
            private set
            {
                Setter(ref _progress, value, ProgressChanged);
            }
        }

        public event Action? ProgressChanged;

        private string? _currentUrl;

        public string? CurrentUrl
        {
            get => _currentUrl;
            private set
            {
                Setter(ref _currentUrl, value, CurrentUrlChanged);
            }
        }

        public event Action? CurrentUrlChanged;

        /// <summary>
        /// New WebViews are always appended, so the last child is the topmost page; null when there
        /// are no children or the last child is not a WebView.
        /// </summary>
        protected WebView? ActiveWebView => ChildCount == 0 ? null : GetChildAt(ChildCount-1) as WebView;
        
        /// <summary>
        /// Returning false for a URL blocks that navigation; when null, every navigation is
        /// allowed.
        /// </summary>
        public Func<string, bool>? CanNavigateTo;
        /// <summary>
        /// Tried first by FindActivity; it may yield null, in which case the context chain is
        /// searched.
        /// </summary>
        private readonly Func<Activity?> _getActivity;

        /// <summary>
        /// Credentials needed to access HttpAuth protected content
        /// </summary>
        public Dictionary<string, (string username, string password)> Credentials = new();

        /// <summary>
        /// CloseAllPages puts the view in its empty state: no children, CurrentUrl "", CanGoBack
        /// false, Progress 0.
        /// </summary>
        public BrowserView(Context context, Func<Activity?> getActivity) : base(context)
        {
            _getActivity = getActivity;
            LayoutParameters = new LayoutParams(0, 0);
            SetBackgroundColor(Color.White);
            CloseAllPages();
        }

        public void CloseAllPages()
        {
            // The children are copied to a list first so loading can be stopped on each one before
            // RemoveAllViews discards them.
            var views = Enumerable.Range(0, ChildCount)
                .Select(index => GetChildAt(index))
                .ToList();

            foreach (var webView in views.OfType<WebView>())
            {
                webView.StopLoading();
            }
            
            RemoveAllViews();
            CurrentUrl = "";
            CanGoBack = false;
            Progress = 0;
        }

        public void LoadPageFromHtml(string html, string baseUrl)
        {
            CloseAllPages();
            CreateWebView();
            // The null history URL means the base URL is used as the history entry.
            ActiveWebView!.LoadDataWithBaseURL(baseUrl, html, "text/html", "utf-8", null);
        }

        public void LoadPageFromUrl(string url)
        {
            CloseAllPages();
            CreateWebView();
            // An empty URL still leaves a blank active WebView behind.
            if (!string.IsNullOrEmpty(url))
            {
                ActiveWebView!.LoadUrl(url);
            }
        }

        private WebView CreateWebView()
        {
            WebView webView = new WebView(Context);
            webView.SetBackgroundColor(Color.White);
            // Passing CreateWebView lets pop-up windows become new top children, and CloseWebView
            // removes them when the page closes.
            webView.SetWebChromeClient(new CustomWebChromeClient(OnProgressChanged, CreateWebView, CloseWebView));
            webView.SetWebViewClient(new CustomWebViewClient(OnShouldOverrideUrlLoading, OnPageStarted, OnPageFinished, OnReceivedHttpAuthRequest));
            webView.Settings.DomStorageEnabled = true;
            webView.Settings.JavaScriptEnabled = true;
            webView.Settings.BuiltInZoomControls = true;
            webView.Settings.DisplayZoomControls = false;
            webView.Settings.LoadWithOverviewMode = true;
            webView.Settings.UseWideViewPort = true;
            // Without this setting WebView never calls OnCreateWindow, so pop-ups would open in
            // the current view instead.
            webView.Settings.SetSupportMultipleWindows(true);
            webView.LayoutParameters = new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);

            // Needed for onteractive input, supported in 4.4+
            webView.SetLayerType(LayerType.Hardware, null);
            
            // The bridge is installed again on every page start and finish, because the
            // window.print override lives in the page.
            SetupJavascriptBrigde(webView);

            // Adding the view last makes it ActiveWebView from now on.
            AddView(webView);
            return webView;
        }

        public void GoBack()
        {
            // History inside the active view is used first; a single view with no history makes
            // this a no-op.
            if (ActiveWebView != null && ActiveWebView.CanGoBack())
            {
                ActiveWebView.GoBack();
            }

            // Else if there are 2 views, then close the second one
            else if (ChildCount > 1)
            {
                // Asking the page to close itself triggers OnCloseWindow, which removes this
                // pop-up and reveals the view beneath.
                ActiveWebView.EvaluateJavascript("window.close()", null);
            }
        }

        public void GoForward()
        {
            if (ActiveWebView != null && ActiveWebView.CanGoForward())
            {
                ActiveWebView.GoForward();
            }
        }

        public void ReloadPage()
        {
            if (ActiveWebView != null)
            {
                ActiveWebView.Reload();
            }
        }

        private void SetupJavascriptBrigde(WebView? webView)
        {
            if (webView == null)
                return;
            
            // The name myJsBridge must match the name used in the script below.
            webView.AddJavascriptInterface(new CustomJavaScriptBridge(PrintPage), "myJsBridge");

            // Now we needs to replace the standard window.print with a call to our bridge
            webView.EvaluateJavascript(@"window.print = function(){ myJsBridge.print(); };", null);
        }

        private void OnReceivedHttpAuthRequest(string? host, Action<string, string> proceedHandler)
        {
            // The host must match a key exactly; on a miss proceedHandler is never called, so the
            // client cancels the request.
            if (host != null && Credentials.TryGetValue(host, out var value))
            {
                var (username, password) = value;
                proceedHandler.Invoke(username, password);
            }
        }

        private void CloseWebView(WebView? webView)
        {
            // The given view is removed even when it is not the top one; the mismatch is only
            // logged.
            if (webView != ActiveWebView)
            {
                Console.WriteLine("### CloseWebView - unexpected active webView");
            }

            RemoveView(webView);
        }

        /// <summary>
        /// The catch covers callbacks that arrive after the managed wrapper has been disposed.
        /// </summary>
        private void OnPageStarted(string? url)
        {
            try
            {
                var canGoBack = ActiveWebView?.CanGoBack() ?? false;
                CurrentUrl = url;
                CanGoBack = canGoBack;

                // Need to setup this up here as well as previous method, because
                // we may load the URl as we create, which leaves a small window
                // to miss it.
                // This is a problem particularly on Android 5.1
                SetupJavascriptBrigde(ActiveWebView);
            }
            catch (ObjectDisposedException)
            {
                // obviously java couldn't care less about the UI's knowledge about the object disposed.
                Console.WriteLine("### OnPageStarted - ObjectDisposedException");
            }
        }

        private void OnPageFinished(string? url)
        {
            try
            {
                var canGoBack = ActiveWebView?.CanGoBack() ?? false;
                CurrentUrl = url;
                CanGoBack = canGoBack;

                // We do it here as we run this when cookies have been loaded.
                // No data may be available before this and it leads to issues
                // It should be OK(-ish) to run this multiple times, as a quick test showed no issues
                SetupJavascriptBrigde(ActiveWebView);
            }
            catch (ObjectDisposedException)
            {
                // obviously java couldn't care less about the UI's knowledge about the object disposed.
                Console.WriteLine("### OnPageFinished - ObjectDisposedException");
            }
        }

        private bool OnShouldOverrideUrlLoading(string url)
        {
            // Returns true, which cancels the load, only when a filter is set and rejects the URL;
            // for example, a filter returning false for a URL yields true.
            return CanNavigateTo != null && !CanNavigateTo(url);
        }
        
        private void OnProgressChanged(int newProgress)
        {
            Progress = newProgress;
        }
        
        /// <summary>
        /// Bridge calls arrive off the UI thread, so printing is posted to the activity's UI
        /// thread; without an activity nothing happens.
        /// </summary>
        public void PrintPage()
        {
            var activity = FindActivity();
            activity?.RunOnUiThread(() =>
            {
                try
                {
                    var printManager = (PrintManager)activity.GetSystemService(Context.PrintService)!;
                    var webAdapter = ActiveWebView!.CreatePrintDocumentAdapter("Web page");
                    var builder = new PrintAttributes.Builder();
                    // Default attributes leave paper size and layout to the system print dialog.
                    var attributes = builder.Build();
                    printManager.Print("Print web page", webAdapter, attributes);
                }
                catch (Exception e)
                {
                    Console.WriteLine($"### PrintPage | {e}");
                }
            });
        }

        /// <summary>
        /// Unwraps ContextWrapper layers until an Activity is found, and returns null when the
        /// chain ends without one.
        /// </summary>
        private Activity? FindActivity()
        {
            var activity = _getActivity?.Invoke();
            if (activity != null)
                return activity;

            Context? context = Context;
            while (true)
            {
                if (context is Activity a)
                    return a;
                else if (context is ContextWrapper cw)
                    context = cw.BaseContext;
                else
                    break;
            }
            return null;
        }

        private static void Setter<T>(ref T field, T value, Action? changed)
        {
            // The static Equals also handles null values, so null to null raises no event; for
            // example, setting Progress from 50 to 50 stays silent.
            if (!Equals(field, value))
            {
                field = value;
                changed?.Invoke();
            }
        }
    }
}
