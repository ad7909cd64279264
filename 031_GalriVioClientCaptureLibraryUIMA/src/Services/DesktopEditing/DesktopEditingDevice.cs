/*
 * Presents a desktop editing session as a capture device with no camera. Its live preview keeps
 * re-rendering one bundled still image with the current rotation and mirror settings, and photo
 * and video capture let the user pick an existing file instead. A background loop posts a request
 * every 100 ms to a coalescer, and the coalescer's handler builds and raises each preview frame.
 * Capture calls stop the preview, show the file picker, and try to restart the preview on every
 * return path. One semaphore serializes starting and stopping, so only one preview loop and its
 * token source exist at a time.
 */
using GalriVio.CaptureLibrary.Core.Models;
using GalriVio.CaptureLibrary.Core.Models.Dto;
using GalriVio.Client.CaptureLibrary.Enums;
using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.Services;
using GalriVio.Client.CommonLibrary.Helpers;
using GalriVio.Client.CommonLibrary.Services;
using GalriVio.Client.FileManagementLibrary.Helpers;
using GalriVio.Client.FileManagementLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.Models;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Models;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Services;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.VideoProcessorLibrary.Interfaces;
using GalriVio.Client.VideoProcessorLibrary.Services;
using GalriVio.UserDataLibrary.Core.Enums;
using ImageMagick;

namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Services.DesktopEditing;

internal class DesktopEditingDevice : CaptureDeviceBase
{
    /// <summary>
    /// Receives a request from every preview tick and hands it to
    /// ProcessUpdatePreviewCoalescerAsync, which renders a frame from the device's current state.
    /// </summary>
    private readonly LatestWinsCoalescer<UpdatePreviewRequest> _updatePreviewCoalescer;

    public DesktopEditingDevice(CaptureDeviceInfo id) : base(id)
    {
        // 1. Initialize the Coalescer
        _updatePreviewCoalescer = new LatestWinsCoalescer<UpdatePreviewRequest>(
            handler: ProcessUpdatePreviewCoalescerAsync,
            onError: (ex) =>
            {
            }
        );
        // These services are resolved once, at construction, and held for the device's lifetime.
        _imageService = ServiceHelper.GetService<ImageProcessorLocalService>();
        _videoService = ServiceHelper.GetService<IVideoProcessorService>();
        _filePickerService = ServiceHelper.GetService<FilePickerService>();
    }

    public override bool SupportsDigitalZoom => false;

    /// <summary>
    /// Carries no data. A request only signals that a fresh frame should be rendered from the
    /// current rotation and mirror settings.
    /// </summary>
    public record UpdatePreviewRequest;

    // 2. The processing function signature required by the Coalescer
    private async Task ProcessUpdatePreviewCoalescerAsync(UpdatePreviewRequest request, CancellationToken token)
    {
        // Stays 0 when the image has no parseable EXIF capture time.
        long tsUs = 0;
        // 1. EXTRACT METADATA
        if (image == null)
        {
            // The bundled image is loaded on the first tick only. If the import fails, the field
            // stays null, no frame is raised, and the next tick tries again.
            var result = await _imageService.ImportFromResources("desktopediting.jpg");

            if (!result.Success)
            {
                return;
            }
            ImageLocalEntity img = result.Image;
            // Later ticks reuse this decoded image instead of reading the file again.
            image = new MagickImage(img.LocalPath, MagickFormat.Jpg);
        }
        var originalName = image.GetAttribute("exif:DateTimeOriginal");

        // Only the time of day is kept. For example, a capture at 10:30:00 gives 37,800,000 ms, so
        // tsUs becomes 37,800,000,000.
        if (!string.IsNullOrEmpty(originalName) && DateTime.TryParse(originalName, out var dateTaken))
        {
            // Time of day of the capture, in microseconds
            tsUs = (long)(dateTaken.TimeOfDay.TotalMilliseconds * 1000.0);
        }

        // 2. MODIFY/CLONE
        using (var temporaryResult = (MagickImage)image.Clone())
        {
            // Both helpers change the image they receive in place, so they work on a clone.
            // Transforming the shared field instead would add another rotation on every tick. The
            // clone is disposed after the frame is raised.
            var bitmapGoingToSend = MapToBitmapRotation(_rotation, temporaryResult);

            // Apply Mirror to the *Result* so the Orientation buffer matches
            // (Or you can pass the specific mirror to the Orientation buffer too)
            var finalImageToSend = ApplyMirror(_previewMirror, bitmapGoingToSend);

            // 3. EXTRACT & SEND FRAME
            var w = (int)image.Width;
            // Width and height come from the unrotated source, so quarter turns swap them. A
            // 1920x1080 source with Rotate90 is reported as 1080x1920.
            var h = (int)image.Height;

            if (_rotation == CameraRotation.Rotate90 || _rotation == CameraRotation.Rotate270)
            {
                var temp = w;
                w = h;
                h = temp;
            }
            // ToByteArray serializes the transformed clone into a new array, so the frame data
            // stays valid after the clone is disposed.
            var frameBytes = finalImageToSend.ToByteArray();
            RaisePreviewFrameReady(new PreviewFrame(Data: frameBytes, Width: w, Height: h, TimestampUs: tsUs));
        }
    }
    /// <summary>
    /// Rotates clockwise in place by the given quarter turn and returns the same instance. Any
    /// other rotation value leaves the image unchanged.
    /// </summary>
    MagickImage MapToBitmapRotation(CameraRotation r, MagickImage image)
    {
        switch (r)
        {
            case CameraRotation.Rotate90: image.Rotate(90); break;
            case CameraRotation.Rotate180: image.Rotate(180); break;
            case CameraRotation.Rotate270: image.Rotate(270); break;
        }
        return image;
    }
    /// <summary>
    /// Flop mirrors left-to-right and Flip mirrors top-to-bottom, both in place. Other modes leave
    /// the image untouched.
    /// </summary>
    MagickImage ApplyMirror(PreviewMirrorMode mode, MagickImage image)
    {
        switch (mode)
        {
            case PreviewMirrorMode.MirrorHorizontal: image.Flop(); break;
            case PreviewMirrorMode.MirrorVertical: image.Flip(); break;
        }
        return image;
    }
    /// <summary>
    /// Stop does not await the preview shutdown, so this can complete before the loop has ended.
    /// </summary>
    public override async ValueTask DisposeAsync()
    {
        Stop();
    }

    #region Member Variables

    /// <summary>
    /// Decoded bundled preview image. The first successful preview tick loads it, and it is only
    /// cloned afterwards, never transformed itself.
    /// </summary>
    MagickImage image;

    private readonly ImageProcessorLocalService _imageService;
    private readonly IVideoProcessorService _videoService;
    private readonly FilePickerService _filePickerService;

    #endregion
    #region StopVariables

    bool _recording = false;

    /// <summary>
    /// Ignores the options, duration and token. Recording is replaced by picking an existing video
    /// file through StopVideoAsync.
    /// </summary>
    public override async Task<CaptureResult> RecordVideoAsync(VideoCaptureOptions options, TimeSpan videoTime, CancellationToken ct)
    {
        // Desktop editing does not record video (let the user pick an existing video file instead)
        return await StopVideoAsync();
    }

    /// <summary>
    /// StartLiveViewAsync is not awaited, so CameraReady is raised while the preview loop may still
    /// be starting.
    /// </summary>
    public override void Start()
    {
        StartLiveViewAsync();
        RaiseCameraReady();
    }

    private CancellationTokenSource? _previewCancellationTokenSource;
    private Task? _previewTask;

    // Lock that serializes preview-lifecycle state changes
    // (start / supersede / stop) for this device instance.
    // The actual work for each preview tick still runs lock-free
    // using the captured-in-loop-variable cancellation token.
    private readonly SemaphoreSlim _previewLifecycleLock = new(1, 1);

    /// <summary>
    /// Interval between preview requests, which gives at most about ten requests per second.
    /// </summary>
    const int frameDelayMs = 100;

    public override async Task StartLiveViewAsync()
    {
        await _previewLifecycleLock.WaitAsync().ConfigureAwait(false);
        try
        {
            // Supersede any existing preview. The wait happens BEFORE we
            // create the new CTS, so the old loop has actually returned by
            // the time _previewCancellationTokenSource points at the new
            // one - that is the invariant the rest of the class relies on.
            CancellationTokenSource? oldCts = _previewCancellationTokenSource;
            Task? oldTask = _previewTask;
            oldCts?.Cancel();
            if (oldTask != null)
            {
                try { await oldTask.ConfigureAwait(false); } catch { }
            }
            oldCts?.Dispose();

            var newCts = new CancellationTokenSource();
            _previewCancellationTokenSource = newCts;
            // The loop receives newCts.Token directly rather than reading the field, so a later
            // supersede or stop cancels exactly this loop. If the token is cancelled before
            // Task.Run schedules the loop, the task ends as canceled, and the awaits in start and
            // stop swallow that.
            _previewTask = Task.Run(() => StartPreviewAsync(newCts.Token), newCts.Token);
        }
        finally
        {
            _previewLifecycleLock.Release();
        }
    }

    /// <summary>
    /// Continuously requests preview frames, which are raised through PreviewFrameReady
    ///  with the raw pixel data. This method runs in the background and must be stopped by cancelling the provided token.
    /// </summary>
    /// <param name="ct"></param>
    /// <returns></returns>
    public async Task StartPreviewAsync(CancellationToken ct)
    {
        // A request is posted before each delay, so the first frame is requested immediately.
        // Cancellation is seen either at this check or during the delay, where the
        // TaskCanceledException ends the loop instead of faulting the task.
        while (!ct.IsCancellationRequested)
        {
            // Trigger processing by posting a request
            _updatePreviewCoalescer.Post(new UpdatePreviewRequest());

            try
            {
                // Use the constant we defined above
                await Task.Delay(frameDelayMs, ct).ConfigureAwait(false);
            }
            catch (TaskCanceledException)
            {
                break;
            }
        }
    }

    public override async Task StartVideoAsync(VideoCaptureOptions options, CancellationToken ct = default)
    {
    }


    /// <summary>
    /// Neither call is awaited, so the preview may still be running when Stop returns.
    /// </summary>
    public override void Stop()
    {
        if (_recording) { StopVideoAsync(); _recording = false; }

        StopLiveViewAsync();
    }

    /// <summary>
    /// Takes the same lock as StartLiveViewAsync, cancels the current loop and waits for it while
    /// ignoring its exceptions, then clears both fields so a later start has nothing to supersede.
    /// With no preview running, it only takes and releases the lock.
    /// </summary>
    public override async Task StopLiveViewAsync()
    {
        await _previewLifecycleLock.WaitAsync().ConfigureAwait(false);
        try
        {
            CancellationTokenSource? cts = _previewCancellationTokenSource;
            Task? task = _previewTask;
            cts?.Cancel();
            if (task != null)
            {
                try { await task.ConfigureAwait(false); } catch { }
            }
            cts?.Dispose();
            _previewCancellationTokenSource = null;
            _previewTask = null;
        }
        finally
        {
            _previewLifecycleLock.Release();
        }
    }

    /// <summary>
    /// Keeps the preview stopped while the picker is open. Only the first picked file is used, and
    /// an unsuccessful or empty pick returns CanceledByUser.
    /// </summary>
    public override async Task<CaptureResult> StopVideoAsync(CancellationToken ct = default)
    {
        await StopLiveViewAsync().ConfigureAwait(false);

        try
        {
            FileResult? result = null;
            FilePickerResponse res = await _filePickerService.PickAsync(FileType.Video);

            result = !res.Success ? null : res.FileResults.FirstOrDefault();


            if (result != null)
            {
                string path;
                using var fileStream = await result.OpenReadAsync();
                path = new string(result.FullPath.ToCharArray());

                // The video service is cast to the file-import interface. If it does not implement
                // that interface, the cast throws and the outer catch returns UnknownError. On
                // success the result carries both the imported local path and the file's bytes.
                ImportFileResult importFileResult = ((IFileProcessorService)_videoService).ImportFileFromLocalPath(result.FullPath);

                if (!importFileResult.Success)
                {
                    await StartLiveViewAsync().ConfigureAwait(false);
                    return new CaptureResult(false, CaptureResultCode.UnknownError, Id, CaptureMode.Video, null, null, DateTimeOffset.UtcNow, "video import error - " + importFileResult.Message);
                }

                // A failed restart is ignored here, so a completed import is still reported as
                // success.
                try { await StartLiveViewAsync().ConfigureAwait(false); } catch { }

                return new CaptureResult(true, CaptureResultCode.Success, Id, CaptureMode.Video, importFileResult.File.LocalPath, importFileResult.File.GetFileBytes(), DateTimeOffset.UtcNow, "");
            }
            else
            {
                await StartLiveViewAsync().ConfigureAwait(false);
                return new CaptureResult(false, CaptureResultCode.CanceledByUser, Id, CaptureMode.Video, null, null, DateTimeOffset.UtcNow, "Video selection browser window closed without selection");
            }
        }
        catch (Exception E)
        {
            // The error text joins the message with the inner exception's message. With no inner
            // exception it ends in a bare " - ".
            try { await StartLiveViewAsync().ConfigureAwait(false); } catch { }
            return new CaptureResult(false, CaptureResultCode.UnknownError, Id, CaptureMode.Video, null, null, DateTimeOffset.UtcNow, E.Message + " - " + E.InnerException?.Message);
        }

    }

    /// <summary>
    /// Follows the same flow as StopVideoAsync, but the picker runs on the main thread, and a
    /// successful result carries only the file bytes with no path.
    /// </summary>
    public override async Task<CaptureResult> TakePhotoAsync(PhotoCaptureOptions? options = null, CancellationToken ct = default)
    {
        await StopLiveViewAsync().ConfigureAwait(false);

        try
        {
            FileResult? result = null;
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                FilePickerResponse res = await _filePickerService.PickAsync(FileType.Image);

                if (!res.Success)
                {
                    result = null;
                }
                else
                {
                    result = res.FileResults.FirstOrDefault();
                }
            });

            if (result != null)
            {
                var imgBytes = await FileHelper.ReadAllBytesAsync(result.FullPath);
                // A null or zero-length read is reported as UnknownError, not as a cancel.
                if (imgBytes == null || imgBytes.Length == 0)
                {
                    await StartLiveViewAsync().ConfigureAwait(false);
                    return new CaptureResult(false, CaptureResultCode.UnknownError, Id, CaptureMode.Photo, null, null, DateTimeOffset.UtcNow, "selected image file empty or unreadable");
                }

                try { await StartLiveViewAsync().ConfigureAwait(false); } catch { }

                return new CaptureResult(true, CaptureResultCode.Success, Id, CaptureMode.Photo, null, imgBytes, DateTimeOffset.UtcNow, "");
            }
            else
            {
                await StartLiveViewAsync().ConfigureAwait(false);
                return new CaptureResult(false, CaptureResultCode.CanceledByUser, Id, CaptureMode.Photo, null, null, DateTimeOffset.UtcNow, "Image selection browser window closed without selection");
            }
        }
        catch (Exception E)
        {
            try { await StartLiveViewAsync().ConfigureAwait(false); } catch { }
            return new CaptureResult(false, CaptureResultCode.UnknownError, Id, CaptureMode.Photo, null, null, DateTimeOffset.UtcNow, E.Message + " - " + E.InnerException?.Message);
        }
    }

    /// <summary>
    /// Nothing needs preparing, because a capture here is only a file pick.
    /// </summary>
    public override Task GetReadyForCaptureAsync()
    {
        return Task.CompletedTask;
    }

    #endregion
}
