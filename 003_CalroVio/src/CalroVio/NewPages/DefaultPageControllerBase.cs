using System;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Misalio;
using Utils;

namespace CalroVio.NewPages;

/// <summary>
/// What every page controller shares: its page, the back key, the loading overlay and the
/// no-internet panel.
/// </summary>
public abstract class DefaultPageControllerBase : IPageController
{
    /// <summary>
    /// Open LoadingUsing scopes; the overlay stays up until the last one is disposed.
    /// </summary>
    private int _loadingCount;

    public abstract DefaultPageWidgetBase Page { get; }

    PageWidgetBase IPageController.Page => Page;

    /// <summary>
    /// A page that does not handle the back key lets the system act on it.
    /// </summary>
    public virtual bool HardwareClose() => false;

    /// <summary>
    /// Shows the loading overlay until the result is disposed. Scopes nest: a load run inside
    /// another one does not clear the overlay that the outer one still needs.
    /// </summary>
    protected IDisposable LoadingUsing()
    {
        _loadingCount++;
        Page.Loading = true;
        return Actions.Using(() => Page.Loading = --_loadingCount > 0);
    }

    /// <summary>
    /// Runs the action only while the service can be reached: the device has a network, or the
    /// service runs on the device itself. Otherwise it shows the no-internet panel.
    /// </summary>
    protected void WithCheckInternet(Action action)
    {
        if (NetworkInterface.GetIsNetworkAvailable() || new Uri(MisalioApi.BaseUrl).IsLoopback)
        {
            action();
        }
        else
        {
            Page.NoInternet = true;
        }
    }

    /// <summary>
    /// A request that failed shows the no-internet panel when the network was the cause, and
    /// the service's message as an alert otherwise.
    /// </summary>
    protected Task ShowFailure(Exception e, string? title = null)
    {
        if (e.IsNoInternetConnection())
        {
            Page.NoInternet = true;
            return Task.CompletedTask;
        }
        return Page.DisplayAlert(title, e.ExtractMessage(), "OK");
    }
}
