// Stand-in for the Android platform: Android.Hardware.Camera2 (+Params) and Android.Media, a camera that films a picture.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Views;

namespace Android.Hardware.Camera2
{
    /// <summary>One back camera, id "0", whose sensor sees the scene the driver points it at.</summary>
    public class CameraManager : Java.Lang.Object
    {
        internal static readonly CameraManager Instance = new();
        internal const int FrameMillis = 100;
        private static readonly List<CameraDevice> Opened = new();

        private CameraManager()
        {
        }

        public string[] GetCameraIdList() => ["0"];

        public CameraCharacteristics GetCameraCharacteristics(string cameraId) => new();

        /// <summary>
        /// Opens any camera id at once and without a permission check, while Android throws for an
        /// unknown id, reports a busy camera through OnError and needs the camera permission.
        /// </summary>
        public void OpenCamera(string cameraId, CameraDevice.StateCallback callback, Handler? handler)
        {
            var device = new CameraDevice(callback, handler);
            lock (Opened)
            {
                Opened.Add(device);
            }
            Handler.PostOn(handler, () => callback.OnOpened(device));
        }

        internal static bool TorchOn
        {
            get
            {
                lock (Opened)
                {
                    return Opened.Any(device => device.Torch);
                }
            }
        }

        internal static void Closed(CameraDevice device)
        {
            lock (Opened)
            {
                Opened.Remove(device);
            }
        }

        /// <summary>
        /// Holds the phone briefly over an upright grey picture (null: over a blank grey wall): each
        /// running camera films a few frames of it.
        /// </summary>
        internal static void PointAt((byte[] Luma, int Width, int Height)? scene, int frames)
        {
            lock (Opened)
            {
                foreach (var device in Opened)
                {
                    device.Film(frames, scene);
                }
            }
        }

        /// <summary>
        /// One frame as the sensor gives it: landscape, the upright scene turned a quarter to the left
        /// (the sensor sits at 90 degrees), the picture fitted and centred on grey.
        /// </summary>
        internal static byte[] Frame(int width, int height, (byte[] Luma, int Width, int Height)? scene)
        {
            var frame = new byte[width * height];
            Array.Fill(frame, (byte)128);
            if (scene is not var (luma, sw, sh))
            {
                return frame;
            }
            // Upright, the frame is height wide and width tall.
            var scale = Math.Min((float)height / sw, (float)width / sh);
            var (ox, oy) = ((height - sw * scale) / 2, (width - sh * scale) / 2);
            for (var y = 0; y < height; y++)
            {
                for (var x = 0; x < width; x++)
                {
                    var (sx, sy) = ((int)((height - 1 - y - ox) / scale), (int)((x - oy) / scale));
                    if (sx >= 0 && sy >= 0 && sx < sw && sy < sh)
                    {
                        frame[y * width + x] = luma[sy * sw + sx];
                    }
                }
            }
            return frame;
        }
    }

    public class CameraCharacteristics : Java.Lang.Object
    {
        public static Key ScalerStreamConfigurationMap { get; } = new("android.scaler.streamConfigurationMap");

        /// <summary>
        /// Answers only the stream configuration map and gives null for every other key, while
        /// Android gives the camera's value for each key it supports.
        /// </summary>
        public Java.Lang.Object? Get(Key key) => key == ScalerStreamConfigurationMap ? new Params.StreamConfigurationMap() : null;

        public class Key : Java.Lang.Object
        {
            internal Key(string name) : base(name)
            {
            }
        }
    }

    /// <summary>While a repeating request runs, each filmed frame goes to every image reader it targets.</summary>
    public class CameraDevice : Java.Lang.Object
    {
        private readonly StateCallback _callback;
        private readonly Handler? _handler;
        private (CaptureRequest Request, Handler? Handler)? _repeating;

        internal CameraDevice(StateCallback callback, Handler? handler)
        {
            (_callback, _handler) = (callback, handler);
        }

        public CaptureRequest.Builder CreateCaptureRequest(CameraTemplate templateType) => new();

        /// <summary>
        /// Ignores the outputs and always reports the session configured, while Android calls
        /// OnConfigureFailed when the surfaces do not suit the camera.
        /// </summary>
        public void CreateCaptureSession(IList<Surface> outputs, CameraCaptureSession.StateCallback callback, Handler? handler)
        {
            var session = new CameraCaptureSession(this);
            Handler.PostOn(handler, () => callback.OnConfigured(session));
        }

        public void Close()
        {
            _repeating = null;
            CameraManager.Closed(this);
            Handler.PostOn(_handler, () => _callback.OnClosed(this));
        }

        /// <summary>True while the repeating request keeps the flash on as a torch.</summary>
        internal bool Torch => _repeating?.Request.Get(CaptureRequest.FlashMode) is Java.Lang.Integer mode && mode.IntValue() == (int)FlashMode.Torch;

        internal void Repeat(CaptureRequest request, Handler? handler)
        {
            _repeating = (request, handler);
            Film(3, null);
        }

        internal void Film(int frames, (byte[] Luma, int Width, int Height)? scene)
        {
            if (_repeating is not var (request, handler))
            {
                return;
            }
            // The scene holds still, so each reader gets the same frame every time (ML Kit copies it).
            var shots = request.Targets.Select(s => s.Reader).OfType<ImageReader>()
                .Select(reader => (reader, Luma: CameraManager.Frame(reader.Width, reader.Height, scene))).ToArray();
            for (var i = 0; i < frames; i++)
            {
                Handler.PostOn(handler, () =>
                {
                    if (_repeating?.Request != request)
                    {
                        return;
                    }
                    foreach (var (reader, luma) in shots)
                    {
                        reader.Deliver(luma);
                    }
                }, i * CameraManager.FrameMillis);
            }
        }

        public abstract class StateCallback : Java.Lang.Object
        {
            public abstract void OnOpened(CameraDevice camera);

            public abstract void OnDisconnected(CameraDevice camera);

            public abstract void OnError(CameraDevice camera, [Runtime.GeneratedEnum] CameraError error);

            public virtual void OnClosed(CameraDevice camera)
            {
            }
        }
    }

    public class CameraCaptureSession : Java.Lang.Object
    {
        private readonly CameraDevice _device;

        internal CameraCaptureSession(CameraDevice device)
        {
            _device = device;
        }

        /// <summary>
        /// Returns 1 every time and never calls the listener, while Android returns a new sequence
        /// id for each request and reports each capture to the listener.
        /// </summary>
        public int SetRepeatingRequest(CaptureRequest request, CaptureCallback? listener, Handler? handler)
        {
            _device.Repeat(request, handler);
            return 1;
        }

        public abstract class StateCallback : Java.Lang.Object
        {
            public abstract void OnConfigured(CameraCaptureSession session);

            public abstract void OnConfigureFailed(CameraCaptureSession session);
        }

        public abstract class CaptureCallback : Java.Lang.Object
        {
        }
    }

    public class CaptureRequest : Java.Lang.Object
    {
        internal readonly Surface[] Targets;
        private readonly Dictionary<Key, Java.Lang.Object?> _values;

        private CaptureRequest(Surface[] targets, Dictionary<Key, Java.Lang.Object?> values)
        {
            (Targets, _values) = (targets, values);
        }

        public static Key ControlMode { get; } = new("android.control.mode");
        public static Key FlashMode { get; } = new("android.flash.mode");

        public Java.Lang.Object? Get(Key key) => _values.GetValueOrDefault(key);

        public class Key : Java.Lang.Object
        {
            internal Key(string name) : base(name)
            {
            }
        }

        public class Builder : Java.Lang.Object
        {
            private readonly List<Surface> _targets = new();
            private readonly Dictionary<Key, Java.Lang.Object?> _values = new();

            internal Builder()
            {
            }

            public void AddTarget(Surface outputTarget) => _targets.Add(outputTarget);

            public void Set(Key key, Java.Lang.Object? value) => _values[key] = value;

            public CaptureRequest Build() => new(_targets.ToArray(), new(_values));
        }
    }

    public enum CameraTemplate
    {
        Preview = 1,
    }

    public enum ControlMode
    {
        Auto = 1,
    }

    public enum FlashMode
    {
        Off = 0,
        Single = 1,
        Torch = 2,
    }

    public enum CameraError
    {
        CameraInUse = 1,
        CameraDevice = 4,
    }
}

namespace Android.Hardware.Camera2.Params
{
    public class StreamConfigurationMap : Java.Lang.Object
    {
        public int[] GetOutputFormats() => [(int)ImageFormatType.Yuv420888, (int)ImageFormatType.Jpeg];

        /// <summary>
        /// Ignores the class asked about and offers only 640 x 480, while Android lists the sizes
        /// the camera supports for that class.
        /// </summary>
        public Util.Size[] GetOutputSizes(Java.Lang.Class klass) => [new Util.Size(640, 480)];
    }
}

namespace Android.Media
{
    /// <summary>Holds the frames the camera delivers; only the luminance (Y) plane is kept.</summary>
    public class ImageReader : Java.Lang.Object
    {
        private readonly Queue<Image> _ready = new();
        private readonly int _maxImages;
        private int _acquired;
        private IOnImageAvailableListener? _listener;
        private Handler? _handler;

        private ImageReader(int width, int height, int maxImages)
        {
            (Width, Height, _maxImages) = (width, height, maxImages);
            Surface = new Surface(this);
        }

        internal int Width { get; }
        internal int Height { get; }

        public Surface? Surface { get; }

        /// <summary>
        /// Ignores the format and accepts any width, height and maxImages, while Android throws
        /// when a width, height or maxImages is below 1.
        /// </summary>
        public static ImageReader? NewInstance(int width, int height, ImageFormatType format, int maxImages) => new(width, height, maxImages);

        public void SetOnImageAvailableListener(IOnImageAvailableListener? listener, Handler? handler)
            => (_listener, _handler) = (listener, handler);

        /// <summary>
        /// The newest frame (older ones are dropped), or null; throws once maxImages are held unclosed.
        /// Until it is closed the app is still working on it, so the phone is not idle.
        /// </summary>
        public Image? AcquireLatestImage()
        {
            lock (_ready)
            {
                if (_ready.Count == 0)
                {
                    return null;
                }
                if (_acquired >= _maxImages)
                {
                    // Throws InvalidOperationException where Android throws IllegalStateException
                    // with this message.
                    throw new InvalidOperationException($"maxImages ({_maxImages}) has already been acquired, call #close before acquiring more.");
                }
                _acquired++;
                Interlocked.Increment(ref Looper.Busy);
                while (_ready.Count > 1)
                {
                    _ready.Dequeue();
                }
                return _ready.Dequeue();
            }
        }

        internal void Deliver(byte[] luma)
        {
            lock (_ready)
            {
                _ready.Enqueue(new Image(this, luma));
            }
            if (_listener is { } listener)
            {
                Handler.PostOn(_handler, () => listener.OnImageAvailable(this));
            }
        }

        internal void Release()
        {
            lock (_ready)
            {
                _acquired--;
            }
            Interlocked.Decrement(ref Looper.Busy);
        }

        public interface IOnImageAvailableListener
        {
            void OnImageAvailable(ImageReader? reader);
        }
    }

    public class Image : Java.Lang.Object
    {
        private readonly ImageReader _reader;
        private bool _closed;

        internal Image(ImageReader reader, byte[] luma)
        {
            (_reader, Luma) = (reader, luma);
        }

        internal byte[] Luma { get; }

        public int Width => _reader.Width;

        public int Height => _reader.Height;

        public void Close()
        {
            if (!_closed)
            {
                _closed = true;
                _reader.Release();
            }
        }
    }
}
