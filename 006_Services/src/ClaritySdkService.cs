/*
 * Starts Clarity with the given key, then sends an app-start custom event.
 */
using Android.Content;
using System;
using Com.Microsoft.Clarity;

namespace Services;

public static class ClaritySdkService
{
    public static void Install(Context context, string key)
    {
        // Any exception here is swallowed, so callers never see a setup failure.
        try
        {
            var clarityConfig = new ClarityConfig(key);
            ClaritySdk.Initialize(context, clarityConfig);
            ClaritySdk.SendCustomEvent("ak_android_app_start");
        }
        catch (Exception)
        {
        }
    }
}
