/*
 * Draws a vertical fade from TopColor to BottomColor as one-unit-tall filled strips, fixed at 15
 * units tall.
 */
using System.Collections.Generic;
using Widgets.Core;

namespace CalroVio.NewPages;

public class GradientWidget : CanvasWidget
{
    public RgbaColor TopColor = (0, 0, 0, 10);

    public RgbaColor BottomColor = (0, 0, 0, 0);

    public GradientWidget()
    {
        Constraints.Height = 15;
        Constraints.Top = 0;
        Constraints.Bottom = -15;
    }

    public override IEnumerable<AVisualUnit> OnVisual(double width, double height)
    {
        var renderHeight = Height;
        for (var i = 0; i < renderHeight; i++)
        {
            // Interpolation moves from TopColor on the first strip to BottomColor on the last.
            var color = TopColor.Lerp(BottomColor, i / (renderHeight - 1));
            float top = i;
            float bottom = i + 1;

            yield return new ShapeUnit((0, top), color,
                new Line(width, top),
                new Line(width, bottom),
                new Line(0, bottom)
            );
        }
    }
}
