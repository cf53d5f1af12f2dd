using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Services;
using Widgets.Ext;

namespace CalroVio.NewPages;

/// <summary>
/// A book cover loaded from its URL. The placeholder shows until the download is decoded, and
/// stays when it fails.
/// </summary>
internal class ImageWithAutoLoadWidget : ImageWidget
{
    private static readonly Logger Log = CalroVioLoggerBuilder.Get();
    private static readonly HttpClient Http = new();

    private readonly ImageRepository _imageRepository;
    private string? _url;

    public ImageWithAutoLoadWidget(ImageRepository imageRepository)
    {
        _imageRepository = imageRepository;
        Image = imageRepository.Placeholder;
    }

    /// <summary>
    /// Downloads and decodes off the UI thread, and sets the image back on it. Only the last URL
    /// set is shown, however the downloads finish.
    /// </summary>
    public string ImageUrl
    {
        set
        {
            _url = value;
            Image = _imageRepository.Placeholder;
            if (!string.IsNullOrEmpty(value))
            {
                Load(value);
            }
        }
    }

    private async void Load(string url)
    {
        try
        {
            var image = await Task.Run(async () => _imageRepository.FromStream(new MemoryStream(await Http.GetByteArrayAsync(url))));
            if (image != null && url == _url)
            {
                Image = image;
            }
        }
        catch (Exception e)
        {
            Log.Debug($"{url}: {e.Message}");
        }
    }
}
