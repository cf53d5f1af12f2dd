/*
 * Tracks Android screen size and safe-area insets in density-independent units, and builds app and
 * device description strings. The constructor subscribes StartUpdateSizes to activity changes and
 * also runs it once. StartUpdateSizes awaits the current activity and divides pixel dimensions by
 * display density. On API 35 and above, it also attaches the insets listener and applies the
 * current root insets. Both the listener and that direct call pass through OnInsetsChanged into
 * SetInsets, which raises Changed only when a side actually moves.
 */
using Android.Content.PM;
using Android.Views;
using Android.Runtime;
using System;
using Android.OS;
using Android.Content;
using Android.Util;
using Console = System.Console;

namespace Services;

public class PlatformInfo : IPlatformInfo
{
    public double ScreenWidth { get; private set; }
    public double ScreenHeight { get; private set; }

    // Safe area insets
    public double SafeAreaInsetsLeft { get; private set; }
    public double SafeAreaInsetsRight { get; private set; }
    public double SafeAreaInsetsTop { get; private set; }
    public double SafeAreaInsetsBottom { get; private set; }

    public event Action? Changed;
    
    private static readonly Logger Log = ServicesLoggerBuilder.Get();
    
    private readonly InsetsListener _listener;
    private readonly AndroidAppLifecycleService _appLifecycle;
    
    /// <summary>
    /// When enableInsetsListener is false, _listener stays null and inset tracking is skipped, but
    /// screen size still updates.
    /// </summary>
    public PlatformInfo(AndroidAppLifecycleService appLifecycle, bool enableInsetsListener = true)
    {
        _appLifecycle = appLifecycle;
        _listener = enableInsetsListener
            ? new InsetsListener(OnInsetsChanged)
            : null!;

        // Subscribing means a replaced activity gets its sizes recomputed and the listener
        // reattached to its new window.
        appLifecycle.ActivityChanged += StartUpdateSizes;
        StartUpdateSizes();
    }

    private void SetInsets(double left, double top, double right, double bottom)
    {
        // The 0.001 tolerance keeps float noise from firing Changed, and all four sides are stored
        // before the event.
        if (Math.Abs(SafeAreaInsetsLeft - left) > 0.001 ||
            Math.Abs(SafeAreaInsetsTop - top) > 0.001 ||
            Math.Abs(SafeAreaInsetsRight - right) > 0.001 ||
            Math.Abs(SafeAreaInsetsBottom - bottom) > 0.001)
        {
            SafeAreaInsetsLeft = left;
            SafeAreaInsetsTop = top;
            SafeAreaInsetsRight = right;
            SafeAreaInsetsBottom = bottom;

            Changed?.Invoke();
        }
    }

    /// <summary>
    /// This runs without being awaited by its callers, so ScreenWidth and ScreenHeight stay 0 until
    /// the activity is available.
    /// </summary>
    private async void StartUpdateSizes()
    {
        var activity = await _appLifecycle.GetActivityAsync();
        float density = activity.Resources!.DisplayMetrics!.Density;
        // For example, 1080 pixels at density 2.75 gives about 392.7 units.
        ScreenWidth = activity.Resources.DisplayMetrics.WidthPixels / density;
        ScreenHeight = activity.Resources.DisplayMetrics.HeightPixels / density;

        // Below API 35 this returns before any inset work, so the safe-area values are never set
        // here.
        if (Build.VERSION.SdkInt < BuildVersionCodes.VanillaIceCream) // Android 15, API level 35
            return;

        if (_listener == null)
            return;

        activity.Window!.DecorView.SetOnApplyWindowInsetsListener(_listener);
        var insets = activity.Window.DecorView.RootWindowInsets;
        // RootWindowInsets can be null before the view is attached; the values then wait for the
        // listener's first callback.
        if (insets == null)
            return;

        OnInsetsChanged(insets);
    }

    private void OnInsetsChanged(WindowInsets insets)
    {
        // This uses the application context's density rather than the activity's; a top inset of
        // 66 px at density 2.75 becomes 24.
        float density = _appLifecycle.ApplicationConext.Resources!.DisplayMetrics!.Density;
        SetInsets(
            insets.SystemWindowInsetLeft / density, 
            insets.SystemWindowInsetTop / density,
            insets.SystemWindowInsetRight / density,
            insets.SystemWindowInsetBottom / density);
    }


    public string GetAppVersion()
    {
        try
        {
            // Flags of 0 request basic package info, and any failure returns an empty string.
            PackageInfo packageInfo = _appLifecycle.ApplicationConext.PackageManager!.GetPackageInfo(_appLifecycle.ApplicationConext.PackageName!, 0);
            return packageInfo.VersionName!;
        }
        catch (System.Exception)
        {
            return "";
        }
    }

    public string GetSystemName()
    {
        return "Android";
    }

    public string GetAppInfo()
    {
        try
        {
            PackageInfo packageInfo = _appLifecycle.ApplicationConext.PackageManager!.GetPackageInfo(_appLifecycle.ApplicationConext.PackageName!, 0);
            return $"{Build.Brand} {Build.Model} {Build.Product} ___ {Build.VERSION.Release} ___ v. {packageInfo.VersionName}";
        }
        catch (System.Exception)
        {
            return "";
        }
    }

    
    public string GetDeviceName()
    {
        try
        {
            // The fields are pipe-separated, and on an exception the error is logged and the fixed
            // fallback name is returned.
            return $"{Build.Manufacturer}|{Build.Device}|{Build.Display}";
        }
        catch (System.Exception e)
        {
            Log.Error(e);
        }
        return "Android Device";
    }

    private class InsetsListener : Java.Lang.Object, View.IOnApplyWindowInsetsListener
    {
        private readonly Action<WindowInsets> _callback;

        public InsetsListener(Action<WindowInsets> callback)
        {
            _callback = callback;
        }
        
        private void RaiseCallback(WindowInsets insets)
        {
            _callback(insets);
        }
        
        
        /// <summary>
        /// The callback sees the insets first, then the view applies its default handling, and the
        /// same insets are returned unchanged.
        /// </summary>
        public WindowInsets? OnApplyWindowInsets(View? v, WindowInsets? insets)
        {
            Console.WriteLine($"Insets: {insets!.SystemWindowInsets} - {insets.StableInsets}");
            RaiseCallback(insets!);
            
            v!.OnApplyWindowInsets(insets!);
            return insets;
        }
    }
}
