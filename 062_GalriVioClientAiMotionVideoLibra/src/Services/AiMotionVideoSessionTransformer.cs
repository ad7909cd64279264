/*
 * Picks an AI motion for a captured photo, attaches a run request for it to a new motion result,
 * and runs that result through the motion result service. Before the motion runs, AI effect jobs
 * may be run through the effect service: one on the captured photo whose output becomes the
 * motion's input photo, and others that generate middle and end frame images. Any failed
 * pre-transform completes the motion with a failure code and never starts it; the callback still
 * receives the job. Interactive prompt needs are gathered from the motion and every pre-transform.
 * Render media resolves to the video, its cover image for previews, or the input photo.
 */
using GalriVio.AiEffectLibrary.Core.Enums;
using GalriVio.AiEffectLibrary.Core.Models;
using GalriVio.AiEffectLibrary.Core.Models.Api;
using GalriVio.AiEffectLibrary.Core.Models.Dto;
using GalriVio.AiMotionVideoLibrary.Core.Enums;
using GalriVio.AiMotionVideoLibrary.Core.Models;
using GalriVio.AiMotionVideoLibrary.Core.Models.Api;
using GalriVio.AiMotionVideoLibrary.Core.Models.Dto;
using GalriVio.Client.AiEffectLibrary.Models;
using GalriVio.Client.AiEffectLibrary.Models.Entities;
using GalriVio.Client.AiEffectLibrary.Services;
using GalriVio.Client.AiMotionVideoLibrary.Models;
using GalriVio.Client.AiMotionVideoLibrary.Models.Entities;
using GalriVio.Client.FileManagementLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.Session;
using GalriVio.Client.MediaTransformersBaseLibrary.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.VideoProcessorLibrary.Interfaces;
using GalriVio.Client.VideoProcessorLibrary.Models.Entities;
using GalriVio.MediaTransformersBaseLibrary.Core.Models;
using System.Diagnostics;

namespace GalriVio.Client.AiMotionVideoLibrary.Services;

/// <summary>
/// Session transformer for the AI motion video step.
/// </summary>
public sealed class AiMotionVideoSessionTransformer(
    AiMotionVideoResultService service,
    AiMotionVideoService motions,
    AiEffectService effects,
    ISettingsService settings,
    ImageProcessorLocalService images,
    IVideoProcessorService videos) : SessionMediaTransformerBase<AiMotionVideoGenerateResultLocalEntity,
    AiMotionVideoGenerateResultDto, AiMotionVideoGenerateRunRequest,
    AiMotionVideoResultCode, AiMotionVideoGenerateInputParameters, AiMotionVideoDtoModel>(service, images)
{
    /// <summary>
    /// Backs LayerTypes; the step handles only layers of the "AiVideo" type.
    /// </summary>
    private static readonly string[] Layers = ["AiVideo"];
    /// <summary>
    /// Backs UpstreamKeys and holds the same two keys that UpstreamKeyFor can return.
    /// </summary>
    private static readonly string[] Upstreams = ["aieffect", "faceswap"];
    private const string Layer = "AiVideo";

    /// <summary>
    /// Key used to identify this step; compare the upstream keys of other steps.
    /// </summary>
    public override string Key => "aimotionvideo";
    public override IReadOnlyCollection<string> LayerTypes => Layers;
    public override IReadOnlyCollection<string> UpstreamKeys => Upstreams;
    public override string HardFailureSessionCode => "AiMotionError";
    public override string ErrorTitleKey => "AiMotionErrorTitle";

    public override bool IntermediateRenderWaitsForResult => false;

    public override bool StampsSessionCloudId => false;

    protected override string LogTag => "AIMOTGEN";

    /// <summary>
    /// The upstream step whose result feeds the layer's input, picked by the
    /// session's selected AI content type: AI effect → "aieffect",
    /// face swap → "faceswap"; any other type has no upstream.
    /// </summary>
    public override string? UpstreamKeyFor(ISessionLayer layer) => layer.GetSetting("SelectedAiContentType") switch
    {
        "AIEffect" => "aieffect",
        "FaceSwap" => "faceswap",
        _ => null
    };

    /// <summary>
    /// Motion choice is tried in this order: the admin assignment, the only motion when the event
    /// has exactly one, then a random pick when there are several and "AiMotionSurpriseActive" is
    /// true. If none applies, for example several motions with the setting off, or none at all, the
    /// result is returned without a request.
    /// </summary>
    public override IMediaTransformerJob CreateJob(SessionJobRequest request)
    {
        var motionResult = service.GenerateResult(request.CaptureLocalId);
        // Count is read once and then used as the bound for the index picks below.
        var count = motions.AiMotionVideosOfCurrentEvent.Count;
        AiMotionVideoLocalEntity? selected = null;
        // Admin assignment: the picked motion always wins
        // over the guest's "Surprise Me" selection.
        var assigned = AssignedMotion(request.Layer);
        if (assigned != null)
        {
            selected = assigned;
            Trace.WriteLine(
                $"[{LogTag}] SELECT assigned: motionCloudId={assigned.CloudId} name='{assigned.Name}'");
        }
        else if (count == 1)
        {
            selected = motions.AiMotionVideosOfCurrentEvent[0].AiMotionVideo;
        }
        else if (count > 1 && settings.GetValue<bool>("AiMotionSurpriseActive"))
        {
            // Random.Shared.Next(count) returns 0 to count-1, so with 3 motions one of indexes 0,
            // 1 or 2 is taken with equal chance.
            selected = motions.AiMotionVideosOfCurrentEvent[Random.Shared.Next(count)].AiMotionVideo;
        }

        if (selected != null)
        {
            // Layer size is read through the AI effect step's helper, so both steps size their
            // output from the same layer settings.
            var width = AiEffectSessionTransformer.LayerDimension(request.Layer, "Width");
            var height = AiEffectSessionTransformer.LayerDimension(request.Layer, "Height");
            // The request is stored on the result only when a motion was picked; Run later reads
            // it through motion.Request.
            service.SetRequest(motionResult, BuildRequest(selected, width, height));
        }

        return motionResult;
    }

    /// <summary>
    /// Admin-assigned motion (LayerSettingsJson.EffectCloudId) — resolved against the
    /// local current-event motion list. Returns null when unset or not in the
    /// local event list → guest "Surprise Me" selection as before.
    /// </summary>
    private AiMotionVideoLocalEntity? AssignedMotion(ISessionLayer? layer)
    {
        // A null layer passes null to ReadEffectCloudId; a null cloud id ends the lookup at once.
        var cloudId = AiMotionVideoLayerSettings.ReadEffectCloudId(layer?.GetSetting("LayerSettingsJson"));
        if (cloudId == null)
        {
            return null;
        }

        // The list is copied before searching, and ids are compared ordinally, so ids differing
        // only in case do not match; with duplicates the first entry wins, and entries with no
        // motion are skipped by the null-conditional access.
        var match = motions.AiMotionVideosOfCurrentEvent
            .ToList()
            .FirstOrDefault(x => string.Equals(x.AiMotionVideo?.CloudId, cloudId, StringComparison.Ordinal))
            ?.AiMotionVideo;
        if (match == null)
        {
            Trace.WriteLine($"[{LogTag}] assigned motion {cloudId} is not in the current event → guest selection as before");
        }
        return match;
    }

    /// <summary>
    /// Builds the run request for the selected motion: its definition as data,
    /// an empty input image (bound later from the session input) and the layer size.
    /// </summary>
    public static AiMotionVideoGenerateRunRequest BuildRequest(AiMotionVideoLocalEntity motion,
        uint width, uint height)
    {
        // The run request carries the selected motion's pristine definition.
        return new AiMotionVideoGenerateRunRequest
        {
            MediaTransformerEntityCloudId = motion.CloudId,
            Data = motion.GetDtoModel(),
            InputImageCloudId = string.Empty,
            InputParameters = new AiMotionVideoGenerateInputParameters { Width = width, Height = height }
        };
    }

    protected override AiMotionVideoGenerateRunRequest BuildRequest(ISessionLayer layer) => null!;

    /// <summary>
    /// Every job of this transformer is treated as belonging to any layer type it is asked about.
    /// </summary>
    protected override bool BelongsToLayer(AiMotionVideoGenerateResultLocalEntity job, string layerType) => true;

    /// <summary>
    /// Every result code other than Success stops the session.
    /// </summary>
    protected override bool IsHardFailure(AiMotionVideoResultCode code) => code != AiMotionVideoResultCode.Success;

    /// <summary>
    /// Pre-transform of the source image: when the motion carries an AI-effect
    /// reference or a generative prompt, that effect is run locally first and its
    /// output becomes the motion's input photo instead of the capture.
    /// </summary>
    public override void Run(IMediaTransformerJob job, SessionJobInput input, string sessionCloudId,
        Action<IMediaTransformerJob> onCompleted)
    {
        // Jobs of any other type are ignored, and onCompleted is not called for them.
        if (job is not AiMotionVideoGenerateResultLocalEntity motion)
        {
            return;
        }

        // Input is bound before routing, so every path below works on the already bound job.
        BindInput(motion, input);

        // With input from an upstream step, no source pre-transform is built: only frame
        // pre-transforms may run, with null passed as the source request.
        if (input.FromUpstreamStep)
        {
            if (AiMotionFrameSources.HasGeneratedFrame(motion.Request?.Data))
            {
                // Not awaited; RunPreTransformsThenMotionAsync catches its own exceptions and
                // reports through Fail, so the job still completes.
                _ = RunPreTransformsThenMotionAsync(motion, InputCloudIdOf(motion, input), null, onCompleted);
                return;
            }

            service.RunResult(motion, r => onCompleted(r));
            return;
        }

        // Input captured directly rather than from an upstream step goes through the source
        // pre-transform decision.
        StartGenerativePreTransformOrRun(motion, input, onCompleted);
    }

    /// <summary>
    /// Builds the source pre-transform (selected AI effect or generative prompt) and
    /// either runs it with the frame pre-transforms, runs it alone on the captured
    /// photo, or runs the motion directly.
    /// </summary>
    private void StartGenerativePreTransformOrRun(AiMotionVideoGenerateResultLocalEntity motion,
        SessionJobInput input, Action<IMediaTransformerJob> onCompleted)
    {
        // The AI effect source takes priority: the prompt is only looked at when the source type
        // is not AiEffect or its cloud id is empty.
        var requestData = motion.Request?.Data;
        var prompt = requestData?.GenerativeImagePrompt;
        var effectSource = requestData is { SelectedGenerativeImageSourceType: GenerativeImageSourceType.AiEffect }
            && !string.IsNullOrEmpty(requestData.GenerativeImageAiEffectCloudId);

        AiEffectGenerateRunRequest? sourceRequest = null;
        if (effectSource)
        {
            // If the referenced effect is not stored locally, sourceRequest stays null and the
            // prompt is not tried as a fallback; the motion then runs on the capture.
            var effectLocal = effects.AiEffectRepository
                .GetByCloudId(requestData!.GenerativeImageAiEffectCloudId).ResponseObject;
            if (effectLocal != null)
            {
                sourceRequest = new AiEffectGenerateRunRequest
                {
                    Data = effectLocal.GetDtoModel(),
                    InputParameters = new AiEffectGenerateInputParameters
                    {
                        Width = motion.Request!.InputParameters.Width,
                        Height = motion.Request.InputParameters.Height
                    }
                };
            }
        }
        else if (!string.IsNullOrEmpty(prompt) && prompt!.Length > 3)
        {
            // Reached only for prompts longer than three characters: "sky" (3) builds nothing,
            // "skies" (5) builds a prompt generation request at the motion's size.
            var request = new AiEffectGenerateRunRequest
            {
                Data = PromptImageGeneration.CreateData(prompt),
                InputParameters = new AiEffectGenerateInputParameters
                {
                    Width = motion.Request!.InputParameters.Width,
                    Height = motion.Request.InputParameters.Height
                }
            };
            sourceRequest = request;
        }

        // The source request is passed on only when a captured photo exists; without one, only the
        // frames are generated, against the request's own input image id.
        if (AiMotionFrameSources.HasGeneratedFrame(requestData))
        {
            _ = RunPreTransformsThenMotionAsync(motion, InputCloudIdOf(motion, input),
                string.IsNullOrEmpty(input.CaptureMediaCloudId) ? null : sourceRequest, onCompleted);
            return;
        }

        // Without a source pre-transform or a captured photo, the motion runs straight on its
        // bound input.
        if (sourceRequest == null || string.IsNullOrEmpty(input.CaptureMediaCloudId))
        {
            service.RunResult(motion, r => onCompleted(r));
            return;
        }

        //the target is the photo captured by the guest.
        var effect = effects.GenerateAiEffectResult(-1);
        // Request and input id are set on the effect result before it runs; its completion
        // continues in PreTransformCompleted.
        effects.SetAiEffectRequest(effect, sourceRequest);
        effects.SetAiEffectInputCloudId(effect, input.CaptureMediaCloudId);
        effects.RunAiEffectResult(effect, completed => PreTransformCompleted(completed, motion, onCompleted));
    }

    private void PreTransformCompleted(AiEffectGenerateResultLocalEntity effect,
        AiMotionVideoGenerateResultLocalEntity motion, Action<IMediaTransformerJob> onCompleted)
    {
        // On effect failure the motion is not run: it gets the mapped code and the effect's
        // message, is marked completed, and is handed to onCompleted; IsHardFailure then stops the
        // session for any non-Success code.
        if (effect.ResultCode != AiEffectResultCode.Success)
        {
            Trace.WriteLine($"[{LogTag}] On donusum basarisiz (effect={effect.ResultCode}) → motion calistirilmadi, oturum AiMotionError ile durur");
            motion.ResultCode = PreTransformFailureCode(effect.ResultCode);
            motion.Message = effect.Message;
            service.ResultRepository.MarkAsCompleted(motion);
            onCompleted(motion);
            return;
        }

        // A successful effect whose result id is empty, or whose image is not found locally,
        // leaves the motion's current input image in place.
        var inputImage = string.IsNullOrEmpty(effect.ResultMediaCloudId)
            ? null
            : images.Repository.GetByCloudId(effect.ResultMediaCloudId!).ResponseObject;
        if (inputImage != null)
        {
            service.SetInputImage(motion, inputImage);
        }

        service.RunResult(motion, r => onCompleted(r));
    }

    /// <summary>
    /// The captured photo's id is preferred; when it is empty the id stored on the request is used,
    /// which may itself be empty or null.
    /// </summary>
    private static string? InputCloudIdOf(AiMotionVideoGenerateResultLocalEntity motion,
        SessionJobInput input)
        => string.IsNullOrEmpty(input.CaptureMediaCloudId)
            ? motion.Request?.InputImageCloudId
            : input.CaptureMediaCloudId;

    /// <summary>
    /// Starts every frame and source effect at once, waits for them all, and only then writes the
    /// generated frame ids onto the request, persists them and runs the motion.
    /// </summary>
    private async Task RunPreTransformsThenMotionAsync(AiMotionVideoGenerateResultLocalEntity motion,
        string? inputCloudId, AiEffectGenerateRunRequest? sourceRequest,
        Action<IMediaTransformerJob> onCompleted)
    {
        try
        {
            // Stored request is pristine; generated image IDs are written here only.
            var data = motion.Request!.Data!;
            var middleFrames = AiMotionFrameSources.Middle(data);
            var endFrame = AiMotionFrameSources.End(data);
            // Checked before any effect is started, so a missing input id starts no pre-transform
            // at all.
            if (string.IsNullOrEmpty(inputCloudId))
            {
                Fail(motion, onCompleted, "AI video frame images could not be generated: the input photo has no cloud id.");
                return;
            }

            var sourceTask = sourceRequest == null ? null : RunEffectAsync(sourceRequest, inputCloudId!);
            // One slot per middle frame, null where the frame is not generated, so index i stays
            // aligned with middleFrames[i] when the ids are written below.
            var middleTasks = middleFrames
                .Select(frame => AiMotionFrameSources.IsGenerated(frame)
                    ? RunFrameAsync(frame, motion, inputCloudId!)
                    : null)
                .ToList();
            var endTask = AiMotionFrameSources.IsGenerated(endFrame)
                ? RunFrameAsync(endFrame!, motion, inputCloudId!)
                : null;

            Trace.WriteLine($"[{LogTag}] FRAMES pre-transform: motionResultLocalId={motion.LocalId} " +
                $"source={sourceTask != null} middleGenerated={middleTasks.Count(t => t != null)}/{middleFrames.Count} " +
                $"endGenerated={endTask != null}");
            // Tasks are joined in the order middle frames, end frame, source, which is also the
            // order in which the first failure is picked.
            var all = middleTasks.Where(t => t != null).Select(t => t!).ToList();
            if (endTask != null) all.Add(endTask);
            if (sourceTask != null) all.Add(sourceTask);
            await Task.WhenAll(all);

            // A result counts as failed when its code is not Success or it has no result media id.
            var effect = all.Select(t => t.Result).FirstOrDefault(r => r != null && (r.ResultCode != AiEffectResultCode.Success || string.IsNullOrEmpty(r.ResultMediaCloudId)));
            // A null result also fails the motion; RunFrameAsync returns null when a frame has no
            // usable prompt or its effect is not stored locally, and that case gets
            // PreTransformFailed with the generic message.
            if (effect != null || all.Any(t => t.Result == null))
            {
                Trace.WriteLine($"[{LogTag}] FRAMES on donusum basarisiz (effect={effect?.ResultCode}) → motion calistirilmadi, oturum AiMotionError ile durur");
                Fail(motion, onCompleted, effect?.Message ?? "AI video frame image could not be generated.", effect != null
                    ? PreTransformFailureCode(effect.ResultCode)
                    : AiMotionVideoResultCode.PreTransformFailed);
                return;
            }

            if (sourceTask != null)
            {
                // The source result is known to be non-null and successful here because the
                // failure check above passed.
                var sourceImage = images.Repository.GetByCloudId(sourceTask.Result!.ResultMediaCloudId!).ResponseObject;
                if (sourceImage != null)
                {
                    service.SetInputImage(motion, sourceImage);
                }
            }

            // Example: middle frames [fixed frame with id "a", generated frame] become ["a", the
            // generated result's id]; a fixed frame with no id becomes an empty string.
            motion.Request!.FrameMiddleImageCloudIds = middleFrames
                .Select((frame, i) => middleTasks[i] == null ? frame.ImageCloudId ?? string.Empty : middleTasks[i]!.Result!.ResultMediaCloudId)
                .ToList()!;
            // The end id is null with no end frame, the generated result's id when it was
            // generated, and otherwise the frame's stored id.
            motion.Request.FrameEndImageCloudId = endFrame == null
                ? null
                : endTask != null ? endTask.Result!.ResultMediaCloudId : endFrame.ImageCloudId;
            // Persist the generated IDs before the motion runs.
            service.ResultRepository.Update(motion, false);
            Trace.WriteLine($"[{LogTag}] FRAMES hazir: middle=[{string.Join(",", motion.Request.FrameMiddleImageCloudIds)}] " +
                $"end={motion.Request.FrameEndImageCloudId ?? "<yok>"} → motion RunResult");
            // The motion starts only after the ids are persisted, so it runs with the generated
            // frame images.
            service.RunResult(motion, r => onCompleted(r));
        }
        catch (Exception exception)
        {
            // Any exception in this method, including one thrown by an effect task while awaiting,
            // completes the motion as PreTransformFailed with the exception message.
            Trace.WriteLine($"[{LogTag}] FRAMES ISTISNA: {exception.GetType().Name}: {exception.Message}");
            Fail(motion, onCompleted, exception.Message, AiMotionVideoResultCode.PreTransformFailed);
        }
    }

    /// <summary>
    /// Completes the motion without running it: code and message are set, it is marked completed,
    /// and onCompleted is called, the same steps PreTransformCompleted takes on failure.
    /// </summary>
    private void Fail(AiMotionVideoGenerateResultLocalEntity motion,
        Action<IMediaTransformerJob> onCompleted, string message,
        AiMotionVideoResultCode code = AiMotionVideoResultCode.PreTransformFailed)
    {
        motion.ResultCode = code;
        motion.Message = message;
        service.ResultRepository.MarkAsCompleted(motion);
        onCompleted(motion);
    }

    private Task<AiEffectGenerateResultLocalEntity?> RunFrameAsync(AiMotionFrameSource frame,
        AiMotionVideoGenerateResultLocalEntity motion, string inputCloudId)
    {
        // Prompt frames need a non-blank prompt and effect frames a cloud id that resolves
        // locally; any other frame yields an already completed null task.
        AiEffectDtoModel? data = null;
        if (frame.SourceType == AiMotionFrameSourceType.Prompt && !string.IsNullOrWhiteSpace(frame.Prompt))
        {
            data = PromptImageGeneration.CreateData(frame.Prompt!);
        }
        else if (frame.SourceType == AiMotionFrameSourceType.AiEffect && !string.IsNullOrEmpty(frame.AiEffectCloudId))
        {
            data = effects.AiEffectRepository.GetByCloudId(frame.AiEffectCloudId).ResponseObject?.GetDtoModel();
            if (data == null)
            {
                Trace.WriteLine($"[{LogTag}] FRAME efekti BULUNAMADI cloudId={frame.AiEffectCloudId}");
            }
        }
        if (data == null)
        {
            return Task.FromResult<AiEffectGenerateResultLocalEntity?>(null);
        }

        // Unlike the source request, frame requests also carry the motion's interactive prompt
        // parameters.
        var request = new AiEffectGenerateRunRequest
        {
            Data = data,
            InputParameters = new AiEffectGenerateInputParameters
            {
                Width = motion.Request!.InputParameters.Width,
                Height = motion.Request.InputParameters.Height
            },
            InteractivePromptParameters = motion.Request.InteractivePromptParameters
        };
        return RunEffectAsync(request, inputCloudId);
    }

    private Task<AiEffectGenerateResultLocalEntity?> RunEffectAsync(
        AiEffectGenerateRunRequest request, string inputCloudId)
    {
        // Continuations run asynchronously, so code after the await does not run inline inside the
        // effect service's callback; TrySetResult ignores any callback after the first.
        var tcs = new TaskCompletionSource<AiEffectGenerateResultLocalEntity?>(TaskCreationOptions.RunContinuationsAsynchronously);
        var effect = effects.GenerateAiEffectResult(-1);
        effects.SetAiEffectRequest(effect, request);
        effects.SetAiEffectInputCloudId(effect, inputCloudId);
        effects.RunAiEffectResult(effect, completed => tcs.TrySetResult(completed));
        return tcs.Task;
    }

    /// <summary>
    /// Maps by member name: an effect code whose name also exists in the motion enum keeps that
    /// member, unless it is Success. IsDefined rejects numeric names that TryParse would otherwise
    /// accept for undefined values; anything else becomes PreTransformFailed.
    /// </summary>
    internal static AiMotionVideoResultCode PreTransformFailureCode(AiEffectResultCode effectCode)
        => Enum.TryParse<AiMotionVideoResultCode>(effectCode.ToString(), out var mapped)
            && Enum.IsDefined(mapped)
            && mapped != AiMotionVideoResultCode.Success
            ? mapped
            : AiMotionVideoResultCode.PreTransformFailed;

    /// <summary>
    /// Returns null for non-motion jobs or a motion without request data.
    /// </summary>
    public override InteractivePromptNeeds GetPromptNeeds(IMediaTransformerJob job)
    {
        // The motion's needs merge with those of its generative prompt and of every
        // pre-transform AI effect or prompt frame.
        var data = (job as AiMotionVideoGenerateResultLocalEntity)?.Request?.Data;
        if (data == null)
        {
            return null!;
        }

        var needs = new InteractivePromptNeeds();
        Merge(needs, data.InteractivePromptNeeds);
        // The generative prompt is scanned even when the source type is AiEffect; a null prompt is
        // scanned as an empty string.
        Merge(needs, InteractivePromptNeeds.GetNeeds(data.GenerativeImagePrompt ?? string.Empty));
        if (data.SelectedGenerativeImageSourceType == GenerativeImageSourceType.AiEffect
            && !string.IsNullOrEmpty(data.GenerativeImageAiEffectCloudId))
        {
            var effectLocal = effects.AiEffectRepository.GetByCloudId(data.GenerativeImageAiEffectCloudId).ResponseObject;
            if (effectLocal != null)
            {
                Merge(needs, effectLocal.GetDtoModel().InteractivePromptNeeds);
            }
        }
        foreach (var frame in AiMotionFrameSources.Middle(data)
            .Append(AiMotionFrameSources.End(data))
            .Where(AiMotionFrameSources.IsGenerated))
        {
            // Prompt frames add the needs found in their prompt; other generated frames add those
            // of their effect, which Merge skips when it is not stored locally.
            if (frame.SourceType == AiMotionFrameSourceType.Prompt)
            {
                Merge(needs, InteractivePromptNeeds.GetNeeds(frame.Prompt!));
            }
            else if (!string.IsNullOrEmpty(frame.AiEffectCloudId))
            {
                Merge(needs, effects.AiEffectRepository.GetByCloudId(frame.AiEffectCloudId).ResponseObject?.GetDtoModel().InteractivePromptNeeds);
            }
        }
        return needs;
    }

    /// <summary>
    /// Flags are combined with OR, so a need raised by any source stays raised; a null source
    /// changes nothing.
    /// </summary>
    private static void Merge(InteractivePromptNeeds target, InteractivePromptNeeds? source)
    {
        if (source == null)
        {
            return;
        }
        target.Name |= source.Name;
        target.Number |= source.Number;
        target.Color |= source.Color;
        target.Interest |= source.Interest;
        target.Scene |= source.Scene;
        target.Weather |= source.Weather;
        target.CustomPrompt |= source.CustomPrompt;
    }

    /// <summary>
    /// Only completed jobs with a result media id resolve to a video; all others give null.
    /// </summary>
    protected override MediaLocalEntity? ResolveResultMedia(AiMotionVideoGenerateResultLocalEntity job)
        => job.ProcessStatus == GalriVio.Client.SettingsLibrary.Enums.ProcessLocalResultStatus.Completed && !string.IsNullOrEmpty(job.ResultMediaCloudId)
            ? videos.Repository.GetByCloudId(job.ResultMediaCloudId!).ResponseObject
            : null;

    /// <summary>
    /// Jobs of other types render nothing. With a video result, preview renders use its cover
    /// image, looked up by local id, and full renders use the video.
    /// </summary>
    public override MediaLocalEntity? ResolveRenderMedia(IMediaTransformerJob job, SessionRenderOptions options)
    {
        if (job is not AiMotionVideoGenerateResultLocalEntity motion)
        {
            return null;
        }

        if (ResolveResultMedia(motion) is VideoLocalEntity video)
        {
            return options.PreviewRender ? images.Repository.GetById(video.CoverImageLocalId) : video;
        }

        // Without a video result the input photo is rendered instead.
        return motion.HasInput
            ? images.Repository.GetByCloudId(motion.Request!.InputImageCloudId!).ResponseObject
            : null;
    }
}
