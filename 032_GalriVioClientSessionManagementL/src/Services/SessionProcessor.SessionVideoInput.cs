/*
 * Builds one shared video input for the session-level video transformers and hands it to their
 * unfinished jobs. EnsureSessionVideoInputPrepared starts the work once on a background task,
 * using the smallest input duration limit among the steps that have jobs. PrepareSessionVideoInput
 * makes the source from the captures: a clip from frames for Gif, a boomerang, or a motion-trimmed
 * or effect-chained video. It then may fix orientation, trim, re-encode to mp4 and import the
 * file, and it waits for cloud sync. OnSessionVideoInputCloudReady may hold binding until payment,
 * and BindSessionVideoInput stores the input and starts the jobs; the small helpers find
 * transformers by layer, key or job, or in dependency order.
 */
using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.Models;
using GalriVio.Client.CaptureLibrary.Models.Entities;
using GalriVio.Client.FileManagementLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.Models.Entities;
using GalriVio.Client.LocalDatabaseLibrary.Interfaces;
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.Session;
using GalriVio.Client.SessionManagementLibrary.Data.Interfaces;
using GalriVio.Client.SessionManagementLibrary.Data.Models.Entities;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.TemplateManagementLibrary.Interfaces;
using GalriVio.Client.TemplateManagementLibrary.Services;
using GalriVio.Client.UserDataLibrary.Interfaces;
using GalriVio.Client.UserDataLibrary.Repositories;
using GalriVio.Client.PrintLibrary.Interfaces;
using GalriVio.Client.PrintLibrary.Models.Entities;
using GalriVio.SessionManagementLibrary.Core.Models.Dto;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using GalriVio.Client.CommonLibrary.Helpers;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.FileManagementLibrary.Models;
using GalriVio.Client.SettingsLibrary.Enums;
using GalriVio.Client.LocalDatabaseLibrary.Repositories;
using GalriVio.Client.VideoProcessorLibrary.Interfaces;
using GalriVio.Client.VideoProcessorLibrary.Models.Entities;
using GalriVio.UserDataLibrary.Core.Models;

namespace GalriVio.Client.SessionManagementLibrary.Services
{
    public partial class SessionProcessor : INotifyPropertyChanged
    {
        /// <summary>
        /// Returns null for a null capture. A non-video capture resolves to its image entity. A
        /// video capture resolves to the video entity, or to its cover image when previewRender is
        /// true. It returns null if the video record is missing.
        /// </summary>
        private MediaLocalEntity? SessionVideoFallbackMedia(CaptureResultEntity? capture, bool previewRender)
        {
            if (capture == null)
                return null;

            if (capture.Request.MediaType != MediaType.Video)
                return _imageService.Repository.GetById(capture.ResultMediaLocalId);

            var video = _videoService.Repository.GetById(capture.ResultMediaLocalId);

            if (video == null)
                return null;

            if (!previewRender)
                return video;

            return _imageService.Repository.GetById(video.CoverImageLocalId);
        }

        /// <summary>
        /// Only session-video transformers with at least one queued job count. The flag is set only
        /// after such steps exist, so an early call with no jobs does not stop a later call from
        /// starting the preparation.
        /// </summary>
        private void EnsureSessionVideoInputPrepared()
        {
            var steps = SessionVideoTransformers()
                .Where(t => (_transformerJobs.GetValueOrDefault(t.Key)?.Count ?? 0) > 0)
                .ToList();

            if (steps.Count == 0 || _sessionVideoPrepStarted)
                return;

            _sessionVideoPrepStarted = true;

            var stepLimits = steps
                .Where(t => t.MaxInputDurationSeconds.HasValue)
                .Select(t => t.MaxInputDurationSeconds!.Value)
                .ToList();

            // The tightest limit wins: steps declaring 10 and 6 seconds give 6. If no step
            // declares a limit, null means no trimming later.
            double? maxInputDuration = stepLimits.Count > 0 ? stepLimits.Min() : null;

            // Preparation runs on the thread pool so the caller is not blocked, and any exception
            // is caught inside the task.
            Task.Run(() =>
            {
                try
                {
                    PrepareSessionVideoInput(maxInputDuration);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"[SESSIONVIDEO] Input prep FAILED: {ex.Message} — isler birakildi, render cekim yedegini basar");

                    // On failure, every job of the collected steps that is not Completed is
                    // abandoned with the error message, and preparation completion is then
                    // re-checked.
                    foreach (var t in steps)
                    {
                        // Iterates over a snapshot of the job list, so the loop is unaffected if
                        // the list changes during Abandon.
                        foreach (var j in (_transformerJobs.GetValueOrDefault(t.Key) ?? []).ToList())
                        {
                            if (j.ProcessStatus != ProcessLocalResultStatus.Completed)
                                t.Abandon(j, "Input prep failed: " + ex.Message);
                        }
                    }

                    CheckSessionPreparationCompleted();
                }
            });
        }

        /// <summary>
        /// Before the import stage, either passThrough holds an existing capture entity that is
        /// reused as is, or inputFilePath names a file that will be trimmed, normalized and
        /// imported as a new entity.
        /// </summary>
        private void PrepareSessionVideoInput(double? maxInputDuration)
        {
            VideoLocalEntity? inputVideo;

            string? inputFilePath = null;
            VideoLocalEntity? passThrough = null;

            if (_session.SessionStartFormat == SessionStartModeFormat.Gif)
            {
                // Collects the image paths of captures with a stored result, in capture order, and
                // drops entries whose entity or path is missing.
                var frameLocalPaths = captureResultEntities
                    .Where(x => x.ResultMediaLocalId > 0)
                    .Select(x => (_imageService.Repository.GetById(x.ResultMediaLocalId) as FileLocalEntity)?.LocalPath)
                    .Where(p => !string.IsNullOrEmpty(p))
                    .ToList();

                if (frameLocalPaths.Count == 0)
                    throw new ApplicationException("Gif input prep: capture path'leri boş.");

                var gifUnifiedPath = Path.Combine(_videoService.Repository.LocalStoragePath,
                    Guid.NewGuid().ToString() + ".mp4");
                // The clip length comes from the VideoDuration setting and defaults to 5 seconds
                // when that setting is unset.
                var gifDuration = _settingService.GetValue<int?>("VideoDuration") ?? 5;

                var gifResult = _videoService.ImageSequenceToVideo(frameLocalPaths, gifUnifiedPath, gifDuration, 3);

                if (!gifResult.Success)
                    throw new ApplicationException("Gif input prep: ImageSequenceToVideo başarısız.");

                // If the result reports no path, the requested output path is used.
                inputFilePath = gifResult.FilePath ?? gifUnifiedPath;
            }
            else
            {
                // Takes the first video capture whose stored entity has a non-empty local path;
                // captures without a result id are skipped.
                var existingVideo = captureResultEntities
                    .Where(x => x.Request.MediaType == MediaType.Video && x.ResultMediaLocalId > 0)
                    .Select(x => _videoService.Repository.GetById(x.ResultMediaLocalId))
                    .FirstOrDefault(v => v != null && !string.IsNullOrEmpty(v.LocalPath));

                if (existingVideo == null)
                    throw new ApplicationException("Session video input prep: capture videosu bulunamadı.");

                if (_session.SessionStartFormat == SessionStartModeFormat.Boomerang)
                {
                    var boomerangPath = Path.Combine(_videoService.Repository.LocalStoragePath,
                        Guid.NewGuid().ToString() + ".mp4");

                    var boomerangResult = _videoService.BoomerangFromVideo(existingVideo.LocalPath!, boomerangPath);

                    if (!boomerangResult.Success)
                        throw new ApplicationException("Session video input prep: BoomerangFromVideo başarısız.");

                    inputFilePath = boomerangResult.FilePath ?? boomerangPath;
                }
                else
                {
                    // The effect chain result wins if it succeeds. Otherwise the motion-trimmed
                    // file is used, but only when trimming returned a different entity. Otherwise
                    // the original capture passes through untouched.
                    var motionTrimmed = ApplyMotionTrim(existingVideo);

                    var segments = ResolveVideoEffectSegments();

                    if (segments.Count > 0)
                    {
                        var clipDurationSeconds = EffectClipDurationSeconds();

                        if (TryApplyVideoEffectSegmentChain(motionTrimmed,
                                segments.ToList(), clipDurationSeconds, out var chained) && chained != null)
                        {
                            inputFilePath = chained.LocalPath;
                        }
                    }

                    if (inputFilePath == null && !ReferenceEquals(motionTrimmed, existingVideo))
                    {
                        inputFilePath = motionTrimmed.LocalPath;
                    }

                    if (inputFilePath == null)
                    {
                        passThrough = existingVideo;
                    }
                }
            }

            if (passThrough != null)
            {
                // A pass-through video with orientation metadata is re-written with the rotation
                // baked in, when the service supports it. If that fails, the video stays
                // pass-through.
                if (_videoService is IOrientationNormalizer directNormalizer
                    && directNormalizer.HasOrientationMetadata(passThrough.LocalPath!))
                {
                    var directOutputPath = Path.Combine(_videoService.Repository.LocalStoragePath,
                        Guid.NewGuid().ToString("N") + ".mp4");

                    var directResult = directNormalizer.BakeOrientation(passThrough.LocalPath!, directOutputPath);

                    if (directResult.Success && !string.IsNullOrEmpty(directResult.FilePath))
                    {
                        inputFilePath = directResult.FilePath;
                        passThrough = null;
                    }
                }
            }


            if (passThrough != null && maxInputDuration.HasValue)
            {
                // Efekt zincirinin yan cikislarini (transcode, orientation bake) gecmeyen,
                // zaten limitin altindaki dogrudan capture videosu kirpilmadan yollanir.
                if (passThrough.Duration.TotalSeconds > maxInputDuration.Value)
                {
                    // An over-limit pass-through moves to the file route so it gets trimmed. For
                    // example, a 12-second capture with a 10-second limit is trimmed, while an
                    // 8-second one stays pass-through.
                    inputFilePath = passThrough.LocalPath!;
                    passThrough = null;
                }
            }

            if (passThrough != null)
            {
                inputVideo = passThrough;
            }
            else
            {
                var outputPath = Path.Combine(_videoService.Repository.LocalStoragePath,
                    Guid.NewGuid().ToString("N") + ".mp4");

                // With no limit, no trim is attempted. A failed trim keeps the untrimmed file
                // instead of aborting.
                var trimResult = maxInputDuration.HasValue
                    ? _videoService.TrimToMaxDuration(inputFilePath!, outputPath, maxInputDuration.Value)
                    : null;

                if (trimResult != null && trimResult.Success && !string.IsNullOrEmpty(trimResult.FilePath))
                {
                    inputFilePath = trimResult.FilePath;
                }

                // Virtual paths and non-mp4 files are re-encoded to h264 mp4. Unlike a trim
                // failure, a failure here aborts the preparation.
                if (_videoService.IsVirtualPath(inputFilePath!)
                    || !inputFilePath!.EndsWith(".mp4", StringComparison.OrdinalIgnoreCase))
                {
                    var normalizedPath = Path.Combine(_videoService.Repository.LocalStoragePath,
                        Guid.NewGuid().ToString("N") + ".mp4");

                    var normalize = _videoService.Optimize(inputFilePath!, normalizedPath, 23, "veryfast", true, "h264", false);

                    if (!normalize.Success || string.IsNullOrEmpty(normalize.FilePath) ||
                        _videoService.IsVirtualPath(normalize.FilePath))
                    {
                        throw new ApplicationException("Session video input prep: Optimize başarısız.");
                    }

                    inputFilePath = normalize.FilePath;
                }

                var fileData = FileManagementLibrary.Helpers.FileHelper.ReadAllBytes(inputFilePath!);
                // Reads the prepared file and imports it as a new video entity, which is marked
                // high priority and saved.
                var import = _videoService.ImportMediaFromData(fileData);
                inputVideo = import?.Media as VideoLocalEntity;

                if (inputVideo == null)
                    throw new ApplicationException("Session video input prep: import başarısız.");

                inputVideo.HighPriority = true;
                _videoService.Repository.Update(inputVideo, false);



                if (maxInputDuration.HasValue)
                {
                    var actual = inputVideo.Duration.TotalSeconds;
                    // A 0.01-second tolerance absorbs rounding. For a 10-second limit, 10.005
                    // passes and 10.02 is logged. An overrun is only logged and never rejected.
                    var limit = maxInputDuration.Value + 0.01;

                    if (actual > limit)
                    {
                        Debug.WriteLine($"[SESSIONVIDEO] Input video limiti asildi: {actual:F2}s > {limit:F2}s LocalId={inputVideo.LocalId}");
                    }
                }
            }

            // Video that is already in the cloud proceeds at once. Otherwise a SyncCompleted
            // handler waits until CloudId is set and then removes itself, so sync events that
            // arrive before an id exists are ignored.
            if (inputVideo.IsCloudObjectExist)
            {
                OnSessionVideoInputCloudReady(inputVideo);
                return;
            }
            else
            {
                EventHandler? handler = null;

                handler = (_, _) =>
                {
                    if (!string.IsNullOrEmpty(inputVideo.CloudId))
                    {
                        inputVideo.SyncCompleted -= handler!;
                        OnSessionVideoInputCloudReady(inputVideo);
                    }
                };

                inputVideo.SyncCompleted += handler;
            }

            // Imported videos already have HighPriority set, so this mainly promotes a reused
            // pass-through capture entity while it waits for sync.
            if (!inputVideo.HighPriority)
            {
                inputVideo.HighPriority = true;
                _videoService.Repository.Update(inputVideo, false);
                Trace.WriteLine($"[SESSIONVIDEO] girdi videosu oncelige alindi: videoLocalId={inputVideo.LocalId}");
            }
        }



        /// <summary>
        /// Binding waits only when all of these hold: payment is active, the session price is
        /// unpaid, pricing is not per feature, and payment timing is not at the sharing screen. In
        /// every other case the input is bound immediately.
        /// </summary>
        private void OnSessionVideoInputCloudReady(VideoLocalEntity inputVideo)
        {
            // Ara video efektlerinde → ödeme geçildikten sonra işle.
            // Ara işlemde → hemen işle.
            if (_session.PaymentOptions?.PaymentActive ?? false)
            {
                if (!(_session.PaymentResults?.SessionPricePaid ?? false) &&
                    _session.PaymentOptions.FeaturePricingOption != FeaturePricingOption.PricePerFeature)
                {
                    if (_session.PaymentOptions?.PaymentTimingOption != PageTimingOption.AtSharingScreen)
                    {
                        EventHandler<SessionPaymentResults>? paymentHandler = null;

                        // The handler unsubscribes before binding, so it runs once and binds on
                        // the first payment status change, whatever the reported result.
                        paymentHandler = (paymentSender, e) =>
                        {
                            PaymentStatusChanged -= paymentHandler;
                            BindSessionVideoInput(inputVideo);
                        };

                        PaymentStatusChanged += paymentHandler;

                        return;
                    }
                }
            }

            BindSessionVideoInput(inputVideo);
        }

        private void BindSessionVideoInput(VideoLocalEntity inputVideo)
        {
            // One input built from the local and cloud ids is shared by every job. It is also kept
            // in _sessionVideoInput.
            var input = new SessionJobInput(inputVideo.LocalId, inputVideo.CloudId, false);
            _sessionVideoInput = input;

            // Every job that is not Completed, across all session-video transformers, gets the
            // input recorded and a run attempt; completed jobs are left as they are.
            foreach (var t in SessionVideoTransformers())
            {
                foreach (var j in (_transformerJobs.GetValueOrDefault(t.Key) ?? []).ToList())
                {
                    if (j.ProcessStatus != ProcessLocalResultStatus.Completed)
                    {
                        _jobInputs[j] = input;
                        TryRunTransformerJob(t, j);
                    }
                }
            }
        }

        /// <summary>
        /// Flattens the jobs of every transformer key and skips keys whose list is null.
        /// </summary>
        IEnumerable<IMediaTransformerJob> AllTransformerJobs() =>
            _transformerJobs.Values.Where(jobs => jobs != null).SelectMany(jobs => jobs);

        /// <summary>
        /// Returns the first transformer whose layer types include the given type, or null if none
        /// does.
        /// </summary>
        private ISessionMediaTransformer? TransformerForLayer(string layerType) =>
            _transformers.FirstOrDefault(t => t.LayerTypes.Contains(layerType));

        private ISessionMediaTransformer? TransformerByKey(string key) =>
            _transformers.FirstOrDefault(t => t.Key == key);

        /// <summary>
        /// Finds the owner by scanning each transformer's job list for the exact job, and returns
        /// null if no list holds it.
        /// </summary>
        private ISessionMediaTransformer? TransformerOf(IMediaTransformerJob job) =>
            _transformers.FirstOrDefault(t => _transformerJobs.GetValueOrDefault(t.Key)?.Contains(job) == true);

        /// <summary>
        /// Repeatedly takes the first remaining transformer whose upstream keys name no other
        /// remaining transformer. If none qualifies, as in a cycle, the first remaining one is
        /// taken, so the loop always ends. For example, A with upstream B yields B then A, and
        /// upstream keys with no matching transformer are ignored.
        /// </summary>
        private List<ISessionMediaTransformer> TransformersInDependencyOrder()
        {
            var sorted = new List<ISessionMediaTransformer>();
            var remaining = _transformers.ToList();

            while (remaining.Count > 0)
            {
                var ready = remaining.FirstOrDefault(t =>
                    !t.UpstreamKeys.Any(k => remaining.Any(r => r != t && r.Key == k))) ?? remaining[0];

                sorted.Add(ready);
                remaining.Remove(ready);
            }

            return sorted;
        }

        /// <summary>
        /// Returns a copy of the job list, or an empty list for an unknown key, so callers cannot
        /// change the stored list.
        /// </summary>
        internal IReadOnlyList<IMediaTransformerJob> JobsOf(string key) =>
            _transformerJobs.GetValueOrDefault(key)?.ToList() ?? [];
    }
}
