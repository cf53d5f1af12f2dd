/*
 * Renders a CanvasWidget by asking it for visual units at the view's current size and drawing each
 * shape, image or text unit on an Android canvas. Coordinates arrive in density-independent units
 * and are multiplied by the factory density. Binding a new widget replaces all subscriptions, and
 * any later visual change invalidates the view so OnDraw runs again. Shapes become Android Paths,
 * where endpoint-style arcs are converted to the centre-and-sweep form that Path.ArcTo expects. A
 * single Paint is reconfigured for each fill, stroke or text draw.
 */
using Android.Content;
using Android.Graphics;
using System;
using Utils;
using Widgets.Core;

namespace Widgets.Droid
{
    class CanvasWidgetView : Android.Views.View, IWidgetView
    {
        private readonly ViewFactory _factory;

        public Android.Views.View AndroidView => this;
        public AWidget Widget { get => WidgetValue.Value; set => WidgetValue.Value = (CanvasWidget)value; }
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        public readonly BindableValue<CanvasWidget> WidgetValue = new BindableValue<CanvasWidget>(null!);
        private readonly Paint _paint = new Paint();
        private readonly Paint _imagePaint = new Paint(PaintFlags.AntiAlias | PaintFlags.FilterBitmap);

        public CanvasWidgetView(ViewFactory factory)
            : base(factory.Context)
        {
            _factory = factory;
            // Starts at zero size; OnDraw reads the drawing size back from these layout
            // parameters.
            this.LayoutParameters = new Android.Widget.FrameLayout.LayoutParams(0, 0);
            SetLayerType(Android.Views.LayerType.Hardware, null);

            WidgetValue.Changed += OnWidgetChanged;
        }

        private void OnWidgetChanged()
        {
            // Old subscriptions are dropped before the new widget is checked, so binding null
            // fully detaches the view.
            _disposables.Clear();
            var widget = WidgetValue.Value;
            if (widget == null)
            {
                return;
            }

            this.BasicSubscriptions(widget, _factory, _disposables);

            _disposables.Add(widget.VisualValue.Subscribe(OnVisualChanged));
        }

        private void OnVisualChanged()
        {
            Invalidate();
        }

        private Path BuildPath(ShapeUnit shape)
        {
            var density = _factory.Density;
            var path = new Path();
            // The current point is tracked in density-independent units, because an arc needs its
            // start point, and Path does not expose it.
            var (cx, cy) = shape.StartPoint;
            path.MoveTo((float)shape.StartPoint.X * density, (float)shape.StartPoint.Y * density);
            foreach (var segment in shape.Segments)
            {
                if (segment is Polyline polyline)
                {
                    foreach (var point in polyline.Points)
                    {
                        path.LineTo((float)point.X * density, (float)point.Y * density);
                        (cx, cy) = point;
                    }
                }
                else if (segment is Line line)
                {
                    path.LineTo((float)line.Point.X * density, (float)line.Point.Y * density);
                    (cx, cy) = line.Point;
                }
                else if (segment is Arc arc)
                {
                    // Converts an endpoint arc to a circle. A radius shorter than half the chord
                    // is raised to half the chord: a chord of 10 with radius 3 becomes radius 5,
                    // offset 0, so the arc is a semicircle about the chord midpoint.
                    float r = (float)arc.Radius * density;
                    Vector2 start = (Vector2)(cx, cy) * density;
                    Vector2 end = (Vector2)arc.Point * density;
                    var delta = end - start;
                    float length = delta.Length();
                    if (r * 2 < length)
                    {
                        r = length / 2;
                    }
                    var center = (start + end) * 0.5f;
                    // Distance from the chord midpoint to the circle centre, by Pythagoras: r 5
                    // and chord 8 give offset 3.
                    var offset = (float)Math.Sqrt(r * r - length * length / 4);

                    // The centre lies on the perpendicular to the chord. Which side it takes
                    // depends on whether exactly one of IsRightSide and IsLargeArc is set.
                    var circleCenter = arc.IsRightSide != arc.IsLargeArc ? center - delta.Rotate90().Normalized() * offset : center + delta.Rotate90().Normalized() * offset;
                    var sweepAngle1 = (start - circleCenter).GetAngleDegrees();
                    var sweepAngle2 = (end - circleCenter).GetAngleDegrees();
                    // Adding 720 keeps the left side of % non-negative, since C# % keeps the sign
                    // of the dividend. For angles 350 and 10: r1 = (10-350+720)%360 = 20, r2 =
                    // 340.
                    var r1 = (sweepAngle2 - sweepAngle1 + 720) % 360;
                    var r2 = (sweepAngle1 - sweepAngle2 + 720) % 360;

                    // r1 and r2 are the two ways round the circle. A large arc takes the longer
                    // and a small arc the shorter; a negative sweep goes the other way. In the
                    // 20/340 example, a small arc sweeps 20 and a large one sweeps -340.
                    var angle = arc.IsLargeArc ? (r1 > r2 ? r1 : -r2) : (r1 < r2 ? r1 : -r2);
                    // With forceMoveTo false, Path adds a line from the current point to the arc
                    // start if they differ.
                    path.ArcTo(circleCenter.X - r, circleCenter.Y - r,
                        circleCenter.X + r, circleCenter.Y + r,
                        sweepAngle1,
                        angle,
                        false);

                    (cx, cy) = arc.Point;
                }
                else
                {
                    // Unknown segment types abort the whole draw; OnDraw catches and logs the
                    // exception.
                    throw new Exception($"segment not supported {segment}");
                }
            }
            if (shape.IsClosed)
            {
                path.Close();
            }
            return path;
        }

        /// <summary>
        /// Stroke width is given in density-independent units and scaled to pixels here.
        /// </summary>
        private Paint PrepareStrokePaint(RgbaColor color, float thickness)
        {
            _paint.Color = color.ToAndroidColor();

            _paint.StrokeWidth = thickness * _factory.Density;
            _paint.SetStyle(Paint.Style.Stroke);
            _paint.TextAlign = Paint.Align.Left;
            _paint.Flags = 0;
            _paint.AntiAlias = true;
            _paint.FilterBitmap = true;
            _paint.Dither = true;
            return _paint;
        }

        private Paint PrepareFillPaint(RgbaColor color)
        { 
            _paint.Color = color.ToAndroidColor();

            _paint.SetStyle(Paint.Style.Fill);
            _paint.TextAlign = Paint.Align.Left;
            _paint.Flags = 0;
            _paint.AntiAlias = true;
            _paint.FilterBitmap = true;
            _paint.Dither = true;
            return _paint;
        }

        protected override void OnDraw(Canvas canvas)
        {
            try
            {
                // The hardware layer keeps earlier content, so the canvas is cleared to
                // transparent before each frame.
                canvas.DrawColor(Color.Transparent, PorterDuff.Mode.Clear);
                float density = _factory.Density;
                // Layout sizes are pixels, so they are divided by density: 300 px at density 2
                // gives the widget 150 units to draw in.
                float widgetWidth = LayoutParameters!.Width / density;
                float widgetHeight = LayoutParameters.Height / density;
                var widget = WidgetValue.Value;
                if (widget == null)
                {
                    return;
                }
                var units = widget.OnVisual(widgetWidth, widgetHeight);
                foreach (var unit in units)
                {
                    if (unit is ShapeUnit shapeUnit)
                    {
                        bool drawStroke = shapeUnit.StrokeColor.A > 0 && shapeUnit.StrokeThickness > 0;
                        bool drawFill = shapeUnit.FillColor.A > 0;
                        // Shapes with neither a visible fill nor a positive, visible stroke are
                        // skipped without building a path.
                        if (!drawStroke && !drawFill)
                        {
                            continue;
                        }
                        var path = BuildPath(shapeUnit);
                        // Fill goes first so the stroke is drawn over its edge.
                        if (drawFill)
                        {
                            canvas.DrawPath(path, PrepareFillPaint(shapeUnit.FillColor));
                        }
                        if (drawStroke)
                        {
                            canvas.DrawPath(path, PrepareStrokePaint(shapeUnit.StrokeColor, (float)shapeUnit.StrokeThickness));
                        }
                    }
                    else if (unit is ImageUnit imageUnit)
                    {
                        // Only images made by this platform's ImageFactory can be drawn; others
                        // are skipped.
                        if (!(imageUnit.Image is Image image))
                        {
                            continue;
                        }
                        // Angles under 0.001 are treated as zero and drawn by mapping the whole
                        // bitmap onto the target rectangle.
                        if (Math.Abs(imageUnit.Angle) < 0.001)
                        {
                            canvas.DrawBitmap(image.Bitmap,
                                new Android.Graphics.Rect(0, 0, image.Bitmap.Width, image.Bitmap.Height),
                                new Android.Graphics.RectF((float)imageUnit.X * density, (float)imageUnit.Y * density, (float)(imageUnit.X + imageUnit.Width) * density, (float)(imageUnit.Y + imageUnit.Height) * density), _imagePaint);
                        }
                        else
                        {
                            var matrix = new Matrix();
                            // The bitmap is scaled to its target size, rotated by the negated
                            // angle about its top-left corner, and then moved to X,Y. Scaling must
                            // come first so the rotation turns the scaled image.
                            matrix.PostScale((float)imageUnit.Width * density / image.Bitmap.Width, (float)imageUnit.Height * density / image.Bitmap.Height);
                            matrix.PostRotate((float)(-imageUnit.Angle));
                            matrix.PostTranslate((float)imageUnit.X * density, (float)imageUnit.Y * density);
                            canvas.DrawBitmap(image.Bitmap, matrix, _imagePaint);
                        }
                    }
                    else if (unit is TextUnit textUnit)
                    {
                        var paint = PrepareFillPaint(textUnit.Color);
                        paint.TextSize = textUnit.TextSize * density;
                        // Canvas.DrawText places the text baseline at the given y, not its top.
                        canvas.DrawText(textUnit.Text, (float)textUnit.Position.X * density, (float)textUnit.Position.Y * density, paint);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine($"### {nameof(OnDraw)} | {e}");
            }
        }

        /// <summary>
        /// Calls to this method are removed unless DEBUG is defined.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private void ThrowDebugException(string message)
        {
            throw new Exception(message);
        }
    }
}
