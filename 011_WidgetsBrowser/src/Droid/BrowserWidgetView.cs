/*
 * Binds a BrowserWidget model to an Android browser view, with data flowing both ways. Assigning
 * Widget runs OnWidgetChanged, which drops the previous widget's bindings, resets navigation
 * state, and subscribes to the new widget's URL, HTML, credentials and navigation permission. It
 * also links the widget's back, forward, reload and print callbacks to the base browser. Every
 * binding goes into one shared disposable set, so the next assignment undoes them all. Base
 * browser events copy progress, current URL and back availability into the widget, and EvalAsync
 * lets the widget run scripts in the active web view.
 */
using BrowserView.Droid;
using System;
using System.Diagnostics.Contracts;
using Android.Content;
using Android.Views;
using Utils;
using Widgets.Core;
using Widgets.Droid;
using Android.Webkit;

namespace Widgets.Browser.Droid
{
    public class BrowserWidgetView : BrowserView.Droid.BrowserView, IWidgetView, IJavascriptController
    {
        private readonly ViewFactory _factory;
        /// <summary>
        /// Holds every subscription and registration made for the current widget, so one Clear
        /// detaches that widget completely.
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        public readonly BindableValue<BrowserWidget> WidgetValue =
            new BindableValue<BrowserWidget>(null);

        public View NativeView => this;

        public AWidget Widget
        {
            get { return WidgetValue.Value; }
            // The cast accepts null but throws InvalidCastException for any other widget type.
            set { WidgetValue.Value = (BrowserWidget) value; }
        }

        public BrowserWidgetView(ViewFactory factory)
            : base(factory.Context, () => factory.Activity)
        {
            _factory = factory;
            LayoutParameters = new global::Android.Widget.FrameLayout.LayoutParams(0, 0);
            // These handlers are attached before any widget exists, so each one first checks that
            // a widget is assigned.
            WidgetValue.Changed += OnWidgetChanged;
            ProgressChanged += BrowserWidgetView_ProgressChanged;
            CurrentUrlChanged += BrowserWidgetView_CurrentUrlChanged;
            CanGoBackChanged += BrowserWidgetView_CanGoBackChanged;
        }

        private void OnWidgetChanged()
        {
            // Clearing first disposes the old widget's bindings, including the action below that
            // sets its Javascript back to null.
            _disposables.Clear();
            var widget = WidgetValue.Value;
            if (widget == null)
            {
                return;
            }

            // Starts from a known state; later base browser events overwrite these values.
            widget.CanGoBack = false;
            widget.Progress = 0;
            widget.CanPrint = true;
            widget.BasicSubscriptions(this, _factory, _disposables);
            widget.UrlValue.Subscribe(OnUrlChanged, _disposables);
            widget.HtmlValue.Subscribe(OnHtmlChanged, _disposables);
            widget.CredentialsValue.Subscribe(OnCredentialsChanged, _disposables);
            widget.CanNavigateToValue.Subscribe(it => CanNavigateTo = it, _disposables);
            widget.Javascript = this;
            // Unlinks this view from the widget when the widget is replaced or cleared.
            _disposables.Add(() =>
            {
                widget.Javascript = null;
            });
            // The value returned by each Add is stored so that clearing the set drops these
            // bindings too.
            _disposables.Add(widget.GoBackCallback.Add(base.GoBack));
            _disposables.Add(widget.GoForwardCallback.Add(base.GoForward));
            _disposables.Add(widget.ReloadCallback.Add(base.ReloadPage));
            _disposables.Add(widget.PrintCallback.Add(base.PrintPage));
        }

        /// <summary>
        /// Returns false while no widget is assigned, so handlers ignore browser events that arrive
        /// then.
        /// </summary>
        private bool TryGetWidget(out BrowserWidget browser)
        {
            browser = WidgetValue.Value;
            return browser != null;
        }

        private void BrowserWidgetView_CurrentUrlChanged()
        {
            if (TryGetWidget(out var browser))
            {
                browser.CurrentUrl = base.CurrentUrl;
            }
        }

        private void BrowserWidgetView_ProgressChanged()
        {
            if (TryGetWidget(out var browser))
            {
                browser.Progress = base.Progress;
            }
        }

        private void BrowserWidgetView_CanGoBackChanged()
        {
            if (TryGetWidget(out var browser))
            {
                browser.CanGoBack = base.CanGoBack;
            }
        }

        private void OnUrlChanged()
        {
            if (!TryGetWidget(out var browser))
            {
                return;
            }

            var url = browser.UrlValue.Value;
            if (string.IsNullOrEmpty(url))
            {
                return;
            }

            // HTML takes precedence: with both a URL and HTML set, this handler loads nothing and
            // OnHtmlChanged shows the markup.
            if (!string.IsNullOrEmpty(browser.HtmlValue.Value))
            {
                return;
            }

            base.LoadPageFromUrl(url);
        }

        private void OnHtmlChanged()
        {
            if (!TryGetWidget(out var browser))
            {
                return;
            }

            // Markup is loaded whether or not an address is set, since it takes precedence.
            var html = browser.HtmlValue.Value;
            if (string.IsNullOrEmpty(html))
            {
                return;
            }
            base.LoadPageFromHtml(html, "");
        }

        private void OnCredentialsChanged()
        {
            if (!TryGetWidget(out var browser))
            {
                return;
            }

            // Rebuilds the table from scratch, so hosts removed from the widget disappear, and a
            // null collection leaves it empty. A host that appears twice keeps its last login.
            this.Credentials.Clear();
            var credentials = browser.Credentials;
            if (credentials != null)
            {
                foreach (var (host, login) in credentials)
                {
                    this.Credentials[host] = login;
                }
            }
        }

        /// <summary>
        /// Scripts run only when ActiveWebView exists; otherwise completion is never called.
        /// </summary>
        public void EvalAsync(string script, Action<string> completion)
        {
            if (completion == null)
            {
                // Without a completion, the script runs and its result is discarded.
                ActiveWebView?.EvaluateJavascript(script, null);
                return;
            }
            var cb = new ValueCallback(obj =>
            {
                // Interpolation turns a null result into an empty string.
                completion($"{obj}");
            });
            ActiveWebView?.EvaluateJavascript(script, cb);
        }
    }

    /// <summary>
    /// Adapts a .NET delegate to Android's IValueCallback, so WebView can return script results to
    /// managed code.
    /// </summary>
    public class ValueCallback : Java.Lang.Object, Android.Webkit.IValueCallback
    {
        private readonly Action<Java.Lang.Object> _onReceiveValue;

        public ValueCallback(Action<Java.Lang.Object> onReceiveValue)
        {
            _onReceiveValue = onReceiveValue;
        }

        public void OnReceiveValue(Java.Lang.Object value)
        {
            _onReceiveValue(value);
        }
    }
}
