/*
 * Builds the app's services once, in a static constructor, and exposes the window host that
 * MainActivity calls into. It wires lifecycle, permission, analytics, notification, image, storage
 * and other services into one container, registers extra widget modules with the host's view
 * factory and connects safe-area changes to platform info and the active page. It then starts the
 * main storyboard, which installs each page controller's page as the root widget content.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;

using Misalio;
using Misalio.Storyboards;
using CalroVio.NewPages;
using Services;
using Widgets.Core;
using Widgets.Droid;

namespace RenraRa.Droid
{
    internal static class RenraRaInitializer
    {
        public static readonly AndroidSingleWindowHost Host;

        /// <summary>
        /// Runs once, on first access to Host, which MainActivity triggers in AttachBaseContext.
        /// </summary>
        static RenraRaInitializer()
        {
            var lifecycleService = AndroidAppLifecycleService.Instance;
            var permissionService = new PermissionService(lifecycleService);
            MisalioDevice.Init(MisalioDevice.PlatformId.Android);

            var embeddedResourceService = new EmbeddedResourceService([
                new AppEmbeddedResourceProfile(),
            ]);
            // Analytics events go to a composite that forwards to both wrapped services.
            var analyticsService = new CompositeAnalyticsService(
               new AppsFlyerAnalyticsService("YOUR_APPSFLYER_DEV_KEY", lifecycleService),
               new FirebaseAnalyticsService(lifecycleService));

            var imageRepository = new ImageRepository(
                new Widgets.Droid.ImageFactory(lifecycleService.ApplicationConext),
                new Assembly[]{
                    typeof(MisalioResourceAssemblyType).Assembly,
                    });

            Host = new(lifecycleService);
            // Queued before any activity exists, so the first ViewFactory built by UpdateAll
            // already includes these widget modules.
            Host.Register(vf =>
            {
                Widgets.Camera2.Droid.Camera2WidgetModule.Register(vf);
                Widgets.Browser.Droid.BrowserWidgetModule.Register(vf);
            });

            AndroidNotificationStyle
                .SetupDefaultStyle();
            var notificationService = new NotificationService(
                lifecycleService, 
                permissionService, 
                new FirebasePushNotifications(lifecycleService)
                );

            var platformInfo = new PlatformInfo(lifecycleService, false);
            var platformInfo2 = new PlatformInfo2(platformInfo);
            // Keeps platform info's safe area in step with the host's inset reports.
            WidgetUtils.Subscribe(Host.SafeAreaValue, area =>
            {
                platformInfo2.SetSafeArea(area);
            });

            var alertService = new AlertService(lifecycleService);
            var reviewHelper = new GooglePlayReviewHelper(lifecycleService);

            var container = new MisalioServicesContainer(
                alertService,
                analyticsService,
                new EmptyAppleSignInService(),
                lifecycleService,
                new CopyPasteService(lifecycleService),
                new DeeplinkService(lifecycleService),
                new ExternalAppService(lifecycleService),
                new FacebookSdkService(lifecycleService, MisalioApi.Host != "misalio.com"),
                new GoogleHelperService(lifecycleService),
                permissionService,
                platformInfo2,
                reviewHelper,
                notificationService,
                new ScreenOnService(lifecycleService),
                new SoundService(lifecycleService, embeddedResourceService),
                new Storage(),
                new SystemActionsService(lifecycleService),
                new VibrateService(lifecycleService),
                imageRepository);

            // Captured by the closures below and replaced each time the storyboard shows a new
            // controller; null until the first one.
            IPageController? activeController = null;

            var rootWidget = Host.CurrentRootWidget;
            rootWidget.Gestures.Add(new PhoneBackKeyPressedGesture(() =>
            {
                // With no controller the back press counts as handled; otherwise the controller's
                // HardwareClose result decides.
                return activeController?.HardwareClose() ?? true;
            }));
            WidgetUtils.Subscribe(rootWidget.SafeAreaValue, area =>
            {
                activeController?.Page?.SetSafeArea(area);
            });
            // The page takes the current safe area before becoming content, and later changes
            // reach it through the subscription above.
            MainStoryboardRunner.Run(container, c =>
            {
                activeController = c;
                var page = c.Page;
                page.SafeArea = rootWidget.SafeArea;
                rootWidget.Content = page;
            }, async () =>
            {
                await lifecycleService.GetActivityAsync();
                // Waits for an activity, then for the host's first safe-area report or 3000 ms,
                // whichever comes first.
                await Task.WhenAny(Host.Task, Task.Delay(3000));
            });

            Services.ClaritySdkService.Install(
                lifecycleService.ApplicationConext,
                "YOUR_CLARITY_PROJECT_ID");
        }
    }
}
