using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages;

/// <summary>
/// A rounded box showing the chosen value with an arrow; a tap fires Command, and the caller opens
/// its own list.
/// </summary>
internal class DropdownWidget : OverflowWidget
{
    public readonly BindableCallback Command = new();

    private readonly TextWidget _text;

    public string Text { get => _text.Text; set => _text.Text = value; }

    public TextAlignment HorizontalTextAlignment { get => _text.HorizontalTextAlignment; set => _text.HorizontalTextAlignment = value; }

    public DropdownWidget(ImageRepository imageRepository)
    {
        var background = new ButtonWidget { BorderRadius = 6, BorderFillColor = ImageRepository.ColorBlue_f2f5fa };
        background.Command.Add(Command.Fire);
        _text = new TextWidget
        {
            TextColor = ImageRepository.ColorBlackText80,
            FontSize = 16,
            Font = imageRepository.OpenSans400,
            Ellipsize = true,
            // Right of 40 keeps long text off the arrow, which takes 10 plus 20.
            Constraints = { Left = 10, Right = 40 }
        };
        var arrow = new ImageWidget { Image = imageRepository.GetImage("arrow_down.png"), Constraints = { Size = (20, 20), Right = 10 } };
        Widgets = (background, _text, arrow);
    }
}
