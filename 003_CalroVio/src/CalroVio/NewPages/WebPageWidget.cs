using System;
using Misalio;
using Widgets.Browser;
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages;

/// <summary>
/// A page of the site inside the app, under a top menu whose back arrow closes it. An extension
/// widget, when given, sits under the web page.
/// </summary>
internal class WebPageWidget : DefaultPageWidgetBase
{
    private readonly BrowserWidget _browser = new();

    public string Url
    {
        set => _browser.Url = value;
    }

    /// <summary>
    /// Asked before each navigation; false keeps the page where it is.
    /// </summary>
    public Func<string, bool> OnNavigating
    {
        set => _browser.CanNavigateTo = value;
    }

    public Action CloseAction { get; set; }

    public WebPageWidget(string title, MisalioServicesContainer servicesContainer, AWidget? extensionWidget)
        : base(servicesContainer.ImageRepository, servicesContainer.PlatformInfo)
    {
        var topMenu = new DefaultTopMenuWidget(servicesContainer.ImageRepository)
        {
            Title = title,
            BackArrowAction = () => CloseAction?.Invoke()
        };
        AWidget content = extensionWidget == null ? _browser : new VerticalGridWidget { Widgets = (_browser, extensionWidget) };
        var layout = new DefaultContentPageLayoutWidget(servicesContainer.PlatformInfo, topMenu, content);
        Widgets = (layout, _loading, _noInternet);
    }
}

/// <summary>
/// Adds a widget of its own under a web page.
/// </summary>
internal class ExtensionController
{
    public AWidget? Widget { get; init; }
}
