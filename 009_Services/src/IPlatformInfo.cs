using System;

namespace Services
{
    /// <summary>
    /// Screen size and safe-area insets in density-independent units, and app and device names.
    /// </summary>
    public interface IPlatformInfo
    {
        double ScreenWidth { get; }
        double ScreenHeight { get; }
        double SafeAreaInsetsLeft { get; }
        double SafeAreaInsetsRight { get; }
        double SafeAreaInsetsTop { get; }
        double SafeAreaInsetsBottom { get; }
        event Action Changed;
        string GetAppVersion();
        string GetSystemName();
        string GetAppInfo();
        string GetDeviceName();
    }
}
