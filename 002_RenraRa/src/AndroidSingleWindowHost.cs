/*
 * Hosts the app's single widget tree inside whichever Android activity is current, rebuilding the
 * per-activity window, factory and root view state when a different activity arrives. Activity
 * overrides call Override_Activity_AttachBaseContext and then Override_Activity_OnCreate, which
 * runs UpdateAll to configure the window, build the ViewFactory from the registered callbacks and
 * set the root widget view as content. A window-insets listener then feeds safe-area values into
 * SafeAreaValue and the root widget, and completes Task on the first report. Back key presses from
 * the lifecycle service are routed through the root widget's gestures.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Android.App;
using Android.Graphics;
using Android.Views;
using AndroidX.AppCompat.App;
using AndroidX.Core.View;
using Widgets.Core;
using Widgets.Droid;

namespace RenraRa
{
    internal class AndroidSingleWindowHost : ISingleWindowHost
    {
        /// <summary>
        /// Per-activity state: CleanupCurrentActivity clears all five together, and UpdateAll
        /// rebuilds them lazily for the new activity.
        /// </summary>
        private Activity? _currentActivity;
        private Window? _currentWindow;
        private View? _currentDecoreView;
        private ViewFactory? _currentViewFactory;
        private RootWidgetView? _currentRootWidgetView;
        public RootWidget CurrentRootWidget => _currentRootWidget;
        public Task Task => _tcs.Task;

        /// <summary>
        /// Applied to each new ViewFactory in the order added; a callback added after a factory
        /// exists only reaches the next factory, built for a later activity.
        /// </summary>
        private readonly List<Action<ViewFactory>> _register = new();
        public readonly BindableValue<Thickness> SafeAreaValue = (Thickness)0f;

        private readonly RootWidget _currentRootWidget = new();
        /// <summary>
        /// Completes on the first safe-area report; later reports leave it as is because
        /// TrySetResult is used.
        /// </summary>
        private readonly TaskCompletionSource _tcs = new();

        public AndroidSingleWindowHost(
            Services.AndroidAppLifecycleService lifecycleService)
        {
            lifecycleService.KeyDownEvent += LifecycleService_KeyDownEvent;
        }

        private void LifecycleService_KeyDownEvent(
            Activity activity, 
            Keycode keyCode, 
            KeyEvent? e, 
            HandledEventArgs handled)
        {
            if(e!.KeyCode == Keycode.Back)
            {
                // PhoneKeyPressed.Back is one shared event object, so its flag is reset before
                // dispatch; otherwise an earlier handled press would mark this one handled too.
                // The final flag tells the lifecycle service whether to consume the key.
                PhoneKeyPressed.Back.Handled = false;
                foreach (var gesture in _currentRootWidget.Gestures)
                {
                    gesture.OnEvent(PhoneKeyPressed.Back);
                }
                handled.Handled = PhoneKeyPressed.Back.Handled;
            }
        }

        public void Register(Action<ViewFactory> register)
        {
            _register.Add(register);
        }
        
        public void Override_Activity_OnCreate(Activity activity, Action base_OnCreate)
        {
            base_OnCreate();

            // Content draws behind the system bars; bar and keyboard insets are instead reported
            // through SafeAreaUtils as safe area and padding.
            AndroidX.Core.View.WindowCompat.SetDecorFitsSystemWindows(activity.Window, false);

            // Only a different activity triggers cleanup; the same instance keeps its views and
            // factory.
            if(activity != _currentActivity)
            {
                CleanupCurrentActivity();
            }
            _currentActivity = activity;
            _currentActivity.RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

            UpdateAll();
        }

        public void Override_Activity_AttachBaseContext(
            Activity activity, 
            Android.Content.Context? newBase,
            Action base_AttachBaseContext)
        {
            // Copies the incoming configuration with FontScale forced to 1 so the system font-size
            // setting does not scale text; the override is applied before the base attach runs.
            var c = new Android.Content.Res.Configuration(newBase.Resources.Configuration);
            c.FontScale = 1f;

            activity.ApplyOverrideConfiguration(c);

            base_AttachBaseContext();
        }

        private void CleanupCurrentActivity()
        {
            if(_currentRootWidgetView != null)
            {
                _currentRootWidgetView.Widget = null;
                if(_currentRootWidgetView.Parent is ViewGroup parent)
                {
                    parent.RemoveView(_currentRootWidgetView);
                }
                // The view is detached from its widget and parent before being handed back to the
                // factory that made it.
                _currentRootWidgetView.Factory.ReturnView(_currentRootWidgetView);
            }
            _currentRootWidgetView = null;
            _currentViewFactory = null;
            _currentWindow = null;
            _currentDecoreView = null;
        }

        private void UpdateAll()
        {
            if(_currentActivity == null) { return; }
            
            var isNeedUpdateBars = false;
            // Soft-input mode, flags and status bar appearance are reapplied only when the window
            // or decor view object changes, tracked through isNeedUpdateBars.
            if(_currentWindow != _currentActivity.Window)
            {
                _currentWindow = _currentActivity.Window;
                _currentWindow.SetSoftInputMode(SoftInput.AdjustResize);
                _currentWindow.AddFlags(WindowManagerFlags.HardwareAccelerated);
                _currentWindow.ClearFlags(WindowManagerFlags.Fullscreen);
                isNeedUpdateBars = true;
            }
            if(_currentDecoreView != _currentWindow.DecorView)
            {
                _currentDecoreView = _currentWindow.DecorView;
                _currentDecoreView.SetBackgroundColor(Color.White);
                isNeedUpdateBars = true;
            }
            if(isNeedUpdateBars)
            {
                var controller = AndroidX.Core.View.WindowCompat.GetInsetsController(_currentWindow, _currentDecoreView);
                if(controller != null)
                {
                    // Light status bars draw dark icons, matching the white decor background.
                    controller.AppearanceLightStatusBars = true;
                }
            }
            if(_currentViewFactory == null)
            {
                _currentViewFactory = new ViewFactory(_currentActivity);
                foreach(var item in _register)
                {
                    item(_currentViewFactory);
                }
            }
            if(_currentRootWidgetView == null)
            {
                // Created once per activity and reused across UpdateAll calls; SetContentView
                // below reattaches it each time.
                _currentRootWidgetView = _currentViewFactory.GetView(_currentRootWidget);
            }
            _currentActivity.SetContentView(_currentRootWidgetView);
            // Each insets change updates both the bindable value and the root widget, so
            // subscribers of either see the same Thickness.
            SafeAreaUtils.RemoveSystemInsets(_currentWindow, area => 
            {
                SafeAreaValue.Value = area;
                _currentRootWidget.SafeArea = area;
                _tcs.TrySetResult();
            });
        }
    }
}
