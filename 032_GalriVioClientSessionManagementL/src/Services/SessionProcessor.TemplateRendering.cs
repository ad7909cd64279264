/*
 * Renders a session's selected template into a result image or video and manages what happens
 * after. The result is recorded in the session's ResultMedias, its cloud id is written back once
 * the media syncs, and the file and the capture originals can be copied into a save directory. A
 * preview render moves the session into PreviewReady and publishes a loading image. Further
 * helpers choose the result media type, loop a template's "Video" layers to the longest clip, and
 * merge setting-based slow-motion segments with recorded motion segments. All of these methods
 * share _session, captureResultEntities, _resultMediasLock and the cached motion-timing fields.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using GalriVio.Client.CaptureLibrary.Models.Entities;
using GalriVio.Client.FileManagementLibrary.Helpers;
using GalriVio.Client.FileManagementLibrary.Models;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.LocalDatabaseLibrary.Repositories;
using GalriVio.Client.SessionManagementLibrary.Data.Models.Entities;
using GalriVio.Client.SessionManagementLibrary.Data.Repositories;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.TemplateManagementLibrary.Models;
using GalriVio.Client.TemplateManagementLibrary.Models.Entities;
using GalriVio.Client.TemplateManagementLibrary.Services;
using GalriVio.Client.VideoProcessorLibrary.Interfaces;
using GalriVio.Client.VideoProcessorLibrary.Models.Entities;
using GalriVio.SessionManagementLibrary.Core.Models.Dto;
using GalriVio.UserDataLibrary.Core.Models.Dto;

namespace GalriVio.Client.SessionManagementLibrary.Services;

public partial class SessionProcessor : INotifyPropertyChanged
{
    // This method is the core magic that actually renders the image and communcate with its aims
    /// <summary>
    /// Second Phase. This operation will define necesseries for template rendering process. The aim of the method is creating, finalizing, and 
    /// show the results
    /// </summary>
    /// <exception cref="Exception"></exception>
    private void RenderTemplate(bool isGif = false, bool isFinalRender = false)
    {
        // Chooses the GIF template id or the main one; `!.Value` throws InvalidOperationException
        // when the chosen id is null, before the repository is consulted.
        var templateId = isGif ? _session.SelectedGifTemplateLocalId!.Value : _session.SelectedTemplateLocalId!.Value;

        var selectedTemplate = _templateService.TemplateRepository
            .GetById(templateId);

        // A missing template is an exception here, whereas the preview render below just returns.
        if (selectedTemplate == null)
        {
            throw new Exception("No Template Selected");
        }

        // RenderTemplate can run concurrently; only a successful render that produced
        // media is added below, any other call simply bails out.
        var result = Render(selectedTemplate, false, isGif, !isFinalRender);

        if (result.Success && result.Media != null)
        {
            //if session start with non-gif, first selected media should be real media, so result's change: insert(0)
            //if session start with gif, first selected media should be generated gif
            if (result.Media.MediaType == MediaType.Image)
            {
                // The info object is put in the list before AspectRatio is filled in; the list
                // holds this same reference, so the later assignment shows up in the stored entry.
                var sessionResultMediaInfo = new SessionResultMediaInfo()
                {
                    LocalId = result.Media.LocalId,
                    MediaType = MediaType.Image,
                };

                // Only the list mutation is locked, so concurrent renders cannot interleave their
                // Add and Insert calls.
                lock (_resultMediasLock)
                {
                    // With a GIF-start session that also generates a GIF, the GIF render is
                    // appended and a non-GIF render is put in front. For any other session the
                    // final render is appended and a non-final one is put in front. For example,
                    // in a normal image session isFinalRender=false gives Insert(0) and
                    // isFinalRender=true gives Add.
                    if ((_session.SessionStartFormat == SessionStartModeFormat.Gif && !_session.GenerateNoGif) ? isGif : isFinalRender)
                    {
                        _session.ResultMedias.Add(sessionResultMediaInfo);
                    }
                    else
                    {
                        _session.ResultMedias.Insert(0, sessionResultMediaInfo);
                    }
                }

                var image =_imageService.Repository.GetById(result.Media.LocalId);
                // The aspect ratio is copied only when both dimensions are positive, so a
                // zero-sized image leaves it unset.
                if (image != null && image.Width > 0 && image.Height > 0)
                {
                    sessionResultMediaInfo.AspectRatio = image.AspectRatio;
                }
                if (image != null && !image.IsCloudObjectExist)
                {
                    // When the image is not in the cloud yet, the cloud id is written back from
                    // the SyncCompleted event; when it already is, the write-back runs at once.
                    EventHandler? handler = null;
                    handler = (sender, e) =>
                    {
                        ResultImageSyncCompleted(image);
                    };
                    image.SyncCompleted += handler;
                }
                else if (image != null)
                {
                    ResultImageSyncCompleted(image);
                }

                // An empty or null SaveDirectory skips both the result copy and the originals
                // copy; the originals are still copied even if the image lookup returned null.
                if (!string.IsNullOrEmpty(_session.SaveDirectory))
                {
                    if (image != null)
                        SaveFileToDirectory(image.LocalPath, _session.SaveDirectory);
                    SaveOriginalsToPhotos(_session.SaveDirectory);
                }
            }
            else if (result.Media.MediaType == MediaType.Video)
            {
                var sessionResultMediaInfo = new SessionResultMediaInfo()
                {
                    LocalId = result.Media.LocalId,
                    MediaType = MediaType.Video,
                };

                lock (_resultMediasLock)
                {
                    if ((_session.SessionStartFormat == SessionStartModeFormat.Gif && !_session.GenerateNoGif) ? isGif : isFinalRender)
                    {
                        _session.ResultMedias.Add(sessionResultMediaInfo);
                    }
                    else
                    {
                        _session.ResultMedias.Insert(0, sessionResultMediaInfo);
                    }
                }

                var video = _videoService.Repository.GetById(result.Media.LocalId);
                if (video != null && video.Width > 0 && video.Height > 0)
                {
                    // The ratio is height over width; for example 1920×1080 gives 1080/1920 =
                    // 0.5625.
                    sessionResultMediaInfo.AspectRatio = (double)video.Height / (double)video.Width;
                }

                if (video != null && !video.IsCloudObjectExist)
                {
                    EventHandler? handler = null;
                    handler = (sender, e) =>
                    {
                        ResultVideoSyncCompleted(video);
                    };
                    video.SyncCompleted += handler;
                }
                else if (video != null)
                {
                    ResultVideoSyncCompleted(video);
                }

                if (!string.IsNullOrEmpty(_session.SaveDirectory))
                {
                    if (video != null)
                        SaveFileToDirectory(video.LocalPath, _session.SaveDirectory);
                    SaveOriginalsToPhotos(_session.SaveDirectory);
                }
            }

            // Persists the session once the result list changed; the sync callbacks persist it
            // again later.
            _sessionRepository.Update(_session);
        }
        else
        {
            // Render failed or produced no media. Do not persist session state here.
            return;
        }
    }

    /// <summary>
    /// If result video of session is cloud synced, run this method
    /// </summary>
    /// <param name="video"></param>
    private void ResultVideoSyncCompleted(VideoLocalEntity video)
    {
        var session = _session;

        // LastOrDefault takes the most recently added entry when the same LocalId occurs more than
        // once; no entry means the sync is ignored.
        var resultMedia = session.ResultMedias.Where(x => x.LocalId == video.LocalId).LastOrDefault();

        if (resultMedia == null)
        {
            return;
        }
        resultMedia.CloudId = video.CloudId;

        // The code is promoted to Success only from NoSharableProduct or Success; any other result
        // code is left unchanged.
        if (session.ResultCode == SessionResultCode.NoSharableProduct || session.ResultCode == SessionResultCode.Success)
        {
            session.ResultCode = SessionResultCode.Success;
        }

        _sessionRepository.Update(session);
        _session.InvokeResultMediaSyncCompleted();

        // A second persist after 6000 ms on an unawaited thread-pool task, so this method returns
        // without waiting for it; it writes whatever _session holds at that moment.
        Task.Run(async () =>
        {
            await Task.Delay(6000);
            _sessionRepository.Update(_session);
        });
    }

    /// <summary>
    /// If result image of session is cloud synced, run this method
    /// </summary>
    /// <param name="image"></param>
    private void ResultImageSyncCompleted(ImageLocalEntity image)
    {
        var session = _session;

        // Same write-back as for videos: the last entry with this LocalId gets the cloud id, and
        // the code is promoted and persisted.
        var resultMedia = session.ResultMedias.Where(x => x.LocalId == image.LocalId).LastOrDefault();

        if (resultMedia == null)
        {
            return;
        }
        resultMedia.CloudId = image.CloudId;

        if (session.ResultCode == SessionResultCode.NoSharableProduct || session.ResultCode == SessionResultCode.Success)
        {
            session.ResultCode = SessionResultCode.Success;
        }

        
        _sessionRepository.Update(session);
        _session.InvokeResultMediaSyncCompleted();

        Task.Run(async () =>
        {
            await Task.Delay(6000);
            _sessionRepository.Update(_session);
        });
    }

    /// <summary>
    /// Copies a file into "Results" or, with usePhotosFolder, into "Photos" under saveDirectory.
    /// Both folders are created on every call. It only runs on Windows and swallows any exception.
    /// </summary>
    private void SaveFileToDirectory(string filePath, string saveDirectory, bool usePhotosFolder = false)
    {
        if (!OperatingSystem.IsWindows())
            return;

        try
        {
            if (string.IsNullOrEmpty(saveDirectory))
                return;

            var uniqueResultsDirPath = Path.Combine(saveDirectory, "Results");
            var uniquePhotosDirPath = Path.Combine(saveDirectory, "Photos");
            if (!Directory.Exists(uniqueResultsDirPath))
            {
                Directory.CreateDirectory(uniqueResultsDirPath);
            }
            if (!Directory.Exists(uniquePhotosDirPath))
            {
                Directory.CreateDirectory(uniquePhotosDirPath);
            }

            string targetDir = usePhotosFolder ? uniquePhotosDirPath : uniqueResultsDirPath;
            // The destination keeps only the source file name, so two sources with the same name
            // map to one target and the first copy wins.
            var destFilePath = Path.Combine(targetDir, Path.GetFileName(filePath));

            //no need to save if directory already has file
            if (FileHelper.Exists(destFilePath))
            {
                return;
            }

            FileHelper.Copy(filePath, destFilePath);
        }
        catch (Exception e)
        {
            
        }
    }

    /// <summary>
    /// Copies each capture's original media into the "Photos" folder. A missing directory or a null
    /// capture list returns at once.
    /// </summary>
    private void SaveOriginalsToPhotos(string saveDirectory)
    {
        if (string.IsNullOrEmpty(saveDirectory) || captureResultEntities == null)
        {
            return;
        }

        foreach (var capture in captureResultEntities)
        {
            // Each capture has its own try, so one failing lookup or copy does not stop the
            // remaining captures.
            try
            {
                string? mediaPath = null;
                // The request's MediaType picks the repository; any non-image type is looked up as
                // a video.
                if (capture.Request.MediaType == MediaType.Image)
                {
                    var image = _imageService.Repository.GetById(capture.ResultMediaLocalId);
                    mediaPath = image?.LocalPath;
                }
                else
                {
                    var video = _videoService.Repository.GetById(capture.ResultMediaLocalId);
                    mediaPath = video?.LocalPath;
                }

                if (!string.IsNullOrEmpty(mediaPath) && FileHelper.Exists(mediaPath))
                {
                    SaveFileToDirectory(mediaPath, saveDirectory, usePhotosFolder: true);
                }
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Preview render previews loading image before actual result render
    /// </summary>
    private void RenderLoadingPreviewImage()
    {
        // Always uses the main template, never the GIF one; a null selection throws from `.Value`,
        // while a missing template returns quietly.
        var selectedTemplate = _templateService.TemplateRepository
            .GetById(_session.SelectedTemplateLocalId!.Value);

        if (selectedTemplate == null)
        {
            return; //if no template selected, return
        }

        foreach (var capture in captureResultEntities)
        {
            var cap = _imageService.Repository.GetById(capture.ResultMediaLocalId);
        }

        var renderPreview = Render(selectedTemplate, true, false, false);

        if (renderPreview.Success && renderPreview.Media != null)
        {
            // For a video preview, its cover image is used as the preview image.
            ImageLocalEntity? image = null;
            // If a video-typed result is not a VideoLocalEntity, image stays null and the method
            // returns without updating the session.
            if (renderPreview.Media.MediaType == MediaType.Video)
            {
                if (renderPreview.Media is VideoLocalEntity v)
                    image = _imageService.Repository.GetById(v.CoverImageLocalId);
            }
            else
            {
                image = _imageService.Repository.GetById(renderPreview.Media.LocalId);
            }

            if (image == null)
            {
                return;
            }

            // The handler forwards the event sender, not the captured image, and only when the
            // sender is an ImageLocalEntity.
            if (!image.IsCloudObjectExist)
            {
                EventHandler? handler = null;
                handler = (sender, e) =>
                {
                    if (sender is ImageLocalEntity imgSender)
                        PreviewImageSyncCompleted(imgSender);
                };
                image.SyncCompleted += handler;
            }
            else
            {
                PreviewImageSyncCompleted(image);
            }

            _session.LoadingPreviewImageLocalId = image.LocalId;

            //if preview image render completed earlier than result, update session status to PreviewReady phase
            if(_session.ProcessStatus != SessionProcessStatus.Completed)
            {
                _session.ProcessStatus = SessionProcessStatus.PreviewReady;
                // Stamps the preview completion time in UTC, then notifies subscribers with the
                // session.
                dtPreviewCompleted = DateTime.UtcNow;

                PreviewRenderCompleted?.Invoke(this, _session);
            }

            // SessionProcessStatus changed above (PreviewReady); persist so
            // other instances and reloads read the current phase.
            _sessionRepository.Update(_session);
        }
    }

    /// <summary>
    /// If Loading preview image cloud synced, run this method
    /// </summary>
    /// <param name="image"></param>
    private void PreviewImageSyncCompleted(ImageLocalEntity image)
    {
        // Sync events for any image other than the current loading preview are ignored.
        if (_session.LoadingPreviewImageLocalId == image.LocalId)
        {
            _session.LoadingPreviewImageCloudId = image.CloudId;

            UpdateSessionWithDelayedResync();
        }
    }

    /// <summary>
    /// Update session pass into the web
    /// Also, we are sending cloud resync request after 6 seconds in case CloudId has changed after session is sent 
    /// </summary>
    private void UpdateSessionWithDelayedResync()
    {
        // Persists immediately; the delayed second persist is wrapped in a try so an error there
        // does not surface from the background task.
        _sessionRepository.Update(_session);

        Task.Run(async () =>
        {
            await Task.Delay(6000);
            
                try
                {
                    _sessionRepository.Update(_session);
                }
                catch (Exception e)
                {
                    
                }
            
        });
    }

    /// <summary>
    /// Determine which media type will be created to send to media. If there was an AI feature on template,
    /// output will be video, if there no AI template, output will be image.
    /// </summary>
    /// <returns></returns>
    private MediaType GetResultMediaTypeSuggestion(TemplateLocalEntity template)
    {
        //if there was a video captured on session, assume it as video
        var anyVideoCapturedOnSession = captureResultEntities.Any(x => x.Request.MediaType == MediaType.Video);
        // Any captured video forces a video result, regardless of the template.
        if (anyVideoCapturedOnSession)
        {
            return MediaType.Video;
        }

        // Otherwise a layer whose type the catalog reports as producing video makes it video; no
        // captures and no such layers give Image.
        bool anyVideoOutputLayerAssigned = template.Layers.Any(x =>
            GalriVio.Client.TemplateManagementLibrary.Services.TemplateLayerCatalog.ProducesVideo(x.LayerType));

        if (anyVideoOutputLayerAssigned)
        {
            return MediaType.Video;
        }

        return MediaType.Image;
    }

    /// <summary>
    /// Loops the template's "Video" layers to the longest video duration found on the other layers,
    /// so that they cover the whole result.
    /// </summary>
    private void FitTemplateVideoLayersToResultDuration(TemplateRenderInput input)
    {
        // The target is the longest duration among non-"Video" layers that carry video media,
        // ignoring clips of 0.05 s or less. For example, clips of 3.2 s and 7.5 s give a target of
        // 7.5.
        double target = 0;
        foreach (var li in input.LayerInputs)
        {
            if (li.LayerType == "Video" || li.Media is not VideoLocalEntity v)
            {
                continue;
            }

            if (v.Duration.TotalSeconds > 0.05)
            {
                target = Math.Max(target, v.Duration.TotalSeconds);
            }
        }

        // With no qualifying clip there is nothing to fit, and every layer is left unchanged.
        if (target <= 0.05)
        {
            return;
        }

        foreach (var li in input.LayerInputs)
        {
            if (li.LayerType != "Video")
            {
                continue;
            }

            // Only "Video" layers backed by a non-virtual local file are looped; any other layer
            // keeps its media.
            if (li.Media is not VideoLocalEntity v || string.IsNullOrEmpty(v.LocalPath) || _videoService.IsVirtualPath(v.LocalPath))
            {
                continue;
            }

            var d = v.Duration.TotalSeconds;
            // A clip already within 0.1 s of the target is kept: with a 7.5 s target, 7.45 s is
            // left alone while 2 s is looped to 7.5 s.
            if (d > 0.05 && Math.Abs(d - target) < 0.1)
            {
                continue;
            }

            try
            {
                // Output goes to the video repository's storage under a random 32-hex-digit name
                // with an .mkv extension.
                var loopOut = Path.Combine(_videoService.Repository.LocalStoragePath, Guid.NewGuid().ToString("N") + ".mkv");
                var looped = _videoService.LoopToDuration(v.LocalPath, loopOut, target);
                if (!looped.Success || string.IsNullOrEmpty(looped.FilePath))
                {
                    continue;
                }

                var path = looped.FilePath;
                // When the loop result is a virtual path, it is materialized to a real file first,
                // and that extra pass is counted.
                if (_videoService.IsVirtualPath(path))
                {
                    var mat = Path.Combine(_videoService.Repository.LocalStoragePath, Guid.NewGuid().ToString("N") + ".mkv");
                    CountRenderPass();
                    var materialized = _videoService.MaterializeIntermediate(path, mat);
                    if (!materialized.Success || string.IsNullOrEmpty(materialized.FilePath))
                    {
                        continue;
                    }

                    path = materialized.FilePath;
                }

                // The new file is tracked as a render temporary, and the layer gets a transient
                // entity that keeps the original cover image id. On any failure or exception the
                // layer keeps its original media.
                TrackRenderTempFile(path);
                var tmp = _videoService.CreateTransientVideoEntity(path);
                tmp.CoverImageLocalId = v.CoverImageLocalId;
                li.Media = tmp;
            }
            catch (Exception fitEx)
            {
            }
        }
    }

    /// <summary>
    /// Reads motion segments and the recording end from _motionTimingSource at most once. The flag
    /// is set even when the source is null or the read throws, so later calls never retry.
    /// </summary>
    private void CaptureMotionTiming()
    {
        if (_motionTimingCaptured)
            return;
        var src = _motionTimingSource ;
        if (src == null)
        {
            _motionTimingCaptured = true;
            return;
        }

        try
        {
            _motionSegments = src.GetMotionEffectSegments();
            _motionRecordEndSec = src.GetMotionRecordEndSeconds();
        }
        catch (Exception ex)
        {
            // The exception is only traced; the fields keep whatever values they had.
            System.Diagnostics.Trace.WriteLine($"[MOTIONTIME] hareket verisi okunamadi: {ex.GetType().Name} {ex.Message}");
        }
        _motionTimingCaptured = true;
        System.Diagnostics.Trace.WriteLine($"[MOTIONTIME] oturum {_session?.LocalId}: hareket bolumu={_motionSegments?.Count ?? 0} kayit sonu={_motionRecordEndSec?.ToString("0.000") ?? "<yok>"}");
    }

    /// <summary>
    /// Builds the effect segments for a render from two sources. Capture effects come from
    /// settings, but only when VideoSlowMotionActive is true. Motion segments are added with every
    /// capture-effect interval cut out of them, so capture effects win where the two overlap. The
    /// list is sorted by start time.
    /// </summary>
    private List<VideoEffectSegment> ResolveVideoEffectSegments()
    {
        CaptureMotionTiming();

        List<VideoEffectSegment> captureEffects = _settingService.GetValue<bool>("VideoSlowMotionActive")
            ? _settingService.GetValue<VideoEffectSegmentSettings>("VideoEffectSegments")?.Segments?.ToList() ?? new List<VideoEffectSegment>()
            : new List<VideoEffectSegment>();

        var resolved = new List<VideoEffectSegment>(captureEffects);
        if (_motionSegments is not null)
        {
            foreach (var motion in _motionSegments)
            {
                // For example, motion 2–8 s with a capture effect at 4–5 s leaves the pieces 2–4 s
                // and 5–8 s, each keeping the motion's Effect and Factor.
                var remaining = new List<(double Start, double End)> { (motion.Start, motion.End) };
                foreach (var capture in captureEffects)
                {
                    var next = new List<(double Start, double End)>();
                    foreach (var (start, end) in remaining)
                    {
                        // A piece that only touches the capture interval at an edge counts as not
                        // overlapping and is kept whole.
                        if (capture.End <= start || capture.Start >= end)
                        {
                            next.Add((start, end));
                            continue;
                        }

                        if (capture.Start > start)
                            next.Add((start, capture.Start));
                        if (capture.End < end)
                            next.Add((capture.End, end));
                    }

                    remaining = next;
                }

                foreach (var (start, end) in remaining)
                {
                    // Pieces of 0.05 s or shorter are dropped.
                    if (end <= start + 0.05)
                        continue;

                    resolved.Add(new VideoEffectSegment
                    {
                        Start = start,
                        End = end,
                        Effect = motion.Effect,
                        Factor = motion.Factor
                    });
                }
            }
        }

        return resolved.OrderBy(x => x.Start).ToList();
    }

    /// <summary>
    /// Uses the recorded loop end rounded up, for example 6.2 s gives 7. A null or non-positive
    /// value falls back to the "VideoDuration" setting, and then to 5.
    /// </summary>
    private int EffectClipDurationSeconds()
    {
        double? dur = _motionRecordEndSec;
        // Motion evaluation segments still drive effect intervals; this only sizes the final
        // render chain when the standalone active recorder could report its last loop end.
        if (dur is > 0)
            return (int)Math.Ceiling(dur.Value);
        return _settingService.GetValue<int?>("VideoDuration") ?? 5;
    }
}
