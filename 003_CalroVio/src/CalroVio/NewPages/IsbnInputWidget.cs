using System;
using Widgets.Ext;

namespace CalroVio.NewPages;

/// <summary>
/// A rounded search box for an ISBN or an order number; every edit is handed to onTextChanged.
/// </summary>
internal class IsbnInputWidget : OverflowWidget
{
    private readonly TextInputWidget _input;

    public TextInputWidget.InputTypes InputType { get => _input.InputType; set => _input.InputType = value; }

    public IsbnInputWidget(ImageRepository imageRepository, Action<string> onTextChanged)
    {
        _input = new TextInputWidget
        {
            Hint = "Order # or ISBN",
            TextColor = ImageRepository.ColorBlackText80,
            FontSize = 16,
            Font = imageRepository.OpenSans400,
            Constraints = { LeftRight = 10 }
        };
        _input.TextValue.SubscribeToChanges(onTextChanged);
        Widgets = (new BorderWidget { Radius = 6, FillColor = ImageRepository.ColorBlue_f2f5fa }, _input);
    }
}
