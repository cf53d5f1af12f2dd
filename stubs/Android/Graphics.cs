// Stand-in for the Android platform: Android.Graphics (a canvas that records what is drawn, paints, paths, bitmaps).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StbImageSharp;

namespace Android.Graphics
{
    /// <summary>
    /// Imitates Android.Graphics without drawing pixels: Canvas records each draw as a Drawing box
    /// in screen pixels, moved by Translate and cut by ClipRect. Paint measures text with fixed
    /// ratios of TextSize, Path keeps only the box around its points, Matrix maps a bitmap's
    /// corners to a box, and Bitmap keeps only its size.
    /// </summary>
    public struct Color
    {
        public Color(int r, int g, int b, int a = 255)
        {
            (R, G, B, A) = ((byte)r, (byte)g, (byte)b, (byte)a);
        }

        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        public byte A { get; }

        public static Color White => new(255, 255, 255);
        public static Color Transparent => new(0, 0, 0, 0);

        public override string ToString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";
    }

    [Flags]
    public enum PaintFlags
    {
        AntiAlias = 1,
        FilterBitmap = 2,
    }

    /// <summary>Text is measured as a font whose glyphs average 0.55 of the text size.</summary>
    public class Paint : Java.Lang.Object
    {
        public Paint()
        {
        }

        public Paint(PaintFlags flags)
        {
            Flags = flags;
        }

        public Color Color { get; set; }
        public float StrokeWidth { get; set; }
        public Align TextAlign { get; set; }
        public PaintFlags Flags { get; set; }
        public bool AntiAlias { get; set; }
        public bool FilterBitmap { get; set; }
        public bool Dither { get; set; }
        public float TextSize { get; set; } = 12f;

        /// <summary>
        /// The style is ignored, so fill and stroke record the same; a real Paint switches between
        /// them.
        /// </summary>
        public void SetStyle(Style? style)
        {
        }

        public Typeface? SetTypeface(Typeface? typeface) => typeface;

        /// <summary>
        /// Fixed ratios of TextSize, not the typeface's own metrics: at TextSize 12, Top is -12.72
        /// and Bottom 3.24.
        /// </summary>
        public FontMetrics? GetFontMetrics() => new() { Top = -1.06f * TextSize, Bottom = 0.27f * TextSize };

        /// <summary>
        /// Every character counts as 0.55 of TextSize, so 10 characters at size 20 measure 110,
        /// whereas Android measures each glyph of the typeface.
        /// </summary>
        public float MeasureText(string text, int start, int end) => (end - start) * TextSize * 0.55f;

        public enum Style
        {
            Fill,
            Stroke,
        }

        public enum Align
        {
            Left,
            Center,
            Right,
        }

        public class FontMetrics : Java.Lang.Object
        {
            public float Top { get; set; }
            public float Bottom { get; set; }
        }
    }

    /// <summary>
    /// Records each draw in screen pixels, clipped to the views it is drawn in, so the screen can be
    /// read back as text, pictures and shapes.
    /// </summary>
    public class Canvas : Java.Lang.Object
    {
        private readonly Stack<(float X, float Y, RectF Clip)> _saved = new();
        private float _x;
        private float _y;
        private RectF _clip;

        internal Canvas(int width, int height)
        {
            _clip = new RectF(0, 0, width, height);
        }

        /// <summary>What was drawn, in order, as seen on the screen.</summary>
        public List<Drawing> Drawings { get; } = new();

        public int Save()
        {
            _saved.Push((_x, _y, _clip));
            return _saved.Count;
        }

        public void Restore() => (_x, _y, _clip) = _saved.Pop();

        public void Translate(float dx, float dy) => (_x, _y) = (_x + dx, _y + dy);

        public bool ClipRect(float left, float top, float right, float bottom)
        {
            _clip = new RectF(Math.Max(_clip.Left, left + _x), Math.Max(_clip.Top, top + _y),
                Math.Min(_clip.Right, right + _x), Math.Min(_clip.Bottom, bottom + _y));
            return _clip.Left < _clip.Right && _clip.Top < _clip.Bottom;
        }

        /// <summary>Clears, which leaves nothing to record.</summary>
        public void DrawColor(Color color, PorterDuff.Mode mode)
        {
        }

        public void DrawPath(Path path, Paint paint) => Add("path", null, path.Bounds, paint);

        public void DrawBitmap(Bitmap bitmap, Rect? src, RectF dst, Paint? paint) => Add("bitmap", bitmap.ToString(), dst, paint);

        public void DrawBitmap(Bitmap bitmap, Matrix matrix, Paint? paint) => Add("bitmap", bitmap.ToString(), matrix.Map(bitmap.Width, bitmap.Height), paint);

        public void DrawText(string text, float x, float y, Paint paint)
        {
            var width = paint.MeasureText(text, 0, text.Length);
            var left = x - width * (int)paint.TextAlign / 2;
            var metrics = paint.GetFontMetrics()!;
            Add("text", text, new RectF(left, y + metrics.Top, left + width, y + metrics.Bottom), paint);
        }

        public void DrawRect(Rect r, Paint paint) => Add("rect", null, new RectF(r.Left, r.Top, r.Right, r.Bottom), paint);

        private void Add(string kind, string? text, RectF r, Paint? paint)
        {
            var (left, top, right, bottom) = (r.Left + _x, r.Top + _y, r.Right + _x, r.Bottom + _y);
            if (right >= _clip.Left && left <= _clip.Right && bottom >= _clip.Top && top <= _clip.Bottom)
            {
                // Only the part in view is kept, so the centre of a half-hidden text is one a finger can tap.
                Drawings.Add(new Drawing(kind, text, Math.Max(left, _clip.Left), Math.Max(top, _clip.Top), Math.Min(right, _clip.Right),
                    Math.Min(bottom, _clip.Bottom), paint?.TextSize ?? 0, paint?.Color ?? default));
            }
        }

        /// <summary>
        /// One thing drawn, in screen pixels, as far as it is in view. Kind is "text" (Text is the string, TextSize its size),
        /// "bitmap" (Text names the picture's size), "rect" or "path".
        /// </summary>
        public sealed record Drawing(string Kind, string? Text, float Left, float Top, float Right, float Bottom, float TextSize, Color Color)
        {
            public float CenterX => (Left + Right) / 2;
            public float CenterY => (Top + Bottom) / 2;
        }
    }

    public class PorterDuff : Java.Lang.Object
    {
        public enum Mode
        {
            Clear,
        }
    }

    public class Rect : Java.Lang.Object
    {
        public Rect(int left, int top, int right, int bottom)
        {
            (Left, Top, Right, Bottom) = (left, top, right, bottom);
        }

        public int Left { get; }
        public int Top { get; }
        public int Right { get; }
        public int Bottom { get; }
    }

    public class RectF : Java.Lang.Object
    {
        public RectF(float left, float top, float right, float bottom)
        {
            (Left, Top, Right, Bottom) = (left, top, right, bottom);
        }

        public float Left { get; }
        public float Top { get; }
        public float Right { get; }
        public float Bottom { get; }
    }

    /// <summary>Keeps only the box around what it outlines.</summary>
    public class Path : Java.Lang.Object
    {
        private readonly List<(float X, float Y)> _points = new();

        internal RectF Bounds => _points.Count == 0 ? new RectF(0, 0, 0, 0)
            : new RectF(_points.Min(p => p.X), _points.Min(p => p.Y), _points.Max(p => p.X), _points.Max(p => p.Y));

        public void MoveTo(float x, float y) => _points.Add((x, y));

        public void LineTo(float x, float y) => _points.Add((x, y));

        /// <summary>
        /// Only the two corners of the oval's box are added, not points along the arc, so Bounds
        /// takes in the whole oval whatever the angles.
        /// </summary>
        public void ArcTo(float left, float top, float right, float bottom, float startAngle, float sweepAngle, bool forceMoveTo)
        {
            _points.Add((left, top));
            _points.Add((right, bottom));
        }

        public void Close()
        {
        }
    }

    /// <summary>An affine transform: x' = A x + C y + Tx, y' = B x + D y + Ty.</summary>
    public class Matrix : Java.Lang.Object
    {
        private float _a = 1, _b, _c, _d = 1, _tx, _ty;

        public bool PostScale(float sx, float sy)
        {
            (_a, _c, _tx, _b, _d, _ty) = (_a * sx, _c * sx, _tx * sx, _b * sy, _d * sy, _ty * sy);
            return true;
        }

        public bool PostRotate(float degrees)
        {
            var (cos, sin) = ((float)Math.Cos(degrees * Math.PI / 180), (float)Math.Sin(degrees * Math.PI / 180));
            (_a, _b) = (cos * _a - sin * _b, sin * _a + cos * _b);
            (_c, _d) = (cos * _c - sin * _d, sin * _c + cos * _d);
            (_tx, _ty) = (cos * _tx - sin * _ty, sin * _tx + cos * _ty);
            return true;
        }

        public bool PostTranslate(float dx, float dy)
        {
            (_tx, _ty) = (_tx + dx, _ty + dy);
            return true;
        }

        /// <summary>The box around a width x height rectangle at the origin once transformed.</summary>
        internal RectF Map(float width, float height)
        {
            var xs = new[] { 0f, width, 0f, width }.Zip(new[] { 0f, 0f, height, height }, (x, y) => (X: _a * x + _c * y + _tx, Y: _b * x + _d * y + _ty)).ToArray();
            return new RectF(xs.Min(p => p.X), xs.Min(p => p.Y), xs.Max(p => p.X), xs.Max(p => p.Y));
        }
    }

    /// <summary>Only the picture's size is kept: nothing reads its pixels.</summary>
    public class Bitmap : Java.Lang.Object
    {
        internal Bitmap(int width, int height) : base($"[image {width}x{height}]")
        {
            (Width, Height) = (width, height);
        }

        public int Width { get; }
        public int Height { get; }
    }

    public static class BitmapFactory
    {
        /// <summary>
        /// ImageInfo reads only the header for width and height, so no pixels are decoded; a stream
        /// it cannot read gives null.
        /// </summary>
        public static Bitmap? DecodeStream(Stream? @is)
        {
            var info = @is == null ? null : ImageInfo.FromStream(@is);
            return info is { } i ? new Bitmap(i.Width, i.Height) : null;
        }
    }

    public class Typeface : Java.Lang.Object
    {
        private Typeface(string? source) : base(source)
        {
        }

        public static Typeface? CreateFromFile(string? path) => new(path);

        public static Typeface? CreateFromAsset(Content.Res.AssetManager? mgr, string? path) => new(path);
    }

    public enum TypefaceStyle
    {
        Normal = 0,
    }

    public class SurfaceTexture : Java.Lang.Object
    {
        internal SurfaceTexture()
        {
        }

        /// <summary>
        /// The size is ignored here; on Android it sets the size of the buffers the texture
        /// receives.
        /// </summary>
        public void SetDefaultBufferSize(int width, int height)
        {
        }
    }

    public enum ImageFormatType
    {
        Yuv420888 = 35,
        Jpeg = 256,
    }

    public class Point : Java.Lang.Object
    {
        public Point(int x, int y)
        {
            (X, Y) = (x, y);
        }

        public int X { get; set; }
        public int Y { get; set; }
    }

    public class Insets : Java.Lang.Object
    {
        internal Insets(int left, int top, int right, int bottom) : base($"Insets{{left={left}, top={top}, right={right}, bottom={bottom}}}")
        {
        }
    }
}
