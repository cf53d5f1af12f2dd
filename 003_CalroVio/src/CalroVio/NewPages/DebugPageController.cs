/*
 * Builds a debug screen: a controller that waits on a page state and closes it from the back
 * arrow, and a widget that shows test actions plus read-only dumps of rate-app, notification,
 * deeplink, affiliate and log data. The controller creates the widget and sets itself as its
 * listener, which is how the back arrow reaches Back. RunAsync must run before Back, because Back
 * dereferences the state that RunAsync stores. The widget fills its vertical stack once, in the
 * constructor. Each Load method copies the current children, appends its section and reassigns the
 * stack, so sections appear in call order and show values as of construction.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Misalio;
using Misalio.Core.Models;
using Misalio.Core.Services;
using Misalio.Model;
using static Misalio.Storyboards.MainStoryboardTemplate2;

using Services;
using Utils;
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages;

/// <summary>
/// Keeps debug switches in static storage, so a value set here is shared by every page instance for
/// the life of the process.
/// </summary>
internal class DebugConfig
{
    static bool _showScannerAnnotation;
    
    public static bool ShowScannerAnnotation
    {
        get => _showScannerAnnotation;
        set => _showScannerAnnotation = value;
    }
}

internal class DebugPageController : DefaultPageControllerBase
{
    public static bool IsDebugMode;
    /// <summary>
    /// Null until RunAsync stores the state; Back requires it to be set.
    /// </summary>
    DebugPageState? _state;

    readonly DebugPageWidget _page;

    public override DefaultPageWidgetBase Page => _page;

    public DebugPageController(MisalioServicesContainer servicesContainer, AffilateInitialFeature affilateInitialFeature)
    {
        // The page calls back into this controller through Listener, so the back arrow reaches
        // Back.
        _page = new DebugPageWidget(servicesContainer, affilateInitialFeature) { Listener = this };
    }

    /// <summary>
    /// Keeps the state for Back, then stays suspended until the state's GetResult finishes.
    /// </summary>
    internal async Task RunAsync(DebugPageState state)
    {
        _state = state;
        await state.GetResult();
    }

    internal void Back()
    {
        _state!.CompleteWithClose();
    }
}

internal class DebugPageWidget : DefaultPageWidgetBase
{
    public DebugPageController? Listener;
    readonly MisalioServicesContainer _servicesContainer;

    public DebugPageWidget(MisalioServicesContainer servicesContainer, AffilateInitialFeature affilateInitialFeature) : base(servicesContainer.ImageRepository, servicesContainer.PlatformInfo)
    {
        _servicesContainer = servicesContainer;
        var imageRepository = servicesContainer.ImageRepository;
        var safeArea = (float)servicesContainer.PlatformInfo.SafeAreaInsetsTop;
        
        var background = new BorderWidget
        {
            FillColor = (244, 244, 244),
        };

        var menu = new DefaultWhiteTopMenuWidget(imageRepository, safeArea)
        {
            Title = "Debug",
            BackArrowAction = () => { Listener?.Back(); }
        };

        var sendTestReminder = SecondaryButton("SEND TEST REMINDER", () => SendTestReminder());

        var showScannerAnnotationCheckbox = new CheckboxImageWidget
        {
            ImageSize = (24f, 24f),
            TrueImage = imageRepository.GetImage("checkbox_yes.png"),
            FalseImage = imageRepository.GetImage("checkbox_no.png"),
            Constraints = { Size = (24f, 24f) }
        };
        // Starts from the shared flag, so the box shows a value toggled on an earlier visit.
        showScannerAnnotationCheckbox.Checked.Value = DebugConfig.ShowScannerAnnotation;

        var showScannerAnnotationText = new TextWidget
        {
            Text = "Show Scanner Annotation",
            HorizontalTextAlignment = TextAlignment.Left
        };

        var showScannerAnnotation = new HorizontalGridWidget
        {
            Spacing = 8,
            Widgets = (showScannerAnnotationCheckbox, showScannerAnnotationText),
            Constraints = { Height = 32 }
        };
        // The gesture covers the whole row, so tapping either the label or the box flips the
        // shared flag and then re-syncs the checkbox from it; the checkbox has no handler of its
        // own.
        showScannerAnnotation.Gestures.Add(new DefaultButtonGesture(showScannerAnnotation)
        {
            Click = () =>
            {
                DebugConfig.ShowScannerAnnotation = !DebugConfig.ShowScannerAnnotation;
                showScannerAnnotationCheckbox.Checked.Value = DebugConfig.ShowScannerAnnotation;
            }
        });

        var fillCart = SecondaryButton("Fill Cart", () => OnFillCart(servicesContainer));
        
        var stack = new VerticalStackWidget
        {
            Padding = 15,
            Spacing = 15,
            Widgets = (sendTestReminder, showScannerAnnotation, fillCart),
            Gestures = { new UnfocusGesture(UnfocusAll) }
        };

        var scroll = new ScrollWidget { Content = stack };
        
        var content = new VerticalGridWidget
        {
            Widgets = (menu, scroll)
        };        

        // Each call appends a section after the three controls, in this order: rate app,
        // notifications, deeplinks, affiliate data, log.
        LoadRateApp(servicesContainer, stack);
        LoadNotifications(servicesContainer, stack);
        LoadDeeplinks(servicesContainer, stack);
        LoadAfk(affilateInitialFeature, servicesContainer, stack);
        LoadIntents(servicesContainer, stack);

        // The background is listed first and the content after it; _loading and _noInternet are
        // inherited from the base page.
        Widgets = (background, content, _loading, _noInternet);
    }

    /// <summary>
    /// Adds five fixed ISBNs with quantity 1 and a fixed condition, edition and save state; the
    /// Contains check skips any already in the cart, so repeated taps leave one entry per ISBN.
    /// </summary>
    void OnFillCart(MisalioServicesContainer servicesContainer)
    {
        var fillIsbns = new[]
        {
            ISBN13.Parse("9780062457714"),
            ISBN13.Parse("9781915454287"),
            ISBN13.Parse("9780451470799"),
            ISBN13.Parse("9781416936473"),
            ISBN13.Parse("9780451526342")
        };
        
        foreach (var isbn in fillIsbns)
        {
            if (!servicesContainer.Cart.Contains(isbn))
                servicesContainer.Cart.Add(new CartItem2(isbn, 1, ConditionTypes.VeryGood, EditionTypes.Unspecified, CartStateSave.Search));
        }
    }

    internal void SendTestReminder()
    {
        // Schedules one local notification 30 seconds from now whose data pairs reminder_action
        // with cart_abandoned; every tap passes the same id, test_local_notification.
        var notification = new LocalNotificationRequest("test_local_notification", "Test local notification", "Local notification for test 'cart_abandoned'", 
            DateTimeOffset.Now.AddSeconds(30), [new("reminder_action", "cart_abandoned")]);
        _servicesContainer.Notifications.Schedule(notification);
    }

    /// <summary>
    /// Every debug action button shares the Secondary style and a 46-unit height.
    /// </summary>
    private static ButtonWidget SecondaryButton(string title, Action action)
    {
        return new ButtonWidget
        {
            StyleId = "Secondary",
            Text = title,
            Constraints = { Height = 46 },
            ClickAction = action.Invoke
        };
    }

    /// <summary>
    /// Wraps the section name in dashes, e.g. notifications becomes '------- notifications
    /// -------'.
    /// </summary>
    private static AWidget HeadertItem(string text)
    {
        return TextItem($"------- {text} -------");
    }
    
    /// <summary>
    /// Produces a left-aligned multiline text inside a stack; tapping the stack calls WrapText2 on
    /// that text.
    /// </summary>
    private static AWidget TextItem(string text)
    {
        var widget = new TextWidget()
        {
            Multiline = true,
            Text = text,
            HorizontalTextAlignment = TextAlignment.Left
        };
        widget.AutoWrap();
        return new VerticalStackWidget
        {
            Widgets = widget,
            Gestures = { new SimpleClickGesture(() => widget.WrapText2()) }
        };
    }

    private static void LoadNotifications(MisalioServicesContainer servicesContainer, VerticalStackWidget stack)
    {
        // Copying stack.Widgets keeps the sections already appended; replacing the whole list is
        // how new children get added.
        var widgets = new List<AWidget>(stack.Widgets);
        widgets.Add(HeadertItem("notifications"));
        // Reactions are listed before scheduled notifications, and each item is shown in its
        // string form.
        foreach (var reaction in servicesContainer.Notifications.NotificationReactions)
        {
            widgets.Add(TextItem($"reaction: {reaction}"));
        }
        foreach (var notification in servicesContainer.Notifications.ScheduledLocalNotifications)
        {
            widgets.Add(TextItem($"scheduled: {notification}"));
        }      
        stack.Widgets = widgets.ToImmutableList();
    }

    private static void LoadDeeplinks(MisalioServicesContainer servicesContainer, VerticalStackWidget stack)
    {
        var widgets = new List<AWidget>(stack.Widgets);
        widgets.Add(HeadertItem("deeplinks"));
        foreach (var link in servicesContainer.Deeplink.Links)
        {
            widgets.Add(TextItem($"deeplink: {link}"));
        }
        stack.Widgets = widgets.ToImmutableList();
    }

    private static void LoadAfk(AffilateInitialFeature affilateInitialFeature, MisalioServicesContainer servicesContainer, VerticalStackWidget stack)
    {
        var widgets = new List<AWidget>(stack.Widgets);
        widgets.Add(HeadertItem("afk"));
        // Each value is read once here, so the page shows affiliate data as of opening; market ref
        // is quoted so leading or trailing spaces stay visible.
        widgets.Add(TextItem("afk: " + affilateInitialFeature.GetAfk()));
        widgets.Add(TextItem($"afk time: {affilateInitialFeature.UpdateTime}"));
        widgets.Add(TextItem("traffic source: " + affilateInitialFeature.GetTrafficSource()));
        widgets.Add(TextItem("market ref: '" + servicesContainer.Config.MarketRef + "'"));
        stack.Widgets = widgets.ToImmutableList();
    }

    private static void LoadIntents(MisalioServicesContainer servicesContainer, VerticalStackWidget stack)
    {
        var widgets = new List<AWidget>(stack.Widgets);
        widgets.Add(HeadertItem("log"));
        // The header says log, while each line comes from the lifecycle service's DebugLog.
        foreach (var line in servicesContainer.AppLifecycle.DebugLog)
        {
            widgets.Add(TextItem("log: " + line));
        }
        stack.Widgets = widgets.ToImmutableList();
    }

    private static void LoadRateApp(MisalioServicesContainer servicesContainer, VerticalStackWidget stack)
    {
        var widgets = new List<AWidget>(stack.Widgets);
        widgets.Add(HeadertItem("rate app"));
        
        // Read once, so every difference printed by FormatTime is relative to the moment the page
        // was built.
        var currentTimestamp = Cfg.CurentTimestamp;
        var cfg = servicesContainer.Config;
        
        widgets.Add(TextItem($"rate app: IsReviewed: {cfg.IsReviewed}"));
        widgets.Add(TextItem("rate app: ReviewEnabledTimestamp: " + FormatTime(cfg.ReviewEnabledTimestamp)));
        widgets.Add(TextItem("rate app: LastNotNowTimestamp: " + FormatTime(cfg.LastNotNowTimestamp)));
        widgets.Add(TextItem($"rate app: CurentTimestamp: {currentTimestamp}"));
        // This value is fixed text and is not read from the config.
        widgets.Add(TextItem("rate app: ExpireNotNowAfterSeconds: 2592000"));
        
        // The button runs the local ResetRateApp, which captures cfg.
        widgets.Add(SecondaryButton("RESET RATEAPP", ResetRateApp));
        
        stack.Widgets = widgets.ToImmutableList();

        // Prints the stored value and its offset from now, e.g. time 1000 with currentTimestamp
        // 1600 gives '1000 (-600)'; a zero timestamp shows the negative of the current time.
        string FormatTime(long time) => $"{time} ({time - currentTimestamp})";

        // Clears the reviewed flag and both timestamps in the config; the text items above were
        // built earlier and keep their old values until the page is created again.
        void ResetRateApp()
        {
            cfg.IsReviewed = false;
            cfg.ReviewEnabledTimestamp = 0;
            cfg.LastNotNowTimestamp = 0;
        }
    }
}
