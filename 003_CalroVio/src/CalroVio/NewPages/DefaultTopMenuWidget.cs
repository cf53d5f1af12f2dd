/*
 * Draws a rounded blue bar with a white title and an optional back button at its lower left, each
 * ContentHeight tall. The back button stays out of Widgets until BackArrowAction is set. That
 * setter removes the button and appends it again, so repeated sets keep one copy, placed last.
 */
using System.Linq;
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages;

internal class DefaultTopMenuWidget : TopMenuBaseWidget
{
    public const float ContentHeight = 44;
    readonly TextWidget _title;
    readonly ButtonWidget _backButton;

    public string Title
    {
        get => _title.Text;
        set => _title.Text = value;
    }

    public System.Action? BackArrowAction
    {
        set
        {
            Widgets = Widgets.Where(it => it != _backButton).Concat(new ButtonWidget[] {_backButton}).ToImmutableList();
            // A null value still adds the button, with no click action.
            _backButton.ClickAction = value;
        }
    }

    public DefaultTopMenuWidget(ImageRepository imageRepository)
    {
        var topBorder = new BorderWidget { FillColor = ImageRepository.ColorBlueMain, Radius = 6, Constraints = { Top = -DefaultContentPageLayoutWidget.FixMenuRadius } };

        _title = new TextWidget
        {
            TextColor = (255, 255, 255),
            FontSize = 17,
            Font = imageRepository.OpenSans600,
            Constraints = { Height = ContentHeight, Bottom = 0}
        };
        
        _backButton = new ButtonWidget
        {
            IconSize = (24f, 24f),
            Icon = imageRepository.GetImage("menu_back_arrow.png"),
            Constraints = { Left = 0, Bottom = 0, Size = (ContentHeight, ContentHeight)}
        };

        Widgets = (topBorder, _title);
    }
}
