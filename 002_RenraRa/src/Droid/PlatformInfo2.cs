/*
 * Wraps a PlatformInfo, passing screen size and app and device queries through to it while keeping
 * its own safe-area insets. Each SetSafeArea call takes left, top and right as given, keeps the
 * largest bottom inset seen so far, and then raises Changed.
 */
using System;

using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;

using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Content.Res;

using Services;

using Widgets.Core;
using Widgets.Droid;

namespace RenraRa.Droid
{
    class PlatformInfo2 : IPlatformInfo
    {
        PlatformInfo   _other;
        Thickness      _safeArea  = 0;
        float          _bottomHack;

        public double SafeAreaInsetsLeft   => _safeArea.Left;
        public double SafeAreaInsetsRight  => _safeArea.Right;
        public double SafeAreaInsetsTop    => _safeArea.Top;
        public double SafeAreaInsetsBottom => _safeArea.Bottom;

        public double ScreenWidth          => _other.ScreenWidth;
        public double ScreenHeight         => _other.ScreenHeight;
                   
        public event Action Changed;

        public PlatformInfo2(PlatformInfo platformInfo)
        {
            _other = platformInfo;
        }

        public void SetSafeArea(Thickness safeArea)
        {
            // Example: bottoms of 48 and then 0 leave the stored bottom at 48, so a later smaller
            // inset never shrinks it.
            _bottomHack = Math.Max(_bottomHack, safeArea.Bottom);

            _safeArea = (safeArea.Left, safeArea.Top, safeArea.Right, _bottomHack);

            // Raised on every call, even when the insets are unchanged.
            Changed?.Invoke();
        }

        public string GetAppInfo()

            => _other.GetAppInfo();

        public string GetAppVersion()

            => _other.GetAppVersion();

        public string GetDeviceName()

            => _other.GetDeviceName();
        public string GetSystemName()
            => _other.GetSystemName();

    }
}
