using System;

namespace Widgets.Core
{
    /// <summary>
    /// A point or size in density-independent units (dp). Positions are relative to the parent
    /// widget. Written here rather than taken from System.Numerics because callers build it from
    /// tuples and turn arc chords with Rotate90.
    /// </summary>
    public readonly record struct Vector2(float X, float Y)
    {
        public static implicit operator Vector2((float X, float Y) v) => new Vector2(v.X, v.Y);

        /// <summary>
        /// Explicit, because the double points of visual units lose precision on the way in.
        /// </summary>
        public static explicit operator Vector2((double X, double Y) v) => new Vector2((float)v.X, (float)v.Y);

        public static explicit operator (float, float)(Vector2 v) => (v.X, v.Y);

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.X + b.X, a.Y + b.Y);

        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.X - b.X, a.Y - b.Y);

        public static Vector2 operator *(Vector2 a, float k) => new Vector2(a.X * k, a.Y * k);

        public float Length() => MathF.Sqrt(X * X + Y * Y);

        public Vector2 Normalized() => this * (1 / Length());

        /// <summary>
        /// Turns a quarter to the left as seen on a y-down screen. The arc drawing subtracts it when
        /// exactly one of IsRightSide and IsLargeArc is set, so IsRightSide alone puts a small arc's
        /// centre on the right of its chord.
        /// </summary>
        public Vector2 Rotate90() => new Vector2(Y, -X);

        /// <summary>
        /// atan2 in degrees; on a y-down screen the angle grows clockwise, as Android's ArcTo wants.
        /// </summary>
        public float GetAngleDegrees() => MathF.Atan2(Y, X) * 180 / MathF.PI;
    }

    /// <summary>
    /// Insets in dp; negative values are legal and push content out past the edge.
    /// </summary>
    public readonly record struct Thickness(float Left, float Top, float Right, float Bottom)
    {
        public Thickness(float all) : this(all, all, all, all)
        {
        }

        public Thickness(float horizontal, float vertical) : this(horizontal, vertical, horizontal, vertical)
        {
        }

        public static implicit operator Thickness(float all) => new Thickness(all);

        public static implicit operator Thickness((float Horizontal, float Vertical) t) => new Thickness(t.Horizontal, t.Vertical);

        public static implicit operator Thickness((float Left, float Top, float Right, float Bottom) t) => new Thickness(t.Left, t.Top, t.Right, t.Bottom);
    }

    /// <summary>
    /// An 8-bit colour. The packed form is 0xRRGGBBAA, so a small number such as 128u is black with
    /// that alpha.
    /// </summary>
    public readonly record struct RgbaColor(byte R, byte G, byte B, byte A)
    {
        public RgbaColor(int r, int g, int b) : this((byte)r, (byte)g, (byte)b, 255)
        {
        }

        public RgbaColor(uint rgba) : this((byte)(rgba >> 24), (byte)(rgba >> 16), (byte)(rgba >> 8), (byte)rgba)
        {
        }

        public static implicit operator RgbaColor(uint rgba) => new RgbaColor(rgba);

        public static implicit operator RgbaColor((byte R, byte G, byte B) c) => new RgbaColor(c.R, c.G, c.B, 255);

        public static implicit operator RgbaColor((byte R, byte G, byte B, byte A) c) => new RgbaColor(c.R, c.G, c.B, c.A);

        /// <summary>
        /// Blends every channel, alpha included, so fading to a transparent colour fades out.
        /// </summary>
        public RgbaColor Lerp(RgbaColor to, float t)
        {
            byte Mix(byte a, byte b) => (byte)Math.Round(a + (b - a) * t);
            return new RgbaColor(Mix(R, to.R), Mix(G, to.G), Mix(B, to.B), Mix(A, to.A));
        }
    }

    public static class RgbaColors
    {
        public static readonly RgbaColor Magenta = 0xFF00FFFFu;
    }

    /// <summary>
    /// Axis-neutral alignment: the aliases name the start, the middle and the end of either axis.
    /// </summary>
    public enum TextAlignment
    {
        Begin = 0,
        Start = 0,
        Near = 0,
        Left = 0,
        Leading = 0,
        Center = 1,
        Far = 2,
        Right = 2,
    }
}
