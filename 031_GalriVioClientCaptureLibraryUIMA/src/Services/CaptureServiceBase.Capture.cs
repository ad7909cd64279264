/*
 * Runs one capture request from start to finish against the selected camera and records the
 * outcome on the capture entity. CaptureAsync picks one of four paths: video, a photo already
 * chosen from the camera, waiting for a camera-fired photo, or an app-triggered photo. Every path
 * except the pre-chosen shot runs through AwaitCaptureWithDisconnectGuardAsync. The resulting
 * CaptureResult then either becomes media through ImportCapturedMedia and is attached to the
 * entity, or completes the entity with a result code. IsCapturing covers the whole attempt once a
 * camera is found, and the one-shot camera-triggered photo slot is used up at the start of every
 * capture.
 */
using System.Diagnostics;
using GalriVio.CaptureLibrary.Core.Models.Dto;
using GalriVio.Client.CaptureLibrary.Enums;
using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.Models.Entities;
using GalriVio.Client.FileManagementLibrary.Models.Entities;
using GalriVio.UserDataLibrary.Core.Models.Dto;

namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Services
{
    public abstract partial class CaptureServiceBase
    {
        /// <summary>
        /// Captures into the entry with the selected camera: a photo, a video of the requested
        /// length, or, in photographer mode, the shot fired from the camera itself. The result is
        /// imported into the media library and attached to the entry; a failure completes the entry
        /// with the result code.
        /// </summary>
        public async Task CaptureAsync(CaptureResultEntity entity)
        {
            // A null entity throws before any state changes, so IsCapturing is never set for it.
            ArgumentNullException.ThrowIfNull(entity);

            // The camera is read once into a local, so a change of selection during the awaits
            // below does not change which device this capture drives or reports.
            var camera = SelectedCamera;
            if (camera == null)
            {
                // With no camera the entity completes right away with NoCameraAvailable, and
                // IsCapturing stays untouched on this path.
                entity.ErrorMessage = DisconnectMessageKey;
                _captureResultRepository.MarkAsCompleted(entity, CaptureResultCode.NoCameraAvailable);
                return;
            }

            entity.CapturedDeviceInfo = camera.Id;

            // This token carries user cancellation. Each device call links it with the guard's
            // abort token, and afterwards it decides whether a failed result is reported as a user
            // cancellation.
            var cts = CreateRecordCts();
            var isVideo = entity.Request.MediaType == MediaType.Video;
            var duration = entity.Request.Duration;
            IsCapturing = true;
            try
            {
                CaptureResult result;
                // The pending shot is cleared before any branch runs, so it serves at most one
                // capture, even a video capture that ignores it.
                var chosen = _cameraTriggeredPhotoForNextCapture;
                _cameraTriggeredPhotoForNextCapture = null;

                if (isVideo)
                {
                    // A camera-triggered video waits on the photographer and gets no hard
                    // deadline. An app-started clip is guarded only when its duration is shorter
                    // than CaptureHardDeadlineSeconds: a 5-second clip is guarded when that limit
                    // is above 5, while a clip at or over the limit runs unguarded.
                    result = IsCameraTriggeredVideoActive
                        ? await AwaitCaptureWithDisconnectGuardAsync(
                            abort => RecordCameraTriggeredVideoAsync(camera, duration, abort, cts.Token),
                            camera.Id,
                            applyHardDeadline: false).ConfigureAwait(false)
                        : await AwaitCaptureWithDisconnectGuardAsync(
                            async abort =>
                            {
                                // The linked source is disposed when the lambda returns; either
                                // the guard's abort or the user's cancel stops the recording.
                                using var linked = CancellationTokenSource.CreateLinkedTokenSource(abort, cts.Token);
                                return await camera.RecordVideoAsync(new VideoCaptureOptions(duration), duration, linked.Token).ConfigureAwait(false);
                            },
                            camera.Id,
                            applyHardDeadline: duration.TotalSeconds < CaptureHardDeadlineSeconds).ConfigureAwait(false);
                }
                else if (chosen != null)
                {
                    // The photographer already picked a shot fired from the camera.
                    result = new CaptureResult(true, CaptureResultCode.Success, camera.Id, CaptureMode.Photo, chosen.FilePath, null, chosen.ReceivedAt);
                }
                else if (IsCameraTriggeredCaptureActive)
                {
                    // When the shot comes from the body, nothing bounds when the shutter fires, so
                    // no hard deadline is applied.
                    result = await AwaitCaptureWithDisconnectGuardAsync(
                        abort => WaitForCameraTriggeredPhotoAsync(camera, abort, cts.Token),
                        camera.Id,
                        applyHardDeadline: false).ConfigureAwait(false);
                }
                else
                {
                    // An app-triggered photo leaves applyHardDeadline at the guard's default.
                    result = await AwaitCaptureWithDisconnectGuardAsync(
                        async abort =>
                        {
                            using var linked = CancellationTokenSource.CreateLinkedTokenSource(abort, cts.Token);
                            return await camera.TakePhotoAsync(null, linked.Token).ConfigureAwait(false);
                        },
                        camera.Id).ConfigureAwait(false);
                }

                // A failed result that arrives after the user cancelled is rewritten as a
                // cancellation. A successful result is kept even when the cancel came too late to
                // stop it.
                if (cts.IsCancellationRequested && !result.Success)
                    result = CaptureResult.CanceledByUser(camera.Id);

                // The result's parameters are copied before the success check, so failed entities
                // also carry the device and mode of the attempt.
                entity.UpdateParameters(result);
                if (!result.Success)
                {
                    Log($"[CaptureAsync] failed: {result.ResultCode} {result.ErrorMessage}");
                    _captureResultRepository.MarkAsCompleted(entity, result.ResultCode);
                    return;
                }

                // importError is only read when no media comes back, because the import overwrites
                // it with the service message even on success.
                var media = ImportCapturedMedia(entity.Request.MediaType, result, out var importError);
                if (media == null)
                {
                    entity.ErrorMessage = importError;
                    _captureResultRepository.MarkAsCompleted(entity, CaptureResultCode.ImportImageError);
                    return;
                }

                // Only a capture that produced media joins the gallery once its processing completes.
                entity.ProcessCompleted -= Entity_ProcessCompleted;
                // Removing the handler before adding it keeps a single subscription when the same
                // entity is captured into again.
                entity.ProcessCompleted += Entity_ProcessCompleted;
                AttachCapturedMedia(entity, media, true);
            }
            catch (OperationCanceledException)
            {
                // A cancellation thrown from anywhere in the try ends the same way as a cancelled
                // result: the entity is completed as CanceledByUser.
                entity.UpdateParameters(CaptureResult.CanceledByUser(camera.Id));
                _captureResultRepository.MarkAsCompleted(entity, CaptureResultCode.CanceledByUser);
            }
            catch (Exception ex)
            {
                // Any other exception completes the entity with UnknownError and the exception
                // text, then is raised as a camera error instead of propagating to the caller.
                Trace.WriteLine($"[CaptureAsync] {ex.GetType().Name}: {ex.Message}");
                entity.ErrorMessage = ex.Message;
                _captureResultRepository.MarkAsCompleted(entity, CaptureResultCode.UnknownError);
                RaiseCameraError(ex);
            }
            finally
            {
                // Runs on every path that set the flag, including the early returns inside the
                // try.
                IsCapturing = false;
            }
        }

        /// <summary>
        /// Imports the captured bytes, or the saved file when the device returned only a path. A
        /// video file whose header does not match its extension is copied under the right one first.
        /// </summary>
        private MediaLocalEntity? ImportCapturedMedia(MediaType mediaType, CaptureResult result, out string? error)
        {
            // The out value starts as null, so a caller that gets media back sees either null or
            // the service's message.
            error = null;
            var service = _fileTypeMapper.GetMediaProcessorService(mediaType);
            // A media type that has no processor service yields no media and a message naming the
            // type.
            if (service == null)
            {
                error = "No media service for " + mediaType;
                return null;
            }

            // An in-memory payload is preferred over the saved file. An empty payload array falls
            // through to the file path.
            if (result.Payload is { Length: > 0 } payload)
            {
                var imported = service.ImportMediaFromData(payload);
                error = imported.Message;
                return imported.Success ? imported.Media : null;
            }

            var path = result.SavedPath;
            // A capture that returned neither bytes nor an existing file fails here, with the path
            // (possibly empty) in the message.
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                error = "Captured file not found: " + path;
                return null;
            }

            if (mediaType == MediaType.Video)
            {
                var ext = Path.GetExtension(path);
                // Only the first 12 bytes are read. A file shorter than that passes an empty
                // header rather than a partial one.
                var header = new byte[12];
                int read;
                using (var fs = File.OpenRead(path))
                    read = fs.Read(header, 0, header.Length);
                var reconciled = ReconcileVideoExtension(read == header.Length ? header : Array.Empty<byte>(), ext);
                // The comparison ignores case, so ".MP4" against ".mp4" does not trigger a copy.
                if (!string.Equals(reconciled, ext, StringComparison.OrdinalIgnoreCase))
                {
                    // The file is copied, not renamed: the original stays in place, and an
                    // existing file with the new extension is overwritten.
                    var fixedPath = Path.ChangeExtension(path, reconciled);
                    File.Copy(path, fixedPath, true);
                    path = fixedPath;
                }
            }

            var fileResult = service.ImportFileFromLocalPath(path);
            error = fileResult.Message;
            // A successful import whose file is not a MediaLocalEntity still returns null, with
            // the service's message as the error.
            return fileResult.Success ? fileResult.File as MediaLocalEntity : null;
        }
    }
}
