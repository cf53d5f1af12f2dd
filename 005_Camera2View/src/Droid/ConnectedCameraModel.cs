using System;
using System.Collections.Generic;
using Android.Content;
using Android.Hardware.Camera2;
using Android.Views;

namespace Camera2View.Droid;

/// <summary>
/// One opening of the camera and what Camera2View.Update builds on it step by step: the surfaces,
/// the request and the session. Changed tells the view that the device opened or closed. A closed
/// model is not reopened; the view makes a new one.
/// </summary>
class ConnectedCameraModel
{
    private bool _closing;

    public event Action? Changed;

    public CameraDevice? Camera { get; private set; }
    public List<Surface>? SurfaceList { get; set; }
    public CaptureRequest.Builder? CaptureRequestBuilder { get; set; }
    public CameraCaptureSession? Session { get; set; }
    public bool SessionCreatingInProgress { get; set; }
    public bool Closed { get; private set; }
    public CameraError? Error { get; private set; }

    /// <summary>
    /// Opens the first listed camera, as CameraInfo measures it. With no handler the device's
    /// callbacks come on the calling thread, the main one.
    /// </summary>
    public ConnectedCameraModel(CameraManager cameraManager, Context context)
    {
        var callback = new CameraDeviceStateCallback(OnOpened, OnDisconnected, OnClosed, OnError);
        cameraManager.OpenCamera(cameraManager.GetCameraIdList()[0], callback, null);
    }

    /// <summary>
    /// Stops following the model before closing it, so its close does not call back into the view.
    /// </summary>
    public static void UnsubscribeAndClose(ref ConnectedCameraModel? model, Action changed)
    {
        if (model == null)
            return;
        model.Changed -= changed;
        model.Close();
        model = null;
    }

    /// <summary>
    /// Turns the torch on or off by repeating the request with the new flash mode. Without a
    /// session there is nothing to change; the view sets the torch again once one runs.
    /// </summary>
    public void SetTorch(bool enable)
    {
        if (Session == null || CaptureRequestBuilder == null)
            return;
        CaptureRequestBuilder.Set(CaptureRequest.FlashMode, new Java.Lang.Integer((int)(enable ? FlashMode.Torch : FlashMode.Off)));
        Session.SetRepeatingRequest(CaptureRequestBuilder.Build()!, null, ThreadHelper.RequestHandler);
    }

    /// <summary>
    /// A camera that has not opened yet is closed as soon as it opens.
    /// </summary>
    private void Close()
    {
        _closing = true;
        Camera?.Close();
    }

    private void OnOpened(CameraDevice camera)
    {
        Camera = camera;
        if (_closing)
        {
            camera.Close();
            return;
        }
        Changed?.Invoke();
    }

    private void OnDisconnected(CameraDevice camera) => camera.Close();

    private void OnError(CameraDevice camera, CameraError error)
    {
        Error = error;
        camera.Close();
    }

    private void OnClosed(CameraDevice camera)
    {
        Closed = true;
        Changed?.Invoke();
    }
}
