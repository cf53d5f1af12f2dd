using Android.App;
using Android.OS;
using Android.Test;
using Android.Views;
using Widgets.Browser.Droid;
using Widgets.Camera;
using Widgets.Camera2.Droid;
using Widgets.Core;
using Widgets.Droid;
using Widgets.Ext;
using Xunit;

namespace RenraRa.Tests;

/// <summary>
/// Shows WidgetViewTests' root widget the way the widget library hosts a window: one view factory
/// with the modules registered, and the single-window host setting the root view as content.
/// </summary>
public class WidgetTestActivity : Activity
{
    internal static RootWidget Root = new RootWidget();

    protected override void OnCreate(Bundle? savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        var factory = new ViewFactory(this);
        Camera2WidgetModule.Register(factory);
        BrowserWidgetModule.Register(factory);
        new SingleWindowHost(this, factory).ShowWindow(Root);
    }
}

/// <summary>
/// Widget trees shown through the Android views: placement, touches, text input and the camera.
/// </summary>
[Collection("Phone")]
public class WidgetViewTests : IDisposable
{
    private readonly PhoneDriver _driver = new PhoneDriver();

    private void Show(AWidget content)
    {
        WidgetTestActivity.Root = new RootWidget { Content = content };
        _driver.Start<WidgetTestActivity>();
    }

    /// <summary>
    /// Back closes the activity, which takes its views off the screen and releases the camera.
    /// </summary>
    public void Dispose() => _driver.SendKey(Keycode.Back);

    private static OverflowWidget Button(string text, Action onClick, float top)
    {
        var button = new OverflowWidget { Constraints = { Left = 10, Top = top, Size = (100, 50) }, Widgets = { new TextWidget { Text = text } } };
        button.Gestures.Add(new SimpleClickGesture(onClick));
        return button;
    }

    /// <summary>
    /// The view showing the widget, and its place and size on the screen in pixels.
    /// </summary>
    private (int X, int Y, int W, int H) ScreenBounds(AWidget widget)
    {
        View? Find(View view) => view is IWidgetView shown && shown.Widget == widget ? view
            : view is ViewGroup group ? Enumerable.Range(0, group.ChildCount).Select(i => Find(group.GetChildAt(i)!)).FirstOrDefault(v => v != null) : null;
        var found = Find(_driver.Activity!.Window!.DecorView)!;
        var (x, y) = (0, 0);
        for (var v = found; v != null; v = v.Parent as View)
        {
            (x, y) = (x + v.Left, y + v.Top);
        }
        return (x, y, found.Width, found.Height);
    }

    [Fact]
    public void TreeLandsAtItsPlacesInPixelsAndATapReachesTheContainersGesture()
    {
        var clicks = 0;
        var button = Button("Tap me", () => clicks++, 20);
        Show(new OverflowWidget { Padding = 5, Widgets = { button } });

        // Density 2: the button at (15, 25) dp, 100 x 50 dp.
        Assert.Equal((30, 50, 200, 100), ScreenBounds(button));
        _driver.TapText("Tap me");
        Assert.Equal(1, clicks);
    }

    [Fact]
    public void TypingAndFocusReachTheInputWidgetAndItsChangesReachTheField()
    {
        var input = new TextInputWidget { Hint = "Email", Constraints = { Top = 0, Height = 40 } };
        var reset = Button("Reset", () =>
        {
            input.Text = "changed";
            input.Focused = false;
        }, 100);
        Show(new OverflowWidget { Widgets = { input, reset } });

        _driver.TapText("Email");
        Assert.True(input.Focused);
        _driver.EnterText("reader@example.com");
        Assert.Equal("reader@example.com", input.Text);

        _driver.TapText("Reset");
        Assert.False(input.Focused);
        Assert.Contains(_driver.ScreenText(), line => line.EndsWith(" changed"));
    }

    [Fact]
    public void CameraWidgetReportsTheBarcodeInViewAndSwitchesTheTorch()
    {
        var scanner = new CameraScannerWidget { ScanMode = CameraScannerWidgetMode.Barcodes };
        var read = new List<string>();
        scanner.FrameValue.Subscribe(frame => read.AddRange(frame?.Detector?.Barcodes.Select(b => b.Value) ?? []));
        var flash = Button("Flash", () => scanner.Torch = !scanner.Torch, 0);
        Show(new OverflowWidget { Widgets = { scanner, flash } });

        _driver.PointCamera(PhoneProcess.Barcode);
        Assert.Contains("9780134685991", read);
        Assert.False(_driver.TorchOn);
        _driver.TapText("Flash");
        Assert.True(_driver.TorchOn);
    }
}
