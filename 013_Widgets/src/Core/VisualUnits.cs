using System.Collections.Generic;

namespace Widgets.Core
{
    /// <summary>
    /// One thing to paint, in dp from the top-left of the canvas widget.
    /// </summary>
    public abstract class AVisualUnit
    {
    }

    /// <summary>
    /// A path from StartPoint through its segments, filled and then stroked.
    /// </summary>
    public class ShapeUnit : AVisualUnit
    {
        public ShapeUnit((double X, double Y) startPoint, RgbaColor fillColor, params ASegment[] segments)
        {
            StartPoint = startPoint;
            FillColor = fillColor;
            Segments = segments;
        }

        public (double X, double Y) StartPoint { get; }
        public IReadOnlyList<ASegment> Segments { get; }
        public bool IsClosed { get; set; } = true;
        public RgbaColor FillColor { get; set; }
        public RgbaColor StrokeColor { get; set; }
        public double StrokeThickness { get; set; }
    }

    /// <summary>
    /// A piece of a shape's path; each one starts where the one before it ended.
    /// </summary>
    public abstract class ASegment
    {
    }

    public class Line : ASegment
    {
        public Line(double x, double y)
        {
            Point = (x, y);
        }

        public (double X, double Y) Point { get; }
    }

    public class Polyline : ASegment
    {
        public Polyline(params (double X, double Y)[] points)
        {
            Points = points;
        }

        public IReadOnlyList<(double X, double Y)> Points { get; }
    }

    /// <summary>
    /// A circular arc to Point, SVG style: of the two circles of that radius through both ends,
    /// IsRightSide and IsLargeArc pick the centre and which way round to go.
    /// </summary>
    public class Arc : ASegment
    {
        public Arc(double x, double y, double radius, bool isRightSide, bool isLargeArc)
        {
            Point = (x, y);
            Radius = radius;
            IsRightSide = isRightSide;
            IsLargeArc = isLargeArc;
        }

        public (double X, double Y) Point { get; }
        public double Radius { get; }
        public bool IsRightSide { get; }
        public bool IsLargeArc { get; }
    }

    /// <summary>
    /// An image stretched into the rectangle, turned by Angle degrees about its top-left corner.
    /// </summary>
    public class ImageUnit : AVisualUnit
    {
        public ImageUnit(IImage image, double x, double y, double width, double height, double angle = 0)
        {
            Image = image;
            X = x;
            Y = y;
            Width = width;
            Height = height;
            Angle = angle;
        }

        public IImage Image { get; }
        public double X { get; }
        public double Y { get; }
        public double Width { get; }
        public double Height { get; }
        public double Angle { get; }
    }

    /// <summary>
    /// One line of text; Position is the start of its baseline.
    /// </summary>
    public class TextUnit : AVisualUnit
    {
        public TextUnit(string text, (double X, double Y) position, float textSize, RgbaColor color)
        {
            Text = text;
            Position = position;
            TextSize = textSize;
            Color = color;
        }

        public string Text { get; }
        public (double X, double Y) Position { get; }
        public float TextSize { get; }
        public RgbaColor Color { get; }
    }
}
