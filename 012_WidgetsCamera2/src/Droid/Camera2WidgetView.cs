/*
 * Adapts the Camera2 preview view into a widget view for CameraScannerWidget. Assigning Widget
 * fires OnWidgetChanged, which resets the subscriptions and binds the widget's scan mode and torch
 * values to the camera. Each FrameReady event is converted into a FrameResult, with detector text
 * blocks and barcodes mapped to widget types, and stored in the widget's Frame.
 */
using System.Linq;
using Android.Runtime;
using Utils;
using Widgets.Core;
using Widgets.Droid;
using Widgets.Camera;
using Camera2View.Droid;

namespace Widgets.Camera2.Droid
{
    public class Camera2WidgetView : Camera2View.Droid.Camera2View, IWidgetView
    {
        private readonly ViewFactory _factory;
        /// <summary>
        /// Holds the bound widget, and its Changed event drives all rebinding, so the widget should
        /// be set through this value or Widget.
        /// </summary>
        public readonly BindableValue<CameraScannerWidget> WidgetValue = new(null);
        /// <summary>
        /// Collects only the current widget's subscriptions and is emptied on every widget change.
        /// </summary>
        private readonly CompositeDisposable _disposables = new();
        public Android.Views.View AndroidView => this;
        
        public AWidget Widget
        {
            get => WidgetValue.Value;
            // The cast accepts null but throws InvalidCastException for any widget that is not a
            // CameraScannerWidget.
            set => WidgetValue.Value = (CameraScannerWidget)value;
        }

        public Camera2WidgetView(ViewFactory factory) : base (factory.Context)
        {
            _factory = factory;
            LayoutParameters = new Android.Widget.FrameLayout.LayoutParams(0, 0);
            WidgetValue.Changed += OnWidgetChanged;
            // Subscribed once for the view's lifetime rather than per widget, so the handler
            // checks for a missing widget itself.
            FrameReady += Camera2WidgetView_FrameReady;
        }

        private void OnWidgetChanged()
        {
            // Drops the previous widget's subscriptions before binding the new one; when the value
            // is null, the view stays unbound.
            _disposables.Clear();
            CameraScannerWidget widget = WidgetValue.Value;
            if (widget == null)
                return;
            widget.BasicSubscriptions(this, _factory, _disposables);
            // The mode and torch subscriptions go into the same collection, so the next widget
            // change removes them too.
            widget.ScanModeValue.Subscribe(OnScanModeChanged, _disposables);
            widget.TorchValue.Subscribe(OnTorchChanged, _disposables);
        }

        private void Camera2WidgetView_FrameReady(FrameViewResult viewResult)
        {
            CameraScannerWidget widget = WidgetValue.Value;
            // Frames that arrive while no widget is bound are discarded.
            if (widget == null)
                return;
            // The pixel lookup is a closure over viewResult, so colours are read on demand from
            // this frame rather than copied up front.
            widget.Frame = new FrameResult(CreateDetectorResult(viewResult.DetectorResult), viewResult.Width, viewResult.Height, viewResult.Rotation,
                (x, y) => new RgbaColor(viewResult.GetRgbaPixel(x, y)));
        }
        
        private DetectorResult CreateDetectorResult(DetectorViewResult detectorViewResult)
        {
            // A frame without detection data gives the FrameResult a null DetectorResult.
            if (detectorViewResult == null)
                return null;
            // Select is deferred, so the text blocks and barcodes are converted only when these
            // sequences are enumerated.
            return new DetectorResult(detectorViewResult.CameraWidth, detectorViewResult.CameraHeight,
                detectorViewResult.TextBlocks.Select(CreateTextBlock),
                detectorViewResult.Barcodes.Select(CreateBarcode));
        }
        
        private DetectorResult.TextBlock CreateTextBlock(DetectorViewResult.TextBlock source)
        {
            // Copies the four corner points, narrowing each tuple component to float to build a
            // Vector2.
            return new DetectorResult.TextBlock(source.Text,
                (Vector2)((float)source.P1.Item1, (float)source.P1.Item2),
                (Vector2)((float)source.P2.Item1, (float)source.P2.Item2),
                (Vector2)((float)source.P3.Item1, (float)source.P3.Item2),
                (Vector2)((float)source.P4.Item1, (float)source.P4.Item2));
        }
        
        private DetectorResult.Barcode CreateBarcode(DetectorViewResult.Barcode source)
        {
            // Uses the same corner conversion as for text blocks and keeps the barcode's Value.
            return new DetectorResult.Barcode(source.Value,
                (Vector2)((float)source.P1.Item1, (float)source.P1.Item2),
                (Vector2)((float)source.P2.Item1, (float)source.P2.Item2),
                (Vector2)((float)source.P3.Item1, (float)source.P3.Item2),
                (Vector2)((float)source.P4.Item1, (float)source.P4.Item2));
        }

        private void OnScanModeChanged(CameraScannerWidgetMode mode)
        {
            // Maps widget modes to camera modes one to one, and any unlisted value leaves the
            // current scan mode unchanged.
            switch (mode)
            {
                case CameraScannerWidgetMode.None: SetScanMode(Camera2View.Droid.Camera2ViewMode.None); break;
                case CameraScannerWidgetMode.Barcodes: SetScanMode(Camera2View.Droid.Camera2ViewMode.BarcodeOnly); break;
                case CameraScannerWidgetMode.Text: SetScanMode(Camera2View.Droid.Camera2ViewMode.TextOnly); break;
                case CameraScannerWidgetMode.All: SetScanMode(Camera2View.Droid.Camera2ViewMode.BarcodeAndText); break;
            }
        }

        private void OnTorchChanged(bool enable)
        {
            // Passes the value straight to the base view's torch setting.
            TorchEnabled = enable;
        }
    }
}
