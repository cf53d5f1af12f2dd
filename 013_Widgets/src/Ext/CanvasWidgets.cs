using System;
using System.Collections.Generic;
using Widgets.Core;

namespace Widgets.Ext
{
    /// <summary>
    /// A filled and/or stroked rounded rectangle over the whole widget: backgrounds, cards, badges,
    /// dividers. The stroke is drawn inside the bounds.
    /// </summary>
    public class BorderWidget : CanvasWidget
    {
        private RgbaColor _fillColor;
        private RgbaColor _strokeColor;
        private float _strokeThickness;
        private float _radius;

        public RgbaColor FillColor { get => _fillColor; set => Set(ref _fillColor, value); }
        public RgbaColor StrokeColor { get => _strokeColor; set => Set(ref _strokeColor, value); }
        public float StrokeThickness { get => _strokeThickness; set => Set(ref _strokeThickness, value); }
        public float Radius { get => _radius; set => Set(ref _radius, value); }

        /// <summary>
        /// Goes round clockwise from the end of the top-left corner; a corner is a quarter arc
        /// whose centre lies inside, to the right of the direction of travel.
        /// </summary>
        public override IEnumerable<AVisualUnit> OnVisual(double width, double height)
        {
            double inset = _strokeThickness / 2;
            double l = inset, t = inset, r = width - inset, b = height - inset;
            double radius = Math.Max(0, Math.Min(_radius, Math.Min(r - l, b - t) / 2));
            var segments = new List<ASegment>();
            void Side(double x, double y, double arcX, double arcY)
            {
                segments.Add(new Line(x, y));
                if (radius > 0)
                {
                    segments.Add(new Arc(arcX, arcY, radius, true, false));
                }
            }
            Side(r - radius, t, r, t + radius);
            Side(r, b - radius, r - radius, b);
            Side(l + radius, b, l, b - radius);
            Side(l, t + radius, l + radius, t);
            yield return new ShapeUnit((l + radius, t), _fillColor, segments.ToArray())
            {
                StrokeColor = _strokeColor,
                StrokeThickness = _strokeThickness,
            };
        }
    }

    public enum ImageAlignment
    {
        /// <summary>
        /// As large as fits while keeping the image's proportions, centred.
        /// </summary>
        Center,

        /// <summary>
        /// Stretched over the whole widget.
        /// </summary>
        Fit,
    }

    public class ImageWidget : CanvasWidget
    {
        private IImage? _image;
        private ImageAlignment _imageAlignment;

        public IImage? Image { get => _image; set => Set(ref _image, value); }
        public ImageAlignment ImageAlignment { get => _imageAlignment; set => Set(ref _imageAlignment, value); }

        public override IEnumerable<AVisualUnit> OnVisual(double width, double height)
        {
            if (_image == null || _image.PixelWidth == 0 || _image.PixelHeight == 0)
            {
                yield break;
            }
            if (_imageAlignment == ImageAlignment.Fit)
            {
                yield return new ImageUnit(_image, 0, 0, width, height);
                yield break;
            }
            double scale = Math.Min(width / _image.PixelWidth, height / _image.PixelHeight);
            double w = _image.PixelWidth * scale, h = _image.PixelHeight * scale;
            yield return new ImageUnit(_image, (width - w) / 2, (height - h) / 2, w, h);
        }
    }
}
