/*
 * Popup frame layering a fog layer, a white rounded panel and a caller-supplied foreground; the
 * panel copies the foreground's position and size each time either changes.
 */
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages;

internal class PopupWidget3Base : OverflowWidget
{
    private readonly BorderWidget _fog;
    private readonly AWidget _foreground;
    private readonly BorderWidget _backgound;

    public PopupWidget3Base(AWidget foreground)
    {
        _foreground = foreground;

        // Sits first in the list, below the panel and the foreground.
        _fog = new BorderWidget { FillColor = 128u };

        _backgound = new BorderWidget
        {
            Radius = 15,
            FillColor = (255, 255, 255),
            Constraints =
            {
                UseActualWidth = true,
                UseActualHeight = true
            }
        };

        Gestures.Add(SimpleClickGesture.Empty);

        Widgets = (_fog, _backgound, foreground);

        // Both subscriptions are needed: a move alone or a resize alone each leaves the panel out
        // of place.
        foreground.PositionValue.Subscribe(UpdateBackground);
        foreground.SizeValue.Subscribe(UpdateBackground);
    }

    private void UpdateBackground()
    {
        _backgound.Position = _foreground.Position;
        _backgound.Size = _foreground.Size;
    }
}
