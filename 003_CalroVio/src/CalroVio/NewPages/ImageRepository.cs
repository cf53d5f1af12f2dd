using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages;

/// <summary>
/// The app's art, fonts and colours. Images and fonts are embedded resources of the given
/// assemblies; an image that is not embedded shows as the blank placeholder and a font that is not
/// embedded falls back to the platform default, so a missing asset never stops a page from being
/// built.
/// </summary>
public class ImageRepository
{
    public static readonly RgbaColor Color7d8d97 = 0x7D8D97FFu;
    public static readonly RgbaColor ColorBlackText40 = (0, 0, 0, 102);
    public static readonly RgbaColor ColorBlackText80 = (0, 0, 0, 204);
    public static readonly RgbaColor ColorBlueMain = 0x1E7BE6FFu;
    public static readonly RgbaColor ColorBlueSecondary = 0x52BEFFFFu;
    public static readonly RgbaColor ColorBlue_d4e8fe = 0xD4E8FEFFu;
    public static readonly RgbaColor ColorBlue_f2f5fa = 0xF2F5FAFFu;
    public static readonly RgbaColor ColorRed = 0xDC4E41FFu;
    public static readonly RgbaColor ColorGreen = 0x27AE60FFu;
    public static readonly RgbaColor ColorOrange = 0xF2994AFFu;

    private readonly IImageFactory _factory;
    private readonly Assembly[] _assemblies;
    private readonly Dictionary<string, IImage> _images = new();

    public ImageRepository(IImageFactory factory, Assembly[] resourceAssemblies)
    {
        _factory = factory;
        _assemblies = resourceAssemblies;
        Placeholder = LoadImage("placeholder.png")!;
        OpenSans400 = LoadFont("OpenSans-Regular.ttf");
        OpenSans600 = LoadFont("OpenSans-SemiBold.ttf");
        RegisterStyles();
    }

    public IImage Placeholder { get; }
    public IFont OpenSans400 { get; }
    public IFont OpenSans600 { get; }

    /// <summary>
    /// Each name is read once; later calls share the image.
    /// </summary>
    public IImage GetImage(string resourceName)
    {
        if (!_images.TryGetValue(resourceName, out var image))
        {
            _images[resourceName] = image = LoadImage(resourceName) ?? Placeholder;
        }
        return image;
    }

    /// <summary>
    /// Decodes downloaded art; null when the bytes are not an image.
    /// </summary>
    public IImage? FromStream(Stream stream) => _factory.FromStream(stream);

    public (float width, float height) MeasureText(TextWidget text) => text.Measure(text.Text);

    private IImage? LoadImage(string name)
    {
        using var stream = OpenResource(name);
        return stream == null ? null : _factory.FromStream(stream);
    }

    private IFont LoadFont(string name)
    {
        using var stream = OpenResource(name);
        return stream == null ? _factory.GetDefaultFont() : _factory.LoadFont(stream);
    }

    /// <summary>
    /// A manifest name starts with the folders it was embedded from ("RenraRa.placeholder.png"),
    /// so the name matches at its end, after a dot.
    /// </summary>
    private Stream? OpenResource(string name)
    {
        foreach (var assembly in _assemblies)
        {
            var match = assembly.GetManifestResourceNames().FirstOrDefault(it => it == name || it.EndsWith("." + name));
            if (match != null)
            {
                return assembly.GetManifestResourceStream(match);
            }
        }
        return null;
    }

    /// <summary>
    /// The looks that pages pick by StyleId; the framework has no fonts or colours of its own.
    /// </summary>
    private void RegisterStyles()
    {
        Styles.DefaultFont = OpenSans400;
        Styles.ById["Primary"] = it => Button(it, ColorBlueMain, (255, 255, 255), ColorBlueMain);
        Styles.ById["PrimaryDisabled"] = it => Button(it, ColorBlue_d4e8fe, (255, 255, 255), ColorBlue_d4e8fe);
        Styles.ById["Secondary"] = it => Button(it, (255, 255, 255), ColorBlueMain, ColorBlue_d4e8fe);
        Styles.ById["semi-bold"] = Styles.ById["bold"] = it => ((TextWidget)it).Font = OpenSans600;
    }

    private void Button(AWidget widget, RgbaColor fill, RgbaColor text, RgbaColor stroke)
    {
        var button = (ButtonWidget)widget;
        button.BorderFillColor = fill;
        button.BorderStrokeColor = stroke;
        button.BorderStrokeThickness = 1;
        button.BorderRadius = 6;
        button.TextColor = text;
        button.Font = OpenSans600;
        button.FontSize = 16;
    }
}
