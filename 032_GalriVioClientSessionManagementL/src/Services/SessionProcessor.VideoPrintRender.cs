/*
 * Builds one "video print" page image from a recorded video capture and feeds it into the
 * session's results. StartVideoPrintRenderIfNeeded checks that a video-print template is selected,
 * that a finished video capture exists and that QR and lead-answer layers can be filled. It then
 * starts RenderVideoPrintPageAsync on a background task, guarded by an interlocked flag. The
 * render extracts one frame per capture cell, fills each layer, renders, imports the bytes as an
 * image, inserts it first in the result media and raises VideoPrintPageRendered. The other
 * handlers copy cloud ids into the session after sync and react to capture completion or failure.
 */
using GalriVio.Client.CaptureLibrary.Models.Entities;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Services;
using GalriVio.Client.FileManagementLibrary.Helpers;
using GalriVio.Client.FileManagementLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.SessionManagementLibrary.Data.Models.Entities;
using System.Diagnostics;
using GalriVio.Client.TemplateManagementLibrary.Models;
using GalriVio.Client.TemplateManagementLibrary.Models.Blazor;
using GalriVio.Client.TemplateManagementLibrary.Models.Entities;
using GalriVio.Client.TemplateManagementLibrary.Services;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Models.Entities;
using GalriVio.Client.VideoProcessorLibrary.Interfaces;
using GalriVio.CaptureLibrary.Core.Models.Dto;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using GalriVio.SessionManagementLibrary.Core.Models.Dto;
using GalriVio.Client.SessionManagementLibrary.Data.Repositories;
using System.Buffers;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GalriVio.Client.SessionManagementLibrary.Services
{
    public partial class SessionProcessor : INotifyPropertyChanged
    {
        void StartVideoPrintRenderIfNeeded()
        {
            // Returns when there is no session, no selected video-print template, or an id below
            // 1; the pattern also binds templateLocalId for the background task.
            if (_session?.SelectedVideoPrintTemplateLocalId is not int templateLocalId || templateLocalId < 1)
                return;
            // All(...) is true only when no capture is at least LocalCaptureCompleted, has a media
            // id above zero and is a video, so this returns unless one such capture exists.
            if (captureResultEntities is not { Count: > 0 } || captureResultEntities.All(x =>
                    (int)x.ProcessStatus < (int)CaptureResultStatus.LocalCaptureCompleted ||
                    x.ResultMediaLocalId <= 0 ||
                    x.Request.MediaType != MediaType.Video))
                return;

            var template = _templateService.TemplateRepository.GetById(templateLocalId);
            var videoPrintLayers = template?.Layers;
            // With no template or no layers these checks are skipped; the render itself then
            // returns early on a missing template.
            if (videoPrintLayers != null)
            {
                // A QR layer waits for the session's cloud object, and a LeadAnswer layer waits
                // for the lead form, so the page is not rendered with those layers empty.
                if (!_session.IsCloudObjectExist && videoPrintLayers.Any(l => l.LayerType == "QR"))
                    return;
                if (!IsLeadFormReadyForRender() && videoPrintLayers.Any(l => l.LayerType == "LeadAnswer"))
                    return;
            }

            // Exchange sets the flag to 1 and returns the old value, so only the first caller past
            // the checks starts a render. The checks run first so a call that fails them does not
            // consume the flag. The flag is not cleared here, so a render that exits early is not
            // restarted by this method.
            if (Interlocked.Exchange(ref _videoPrintRenderStarted, 1) == 1)
                return;

            // Runs on the thread pool so the caller is not blocked; any exception from the render
            // ends in the catch below.
            _ = Task.Run(async () =>
            {
                try
                {
                    await RenderVideoPrintPageAsync(templateLocalId).ConfigureAwait(false);
                }
                catch (Exception)
                {
                }
            });
        }

        async Task RenderVideoPrintPageAsync(int templateLocalId)
        {
            // Reads the template again by id, since this runs later on a background thread.
            var template = _templateService.TemplateRepository.GetById(templateLocalId);
            if (template == null)
                return;

            // Uses the same predicate as the gate and takes the first matching video capture.
            var capture = captureResultEntities?.FirstOrDefault(x =>
                (int)x.ProcessStatus >= (int)CaptureResultStatus.LocalCaptureCompleted &&
                x.ResultMediaLocalId > 0 &&
                x.Request.MediaType == MediaType.Video);
            if (capture == null)
                return;

            var video = _videoService.Repository.GetById(capture.ResultMediaLocalId);
            if (video == null || string.IsNullOrWhiteSpace(video.LocalPath))
                return;

            var layers = template.Layers?.ToList() ?? new List<BlazorTemplateLayer>();
            // One frame is extracted per requested capture cell; for example a layout with four
            // capture cells gives cellCount 4 and four frames.
            var cellCount = TemplateLocalEntity.ComputeRequestedCaptureCount(layers);
            if (cellCount <= 0)
                return;

            // The frame folder is keyed by session and template id, so each session and template
            // pair has its own folder.
            var jpgFolder = Path.Combine(_videoService.Repository.LocalStoragePath, $"videoprint_{_session.LocalId}_{templateLocalId}");
            // A missing or non-positive output size becomes 0 for both width and height before
            // being passed to frame extraction.
            int width = template.OutputSize?.Width > 0 ? template.OutputSize.Width : 0;
            int height = template.OutputSize?.Height > 0 ? template.OutputSize.Height : 0;
            var frames = await _videoService.ExtractFramesAsync(video.LocalPath, cellCount, jpgFolder, width, height)
                .ConfigureAwait(false);
            // Any mismatch between requested and extracted frames aborts the page.
            if (frames.Count != cellCount)
                return;

            var templateInput = new TemplateRenderInput(template)
            {
                OutputSize = template.OutputSize,
                BackgroundColor = template.BackgroundColor,
                LayerInputs = new List<LayerRenderInput>(),
                PreviewMode = false
            };

            foreach (var layer in layers)
            {
                var renderInput = new LayerRenderInput(layer)
                {
                    ObjectFit = template.ResolveLayerObjectFit(layer)
                };
                if (layer.LayerType == "Capture")
                {
                    // Clamps the layer's index into the extracted frames; with 4 frames,
                    // CaptureIndex 6 maps to frame 3 and -1 to frame 0.
                    int frameIndex = Math.Clamp(layer.CaptureIndex, 0, frames.Count - 1);
                    // The frame is wrapped as a local-only image entity pointing at the extracted
                    // file.
                    renderInput.Media = new ImageLocalEntity { LocalPath = frames[frameIndex], CurrentSyncStatus = SyncStatus.LocalOnly };
                }
                else if (layer.LayerType is "Image" or "Logo")
                {
                    renderInput.Media = ResolveTemplateLayerImage(template, layer, "videoprint");
                }
                else if (layer.LayerType == "QR")
                {
                    renderInput.QrData = ResolveQrData();
                }
                else if (layer.LayerType == "LeadAnswer")
                {
                    renderInput.LeadAnswerText = ResolveLeadAnswerText(layer);
                }

                templateInput.LayerInputs.Add(renderInput);
            }

            var renderResult = _templateRender.Render(templateInput);
            if (!renderResult.Success)
                return;

            var pixels = renderResult.Data;
            // When the renderer returns no bytes but wrote an existing file, that file's bytes are
            // used instead.
            if ((pixels == null || pixels.Length == 0) && !string.IsNullOrWhiteSpace(renderResult.FilePath) && FileHelper.Exists(renderResult.FilePath))
            {
                pixels = FileHelper.ReadAllBytes(renderResult.FilePath);
            }

            if (pixels == null || pixels.Length == 0)
                return;

            // The rendered bytes are imported as an image, named by the same session and template
            // key as the frame folder.
            var importResult = _imageService.ImportImageFromData(pixels, $"videoprint_{_session.LocalId}_{templateLocalId}.jpg");
            if (!importResult.Success || importResult.Image == null)
                return;

            var pageImage = importResult.Image;
            var mediaInfo = new SessionResultMediaInfo
            {
                LocalId = pageImage.LocalId,
                MediaType = MediaType.Image
            };

            // The aspect ratio is copied only when both dimensions are positive, so it stays unset
            // rather than coming from zero sizes.
            if (pageImage.Width > 0 && pageImage.Height > 0)
            {
                mediaInfo.AspectRatio = pageImage.AspectRatio;
            }

            // Inserting at index 0 places the page first in the result media, under the lock that
            // guards this list.
            lock (_resultMediasLock)
            {
                _session.ResultMedias.Insert(0, mediaInfo);
            }

            // If the image is not yet in the cloud, the handler removes itself on the first
            // SyncCompleted, so ResultImageSyncCompleted runs once for this registration;
            // otherwise it runs now.
            if (!pageImage.IsCloudObjectExist)
            {
                EventHandler handler = null;
                handler = (s, e) =>
                {
                    pageImage.SyncCompleted -= handler;
                    ResultImageSyncCompleted(pageImage);
                };
                pageImage.SyncCompleted += handler;
            }
            else
            {
                ResultImageSyncCompleted(pageImage);
            }

            // Raises the image's priority and saves it only when it was not already high.
            if (!pageImage.HighPriority)
            {
                pageImage.HighPriority = true;
                _imageService.Repository.Update(pageImage, true);
            }
            // Saves the session, which now includes the inserted result media.
            _sessionRepository.Update(_session, false);
            VideoPrintPageRendered?.Invoke(this, pageImage.LocalPath);
        }

        public event EventHandler<string> VideoPrintPageRendered;

        /// <summary>
        /// Stores the template's cloud id on the session and schedules a resync; the GIF and
        /// video-print variants below do the same for their own field.
        /// </summary>
        private void TemplateSyncCompleted(TemplateLocalEntity template)
        {
            _session.SelectedTemplateCloudId = template.CloudId;
            UpdateSessionWithDelayedResync();
        }

        private void GifTemplateSyncCompleted(TemplateLocalEntity template)
        {
            _session.SelectedGifTemplateCloudId = template.CloudId;
            UpdateSessionWithDelayedResync();
        }

        private void VideoPrintTemplateSyncCompleted(TemplateLocalEntity template)
        {
            _session.SelectedVideoPrintTemplateCloudId = template.CloudId;
            UpdateSessionWithDelayedResync();
        }

        private void CaptureSyncCompleted(CaptureResultEntity captureResult)
        {
            // The cloud-id list is kept index-aligned with the local-id list; a capture absent
            // from the local list is ignored.
            var index = _session.CaptureResultLocalIds.IndexOf(captureResult.LocalId);
            if (_session.CaptureResultCloudIds == null)
                _session.CaptureResultCloudIds = new List<string>();
            if (index < 0)
                return;
            // Pads with nulls up to the needed index; with index 2 and a list of one entry, two
            // nulls are added before slot 2 is set.
            while (_session.CaptureResultCloudIds.Count <= index)
                _session.CaptureResultCloudIds.Add(null);

            _session.CaptureResultCloudIds[index] = captureResult.CloudId;
            UpdateSessionWithDelayedResync();
        }

        public void ClearCachedCaptures()
        {
            // Drops the cached capture list and tells listeners the session changed.
            captureResultEntities = null;
            SessionChanged?.Invoke(this, _session);
        }

        public void DetachCaptureEntityHandlers(IEnumerable<CaptureResultEntity> entities = null)
        {
            // Without an argument the cached capture list is used; null entries are skipped.
            var target = entities ?? captureResultEntities;
            if (target == null)
                return;

            foreach (var entity in target)
            {
                if (entity == null)
                    continue;

                entity.LocalCaptureCompleted -= CaptureResultEntity_LocalCaptureCompleted;
                entity.ProcessCompleted -= CaptureResultEntity_ProcessCompleted;
            }
        }

        void CaptureResultEntity_LocalCaptureCompleted(object sender, EventArgs e)
        {
            // Records motion timing, then checks whether session preparation is complete.
            CaptureMotionTiming();

            CheckSessionPreparationCompleted();
        }

        /// <summary>
        /// Event handler declared async void so it can await the error dialog.
        /// </summary>
        async void CaptureResultEntity_ProcessCompleted(object sender, EventArgs e)
        {
            if (sender is CaptureResultEntity _captureResultEntity)
            {
                // Logs a UTC timestamped trace line for each finished capture.
                Trace.WriteLine($"[AITIME] {DateTime.UtcNow:yyyy-MM-ddTHH:mm:ss.fffZ} capture ready session={_session?.LocalId} media={_captureResultEntity.ResultMediaLocalId}");
            }

            if (sender is CaptureResultEntity captureResultEntity && captureResultEntity.IsError)
            {
                // Missing template media is reported as MediaItemUnavailable and fails straight
                // away, without a dialog.
                if (captureResultEntity.ResultCode == GalriVio.CaptureLibrary.Core.Models.Dto.CaptureResultCode.TemplateMediaMissing)
                {
                    _session.ResultCode = SessionResultCode.MediaItemUnavailable;
                    _sessionRepository.Update(_session, false);
                    CaptureFailed?.Invoke(this, _session);
                }
                else
                {
                    // Other errors are saved as a camera error, then the user is offered Retry or
                    // Cancel.
                    _session.ResultCode = SessionResultCode.CameraError;
                    _sessionRepository.Update(_session, false);

                    var userMessage = !string.IsNullOrEmpty(captureResultEntity.ErrorMessage)
                        ? captureResultEntity.ErrorMessage
                        : "CameraErrorDesc";

                    // Tracks whether a button ran, so CaptureFailed is raised after the dialog
                    // only when neither did; this avoids raising it twice after Cancel.
                    var userMadeChoice = false;
                    await _userNotifier.ShowDialogMessageAsync(
                        UserDialogNotifierType.Error,
                        userMessage,
                        "CameraError",
                        primaryButtonText: "Retry",
                        onPrimary: () =>
                        {
                            userMadeChoice = true;
                            RequestCaptureRetry();
                            return Task.CompletedTask;
                        },
                        secondaryButtonText: "Cancel",
                        onSecondary: () =>
                        {
                            userMadeChoice = true;
                            CaptureFailed?.Invoke(this, _session);
                            return Task.CompletedTask;
                        });

                    if (!userMadeChoice)
                        CaptureFailed?.Invoke(this, _session);
                }
            }
        }

        private void RequestCaptureRetry()
        {
            // The result code is reset to None and saved before listeners are told to retry.
            _session.ResultCode = SessionResultCode.None;
            _sessionRepository.Update(_session, false);
            CaptureRetryRequested?.Invoke(this, _session);
        }

        private int GetDecimalFromBinaries(bool b1, bool b2, bool b3, bool b4)
        {
            // Packs four flags into a 4-bit number with b1 as the highest bit; for example true,
            // false, true, true gives 8 + 0 + 2 + 1 = 11, and the result ranges from 0 to 15.
            var decimalValue = (b1 ? 1 : 0) << 3
                              | (b2 ? 1 : 0) << 2
                              | (b3 ? 1 : 0) << 1
                              | (b4 ? 1 : 0);
            return decimalValue;
        }
    }
}
