using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Services;
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages;

/// <summary>
/// A page with the overlays that every page shares: loading, no internet, an in-page alert and a
/// host for the rate-app prompt. The base only builds them; each page puts them last in its
/// Widgets, so they draw over it and take its taps while shown.
/// </summary>
public class DefaultPageWidgetBase : PageWidgetBase
{
    protected readonly AWidget _loading;
    protected readonly AWidget _noInternet;
    protected readonly AWidget _alert;
    protected readonly AWidget _reviewHost = new OverflowWidget();

    private readonly ImageRepository _imageRepository;
    private readonly VerticalStackWidget _alertCard = Card();

    public DefaultPageWidgetBase(ImageRepository imageRepository, IPlatformInfo? platformInfo = null)
    {
        _imageRepository = imageRepository;
        _loading = new PopupWidget3Base(Card(Label("Loading…", imageRepository.OpenSans600))) { Visible = false };
        _noInternet = new PopupWidget3Base(Card(
            Label("No internet connection", imageRepository.OpenSans600),
            Label("Check your connection and try again.", imageRepository.OpenSans400),
            Button("OK", () => NoInternet = false))) { Visible = false };
        _alert = new PopupWidget3Base(_alertCard) { Visible = false };
    }

    public bool Loading { get => _loading.Visible; set => _loading.Visible = value; }

    public bool NoInternet { get => _noInternet.Visible; set => _noInternet.Visible = value; }

    /// <summary>
    /// Shows the alert over the page; the task completes when its button is tapped. A new alert
    /// replaces one still shown.
    /// </summary>
    public Task DisplayAlert(string? title, string message, string cancel) => ShowAlert(new AlertDefinition
    {
        Messages1 = title == null ? null : new[] { title },
        Messages2 = new[] { message },
        Button1 = cancel,
    });

    /// <summary>
    /// Completes with the label of the button tapped.
    /// </summary>
    private Task<string> ShowAlert(AlertDefinition alert)
    {
        var tapped = new TaskCompletionSource<string>();
        var items = (alert.Messages1 ?? []).Select(it => (AWidget)Label(it, _imageRepository.OpenSans600))
            .Concat((alert.Messages2 ?? []).Select(it => Label(it, _imageRepository.OpenSans400)))
            .Concat(new[] { alert.Button1, alert.Button2 }.OfType<string>().Select(it => Button(it, () =>
            {
                _alert.Visible = false;
                tapped.TrySetResult(it);
            })));
        _alertCard.Widgets = items.ToImmutableList();
        _alert.Visible = true;
        return tapped.Task;
    }

    /// <summary>
    /// Takes the focus from every input of the page, which closes the keyboard and commits what
    /// was typed.
    /// </summary>
    protected void UnfocusAll()
    {
        foreach (var input in Descendants(this).OfType<TextInputWidget>())
        {
            input.Focused = false;
        }
    }

    /// <summary>
    /// Scrolls an input of the scroll area to near its top when it takes the focus, so the
    /// keyboard that opens does not cover it. Covers the inputs the area holds now.
    /// </summary>
    protected void AutoScrollToFocusedInputs(ScrollWidget scroll)
    {
        foreach (var input in Descendants(scroll).OfType<TextInputWidget>())
        {
            input.FocusedValue.SubscribeToChanges(focused =>
            {
                if (focused && WidgetUtils.TryProjectWidget(input, scroll, scroll, out var at))
                {
                    float most = Math.Max(0, (scroll.Content?.Height ?? 0) - scroll.Height);
                    scroll.ScrollYValue.Value = Math.Clamp(scroll.ScrollYValue.Value + at.Y - 20, 0, most);
                }
            });
        }
    }

    private static IEnumerable<AWidget> Descendants(AWidget root) =>
        root.InnerWidgets.SelectMany(it => Descendants(it).Prepend(it));

    private static VerticalStackWidget Card(params AWidget[] items) => new()
    {
        Padding = 20,
        Spacing = 12,
        Constraints = { LeftRight = 30 },
        Widgets = items.ToImmutableList(),
    };

    private static TextWidget Label(string text, IFont font) => new TextWidget
    {
        Text = text,
        Font = font,
        FontSize = 16,
        TextColor = ImageRepository.ColorBlackText80,
        Multiline = true,
    }.AutoWrap();

    private static ButtonWidget Button(string text, Action action) => new()
    {
        StyleId = "Primary",
        Text = text,
        Constraints = { Height = 46 },
        ClickAction = action,
    };
}
