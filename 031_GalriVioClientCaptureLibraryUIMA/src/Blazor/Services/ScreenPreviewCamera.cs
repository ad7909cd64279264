using GalriVio.Client.CaptureLibrary.Enums;
using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.Models;
using GalriVio.Client.CaptureLibrary.UI.MAUI.Services;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using Microsoft.JSInterop;
using GalriVio.Client.CaptureLibrary.UI.MAUI.Helpers;

namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Blazor.Services;

/// <summary>
/// IScreenPreviewCamera implementation over ICaptureService.
///
/// Live-view streaming goes directly through the selected ICaptureDevice.
/// Preview frames arrive as <see cref="PreviewFrame"/> events and are pushed through a local
/// MJPEG HTTP server (<see cref="CameraMjpegServer"/>) that the WebView image element reads.
/// Rotation, mirroring, zoom and brightness are applied on the page through JS interop.
///
/// The preview-frame subscription is made on each <see cref="StartAsync"/> call so
/// new cameras (selected later from Settings) are picked up automatically.
/// </summary>
public sealed class ScreenPreviewCamera : IScreenPreviewCamera, IDisposable
{
    private readonly IUiDispatcher _uiDispatcher;
    private readonly ICaptureService? _captureService;
    private IJSRuntime? _js;
    private CameraMjpegServer? _mjpegServer;

    // ── State ──────────────────────────────────────────────────────────

    private int _pushingFrame;        // Interlocked
    private int _firstFrameFired;     // Interlocked
    private int _previewRotation;     // active rotation (0/90/180/270) — 0 until stable
    private int _pendingRotation = -1; // candidate rotation waiting for stability
    private int _pendingRotationCount;
    private const int RotationStabilityFrames = 15; // ~0.5s at 30fps
    /// <summary>
    /// 0xFF is never a real packed value (max 3), so the first frame always counts as a flip
    /// change.
    /// </summary>
    private byte _previewFlipPacked = 0xFF; // sentinel: (FlipH?1:0)|(FlipV?2:0); 255 => needs push

    public ScreenPreviewCamera(IUiDispatcher uiDispatcher, ICaptureService? captureService = null)
    {
        _uiDispatcher = uiDispatcher;
        _captureService = captureService;
        if (_captureService is not null)
            _captureService.SelectedCameraChanged += OnSelectedCameraChanged;
    }

    // ── IScreenPreviewCamera ──────────────────────────────────────────

    public event Action? FirstFrameReceived;
    /// <summary>
    /// Raised both when another camera is selected and when a new frame rotation is committed.
    /// </summary>
    public event EventHandler? CameraChanged;

    /// <summary>
    /// Rotation set on the selected camera, in degrees.
    /// Falls back to 0 when no camera/capture service is available.
    /// </summary>
    public int RotationDegrees => _captureService?.SelectedCamera?.Rotation switch
    {
        CameraRotation.Rotate90 => 90,
        CameraRotation.Rotate180 => 180,
        CameraRotation.Rotate270 => 270,
        _ => 0
    };

    /// <summary>
    /// Reflects only the camera's configured rotation, not the rotation reported by frames.
    /// </summary>
    public bool IsPortrait => RotationDegrees is 90 or 270;

    /// <summary>
    /// When true, the consumer should render the MJPEG URL in an HTML image element
    /// instead of a Skia Canvas.
    /// </summary>
    public bool UseMjpegStream => _mjpegServer is not null;

    /// <summary>URL the consumer should use as the image source.</summary>
    public string? MjpegStreamUrl => _mjpegServer?.StreamUrl;

    /// <summary>
    /// When true, the consumer should render a raw Skia Canvas instead of MJPEG.
    /// </summary>
    public bool UseCanvasPreview => false;

    // ── Event forwarding ─────────────────────────────────────────────

    void OnSelectedCameraChanged(object? sender, global::GalriVio.CaptureLibrary.Core.Models.CaptureDeviceInfo? e)
    {
        CameraChanged?.Invoke(this, EventArgs.Empty);
    }

    public void AttachJs(IJSRuntime js)
    {
        _js = js;
        // The MJPEG server is created and started once. Later calls only replace the JS runtime.
        if (_mjpegServer is null)
        {
            _mjpegServer = new CameraMjpegServer();
            _mjpegServer.Start();
        }
    }

    public async Task StartAsync(CancellationToken ct = default)
    {
        if (_captureService is null) return;

        try
        {
            // Cancellation is checked after each await. A failure is swallowed, but a camera may
            // still be selected and is subscribed below.
            await _captureService.EnumerateAllAsync();
            if (ct.IsCancellationRequested) return;
            await _captureService.TryStartLiveViewWithFallbackAsync();
        }
        catch { /* no camera; consumer will show placeholder */ }

        if (ct.IsCancellationRequested) return;

        var dev = _captureService.SelectedCamera;
        if (dev is null) return;

        // Subscribe to preview frames directly from ICaptureService.SelectedCamera.
        Interlocked.Exchange(ref _firstFrameFired, 0);
        // Resetting both markers makes the next StartAsync re-send the transform and fire
        // FirstFrameReceived again.
        _previewFlipPacked = 0xFF;
        // Removing before adding keeps repeated StartAsync calls from double-subscribing the
        // handler.
        dev.PreviewFrameReady -= OnPreviewFrame;
        dev.PreviewFrameReady += OnPreviewFrame;
    }

    public void Stop()
    {
        var dev = _captureService?.SelectedCamera;
        if (dev is null) return;
        dev.PreviewFrameReady -= OnPreviewFrame;
        // The device is stopped in the background, so the caller does not wait. Stop errors are
        // ignored.
        _ = Task.Run(async () =>
        {
            try { await _captureService!.SelectedCamera!.StopLiveViewAsync(); }
            catch { }
        });
    }

    public void ReleaseSubscription()
    {
        var dev = _captureService?.SelectedCamera;
        if (dev is null) return;
        dev.PreviewFrameReady -= OnPreviewFrame;
    }

    public async Task ApplySavedBrightnessAsync()
    {
        if (_js is null) return;

        int savedBrightness = _captureService?.GetSelectedCameraBrightness() ?? 0;

        // sync the device in-place too, so a future live-view restart re-applies the right value
        var device = _captureService?.SelectedCamera;
        if (device is not null && device.PreviewBrightness != savedBrightness)
            device.SetPreviewBrightness(savedBrightness);

        // DSLRs handle brightness on the device via SetPreviewBrightness, so the page gets 0.
        int jsBrightness = device is IDslrAdvancedSettings ? 0 : savedBrightness;

        try
        {
            await _js.InvokeVoidAsync("CameraPoller.setBrightness", jsBrightness);
        }
        catch { /* poller may not be active yet */ }
    }

    public int? GetCameraBrightness() =>
        _captureService?.SelectedCamera is not null ? _captureService.GetSelectedCameraBrightness() : null;

    public bool SetCameraBrightness(int value)
    {
        var device = _captureService?.SelectedCamera;
        if (device is null) return false;
        device.SetPreviewBrightness(value);
        return true;
    }

    // ── Internal ─────────────────────────────────────────────────────

    private void OnPreviewFrame(object? s, PreviewFrame frame)
    {
        // Transform bookkeeping runs here; the MJPEG push is handed off to a
        // background Task so the camera's frame callback returns quickly.
        var data = frame.Data;
        // A non-positive DataLength means the whole buffer is the frame.
        int dataLen = frame.DataLength > 0 ? frame.DataLength : data.Length;

        // Cheap per-frame flip sentinel — only re-pushes the transform when the
        // flip value changes, not on every frame.
        byte flipPacked = (byte)((frame.FlipH ? 1 : 0) | (frame.FlipV ? 2 : 0));
        bool flipChanged = _previewFlipPacked != flipPacked;
        if (flipChanged) _previewFlipPacked = flipPacked;

        // Rotation stability: a new rotation is committed only after it has been
        // seen for RotationStabilityFrames consecutive frames (or immediately from 0).
        bool rotationChanged = false;
        // From 0, a new value commits on its second frame (count 2). Otherwise it needs 15
        // consecutive frames: 90→180 commits on the 15th frame of 180. Any other value in between
        // restarts the count at 1.
        if (_previewRotation != frame.RotationDegrees)
        {
            if (frame.RotationDegrees == _pendingRotation)
            {
                _pendingRotationCount++;
                if (_pendingRotationCount >= RotationStabilityFrames || _previewRotation == 0)
                {
                    _previewRotation = frame.RotationDegrees;
                    _pendingRotationCount = 0;
                    rotationChanged = true;
                }
            }
            else
            {
                _pendingRotation = frame.RotationDegrees;
                _pendingRotationCount = 1;
            }
        }
        else
        {
            // Keeps pending equal to the active rotation, so any differing frame starts a fresh
            // count.
            _pendingRotation = frame.RotationDegrees;
            _pendingRotationCount = RotationStabilityFrames;
        }

        if (rotationChanged || flipChanged)
            SendPreviewTransform();

        if (rotationChanged)
            CameraChanged?.Invoke(this, EventArgs.Empty);

        // The push runs off the camera callback thread.
        _ = Task.Run(() => PushFrame(data, dataLen));
    }

    void SendPreviewTransform()
    {
        var js = _js;
        if (js is null) return;

        var dev = _captureService?.SelectedCamera;
        // The frame rotation is added to the configured rotation. For example, frame 90 plus
        // setting 270 gives 0.
        int rot = (_previewRotation + RotationDegrees) % 360;
        // Until a frame has set the flip state, the device's mirror setting is used instead.
        bool flipH = _previewFlipPacked != 0xFF ? (_previewFlipPacked & 1) != 0 : UserFlipH;
        bool flipV = _previewFlipPacked != 0xFF ? (_previewFlipPacked & 2) != 0 : UserFlipV;

        var zoom = PreviewTransformJs.CameraZoom(dev);
        var mirror = dev?.PreviewMirror ?? PreviewMirrorMode.None;
        // The JS transform is applied on the UI dispatcher and is not awaited.
        _uiDispatcher.InvokeAsync(async () => await PreviewTransformJs.ApplyAsync(js, rot, flipH, flipV, zoom, mirror));
    }

    private void PushFrame(byte[] data, int dataLen)
    {
        // Frames arriving while a push is still in progress are dropped.
        if (Interlocked.CompareExchange(ref _pushingFrame, 1, 0) != 0) return;
        try { _mjpegServer?.PushFrame(data, dataLen); }
        finally { Interlocked.Exchange(ref _pushingFrame, 0); }

        // Fires once per StartAsync, on a background thread, after the first push completes.
        if (Interlocked.CompareExchange(ref _firstFrameFired, 1, 0) == 0)
            FirstFrameReceived?.Invoke();
    }

    /// <summary>
    /// Reads the mirror mode directly from the active camera device.
    /// </summary>
    bool UserFlipH => _captureService?.SelectedCamera?.PreviewMirror is PreviewMirrorMode.MirrorHorizontal;
    bool UserFlipV => _captureService?.SelectedCamera?.PreviewMirror is PreviewMirrorMode.MirrorVertical;

    public void Dispose()
    {
        // Unsubscribe from capture service events
        if (_captureService is not null)
            _captureService.SelectedCameraChanged -= OnSelectedCameraChanged;

        ReleaseSubscription();
    }
}
