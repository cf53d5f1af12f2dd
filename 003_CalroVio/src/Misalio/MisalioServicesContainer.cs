using CalroVio.NewPages;
using Misalio.Core.Services;
using Misalio.Model;
using Services;

namespace Misalio
{
    /// <summary>
    /// The app's services, handed whole to the storyboard and to every page controller. The
    /// platform builds the services; the cart, the offers and the settings are built here once, so
    /// every page shares one cart and one offer cache.
    /// </summary>
    public class MisalioServicesContainer
    {
        public IAlertService Alert { get; }
        public IAnalyticsService Analytics { get; }
        public IAppleSignInService AppleSignIn { get; }
        public AndroidAppLifecycleService AppLifecycle { get; }
        public IDeeplinkService Deeplink { get; }
        public ExternalAppService ExternalApp { get; }
        public IFacebookSdkService FacebookSdk { get; }
        public GoogleHelperService GoogleHelper { get; }
        public IPlatformInfo PlatformInfo { get; }
        public IReviewHelper ReviewHelper { get; }
        public INotificationService Notifications { get; }
        public IStorage Storage { get; }
        public ImageRepository ImageRepository { get; }

        public FreezeIdFeature Freeze { get; }
        public ICart Cart { get; }
        public IBookInfoService BookInfo { get; }
        public CartWithPricesViewModel CartWithPrices { get; }
        public Cfg Config { get; }

        /// <summary>
        /// The copy-paste, permission, screen, sound, system-action and vibration services are
        /// taken for the platform's call; no page uses them.
        /// </summary>
        public MisalioServicesContainer(
            IAlertService alert,
            IAnalyticsService analytics,
            IAppleSignInService appleSignIn,
            AndroidAppLifecycleService appLifecycle,
            CopyPasteService copyPaste,
            IDeeplinkService deeplink,
            ExternalAppService externalApp,
            IFacebookSdkService facebookSdk,
            GoogleHelperService googleHelper,
            PermissionService permission,
            IPlatformInfo platformInfo,
            IReviewHelper reviewHelper,
            INotificationService notifications,
            ScreenOnService screenOn,
            SoundService sound,
            IStorage storage,
            SystemActionsService systemActions,
            VibrateService vibrate,
            ImageRepository imageRepository)
        {
            Alert = alert;
            Analytics = analytics;
            AppleSignIn = appleSignIn;
            AppLifecycle = appLifecycle;
            Deeplink = deeplink;
            ExternalApp = externalApp;
            FacebookSdk = facebookSdk;
            GoogleHelper = googleHelper;
            PlatformInfo = platformInfo;
            ReviewHelper = reviewHelper;
            Notifications = notifications;
            Storage = storage;
            ImageRepository = imageRepository;

            Freeze = new FreezeIdFeature();
            Cart = new Cart(storage);
            BookInfo = new BookInfoService(Freeze, Cart);
            CartWithPrices = new CartWithPricesViewModel(Cart, BookInfo);
            Config = new Cfg(storage);
        }
    }
}
