using System.IO;

namespace Widgets.Core
{
    /// <summary>
    /// A font that measures text in dp; the platform implements it.
    /// </summary>
    public interface IFont
    {
        /// <summary>
        /// Size of the text as drawn with a paint; the height is the same for any text at a size,
        /// so it serves as the line height.
        /// </summary>
        (float W, float H) MeasureText2(string text, float size);
    }

    public interface IImage
    {
        int PixelWidth { get; }
        int PixelHeight { get; }
    }

    /// <summary>
    /// Makes images and fonts for the current platform.
    /// </summary>
    public interface IImageFactory
    {
        IImage? FromStream(Stream stream);
        IFont LoadFont(Stream stream);
        IFont GetDefaultFont();
    }

    /// <summary>
    /// Raw pixels of an image; the platform factory reads and writes them.
    /// </summary>
    public class ImagePixels
    {
    }

    /// <summary>
    /// Marks a host that shows one root widget at a time. Hosts differ in how a window is shown
    /// (by the host, or by the activity it attaches to), so the interface asks for nothing.
    /// </summary>
    public interface ISingleWindowHost
    {
    }
}
