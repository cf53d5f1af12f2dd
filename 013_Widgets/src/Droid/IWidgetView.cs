using Widgets.Core;

namespace Widgets.Droid
{
    /// <summary>
    /// An Android view that shows one widget at a time. Setting Widget binds the view to that
    /// widget and drops what it had from the previous one; null leaves it bound to nothing, ready to
    /// go back to the factory.
    /// </summary>
    public interface IWidgetView
    {
        /// <summary>
        /// A widget view is an Android view itself, so by default it is its own Android view.
        /// </summary>
        Android.Views.View AndroidView => (Android.Views.View)this;

        AWidget Widget { get; set; }
    }
}
