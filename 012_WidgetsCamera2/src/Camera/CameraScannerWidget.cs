using System;
using System.Collections.Generic;
using Widgets.Core;

namespace Widgets.Camera
{
    public enum CameraScannerWidgetMode
    {
        None,
        Barcodes,
        Text,
        All,
    }

    /// <summary>
    /// The camera preview with its detectors. The model picks what is looked for and the torch; the
    /// view reports every analysed frame in FrameValue, so a page reads the barcodes of each new
    /// frame from FrameValue.Value.Detector.
    /// </summary>
    public class CameraScannerWidget : AWidget
    {
        public readonly BindableValue<CameraScannerWidgetMode> ScanModeValue = new BindableValue<CameraScannerWidgetMode>();
        public readonly BindableValue<bool> TorchValue = new BindableValue<bool>();
        public readonly BindableValue<FrameResult?> FrameValue = new BindableValue<FrameResult?>();

        public CameraScannerWidgetMode ScanMode { get => ScanModeValue.Value; set => ScanModeValue.Value = value; }
        public bool Torch { get => TorchValue.Value; set => TorchValue.Value = value; }
        public FrameResult? Frame { get => FrameValue.Value; set => FrameValue.Value = value; }
    }

    /// <summary>
    /// One camera frame: its size and rotation in camera pixels, what the detectors found (null
    /// when nothing ran, as right after the camera starts) and its pixels, read on demand.
    /// </summary>
    public class FrameResult
    {
        private readonly Func<int, int, RgbaColor> _getPixel;

        public FrameResult(DetectorResult? detector, int width, int height, int rotation, Func<int, int, RgbaColor> getPixel)
        {
            Detector = detector;
            Width = width;
            Height = height;
            Rotation = rotation;
            _getPixel = getPixel;
        }

        public DetectorResult? Detector { get; }
        public int Width { get; }
        public int Height { get; }
        public int Rotation { get; }

        public RgbaColor GetPixel(int x, int y) => _getPixel(x, y);
    }

    /// <summary>
    /// What the detectors found in a frame, with corner points in camera pixels. The lists are
    /// kept as given, so a lazy list is converted only when read.
    /// </summary>
    public class DetectorResult
    {
        public DetectorResult(int cameraWidth, int cameraHeight, IEnumerable<TextBlock> textBlocks, IEnumerable<Barcode> barcodes)
        {
            CameraWidth = cameraWidth;
            CameraHeight = cameraHeight;
            TextBlocks = textBlocks;
            Barcodes = barcodes;
        }

        public int CameraWidth { get; }
        public int CameraHeight { get; }
        public IEnumerable<TextBlock> TextBlocks { get; }
        public IEnumerable<Barcode> Barcodes { get; }

        public record TextBlock(string Text, Vector2 P1, Vector2 P2, Vector2 P3, Vector2 P4);

        public record Barcode(string Value, Vector2 P1, Vector2 P2, Vector2 P3, Vector2 P4);
    }
}
