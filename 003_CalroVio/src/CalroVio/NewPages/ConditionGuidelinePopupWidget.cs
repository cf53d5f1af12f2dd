/*
 * Dark speech-bubble popup that holds a fixed condition message and a link that fires
 * OpenGuidelineCommand. MoveAtPosition takes an anchor rectangle in this widget's coordinate
 * space. It places the bubble just below or just above that rectangle and shows the matching up or
 * down pointer, centred on it. The popup starts hidden, and a tap anywhere on it hides it again.
 * The bubble also carries its own no-op click gesture, which gives taps on the bubble a handler of
 * their own.
 */
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages;

internal class ConditionGuidelinePopupWidget : OverflowWidget
{
    private const string MessageText =
        "Book shows visible signs of use, such as folded corners, markings, or highlighting. All pages are intact and fully readable. No water damage.";

    /// <summary>
    /// The bubble fill and both pointer triangles share this colour, so the pointer blends into the
    /// bubble.
    /// </summary>
    private static readonly RgbaColor BackgroundColor = 0x333333FFu;

    public readonly BindableCallback OpenGuidelineCommand = new();

    private readonly VerticalStackBorderWidget _stack;
    private readonly TriangleUpCanvas _triangleUp;
    private readonly TriangleDownCanvas _triangleDown;

    public ConditionGuidelinePopupWidget(ImageRepository imageRepository)
    {
        var messageLabel = new TextWidget
        {
            Multiline = true,
            Text = MessageText,
            TextColor = new RgbaColor(255, 255, 255),
            FontSize = 14,
            HorizontalTextAlignment = TextAlignment.Start,
            Constraints =
            {
                UseActualHeight = true
            }
        }.AutoWrap();

        var openLabel = new ButtonWidget
        {
            Text = "See condition guidelines",
            TextColor = ImageRepository.ColorBlueMain,
            FontSize = 14,
            Font = imageRepository.OpenSans600,
            HorizontalTextAlignment = TextAlignment.Start,
            Constraints =
            {
                Height = 20
            }
        }.OnClick(OpenGuidelineCommand.Fire);

        _triangleUp = new TriangleUpCanvas
        {
            Constraints =
            {
                Size = (14f, 12f),
                Left = 131,
                Bottom = 12
            }
        };
        _triangleDown = new TriangleDownCanvas
        {
            Constraints =
            {
                Size = (14f, 12f),
                Left = 131,
                Top = 12
            }
        };

        // The border is inset 12 at the top and bottom, which is the height of the pointer
        // triangles. The up and down pointers sit in those bands outside the rounded fill, while
        // the stack spans the full height.
        _stack = new VerticalStackBorderWidget
        {
            Border =
            {
                Radius = 6,
                FillColor = BackgroundColor,
                Constraints =
                {
                    TopBottom = 12
                }
            },
            Stack =
            {
                Padding = (12f, 0f),
                Widgets = new WidgetCollection(_triangleUp, messageLabel, openLabel, _triangleDown)
            },
            Constraints =
            {
                LeftRight = 15,
                UseActualHeight = true
            }
        };

        _stack.Gestures.Add(SimpleClickGesture.Empty);

        Widgets = _stack;

        Gestures.Add(new SimpleClickGesture(() => Visible = false));

        Visible = false;
    }

    /// <summary>
    /// Worked example: an anchor at X 100 with width 40, a stack left padding of 12, a stack X of
    /// 15 and a 14-wide triangle give offset 40/2 - 7 = 13. That makes left 100 - 12 - 15 + 13 =
    /// 86, which is the triangle's left edge inside the stack content.
    /// </summary>
    internal void MoveAtPosition(Vector2 position, Vector2 size)
    {
        var triangleOffset = size.X / 2 - _triangleUp.Width / 2;
        var left = position.X - _stack.Stack.Padding.Left - _stack.Position.X + triangleOffset;
        _triangleUp.Constraints.Left = left;
        _triangleDown.Constraints.Left = left;
        // If the anchor is in the upper half of this widget, the bubble goes 4 below it. Otherwise
        // the bubble's bottom is placed 4 above the anchor, using the stack's current height.
        if (position.Y < Height / 2)
        {
            _stack.Constraints.Top = position.Y + size.Y + 4;
            _triangleUp.Visible = true;
            _triangleDown.Visible = false;
        }
        else
        {
            _stack.Constraints.Top = position.Y - _stack.Height - 4;
            _triangleUp.Visible = false;
            _triangleDown.Visible = true;
        }
    }

    private class TriangleUpCanvas : CanvasWidget
    {
        public override IEnumerable<AVisualUnit> OnVisual(double width, double height)
        {
            yield return new ShapeUnit(
                (0d, height),
                BackgroundColor,
                new Line(width / 2, 0),
                new Line(width, height)
            );
        }
    }

    private class TriangleDownCanvas : CanvasWidget
    {
        public override IEnumerable<AVisualUnit> OnVisual(double width, double height)
        {
            yield return new ShapeUnit(
                (0d, 0d),
                BackgroundColor,
                new Line(width / 2, height),
                new Line(width, 0)
            );
        }
    }
}
