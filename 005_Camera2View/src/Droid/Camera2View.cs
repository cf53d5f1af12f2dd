/*
 * Shows a live camera preview inside an Android view and runs ML Kit EAN-13 barcode scanning and
 * Latin text recognition on the same frames. Surface-texture callbacks drive Update, which builds
 * the camera setup one stage at a time: the connected camera model, the target surfaces, the
 * preview capture request, and then a capture session. That session's repeating request feeds both
 * the on-screen TextureView and an ImageReader. Reader frames arrive on a background handler
 * thread and are analysed according to the scan mode. The results are posted to the main thread
 * through FrameReady, tagged with the size and rotation that CameraInfo fixes once at
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using Android.Content;
using Android.Gms.Extensions;
using Android.Graphics;
using Android.Hardware.Camera2;
using Android.Hardware.Camera2.Params;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Xamarin.Google.MLKit.Vision.BarCode;
using Xamarin.Google.MLKit.Vision.Barcode.Common;
using Xamarin.Google.MLKit.Vision.Common;
using Xamarin.Google.MLKit.Vision.Text;
using Xamarin.Google.MLKit.Vision.Text.Latin;
using Class = Java.Lang.Class;
using Exception = System.Exception;
using Object = Java.Lang.Object;

namespace Camera2View.Droid;

[SupportedOSPlatform("android")]
public class Camera2View : FrameLayout, TextureView.ISurfaceTextureListener
{
    private readonly CameraManager _cameraManager;
    private readonly TextureView _textureView;
    private readonly IBarcodeScanner _barcodeDetector;
    private readonly ITextRecognizer _textDetector;
    private readonly CameraInfo _defaultCameraInfo;
    private readonly ImageReader _imageReader;
    private Camera2ViewMode _mode;
    private bool _processing;
    private bool _surfaceAvailable;
    private bool _torchEnabled;
    /// <summary>
    /// Null until the first Update that sees an available surface, and replaced whenever the
    /// current model reports Closed.
    /// </summary>
    private ConnectedCameraModel? _connectedCameraModel;

    /// <summary>
    /// Raised on the main thread once per analysed frame, and also with a null detector result each
    /// time a new camera model is created.
    /// </summary>
    public event Action<FrameViewResult>? FrameReady;

    public bool TorchEnabled
    {
        get => _torchEnabled;
        set
        {
            // Skipping equal values avoids re-sending the torch state to the camera model.
            if (_torchEnabled == value)
                return;
            _torchEnabled = value;
            // With no connected model yet, the value is only stored; Update applies it once a
            // capture session is running.
            _connectedCameraModel?.SetTorch(value);
        }
    }

    public Camera2View(Context context) : base(context)
    {
        Console.WriteLine($"### {nameof(Camera2View)} | ctor");
        SetBackgroundColor(new Color(130, 130, 136));
        _cameraManager = (CameraManager)Context.GetSystemService(Context.CameraService)!;

        _defaultCameraInfo = new CameraInfo(_cameraManager);

        const int maxImages = 3;
        // The reader uses the same size as the preview and YUV_420_888, the format
        // InputImage.FromMediaImage accepts. At most three images can be held at once, which
        // bounds how many frames can wait unclosed while one is being analysed.
        _imageReader = ImageReader.NewInstance(_defaultCameraInfo.Width, _defaultCameraInfo.Height, ImageFormatType.Yuv420888, maxImages)!;

        var imageAvailableListener = new ImageReaderAvailableListener(OnImageAvailable);
        // The listener is dispatched on ThreadHelper's background looper, so OnImageAvailable
        // never runs on the UI thread.
        _imageReader.SetOnImageAvailableListener(imageAvailableListener, ThreadHelper.ImageHandler);

        _textureView = new TextureView(context);

        // Restricting the scanner to EAN-13 means any other barcode symbology in view is never
        // reported.
        var options = new BarcodeScannerOptions.Builder().SetBarcodeFormats(Barcode.FormatEan13).Build();

        _barcodeDetector = BarcodeScanning.GetClient(options)!;
        _textDetector = TextRecognition.GetClient(TextRecognizerOptions.DefaultOptions)!;

        AddView(_textureView);
        // The listener is attached after the view is added, and Update does nothing useful until
        // OnSurfaceTextureAvailable sets _surfaceAvailable.
        _textureView.SurfaceTextureListener = this;
    }

    public void SetScanMode(Camera2ViewMode mode)
    {
        // Read by Processing for each frame, so a change takes effect on the next analysed image
        // without reopening the camera.
        this._mode = mode;
    }

    public void OnSurfaceTextureAvailable(SurfaceTexture surface, int width, int height)
    {
        Console.WriteLine($"### OnSurfaceTextureAvailable({surface}, {width}, {height})");
        _surfaceAvailable = true;
        Update();
    }

    public bool OnSurfaceTextureDestroyed(SurfaceTexture surface)
    {
        Console.WriteLine($"### OnSurfaceTextureDestroyed({surface})");
        _surfaceAvailable = false;
        // With the flag cleared, Update takes its teardown branch and releases the camera model.
        Update();
        // Returning true tells Android the surface texture may be released right away.
        return true;
    }

    public void OnSurfaceTextureSizeChanged(SurfaceTexture surface, int width, int height)
    {
        Console.WriteLine($"### OnSurfaceTextureSizeChanged({surface}, {width}, {height})");
    }

    public void OnSurfaceTextureUpdated(SurfaceTexture surface)
    {
        // Called for every preview frame, so Update runs constantly; each stage is guarded by a
        // null or in-progress check to make repeated calls cheap once setup is complete.
        Update();
    }

    /// <summary>
    /// async void so that callbacks and the model's Changed event can call it directly; exceptions
    /// from the session stage are caught below.
    /// </summary>
    public async void Update()
    {
        if (!_surfaceAvailable)
        {
            ConnectedCameraModel.UnsubscribeAndClose(ref _connectedCameraModel, Update);
            return;
        }

        // A model that reports Closed is discarded here and replaced by a fresh one, unless it
        // closed with an error.
        if (_connectedCameraModel == null || _connectedCameraModel.Closed)
        {
            var lastModel = _connectedCameraModel;
            ConnectedCameraModel.UnsubscribeAndClose(ref _connectedCameraModel, Update);

            // After an error the method stops without reopening, so the camera stays down until a
            // later Update finds no model to inspect.
            if (lastModel != null && lastModel.Error != null)
            {
                Console.WriteLine($"### c.Error({lastModel.Error})");
                return;
            }

            _connectedCameraModel = new ConnectedCameraModel(_cameraManager, Context!);
            // Subscribing to Changed lets the model re-enter Update as its camera, session or
            // state changes, which advances the remaining setup stages.
            _connectedCameraModel.Changed += Update;
            // Not awaited: it only queues an empty result on the main thread so listeners learn
            // the frame size before detection starts.
            RaiseFrameReadyAsync(null);
        }

        var currentCamera = _connectedCameraModel;
        // The device opens asynchronously, so until the model exposes a Camera the rest of the
        // setup is postponed to a later call.
        if (currentCamera?.Camera == null)
            return;

        if (currentCamera.SurfaceList == null)
        {
            var (w, h) = _defaultCameraInfo.Size;

            var surfaceTexture = _textureView.SurfaceTexture;
            // The preview buffer is sized to the camera output size so preview frames match what
            // the ImageReader receives.
            surfaceTexture.SetDefaultBufferSize(w, h);

            var surface = new Surface(surfaceTexture);

            var imageReaderSurface = _imageReader.Surface!;

            // Order matters only for readability: both surfaces become targets of the same
            // request, so every captured frame goes to the preview and to the analyser.
            currentCamera.SurfaceList = new List<Surface>
            {
                surface,
                imageReaderSurface,
            };
        }

        if (currentCamera.CaptureRequestBuilder == null)
        {
            var captureRequestBuilder = currentCamera.Camera!.CreateCaptureRequest(CameraTemplate.Preview)!;
            foreach (var surface in currentCamera.SurfaceList)
            {
                captureRequestBuilder.AddTarget(surface);
            }

            // Auto control mode lets the device handle exposure, focus and white balance for the
            // preview template.
            captureRequestBuilder.Set(CaptureRequest.ControlMode, new Integer((int)ControlMode.Auto));

            currentCamera.CaptureRequestBuilder = captureRequestBuilder;
        }

        if (currentCamera.Session == null && !currentCamera.SessionCreatingInProgress)
        {
            // Set before the await so the many Update calls triggered by frame updates and Changed
            // cannot start a second session while this one is being configured.
            currentCamera.SessionCreatingInProgress = true;
            var surfaceList = currentCamera.SurfaceList!;
            var captureRequestBuilder = currentCamera.CaptureRequestBuilder!;
            var cameraDevice = currentCamera.Camera;

            try
            {
                Console.WriteLine($"### CreateCaptureSessionAsync");
                var session = await CameraCaptureSessionStateCallback.CreateCaptureSessionAsync(cameraDevice, surfaceList);

                // A repeating request keeps streaming frames to both targets until the session is
                // closed; its callbacks use the shared background handler.
                session.SetRepeatingRequest(captureRequestBuilder.Build()!, null, ThreadHelper.RequestHandler);

                currentCamera.Session = session;

                // Reapplies the stored torch state to the newly running session.
                currentCamera.SetTorch(TorchEnabled);
            }
            catch (Exception e)
            {
                Console.WriteLine($"### SetRepeatingRequest | {e}");
            }
        }
    }

    private async Task RaiseFrameReadyAsync(DetectorViewResult? detectorViewResult)
    {
        // Marshals the event to the main thread and completes only after handlers have run. Width,
        // height and rotation come from CameraInfo, not from the analysed image.
        await ThreadHelper.RunOnMainThreadAsync(() => { FrameReady?.Invoke(new FrameViewResult(_defaultCameraInfo.Width, _defaultCameraInfo.Height, _defaultCameraInfo.Rotation, detectorViewResult)); });
    }

    private async void OnImageAvailable(ImageReader reader)
    {
        Image? image;
        try
        {
            // AcquireLatestImage drops older queued frames, and it throws when too many images are
            // already held, in which case this frame is skipped.
            image = reader.AcquireLatestImage();
        }
        catch (Exception e)
        {
            Console.WriteLine($"### {e}");
            return;
        }

        if (image == null)
            return;

        try
        {
            DetectorViewResult? detectorViewResult = null;
            // Only one frame is analysed at a time; frames arriving meanwhile are closed below
            // without detection and without raising FrameReady.
            if (!_processing)
            {
                _processing = true;

                // Task.Run unwraps the async lambda's task, so the await yields the
                // DetectorViewResult produced off the handler thread.
                detectorViewResult = await Task.Run(() =>
                {
                    return Processing(image);
                });

                await RaiseFrameReadyAsync(detectorViewResult);

                _processing = false;
            }
        }
        finally
        {
            // The image is closed after analysis and the event finish, returning its buffer to the
            // reader whether or not it was analysed.
            image.Close();
        }
    }

    private async Task<DetectorViewResult?> Processing(Image image)
    {
        try
        {
            // The rotation tells ML Kit how to turn the raw frame upright before detecting.
            var inputImage = InputImage.FromMediaImage(image, _defaultCameraInfo.Rotation);

            Android.Gms.Tasks.Task? barcodeTask = null;
            Android.Gms.Tasks.Task? textTask = null;
            // With Camera2ViewMode.None neither task is started, so the result still arrives but
            // with empty barcode and text lists.
            switch (_mode)
            {
                case Camera2ViewMode.BarcodeOnly:
                    barcodeTask = _barcodeDetector.Process(inputImage);
                    break;
                case Camera2ViewMode.TextOnly:
                    textTask = _textDetector.Process(inputImage);
                    break;
                case Camera2ViewMode.BarcodeAndText:
                    barcodeTask = _barcodeDetector.Process(inputImage);
                    // Both detectors run on the same input concurrently; their tasks are awaited
                    // one after the other below.
                    textTask = _textDetector.Process(inputImage);
                    break;
            }

            var textBlocks = new List<DetectorViewResult.TextBlock>();
            var barcodeResults = new List<DetectorViewResult.Barcode>();

            if (barcodeTask != null)
            {
                try
                {
                    // Each detector is awaited in its own try, so a barcode failure still lets
                    // text results through.
                    var barcodes = (await barcodeTask).JavaCast<Java.Util.ArrayList>();
                    foreach (Barcode barcode in barcodes.ToEnumerable())
                    {
                        var cornerPoints = barcode.GetCornerPoints()?
                            .Select(it =>
                            {
                                // Corner points are remapped from the rotated detection space back
                                // to raw image coordinates. Example with a 640x480 image and
                                // rotation 90: corner (100, 50) becomes (50, 480 - 100) = (50,
                                // 380).
                                switch (_defaultCameraInfo.Rotation)
                                {
                                    case 90:
                                        return (it.Y, image.Height - it.X);
                                    case 180:
                                        return (image.Width - it.X, image.Height - it.Y);
                                    case 270:
                                        return (image.Width - it.Y, it.X);
                                    default:
                                        return (it.X, it.Y);
                                }
                            }).ToArray() ?? new (int, int)[4];

                        barcodeResults.Add(new DetectorViewResult.Barcode(barcode.RawValue, cornerPoints));
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine($"### {nameof(OnImageAvailable)}() | barcode | exception:" + e.Message);
                }
            }

            if (textTask != null)
            {
                try
                {
                    var vision = (await textTask).JavaCast<Xamarin.Google.MLKit.Vision.Text.Text>();
                    foreach (var textBlock in vision.TextBlocks)
                    {
                        var cornerPoints = textBlock.GetCornerPoints()?
                            .Select(it => (it.X, it.Y)).ToArray() ?? new (int, int)[4];

                        textBlocks.Add(new DetectorViewResult.TextBlock(textBlock.Text, cornerPoints));
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine($"### {nameof(OnImageAvailable)}() | text | exception:" + e.Message);
                }
            }

            // The result's size is the analysed image's own width and height.
            return new DetectorViewResult(image.Width, image.Height, textBlocks, barcodeResults);
        }
        catch (Exception e)
        {
            Console.WriteLine($"### {nameof(OnImageAvailable)}() | exception:{e}");
        }

        // Reached only after an exception outside the per-detector blocks, such as from InputImage
        // creation; OnImageAvailable then raises FrameReady with a null result.
        return null;
    }
}

/// <summary>
/// Turns the callback-based capture-session setup into a Task that completes with the configured
/// session or faults on configuration failure.
/// </summary>
class CameraCaptureSessionStateCallback : CameraCaptureSession.StateCallback
{
    private readonly Action<CameraCaptureSession> _onConfigured;
    private readonly Action<CameraCaptureSession> _onConfigureFailed;

    public CameraCaptureSessionStateCallback(Action<CameraCaptureSession> onConfigured, Action<CameraCaptureSession> onConfigureFailed)
    {
        _onConfigured = onConfigured;
        _onConfigureFailed = onConfigureFailed;
    }

    public override void OnConfigured(CameraCaptureSession session)
    {
        Console.WriteLine($"### OnConfigured({session})");
        _onConfigured(session);
    }

    public override void OnConfigureFailed(CameraCaptureSession session)
    {
        Console.WriteLine($"### OnConfigureFailed({session})");
        _onConfigureFailed(session);
    }

    public static async Task<CameraCaptureSession> CreateCaptureSessionAsync(CameraDevice cameraDevice, IList<Surface> surfaceList)
    {
        var tcs = new TaskCompletionSource<CameraCaptureSession>();

        var stateCallback = new CameraCaptureSessionStateCallback(
            s => { tcs.TrySetResult(s); },
            s => { tcs.TrySetException(new Exception("CameraDevice.CreateCaptureSession; OnConfigureFailed;")); });

        // A null handler means the callbacks run on the calling thread's looper.
        cameraDevice.CreateCaptureSession(surfaceList, stateCallback, null);

        return await tcs.Task;
    }
}

/// <summary>
/// Forwards each camera device state change to a delegate supplied at construction, logging it
/// first.
/// </summary>
class CameraDeviceStateCallback : CameraDevice.StateCallback
{
    private readonly Action<CameraDevice> _onOpened;
    private readonly Action<CameraDevice> _onDisconnected;
    private readonly Action<CameraDevice> _onClosed;
    private readonly Action<CameraDevice, CameraError> _onError;

    public CameraDeviceStateCallback(Action<CameraDevice> onOpened, Action<CameraDevice> onDisconnected, Action<CameraDevice> onClosed, Action<CameraDevice, CameraError> onError)
    {
        _onOpened = onOpened;
        _onDisconnected = onDisconnected;
        _onClosed = onClosed;
        _onError = onError;
    }

    public override void OnDisconnected(CameraDevice camera)
    {
        Console.WriteLine($"### OnDisconnected({camera})");
        _onDisconnected(camera);
    }

    public override void OnError(CameraDevice camera, [GeneratedEnum] CameraError error)
    {
        Console.WriteLine($"### OnError({camera}, {error})");
        _onError(camera, error);
    }

    public override void OnOpened(CameraDevice camera)
    {
        Console.WriteLine($"### OnOpened({camera})");
        _onOpened(camera);
    }

    public override void OnClosed(CameraDevice camera)
    {
        Console.WriteLine($"### OnClosed({camera})");
        _onClosed(camera);
    }
}

/// <summary>
/// Captures, once, the camera id, output size and rotation that the preview, ImageReader and
/// results all share.
/// </summary>
class CameraInfo
{
    public readonly string CameraId;
    public readonly int Width;
    public readonly int Height;
    public readonly int Rotation;

    public (int, int) Size => (Width, Height);

    public CameraInfo(CameraManager cameraManager)
    {
        var cameraIdList = cameraManager.GetCameraIdList();
        // Always the first camera the device lists; an empty list makes this index throw.
        CameraId = cameraIdList[0];
        var characteristics = cameraManager.GetCameraCharacteristics(CameraId);

        var streamConfigurationMap = (StreamConfigurationMap)characteristics.Get(CameraCharacteristics.ScalerStreamConfigurationMap)!;
        var _ = streamConfigurationMap.GetOutputFormats();
        var surfaceTextureSizes = streamConfigurationMap.GetOutputSizes(Class.FromType(typeof(SurfaceTexture)));
        var imageReaderSizes = streamConfigurationMap.GetOutputSizes(Class.FromType(typeof(ImageReader)));
        // The first size the SurfaceTexture output supports is taken as the frame size for both
        // preview and ImageReader.
        var (w, h) = (surfaceTextureSizes[0].Width, surfaceTextureSizes[0].Height);


        // Forçado
        var sensorOrientation = 90;
        Width = w;
        Height = h;
        // Rotation is fixed at 90 rather than read from the sensor characteristics, and it drives
        // both the InputImage rotation and the barcode corner remapping.
        Rotation = sensorOrientation;
    }
}

/// <summary>
/// Immutable snapshot of one analysed frame: the image size plus every text block and barcode
/// found, each with four corners.
/// </summary>
public class DetectorViewResult
{
    public readonly int CameraWidth;
    public readonly int CameraHeight;
    public readonly TextBlock[] TextBlocks;
    public readonly Barcode[] Barcodes;

    public DetectorViewResult(int cameraWidth, int cameraHeight, IEnumerable<TextBlock> textBlocks, IEnumerable<Barcode> barcodes)
    {
        CameraWidth = cameraWidth;
        CameraHeight = cameraHeight;
        // Copying to arrays decouples the result from the lists Processing keeps building.
        TextBlocks = textBlocks.ToArray();
        Barcodes = barcodes.ToArray();
    }

    public class TextBlock
    {
        public readonly string Text;
        public readonly (int x, int y) P1;
        public readonly (int x, int y) P2;
        public readonly (int x, int y) P3;
        public readonly (int x, int y) P4;

        public TextBlock(string text, (int x, int y) p1, (int x, int y) p2, (int x, int y) p3, (int x, int y) p4)
        {
            this.Text = text;
            this.P1 = p1;
            this.P2 = p2;
            this.P3 = p3;
            this.P4 = p4;
        }

        /// <summary>
        /// The array must hold at least four points; extra entries are ignored.
        /// </summary>
        public TextBlock(string text, (int x, int y)[] corners)
            : this(text, corners[0], corners[1], corners[2], corners[3])
        {
        }
    }

    public class Barcode
    {
        public readonly string Value;
        public readonly (int x, int y) P1;
        public readonly (int x, int y) P2;
        public readonly (int x, int y) P3;
        public readonly (int x, int y) P4;

        public Barcode(string value, (int x, int y) p1, (int x, int y) p2, (int x, int y) p3, (int x, int y) p4)
        {
            this.Value = value;
            this.P1 = p1;
            this.P2 = p2;
            this.P3 = p3;
            this.P4 = p4;
        }

        /// <summary>
        /// The array must hold at least four points; extra entries are ignored.
        /// </summary>
        public Barcode(string value, (int x, int y)[] corners)
            : this(value, corners[0], corners[1], corners[2], corners[3])
        {
        }
    }
}

/// <summary>
/// What FrameReady delivers: the configured camera size and rotation, plus the detection result, or
/// null when there is no result.
/// </summary>
public class FrameViewResult
{
    public readonly DetectorViewResult? DetectorResult;

    public int Width;
    public int Height;
    public int Rotation;

    public FrameViewResult(int width, int height, int rotation, DetectorViewResult? detectorResult)
    {
        Width = width;
        Height = height;
        Rotation = rotation;
        DetectorResult = detectorResult;
    }

    public uint GetRgbaPixel(int x, int y)
    {
        return 0;
    }
}

/// <summary>
/// Adapts ImageReader's Java listener interface to a .NET delegate; Object supplies the Java peer
/// the interface requires.
/// </summary>
class ImageReaderAvailableListener : Object, ImageReader.IOnImageAvailableListener
{
    private readonly Action<ImageReader> _onImageAvailable;

    public ImageReaderAvailableListener(Action<ImageReader> onImageAvailable)
    {
        _onImageAvailable = onImageAvailable;
    }

    public void OnImageAvailable(ImageReader? reader)
    {
        _onImageAvailable(reader!);
    }
}

class ThreadHelper
{
    /// <summary>
    /// Created lazily on first use and then reused for every main-thread post.
    /// </summary>
    private static Handler? _mainHandler;
    public static readonly Handler ImageHandler;
    /// <summary>
    /// Image delivery and capture-request callbacks share one background thread, so they never run
    /// concurrently with each other.
    /// </summary>
    public static Handler RequestHandler => ImageHandler;

    public static void RunOnMainThread(Action action)
    {
        _mainHandler ??= new Handler(Looper.MainLooper!);

        _mainHandler.Post(action!);
    }

    public static async Task RunOnMainThreadAsync(Action action)
    {
        var tcs = new TaskCompletionSource();
        RunOnMainThread(() =>
        {
            // The task completes only after the action has run on the main thread.
            action();
            tcs.TrySetResult();
        });

        await tcs.Task;
    }

    static ThreadHelper()
    {
        // The static constructor starts the background thread on first use of ThreadHelper; the
        // thread reference is discarded, so only the handler stays reachable.
        ImageHandler = CreateHandler(out _);
    }

    private static Handler CreateHandler(out HandlerThread thread)
    {
        thread = new HandlerThread("ThreadHelper");
        thread.Start();
        return new Handler(thread.Looper!);
    }

    private static void Stop(ref HandlerThread? thread)
    {
        thread?.QuitSafely();
    }
}

/// <summary>
/// Selects which ML Kit detectors Processing runs for each frame.
/// </summary>
public enum Camera2ViewMode
{
    None,
    BarcodeOnly,
    TextOnly,
    BarcodeAndText,
}
