using System.Diagnostics;
using System.Globalization;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.FileManagementLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.Models;
using GalriVio.Client.FileManagementLibrary.Models.Entities;
using GalriVio.Client.LocalDatabaseLibrary.Repositories;
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.Session;
using GalriVio.Client.MediaTransformersBaseLibrary.Services;
using GalriVio.Client.SettingsLibrary.Enums;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.UserDataLibrary.Repositories;
using GalriVio.Client.VideoProcessorLibrary.Interfaces;
using GalriVio.Client.VideoProcessorLibrary.Models.Entities;
using GalriVio.Client.VideoToAiVideoLibrary.Models.Entities;
using GalriVio.Client.VideoToAiVideoLibrary.Models.ViewModels;
using GalriVio.VideoToAiVideoLibrary.Core.Enums;
using GalriVio.VideoToAiVideoLibrary.Core.Models;
using GalriVio.VideoToAiVideoLibrary.Core.Models.Api;
using GalriVio.VideoToAiVideoLibrary.Core.Models.Dto;
using GalriVio.MediaTransformersBaseLibrary.Core.Models;

namespace GalriVio.Client.VideoToAiVideoLibrary.Services;

/// <summary>
/// The video-to-AI-video session layer: the guest's captured clip is sent together with an effect of
/// the current event to the AI service, which returns a generated mp4. When fades are configured,
/// the generated clip is cross-faded with the input clip in the background.
/// </summary>
public sealed class VideoToAiVideoSessionTransformer : SessionMediaTransformerBase<
    VideoToAiVideoGenerateResultLocalEntity,
    VideoToAiVideoGenerateResultDto,
    VideoToAiVideoGenerateRunRequest,
    VideoToAiVideoResultCode,
    VideoToAiVideoGenerateInputParameters,
    VideoToAiVideoDtoModel>
{
    private readonly VideoToAiVideoResultService _service;
    private readonly VideoToAiVideoService _effects;
    private readonly ISettingsService _settings;
    private readonly ImageProcessorLocalService _images;
    private readonly IVideoProcessorService _videos;
    private readonly object _compositeLock = new object();
    private readonly Dictionary<int, VideoLocalEntity> _compositeByJob = new Dictionary<int, VideoLocalEntity>();
    private readonly HashSet<int> _compositePending = new HashSet<int>();

    public VideoToAiVideoSessionTransformer(
        VideoToAiVideoResultService service,
        VideoToAiVideoService effects,
        ISettingsService settings,
        ImageProcessorLocalService images,
        IVideoProcessorService videos)
        : base(service, videos)
    {
        _service = service;
        _effects = effects;
        _settings = settings;
        _images = images;
        _videos = videos;
    }

    public override string HardFailureSessionCode => "AiMotionError";

    public override string ErrorTitleKey => "AiMotionErrorTitle";

    private const int MaxDurationSeconds = 8; // fixed video length

    /// <summary>
    /// Shortest maximum input length among the current event's effects when all of them are
    /// billed per second; otherwise a fixed cap slightly above <see cref="MaxDurationSeconds"/>.
    /// </summary>
    public override double? MaxInputDurationSeconds
    {
        get
        {
            // Works on a copy of the event's effect list. Entries without an effect are dropped.
            var models = _effects.VideoToAiVideosOfCurrentEvent
                .ToList()
                .Select(x => x.VideoToAiVideo)
                .Where(e => e != null)
                .Select(CatalogModelOf)
                .ToList();

            // An event with no effects, or with any effect that is not billed per second, gets the
            // fixed cap.
            if (models.Count == 0 || models.Any(m => !IsPerSecond(m)))
            {
                return MaxDurationSeconds + 0.5; // half a second of margin over the fixed length
            }

            // The smallest limit wins, so the input suits whichever effect gets drawn.
            return models.Min(m => m.MaxInputVideoSeconds);
        }
    }

    private static VideoToAiVideoModel CatalogModelOf(VideoToAiVideoLocalEntity effect)
    {
        // A missing quality is looked up as quality 0.
        return VideoToAiVideoModel.GetVideoToAiVideoModel(effect.ModelType, effect.Quality ?? 0);
    }

    private static VideoToAiVideoModel CatalogModelOf(VideoToAiVideoDtoModel dto)
    {
        return VideoToAiVideoModel.GetVideoToAiVideoModel(dto.ModelType, dto.Quality);
    }

    private static bool IsPerSecond(VideoToAiVideoModel m) => m.CreditsPerSecond > 0;

    // SessionMediaTransformerBase contract

    public override string Key => "videotoaivideo";

    public override IReadOnlyCollection<string> LayerTypes => Layers;

    public override SessionInputSource InputSource => MediaTransformersBaseLibrary.Models.Session.SessionInputSource.SessionVideo;

    public override bool IntermediateRenderWaitsForResult => false;

    public override bool StampsSessionCloudId => false;

    protected override string LogTag => "V2AIVID";

    private const string Layer = "VideoToAiVideo";

    private static readonly string[] Layers = { Layer };

    /// <summary>
    /// Creates the job right away and attaches the request built from the effect assigned to the
    /// layer, the single effect of the current event, or a randomly drawn one in surprise mode.
    /// </summary>
    public override IMediaTransformerJob CreateJob(SessionJobRequest request)
    {
        var result = _service.GenerateResult(request.CaptureLocalId);

        // A layer's assigned effect overrides the guest's selection: the named
        // effect of the CURRENT event renders whatever the guest did.
        int eventCount = _effects.VideoToAiVideosOfCurrentEvent.Count;
        VideoToAiVideoLocalEntity? effect = null;
        var assigned = AssignedEffect(request.Layer);
        if (assigned != null)
        {
            effect = assigned;
            Trace.WriteLine($"[{LogTag}] SELECT assigned: effectCloudId={assigned.CloudId} name='{assigned.Name}'");
        }
        else if (eventCount == 1)
        {
            // A single effect is used whether or not surprise mode is on.
            effect = _effects.VideoToAiVideosOfCurrentEvent[0].VideoToAiVideo;
        }
        else if (eventCount > 1 && _settings.GetValue<bool>("VideoToAiVideoSurpriseActive"))
        {
            // SURPRISE mode: the effect is drawn at random among the current event's.
            var pick = Random.Shared.Next(eventCount);
            effect = _effects.VideoToAiVideosOfCurrentEvent[pick].VideoToAiVideo;
        }

        // With no assigned effect, no effects, or several effects while surprise mode is off, the
        // job gets no request. BindInput then only attaches the input clip.
        if (effect != null)
        {
            _service.SetRequest(result, BuildRequest(effect, request.Layer));
        }

        return result;
    }

    /// <summary>
    /// Not used by this layer: the request is attached in <see cref="CreateJob"/>.
    /// </summary>
    protected override VideoToAiVideoGenerateRunRequest? BuildRequest(ISessionLayer layer) => null;

    /// <summary>
    /// Layer assignment: the LayerSettingsJson of the layer carries the effect of the current event
    /// instead of the guest's selection. Fail-soft: no/unknown effect → the guest decides.
    /// </summary>
    private VideoToAiVideoLocalEntity? AssignedEffect(ISessionLayer? layer)
    {
        var cloudId = Models.VideoToAiVideoLayerSettings.ReadEffectCloudId(
            layer?.GetSetting("LayerSettingsJson"));
        if (cloudId == null)
        {
            return null;
        }

        // Matches the cloud id exactly (ordinal) and skips entries without an effect.
        var effect = _effects.VideoToAiVideosOfCurrentEvent
            .ToList()
            .FirstOrDefault(x => string.Equals(x.VideoToAiVideo?.CloudId, cloudId, StringComparison.Ordinal))?.VideoToAiVideo;
        if (effect == null)
        {
            Trace.WriteLine($"[{LogTag}] assigned effect {cloudId} is not in the current event → guest selection as before");
        }
        return effect;
    }

    /// <summary>Builds the aivideo request from an effect; the output size comes from the layer's settings (0 when absent).</summary>
    public static VideoToAiVideoGenerateRunRequest BuildRequest(VideoToAiVideoLocalEntity effect, ISessionLayer? layer)
    {
        return new VideoToAiVideoGenerateRunRequest
        {
            MediaTransformerEntityCloudId = effect.CloudId,
            Data = effect.GetDtoModel(),
            InputParameters = new VideoToAiVideoGenerateInputParameters
            {
                Width = LayerDimension(layer, "Width"),
                Height = LayerDimension(layer, "Height"),
                Duration = 5, // placeholder - the final length is decided in BindInput
            },
        };
    }

    public static uint LayerDimension(ISessionLayer? layer, string name)
    {
        var raw = layer?.GetSetting(name);
        // Parsed with the invariant culture and truncated, so "1080.7" gives 1080. A missing,
        // unparsable, zero or negative value gives 0.
        return double.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) && v > 0
            ? (uint)v
            : 0;
    }

    /// <summary>
    /// This transformer has a single layer type, so every job belongs to it.
    /// </summary>
    protected override bool BelongsToLayer(VideoToAiVideoGenerateResultLocalEntity job, string layerType)
    {
        return true;
    }

    protected override bool IsHardFailure(VideoToAiVideoResultCode code)
    {
        // Timeout is what Abandon writes, so abandoned jobs are not treated as hard failures.
        return code != VideoToAiVideoResultCode.Success
               && code != VideoToAiVideoResultCode.Timeout;
    }

    public override void Abandon(IMediaTransformerJob job, string message)
    {
        // A job that is already completed keeps its result and is not overwritten by Abandon.
        if (job is not VideoToAiVideoGenerateResultLocalEntity entity || entity.ProcessStatus == ProcessLocalResultStatus.Completed)
        {
            return;
        }

        entity.ResultCode = VideoToAiVideoResultCode.Timeout;
        entity.Message = message;
        _service.ResultRepository.MarkAsCompleted(entity);
    }

    public override void BindInput(IMediaTransformerJob job, SessionJobInput input)
    {
        if (job is not VideoToAiVideoGenerateResultLocalEntity entity)
        {
            return;
        }

        // The input clip for this job is the one captured by this session entry, not whatever
        // currently sits in a shared input slot, so the job cannot be paired with another
        // entry's clip.
        var inputVideo = input.CaptureMediaLocalId > 0
            ? _videos.Repository.GetById(input.CaptureMediaLocalId)
            : null;
        if (inputVideo == null)
        {
            return;
        }

        _effects.SetInputVideo(entity, inputVideo);

        if (entity.Request != null)
        {
            // Floors the clip length and keeps it within 1..MaxDurationSeconds, so a 9.7 s clip
            // gives 8 and a 0.4 s clip gives 1. This is the length sent for models that are not
            // billed per second.
            var forcedSeconds = Math.Clamp((int)Math.Floor(inputVideo.Duration.TotalSeconds), 1, MaxDurationSeconds);
            var card = entity.Request.Data;
            if (card != null)
            {
                var model = CatalogModelOf(card);
                if (IsPerSecond(model) && model.OutputMatchesInputVideo)
                {
                    // The output follows the length of the guest's input clip.
                    forcedSeconds = model.ResolveOutputSeconds(0, inputVideo.Duration.TotalSeconds);
                }
                else if (IsPerSecond(model))
                {
                    // Per-second models: the card's chosen duration (or the model's minimum),
                    // shortened so that input + output stay within the model's total cap.
                    var seconds = model.ResolveDurationSeconds(card.Duration ?? model.MinDurationSeconds);
                    if (model.MaxTotalOutputSeconds > 0)
                    {
                        // The input's whole seconds count against the model's total cap. For
                        // example, a cap of 20 and a 7.2 s input give 20 - 8 = 12 s left, so a
                        // chosen 15 s becomes 12 s. The result never drops below
                        // MinDurationSeconds, even when less remains.
                        var remaining = model.MaxTotalOutputSeconds - (int)Math.Ceiling(inputVideo.Duration.TotalSeconds);
                        if (seconds > remaining)
                        {
                            seconds = Math.Max(model.MinDurationSeconds, remaining);
                        }
                    }

                    forcedSeconds = seconds;
                }
            }

            var request = entity.Request;
            request.InputVideoCloudId = inputVideo.CloudId;
            if (request.InputParameters != null)
            {
                request.InputParameters.Duration = forcedSeconds;
            }

            // The updated request is saved locally only.
            _service.ResultRepository.Update(entity);
        }
    }

    public override void Run(IMediaTransformerJob job, SessionJobInput input, string? sessionCloudId, Action<IMediaTransformerJob> onCompleted)
    {
        if (job is not VideoToAiVideoGenerateResultLocalEntity entity)
        {
            return;
        }

        // Binds the input again right before running, so the request carries the input clip and
        // final duration.
        BindInput(entity, input);
        _service.RunResult(entity, completed => OnRunCompleted(completed, onCompleted));
    }

    /// <summary>
    /// True while the cross-faded composite of the job is still being produced.
    /// </summary>
    public override bool IsFinalWorkPending(IMediaTransformerJob job)
    {
        lock (_compositeLock)
        {
            return _compositePending.Contains(job.LocalId);
        }
    }

    private void OnRunCompleted(VideoToAiVideoGenerateResultLocalEntity result, Action<IMediaTransformerJob> onCompleted)
    {
        // Any non-success result, Timeout included, is handed on without fading.
        if (result.ResultCode != VideoToAiVideoResultCode.Success)
        {
            onCompleted(result);
            return;
        }

        // Configured fades: the generated clip is cross-faded with the input clip at its start
        // and/or end; without any fade the generated clip is the final media.
        var fadeInStart = _settings.GetValue<double>("VideoToAiVideoFadeInSeconds");
        var fadeOutFromEnd = _settings.GetValue<double>("VideoToAiVideoFadeOutSeconds");
        var fadeDur = _settings.GetValue<double>("VideoToAiVideoFadeDurationSeconds");
        // A fade duration that is unset or effectively zero falls back to 0.5 s.
        if (fadeDur <= 0.001)
        {
            fadeDur = 0.5;
        }

        // Values at or below 0.001 s count as no fade.
        var wantsComposite = fadeInStart > 0.001 || fadeOutFromEnd > 0.001;

        bool alreadyComposited;
        lock (_compositeLock)
        {
            // A job that already has a composite, or has one in progress, is reported completed
            // straight away so no second background composite is started for it.
            alreadyComposited = _compositeByJob.ContainsKey(result.LocalId) || _compositePending.Contains(result.LocalId);
        }

        if (!wantsComposite || alreadyComposited)
        {
            onCompleted(result);
            return;
        }

        lock (_compositeLock)
        {
            // The job is marked pending before the background task starts, so IsFinalWorkPending
            // is already true when this method returns.
            _compositePending.Add(result.LocalId);
        }

        _ = Task.Run(() =>
        {
            try
            {
                ProduceComposite(result, fadeInStart, fadeOutFromEnd, fadeDur);
            }
            catch (Exception)
            {
            }
            finally
            {
                lock (_compositeLock)
                {
                    _compositePending.Remove(result.LocalId);
                }

                // The pending mark is removed before the callback, so IsFinalWorkPending is false
                // by the time the session is told. The callback always runs, even when no
                // composite was produced, and the generated clip is then used.
                onCompleted(result);
            }
        });
    }

    /// <summary>
    /// Cross-fades the generated video with the input video at the configured start and end
    /// windows, re-encodes the result and keeps it as the job's composite (not registered in the
    /// repositories).
    /// </summary>
    private void ProduceComposite(VideoToAiVideoGenerateResultLocalEntity result, double fadeInStartSec, double fadeOutFromEndSec, double fadeDurSec)
    {
        var produced = result.ResultMediaLocalId > 0
            ? _videos.Repository.GetById(result.ResultMediaLocalId)
            : !string.IsNullOrEmpty(result.ResultMediaCloudId)
                ? _videos.Repository.GetByCloudId(result.ResultMediaCloudId!).ResponseObject
                : null;
        var source = result.InputMediaLocalId > 0 ? _videos.Repository.GetById(result.InputMediaLocalId) : null;
        // Without both files on disk no composite is made, and the generated clip stays the final
        // media.
        if (produced == null || string.IsNullOrEmpty(produced.LocalPath) || !GalriVio.Client.FileManagementLibrary.Helpers.FileHelper.Exists(produced.LocalPath) ||
            source == null || string.IsNullOrEmpty(source.LocalPath) || !GalriVio.Client.FileManagementLibrary.Helpers.FileHelper.Exists(source.LocalPath))
        {
            return;
        }

        var modelLegSec = produced.Duration.TotalSeconds;
        // A duration at or below 0.001 s is treated as unknown.
        if (modelLegSec <= 0.001)
        {
            // The local row may not carry the duration yet: read it from the file itself.
            try
            {
                var reread = _videos.CreateTransientVideoEntity(produced.LocalPath);
                if (reread.Duration.TotalSeconds > 0.001)
                {
                    modelLegSec = reread.Duration.TotalSeconds;
                }
            }
            catch
            {
            }
        }

        // Configured windows, clamped to the generated clip; if both together exceed it,
        // they shrink proportionally.
        var inStart = Math.Clamp(fadeInStartSec, 0, modelLegSec);
        var outWidth = Math.Clamp(fadeOutFromEndSec, 0, modelLegSec);
        // Both windows are scaled by the same ratio. With a 5 s clip, inStart 4 and outWidth 3
        // give a ratio of 5/7, so the windows become about 2.86 s and 2.14 s.
        if (inStart + outWidth > modelLegSec && inStart + outWidth > 0.001)
        {
            var ratio = modelLegSec / (inStart + outWidth);
            inStart *= ratio;
            outWidth *= ratio;
        }

        var wantsIn = inStart > 0.001;
        var wantsOut = outWidth > 0.001;
        // Both windows can collapse to zero after clamping, for example when the clip length is
        // still unknown.
        if (!wantsIn && !wantsOut)
        {
            return;
        }

        // One cross-fade per end, clamped inside that end's own window.
        var duration = Math.Clamp(fadeDurSec, 0, modelLegSec);
        var outStart = modelLegSec - outWidth;
        // The start fade must fit in the gap before the end window so the two cross-fades never
        // overlap. With a 5 s clip, inStart 2, outWidth 2 and a duration of 1.5, outStart is 3, so
        // xfIn = 1 and xfOut = 1.5.
        var xfIn = wantsIn ? Math.Min(duration, Math.Max(0, outStart - inStart)) : 0;
        var xfOut = wantsOut ? Math.Min(duration, outWidth) : 0;
        if (xfIn <= 0.001 && xfOut <= 0.001)
        {
            return;
        }

        // A fresh GUID name keeps concurrent jobs from writing the same file.
        var output = Path.Combine(_videos.Repository.LocalStoragePath, Guid.NewGuid().ToString("N") + ".mp4");
        var faded = _videos.CrossFadeInOut(produced.LocalPath, source.LocalPath, output,
            inStart, xfIn, outWidth, xfOut);
        if (!faded.Success || string.IsNullOrEmpty(faded.FilePath))
        {
            return;
        }

        // The cross-faded file is re-encoded before it is used as the final media.
        var encoded = Path.Combine(_videos.Repository.LocalStoragePath, Guid.NewGuid().ToString("N") + ".mp4");
        var codec = _settings.GetValue<string>("OutputCodec") ?? "h264";
        var optimized = _videos.Optimize(faded.FilePath, encoded, 20, "veryfast", true, codec, false);
        // The composite is kept only after a successful re-encode to a real file path. Otherwise
        // render falls back to the generated video.
        if (optimized.Success && !string.IsNullOrEmpty(optimized.FilePath) && !_videos.IsVirtualPath(optimized.FilePath))
        {
            var brandNew = _videos.CreateTransientVideoEntity(optimized.FilePath);
            lock (_compositeLock)
            {
                // This entity is held only in memory for the job, not stored in a repository.
                _compositeByJob[result.LocalId] = brandNew;
            }
        }
    }

    public override InteractivePromptNeeds GetPromptNeeds(IMediaTransformerJob job)
    {
        return (job as VideoToAiVideoGenerateResultLocalEntity)?.Request?.Data?.InteractivePromptNeeds;
    }

    // The completed job's generated video, looked up by its cloud id.
    protected override MediaLocalEntity? ResolveResultMedia(VideoToAiVideoGenerateResultLocalEntity job)
    {
        // A result counts only once the job is completed and has a cloud id.
        if (job.ProcessStatus != ProcessLocalResultStatus.Completed || string.IsNullOrEmpty(job.ResultMediaCloudId))
        {
            return null;
        }

        return _videos.Repository.GetByCloudId(job.ResultMediaCloudId!).ResponseObject;
    }

    /// <summary>
    /// Render media: the composite (or the generated video) once the job is completed, otherwise
    /// the input clip; a preview render gets the cover image of that video instead.
    /// </summary>
    public override MediaLocalEntity? ResolveRenderMedia(IMediaTransformerJob job, SessionRenderOptions options)
    {
        if (job is not VideoToAiVideoGenerateResultLocalEntity result)
        {
            return null;
        }

        var final = ResolveResultMedia(result) as VideoLocalEntity;
        if (final != null)
        {
            // Previews never use the composite. They show the generated video's cover image.
            if (!options.PreviewRender)
            {
                lock (_compositeLock)
                {
                    if (_compositeByJob.TryGetValue(result.LocalId, out var composite))
                    {
                        return composite;
                    }
                }
            }

            return options.PreviewRender ? _images.Repository.GetById(final.CoverImageLocalId) : final;
        }

        // Until the job completes, the guest's input clip, or its cover for previews, is shown.
        var source = result.InputMediaLocalId > 0 ? _videos.Repository.GetById(result.InputMediaLocalId) : null;
        if (source == null)
        {
            return null;
        }

        return options.PreviewRender ? _images.Repository.GetById(source.CoverImageLocalId) : source;
    }

}
