// Stand-in for Google ML Kit vision: barcode scanning hands on to ZXing.Net; text recognition finds no text.
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Graphics;
using Xamarin.Google.MLKit.Vision.Common;
using ZXing;
using ZXing.Common;
using MLBarcode = Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode;

namespace Xamarin.Google.MLKit.Vision.Common
{
    /// <summary>The frame's grey levels turned upright by the rotation the caller gives.</summary>
    public class InputImage : Java.Lang.Object
    {
        /// <summary>
        /// Imitates ML Kit vision. FromMediaImage copies the frame's grey plane turned upright, the
        /// barcode scanner decodes that copy with ZXing before Process returns an already finished
        /// task, and the text recognizer finds no text in any image.
        /// </summary>
        internal readonly byte[] Luma;
        internal readonly int Width;
        internal readonly int Height;

        private InputImage(byte[] luma, int width, int height)
        {
            (Luma, Width, Height) = (luma, width, height);
        }

        public static InputImage FromMediaImage(global::Android.Media.Image image, int rotationDegrees)
        {
            var (w, h, src) = (image.Width, image.Height, image.Luma);
            var (uw, uh) = rotationDegrees % 180 == 0 ? (w, h) : (h, w);
            var upright = new byte[w * h];
            for (var y = 0; y < uh; y++)
            {
                for (var x = 0; x < uw; x++)
                {
                    upright[y * uw + x] = src[rotationDegrees switch
                    {
                        90 => (h - 1 - x) * w + y,
                        180 => (h - 1 - y) * w + (w - 1 - x),
                        270 => x * w + (w - 1 - y),
                        _ => y * w + x,
                    }];
                }
            }
            return new InputImage(upright, uw, uh);
        }
    }
}

namespace Xamarin.Google.MLKit.Vision.Barcode.Common
{
    public class Barcode : Java.Lang.Object
    {
        public const int FormatEan13 = 32;

        private readonly Point[] _corners;

        internal Barcode(string rawValue, Point[] corners)
        {
            (RawValue, _corners) = (rawValue, corners);
        }

        public string? RawValue { get; }

        public Point[]? GetCornerPoints() => _corners;
    }
}

namespace Xamarin.Google.MLKit.Vision.BarCode
{
    public class BarcodeScannerOptions : Java.Lang.Object
    {
        internal readonly int[] Formats;

        private BarcodeScannerOptions(int[] formats)
        {
            Formats = formats;
        }

        public class Builder : Java.Lang.Object
        {
            private int[] _formats = [];

            public Builder SetBarcodeFormats(int format, params int[] moreFormats)
            {
                _formats = [format, .. moreFormats];
                return this;
            }

            public BarcodeScannerOptions Build() => new(_formats);
        }
    }

    public interface IBarcodeScanner
    {
        global::Android.Gms.Tasks.Task Process(InputImage image);
    }

    public static class BarcodeScanning
    {
        public static IBarcodeScanner GetClient(BarcodeScannerOptions options) => new Scanner(options.Formats);

        /// <summary>Reads EAN-13 codes with ZXing; the task's result is a list of the barcodes found.</summary>
        private sealed class Scanner(int[] formats) : IBarcodeScanner
        {
            public global::Android.Gms.Tasks.Task Process(InputImage image)
            {
                var found = new Java.Util.ArrayList();
                var reader = new MultiFormatReader();
                var hints = new Dictionary<DecodeHintType, object> { [DecodeHintType.TRY_HARDER] = true };
                // Without EAN-13 among the formats no format hint is set, so ZXing tries every
                // format it knows instead of keeping to the requested ones.
                if (formats.Contains(MLBarcode.FormatEan13))
                {
                    hints[DecodeHintType.POSSIBLE_FORMATS] = new List<BarcodeFormat> { BarcodeFormat.EAN_13 };
                }
                var source = new PlanarYUVLuminanceSource(image.Luma, image.Width, image.Height, 0, 0, image.Width, image.Height, false);
                // At most one code per frame is read, where ML Kit returns every code it finds.
                if (reader.decode(new BinaryBitmap(new HybridBinarizer(source)), hints) is { } result)
                {
                    // A 1D reader gives the two ends of the row it read; the corners are a box around them.
                    var (left, right) = (result.ResultPoints.Min(p => p.X), result.ResultPoints.Max(p => p.X));
                    var y = result.ResultPoints.Average(p => p.Y);
                    // The box is half as tall as it is wide: a code whose row runs from x 100 to
                    // 300 gets corners 50 above and 50 below the row's mean y.
                    var half = (right - left) / 4;
                    found.Add(new MLBarcode(result.Text, [
                        new((int)left, (int)(y - half)), new((int)right, (int)(y - half)),
                        new((int)right, (int)(y + half)), new((int)left, (int)(y + half))]));
                }
                return new global::Android.Gms.Tasks.Task(found);
            }
        }
    }
}

namespace Xamarin.Google.MLKit.Vision.Text
{
    public interface ITextRecognizer
    {
        global::Android.Gms.Tasks.Task Process(InputImage image);
    }

    public static class TextRecognition
    {
        /// <summary>No text recognizer can be had here: every image holds no text.</summary>
        public static ITextRecognizer GetClient(Latin.TextRecognizerOptions options) => new Recognizer();

        private sealed class Recognizer : ITextRecognizer
        {
            public global::Android.Gms.Tasks.Task Process(InputImage image) => new(new Text());
        }
    }

    public class Text : Java.Lang.Object
    {
        internal Text()
        {
        }

        public IList<TextBlock> TextBlocks { get; } = new List<TextBlock>();

        public class TextBlock : Java.Lang.Object
        {
            private TextBlock()
            {
            }

            public string Text => "";

            public Point[]? GetCornerPoints() => null;
        }
    }
}

namespace Xamarin.Google.MLKit.Vision.Text.Latin
{
    public class TextRecognizerOptions : Java.Lang.Object
    {
        public static TextRecognizerOptions DefaultOptions { get; } = new();
    }
}
