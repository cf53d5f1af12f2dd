/*
 * Builds a fixed column of a heading, three numbered buybackTsteps and a link-style button, with
 * 12 units between items. The button reads OpenScannerCallback at click time, so the callback may
 * be set after construction, and a click does nothing while it is null.
 */
using System;
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages;

/// <summary>
/// The buyback steps, and a link that takes the user to the scanner to start.
/// </summary>
internal class HowDoesBuybackWorkWidget : VerticalStackWidget
{
    public Action OpenScannerCallback { get; set; }

    public HowDoesBuybackWorkWidget(ImageRepository imageRepository)
    {
        // Every line gets the same dark text colour, left alignment and wrapping; only the font
        // and size differ, with 20 for the heading and 16 for the steps.
        TextWidget Line(string text, IFont font, float size) => new TextWidget
        {
            Text = text,
            Font = font,
            FontSize = size,
            TextColor = ImageRepository.ColorBlackText80,
            HorizontalTextAlignment = TextAlignment.Begin,
            Multiline = true,
        }.AutoWrap();

        // The button takes its colour, font and size directly rather than from a registered style.
        var scan = new ButtonWidget
        {
            Text = "Scan your first book",
            TextColor = ImageRepository.ColorBlueMain,
            Font = imageRepository.OpenSans600,
            FontSize = 16,
            Constraints = { Height = 32 },
            ClickAction = () => OpenScannerCallback?.Invoke()
        };

        Spacing = 12;
        Widgets = (
            Line("How does buyback work?", imageRepository.OpenSans600, 20),
            Line("1. Scan the barcode of each book to see what we pay for it.", imageRepository.OpenSans400, 16),
            Line("2. Sell the books in your cart and ship them to us for free.", imageRepository.OpenSans400, 16),
            Line("3. Get paid by check or PayPal once they arrive.", imageRepository.OpenSans400, 16),
            scan);
    }
}
