/*
 * Checks the layout rules of the widget tree: setting a container's size lays its children out at
 * once, stacks and grids place rows by order, spacing, padding and margins, overflow places by
 * edges and centres, and text sizes itself through its font. FixedFont makes text sizes exact, so
 * each expected position can be worked out by hand. WidgetBindingTests covers when subscriptions
 * fire and how a two-way binding follows the widget it selects. WidgetGestureTests feeds raw
 * finger events to a button's gestures to show when a click counts.
 */
using CalroVio.NewPages;
using Utils;
using Widgets.Core;
using Widgets.Ext;
using Xunit;

namespace RenraRa.Tests;

/// <summary>
/// The layout rules the pages rely on, each checked through a laid-out tree.
/// </summary>
public class WidgetLayoutTests
{
    /// <summary>
    /// Every glyph is half the font size wide and a line is the font size high.
    /// </summary>
    private class FixedFont : IFont
    {
        /// <summary>
        /// With size 10, "abcd" measures 4 × 5 = 20 wide and 10 high.
        /// </summary>
        public (float W, float H) MeasureText2(string text, float size) => (text.Length * size / 2, size);
    }

    /// <summary>
    /// Only the height is fixed; the width comes from the parent.
    /// </summary>
    private static BorderWidget Box(float height) => new BorderWidget { Constraints = { Height = height } };

    [Fact]
    public void StackPlacesRowsWithSpacingPaddingMarginsAndTakesTheirExtent()
    {
        var first = Box(20);
        // With CollapseInvisible set, this row takes neither space nor spacing.
        var hidden = new BorderWidget { Visible = false, Constraints = { Height = 50 } };
        var pulledUp = Box(10);
        pulledUp.Constraints.Top = -5;
        var listedLast = Box(7);
        // Order 0 sorts this row after the first row and ahead of the other two.
        listedLast.Constraints.Order = 0;
        var stack = new VerticalStackWidget
        {
            Padding = (10, 4, 10, 6),
            Spacing = 8,
            CollapseInvisible = true,
            Widgets = { first, hidden, pulledUp, listedLast },
        };
        // Setting the width lays out the stack at once; rows get 100 − 10 − 10 = 80 of width.
        stack.Width = 100;

        // Order 0 ties with the first row's index 0 and sorts after it, before the rest.
        Assert.Equal(new Vector2(10, 4), first.Position);
        Assert.Equal(new Vector2(80, 20), first.Size);
        Assert.Equal(new Vector2(10, 32), listedLast.Position);
        // The hidden row takes neither space nor spacing; the negative margin pulls the row up.
        Assert.Equal(new Vector2(10, 42), pulledUp.Position);
        // 4 + 20 + 8 + 7 + 8 − 5 + 10 + 6 = 58: top padding, rows, spacing, the −5 margin and
        // bottom padding.
        Assert.Equal(58, stack.Height);

        // A constraint changed later relays out the stack at once.
        first.Constraints.Height = 30;
        // The first row grows by 10, so the stack goes from 58 to 68.
        Assert.Equal(68, stack.Height);
    }

    [Fact]
    public void StackAlignsSizedRowsAcrossAndCentresThoseWithoutAnEdge()
    {
        // Width 30 with Right 5 puts x at 100 − 5 − 30 = 65.
        var right = new BorderWidget { Constraints = { Size = (30, 10), Right = 5 } };
        // No horizontal edge is set, so the content width of 40 is centred: (100 − 40) / 2 = 30,
        // below the 10-high first row.
        var centred = new HorizontalStackWidget { Widgets = { new BorderWidget { Constraints = { Width = 40 } } }, Constraints = { Height = 10 } };
        var stretched = Box(10);
        var stack = new VerticalStackWidget { Widgets = { right, centred, stretched } };
        stack.Width = 100;

        Assert.Equal(new Vector2(65, 0), right.Position);
        // A stack along its own direction keeps the extent of its content.
        Assert.Equal(new Vector2(30, 10), centred.Position);
        Assert.Equal(40, centred.Width);
        // A row without width or edge stretches to the stack's full width.
        Assert.Equal(new Vector2(100, 10), stretched.Size);
    }

    [Fact]
    public void GridSharesTheSpaceLeftAmongRowsWithoutSize()
    {
        var menu = Box(40);
        var content = new BorderWidget { Constraints = { Order = 10 } };
        var shadow = new BorderWidget { Constraints = { Height = 15, Top = 0, Bottom = -15 } };
        var footer = new BorderWidget { Constraints = { Height = 30, Order = 11 } };
        var grid = new VerticalGridWidget { Widgets = { menu, content, shadow, footer } };
        // The rows without a height share what is left: 200 − 40 − 30 = 130 goes to content.
        grid.Size = (100, 200);

        // The shadow sorts before the Order 10 content and hangs over it without taking space.
        Assert.Equal(40, shadow.Position.Y);
        // Content starts under the 40-high menu; the shadow's −15 bottom cancels its own height of
        // 15.
        Assert.Equal((40f, 130f), (content.Position.Y, content.Height));
        Assert.Equal(170, footer.Position.Y);

        // Two tiles share 210 minus one spacing of 10, so each is 100 wide.
        var tiles = new HorizontalGridWidget { Spacing = 10, CollapseInvisible = true, Widgets = { new BorderWidget(), new BorderWidget() } };
        tiles.Size = (210, 50);
        Assert.Equal(100, tiles.Widgets.First().Width);
        tiles.Widgets.First().Visible = false;
        // Hiding the first tile with CollapseInvisible gives the last one the whole 210 from x 0.
        Assert.Equal(new Vector2(0, 0), tiles.Widgets.Last().Position);
        Assert.Equal(210, tiles.Widgets.Last().Width);
    }

    [Fact]
    public void OverflowPlacesByEdgesNegativeEdgesCentresAndActualSizes()
    {
        var fill = new BorderWidget();
        var between = new BorderWidget { Constraints = { LeftRight = 10, Top = -6 } };
        var pinned = new BorderWidget { Constraints = { Size = (20, 20), Right = 10, Bottom = 14 } };
        var below = new BorderWidget { Constraints = { Height = 30, Bottom = -30 } };
        var centred = new BorderWidget { Constraints = { Size = (48, 5), Top = 8 } };
        var actual = new BorderWidget { Constraints = { UseActualWidth = true, UseActualHeight = true, Right = 0 } };
        actual.Size = (25, 12);
        // Padding (−15, 0) widens the area to x −15 through 115, so fill becomes 130 wide.
        var overflow = new OverflowWidget { Padding = (-15, 0), Widgets = { fill, between, pinned, below, centred, actual } };
        overflow.Size = (100, 68);

        Assert.Equal((new Vector2(-15, 0), new Vector2(130, 68)), (fill.Position, fill.Size));
        // LeftRight 10 gives −15 + 10 = −5 and 130 − 20 = 110; Top −6 with no bottom edge
        // stretches 68 + 6 = 74 high.
        Assert.Equal((new Vector2(-5, -6), new Vector2(110, 74)), (between.Position, between.Size));
        // 115 − 10 − 20 = 85 across and 68 − 14 − 20 = 34 down.
        Assert.Equal(new Vector2(85, 34), pinned.Position);
        // Bottom −30 with height 30 places it just below the area, at 68.
        Assert.Equal(68, below.Position.Y);
        // Without a horizontal edge the 48 width is centred: −15 + (130 − 48) / 2 = 26.
        Assert.Equal(new Vector2(26, 8), centred.Position);
        // The set size 25 × 12 is kept; Right 0 gives 115 − 25 = 90, and with no vertical edge it
        // is centred at (68 − 12) / 2 = 28.
        Assert.Equal((new Vector2(90, 28), new Vector2(25, 12)), (actual.Position, actual.Size));
    }

    [Fact]
    public void TextHugsAndWrapsThroughItsFont()
    {
        var font = new FixedFont();
        // AutoHug sizes the label to its measured text, 4 × 5 by 10, and follows later text
        // changes: 6 × 5 = 30.
        var label = new TextWidget { Font = font, FontSize = 10, Text = "abcd" }.AutoHug();
        Assert.Equal(new Vector2(20, 10), label.Size);
        label.Text = "abcdef";
        Assert.Equal(30, label.Width);

        // AutoWrap wraps to the width it is given; each word is 15 wide and "aaa bbb" is 35.
        var wrapped = new TextWidget { Font = font, FontSize = 10, Multiline = true, Text = "aaa bbb ccc", Constraints = { UseActualHeight = true } }.AutoWrap();
        var stack = new VerticalStackWidget { Widgets = { wrapped } };
        stack.Width = 30;
        // At width 30, "aaa bbb" does not fit, so each word takes a line: 3 × 10.
        Assert.Equal(30, wrapped.Height);
        Assert.Equal(30, stack.Height);
        stack.Width = 40;
        // At width 40, "aaa bbb" fits on one line, leaving two lines.
        Assert.Equal(20, stack.Height);
        // OnVisual yields one text unit per wrapped line.
        var lines = wrapped.OnVisual(40, 20).Cast<TextUnit>().Select(it => it.Text);
        Assert.Equal(new[] { "aaa bbb", "ccc" }, lines);
    }

    [Fact]
    public void RootFillsWithContentAndScrollKeepsContentHeight()
    {
        var stack = new VerticalStackWidget { Widgets = { Box(500) } };
        var scroll = new ScrollWidget { Content = stack };
        var page = new OverflowWidget { Widgets = { scroll } };
        var root = new RootWidget { Content = page };
        root.Size = (360, 640);

        Assert.Equal(new Vector2(360, 640), page.Size);
        // The page fills the root's 360 × 640, but content in a scroll keeps its own 500 height.
        Assert.Equal(new Vector2(360, 500), stack.Size);
    }

    [Fact]
    public void BottomSheetSitsOnTheBottomAtItsStacksHeight()
    {
        var modal = new ModalBottomWidget { Content = Box(100) };
        modal.Size = (360, 640);
        // The panel is the modal's last child.
        var panel = (OverflowWidget)modal.Widgets.Last();

        // 29 + 100 + 24 of stack padding.
        Assert.Equal(153, panel.Height);
        // Sits on the bottom edge: 640 − 153 = 487.
        Assert.Equal(640 - 153, panel.Position.Y);
    }
}

/// <summary>
/// Subscribe and SubscribeToChanges, callbacks and two-way bindings.
/// </summary>
public class WidgetBindingTests
{
    [Fact]
    public void SubscribeRunsAtOnceSubscribeToChangesOnlyOnChange()
    {
        var value = new BindableValue<int>(1);
        var seen = new List<string>();
        // Subscribe fires at once with 1 and returns a handle that ends the subscription.
        var now = value.Subscribe(it => seen.Add($"s{it}"));
        value.SubscribeToChanges(it => seen.Add($"c{it}"));
        // Setting the same value fires nothing.
        value.Value = 1;
        value.Value = 2;
        // After this only the change subscription sees 3.
        now.Dispose();
        value.Value = 3;

        Assert.Equal(new[] { "s1", "s2", "c2", "c3" }, seen);
    }

    [Fact]
    public void CallbackAddReturnsAHandleThatRemovesTheHandler()
    {
        var callback = new BindableCallback();
        int fired = 0;
        // Add returns a handle whose Dispose removes this handler again.
        var handle = callback.Add(() => fired++);
        callback.Fire();
        handle.Dispose();
        callback.Fire();

        Assert.Equal(1, fired);
    }

    [Fact]
    public void TwoWayBindingFollowsTheWidgetAndDoesNotEchoViewValues()
    {
        var first = new ScrollWidget();
        var second = new ScrollWidget { ScrollYValue = { Value = 40 } };
        var widget = new BindableValue<ScrollWidget>(null!);
        var toView = new List<float>();
        // The selector picks the ScrollYValue of whichever widget is bound, and toView receives
        // its values.
        var binding = new TwoWayBinding<ScrollWidget, float>(widget, it => it.ScrollYValue, toView.Add);

        // With no widget bound yet, the view value goes nowhere.
        binding.SetValueFromView(5);
        widget.Value = first;
        // A value from the view is not sent back through toView.
        binding.SetValueFromView(12);
        first.ScrollYValue.Value = 20;
        // Binding another widget sends that widget's current value, 40.
        widget.Value = second;
        // The old widget is unbound, so 30 is not forwarded.
        first.ScrollYValue.Value = 30;

        Assert.Equal(new float[] { 0, 20, 40 }, toView);
        Assert.Equal(30, first.ScrollYValue.Value);
    }
}

/// <summary>
/// A button's click gesture, as a container view feeds it touches.
/// </summary>
public class WidgetGestureTests
{
    [Fact]
    public void ButtonClicksWhenTheFingerComesUpInsideOnly()
    {
        int commands = 0, clicks = 0;
        // ClickAction and OnClick are counted separately, and both run once.
        var button = new ButtonWidget { ClickAction = () => clicks++ }.OnClick(() => commands++);
        button.Size = (100, 40);
        // Each event goes to every gesture recognizer of the button.
        void Touch(AGestureEvent e) => button.Gestures.ForEach(it => it.OnEvent(e));

        Touch(new FingerDownEvent(10, 10, -1));
        // Down and up inside 100 × 40 make the one click.
        Touch(new FingerUpEvent(90, 30, -1));
        Touch(new FingerDownEvent(10, 10, -1));
        // The finger comes up at x 120, outside the button, so nothing fires.
        Touch(new FingerUpEvent(120, 30, -1));
        Touch(new FingerDownEvent(10, 10, -1));
        // A cancel ends the press, so the following up fires nothing.
        Touch(new FingerCancelEvent(10, 10, -1));
        Touch(new FingerUpEvent(10, 10, -1));

        Assert.Equal((1, 1), (commands, clicks));
    }
}
