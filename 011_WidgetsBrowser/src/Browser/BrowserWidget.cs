using System;
using System.Collections.Generic;
using Widgets.Core;

namespace Widgets.Browser
{
    /// <summary>
    /// Runs script in the page on show; the completion gets the result as text.
    /// </summary>
    public interface IJavascriptController
    {
        void EvalAsync(string script, Action<string> completion);
    }

    /// <summary>
    /// A web page in the widget tree. The model says what to show (an address, or markup, which
    /// wins), which hosts get which login and which addresses may be opened; the platform view
    /// reports back where the page is and takes the navigation commands through the callbacks.
    /// </summary>
    public class BrowserWidget : AWidget
    {
        public readonly BindableValue<string> UrlValue = new BindableValue<string>();
        public readonly BindableValue<string> HtmlValue = new BindableValue<string>();
        public readonly BindableValue<IReadOnlyDictionary<string, (string username, string password)>> CredentialsValue = new();
        /// <summary>
        /// Asked before each navigation; false blocks it, and null allows every one.
        /// </summary>
        public readonly BindableValue<Func<string, bool>> CanNavigateToValue = new BindableValue<Func<string, bool>>();

        public readonly BindableCallback GoBackCallback = new BindableCallback();
        public readonly BindableCallback GoForwardCallback = new BindableCallback();
        public readonly BindableCallback ReloadCallback = new BindableCallback();
        public readonly BindableCallback PrintCallback = new BindableCallback();

        public string Url { get => UrlValue.Value; set => UrlValue.Value = value; }
        public IReadOnlyDictionary<string, (string username, string password)> Credentials { get => CredentialsValue.Value; set => CredentialsValue.Value = value; }
        public Func<string, bool> CanNavigateTo { get => CanNavigateToValue.Value; set => CanNavigateToValue.Value = value; }

        public string CurrentUrl { get; set; }
        public int Progress { get; set; }
        public bool CanGoBack { get; set; }
        public bool CanPrint { get; set; }

        /// <summary>
        /// Set by the view while it shows this widget, null otherwise.
        /// </summary>
        public IJavascriptController? Javascript { get; set; }
    }
}
