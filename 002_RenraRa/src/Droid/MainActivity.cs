/*
 * Declares the launcher activity, its deep-link intent filters and launch settings, and forwards
 * each lifecycle callback to the shared host and lifecycle service. AttachBaseContext and OnCreate
 * go through RenraRaInitializer.Host, which wraps the base call; the remaining callbacks notify
 * AndroidAppLifecycleService before or after calling the base method.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Views;
using AndroidX.AppCompat.App;
using AndroidX.Core.View;
using RenraRa;
using Services;
using Widgets.Core;

namespace RenraRa.Droid
{
    // Each filter lets matching view links open this activity; SingleTop routes repeated launches
    // to OnNewIntent, and the listed configuration changes are handled without recreating the
    // activity.
    [IntentFilter(
        [Intent.ActionView],
        Categories = [Intent.CategoryDefault, Intent.CategoryBrowsable],
        DataSchemes = ["renrara", "renrara"],
        Label = "RenraRa", AutoVerify = true)]
    [IntentFilter(
        [Intent.ActionView],
        Categories = [Intent.CategoryDefault, Intent.CategoryBrowsable],
        DataSchemes = ["https", "http"],
        DataHost = "misalio.com",
        DataPathPrefix = "/open_mobile_store",
        Label = "RenraRa", AutoVerify = true)]
    [IntentFilter(
        [Intent.ActionView],
        Categories = [Intent.CategoryDefault, Intent.CategoryBrowsable],
        DataSchemes = ["https", "http"],
        DataHost = "partner-site.example",
        DataPathPrefix = "/open_mobile_store",
        Label = "RenraRa", AutoVerify = true)]
    [IntentFilter(
        [Intent.ActionView],
        Categories = [Intent.CategoryDefault, Intent.CategoryBrowsable],
        DataSchemes = ["https"],
        DataHost = "misalio.onelink.me",
        DataPathPrefix = "/ZKZk",
        Label = "RenraRa", AutoVerify = true)]
    [Activity(Theme = "@style/SplashTheme",
        Name = "com.misalio.misalio.MainActivity",
        MainLauncher = true,
        WindowSoftInputMode = SoftInput.AdjustResize,
        LaunchMode = LaunchMode.SingleTop,
        ConfigurationChanges = ConfigChanges.Orientation
            | ConfigChanges.ScreenSize | ConfigChanges.ScreenLayout
            | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
    public class MainActivity : AppCompatActivity
    {
        protected override void AttachBaseContext(Context newBase)
        {
            // First access to Host here runs the initializer's static constructor, so all services
            // exist before OnCreate.
            RenraRaInitializer.Host.Override_Activity_AttachBaseContext(this, newBase,
                () => base.AttachBaseContext(newBase));
        }
        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            // Switches from the splash theme to the app theme before the base OnCreate inflates
            // anything.
            SetTheme(Resource.Style.AppTheme);
            Utils.AssertUtils.IsMainThread = true;
            RenraRaInitializer.Host.Override_Activity_OnCreate(this, 
                () => base.OnCreate(savedInstanceState));
            // The lifecycle service learns of the activity only after the host has set up the
            // window and content.
            AndroidAppLifecycleService.Instance.OnCreate(this, savedInstanceState);
        }
        protected override void OnPause()
        {
            // Pause and resume call the base first and then notify the service; the result-style
            // callbacks below notify the service before the base.
            base.OnPause();
            AndroidAppLifecycleService.Instance.OnPause(this);
        }
        protected override void OnResume()
        {
            base.OnResume();
            AndroidAppLifecycleService.Instance.OnResume(this);
        }

        public override bool OnKeyDown(
            [global::Android.Runtime.GeneratedEnum] Keycode keyCode, KeyEvent? e)
        {
            // Returning true consumes the key, such as a back press a gesture marked handled;
            // otherwise default handling runs.
            if (AndroidAppLifecycleService.Instance.OnKeyDown(this, keyCode, e))
            {
                return true;
            }
            return base.OnKeyDown(keyCode, e);
        }

        public override void OnRequestPermissionsResult(
            int requestCode, string[] permissions, Permission[] grantResults)
        {
            AndroidAppLifecycleService.Instance.OnRequestPermissionsResult(this,
                requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override void OnActivityResult(
            int requestCode, Result resultCode, Intent? data)
        {
            AndroidAppLifecycleService.Instance.OnActivityResult(this,
                requestCode, resultCode, data);
            base.OnActivityResult(requestCode, resultCode, data);
        }

        protected override void OnNewIntent(Intent? intent)
        {
            // Delivers links that arrive while this single-top activity is already running.
            AndroidAppLifecycleService.Instance.OnNewIntent(this, intent);
            base.OnNewIntent(intent);
        }
    }
}
