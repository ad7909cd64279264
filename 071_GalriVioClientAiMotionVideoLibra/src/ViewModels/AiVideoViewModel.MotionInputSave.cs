/*
 * Prices the extra AI credits that generatively sourced frames add, and turns the motion inputs
 * (middle frames, end frame, reference images and reference videos) into save values. Those save
 * values use three states: null leaves a field untouched, an empty value clears it, and a list
 * replaces it. It also validates those inputs, waits for pending uploads to receive cloud ids, and
 * rebuilds the inputs from a stored motion entity. The four collections _middleImages, _endImage,
 * _referenceImages and _referenceVideos are shared by every member here. Change notifications
 * cascade from NotifyModelAxesChanged through NotifyMotionInputsChanged and
 * NotifyDurationPricingChanged to NotifyExtraCreditsChanged, so one call refreshes every dependent
 * binding.
 */
using GalriVio.AiMotionVideoLibrary.Core.Models;
using GalriVio.AiMotionVideoLibrary.Core.Models.Dto;
using GalriVio.AiEffectLibrary.Core.Models.Dto;
using GalriVio.Client.AiMotionVideoLibrary.Models;
using GalriVio.Client.AiMotionVideoLibrary.Models.Entities;
using GalriVio.Client.AiEffectLibrary.Models;
using GalriVio.Client.AiEffectLibrary.Models.Entities;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.LocalizationLibrary;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.VideoProcessorLibrary.Models.Entities;
using GalriVio.Client.VideoProcessorLibrary.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace GalriVio.Client.AiMotionVideoLibrary.UI.MAUI.Blazor.ViewModels
{
    public partial class AiVideoViewModel : ObservableObject, IDisposable
    {
        /// <summary>
        /// A null, empty or whitespace prompt costs 0. Otherwise the price comes from the
        /// image-generation model that the prompt's data resolves to, and it is null when that
        /// model is absent.
        /// </summary>
        private int? PreTransformCreditsForPrompt(string? prompt) =>
            string.IsNullOrWhiteSpace(prompt)
                ? 0
                : PromptImageGeneration.CreateData(prompt).Model?.RequiredCredits;

        /// <summary>
        /// An empty cloud id costs 0. The result is null, which marks an unknown price, when the
        /// effect service is null, the local lookup returns no object, or the effect's DTO carries
        /// no model.
        /// </summary>
        private int? PreTransformCreditsForEffect(string? cloudId)
        {
            if (string.IsNullOrEmpty(cloudId)) return 0;
            var effect = _aiEffectService?.AiEffectRepository.GetByCloudId(cloudId).ResponseObject;
            return effect?.GetDtoModel().Model?.RequiredCredits;
        }

        /// <summary>
        /// Each AI-sourced keyframe (and generative transform source) adds
        /// pre-transform credits — priced like a standalone image generation.
        /// A null value marks an effect whose price isn't known yet.
        /// </summary>
        private IEnumerable<int?> ExtraCreditParts()
        {
            // An AI-effect source takes precedence over a prompt source. A prompt only counts when
            // its trimmed length is above 3, so "cat" adds nothing and "cats" is priced.
            if (IsGenerativeSourceAiEffect)
                yield return PreTransformCreditsForEffect(SelectedSourceAiEffectCloudId);
            else if (IsGenerativeSourcePrompt && NewVideoGenerativePrompt?.Trim().Length > 3)
                yield return PreTransformCreditsForPrompt(NewVideoGenerativePrompt);

            // Frames add credits only while the model supports keyframes. Image frames yield
            // nothing, and frame prompts are priced here without the length filter used for the
            // source prompt.
            if (!SupportsKeyframes) yield break;
            foreach (var frame in AllFrames())
            {
                if (frame.FrameSourceType == AiMotionFrameSourceType.Prompt)
                    yield return PreTransformCreditsForPrompt(frame.FramePrompt);
                else if (frame.FrameSourceType == AiMotionFrameSourceType.AiEffect)
                    yield return PreTransformCreditsForEffect(frame.FrameAiEffectCloudId);
            }
        }

        /// <summary>
        /// Each read re-enumerates the parts and repeats every repository lookup. Unknown parts
        /// count as 0, so parts [4, null, 2] give ExtraAiCredits 6, HasUnknownExtraCredits true and
        /// HasExtraAiCredits true.
        /// </summary>
        public int ExtraAiCredits => ExtraCreditParts().Sum(c => c ?? 0);
        public bool HasUnknownExtraCredits => ExtraCreditParts().Any(c => !c.HasValue);
        public bool HasExtraAiCredits => ExtraAiCredits > 0 || HasUnknownExtraCredits;
        /// <summary>
        /// The same extra credits are added to both the normal total and the test total.
        /// </summary>
        public int TotalCreditsDisplay => RequiredCreditsDisplay + ExtraAiCredits;
        public int TotalTestCreditsDisplay => RequiredTestCreditsDisplay + ExtraAiCredits;

        /// <summary>
        /// These properties are computed on every read, so bindings refresh only when this runs.
        /// NotifyDurationPricingChanged calls it at the end of its chain.
        /// </summary>
        private void NotifyExtraCreditsChanged()
        {
            OnPropertyChanged(nameof(ExtraAiCredits));
            OnPropertyChanged(nameof(HasUnknownExtraCredits));
            OnPropertyChanged(nameof(HasExtraAiCredits));
            OnPropertyChanged(nameof(TotalCreditsDisplay));
            OnPropertyChanged(nameof(TotalTestCreditsDisplay));
        }

    /// <summary>
    /// Prompt-vokabulär med stabil @image_N-numrering (guestfoto=1, sedan de valda
    /// operatörsbilderna i sektionsordning).
    /// </summary>
    public IReadOnlyList<MotionPromptToken> MotionPromptTokens
    {
        get
        {
            var tokens = new List<MotionPromptToken>();
            // Models without any motion input sections get no tokens at all.
            if (!HasMotionInputSections) return tokens;
            var number = 1;
            // The guest photo is always @image_1, and every later image token takes the next
            // number. Example: two middle frames, an end frame and one reference image give
            // @image_1 through @image_5.
            tokens.Add(new($"@image_{number}", "PromptTokenGuestPhoto", 0));
            if (SupportsKeyframes)
            {
                // Middle frames are numbered whenever keyframes are supported, whatever each
                // frame's source type. The third value is the position within the section,
                // starting at 1, and it is 0 for the guest photo and the end frame.
                for (var i = 0; i < _middleImages.Count; i++)
                    tokens.Add(new($"@image_{++number}", "PromptTokenMiddleFrame", i + 1));
                if (_endImage != null)
                    tokens.Add(new($"@image_{++number}", "MotionEndFrame", 0));
            }
            if (SupportsReferenceImages)
                for (var i = 0; i < _referenceImages.Count; i++)
                    tokens.Add(new($"@image_{++number}", "PromptTokenReferenceImage", i + 1));
            // Videos use their own sequence, starting at @video_1, independent of the image
            // numbering.
            if (SupportsReferenceVideos)
                for (var i = 0; i < _referenceVideos.Count; i++)
                    tokens.Add(new($"@video_{i + 1}", "PromptTokenReferenceVideo", i + 1));
            return tokens;
        }
    }

    /// <summary>
    /// Tom lista när modellen saknar mellanbilder; null när nyckelbilder inte stöds.
    /// </summary>
    public List<AiMotionFrameSource>? MiddleFramesForSave => SupportsKeyframes
        ? (SupportsMiddleFrames
            ? _middleImages.Select(ToFrameSource).ToList()
            : new List<AiMotionFrameSource>())
        : null;

    /// <summary>Slutbildens källa — rensad om ingen slutbild är satt.</summary>
    public AiMotionFrameSource? EndFrameForSave => SupportsKeyframes
        ? (_endImage != null
            ? ToFrameSource(_endImage)
            : GalriVio.Client.AiMotionVideoLibrary.Models.AiMotionFrameSources.Cleared())
        : null;

    /// <summary>
    ///   null  = fältet ska INTE röras
    ///   []    = fältet ska nollställas
    ///   [..]  = ny samling
    /// </summary>
    public List<string>? MiddleImageCloudIdsForSave => SupportsKeyframes
        ? (SupportsMiddleFrames
            ? (_middleImages.All(i => i.FrameSourceType == AiMotionFrameSourceType.Image)
                ? CloudIdsOrNull(_middleImages)
                : new List<string>())
            : new List<string>())
        : null;

    /// <summary>
    /// null = slutbild-fältet ska INTE röras.
    /// tom sträng = rensad slutbild (sändes som explicit rensning).
    /// </summary>
    public string? EndImageCloudIdForSave => SupportsKeyframes
        ? (_endImage != null && _endImage.FrameSourceType == AiMotionFrameSourceType.Image
            ? (string.IsNullOrEmpty(_endImage.CloudId) ? null : _endImage.CloudId!)
            : string.Empty)
        : null;

    /// <summary>
    /// The list is null (field left untouched) while the section is unsupported or any item still
    /// lacks a cloud id. It is an empty list, which clears the field, when the section has no
    /// items.
    /// </summary>
    public List<string>? ReferenceImageCloudIdsForSave => SupportsReferenceImages
        ? CloudIdsOrNull(_referenceImages)
        : null;

    /// <summary>
    /// Reference videos follow the same null, empty or list rule as reference images.
    /// </summary>
    public List<string>? ReferenceVideoCloudIdsForSave => SupportsReferenceVideos
        ? CloudIdsOrNull(_referenceVideos)
        : null;

    /// <summary>
    /// LocalId per ram. 0 = ramen har ingen bild (AI-genererad eller AI-effekt).
    /// </summary>
    public List<int>? MiddleImageLocalIdsForSave => SupportsKeyframes
        ? (SupportsMiddleFrames ? _middleImages : new List<MotionInputMediaItem>())
            .Select(i => i.FrameSourceType == AiMotionFrameSourceType.Image ? i.LocalId : 0).ToList()
        : null;

    /// <summary>
    /// The end image's local id is 0 when keyframes are unsupported, no end frame is set, or the
    /// end frame is not image-sourced.
    /// </summary>
    public int EndImageLocalIdForSave =>
        SupportsKeyframes && _endImage?.FrameSourceType == AiMotionFrameSourceType.Image ? _endImage.LocalId : 0;

    /// <summary>
    /// Local ids are emitted for every item, even items still waiting for a cloud id, unlike the
    /// cloud id lists.
    /// </summary>
    public List<int>? ReferenceImageLocalIdsForSave => SupportsReferenceImages
        ? _referenceImages.Select(i => i.LocalId).ToList()
        : null;

    public List<int>? ReferenceVideoLocalIdsForSave => SupportsReferenceVideos
        ? _referenceVideos.Select(i => i.LocalId).ToList()
        : null;

    /// <summary>
    /// A single missing id turns the whole result into null rather than a partial list. For
    /// example, ["a", "", "c"] gives null, and an empty input gives an empty list.
    /// </summary>
    private static List<string>? CloudIdsOrNull(List<MotionInputMediaItem> items) =>
        items.Any(i => string.IsNullOrEmpty(i.CloudId)) ? null : items.Select(i => i.CloudId!).ToList();

    /// <summary>
    /// A reference item counts as pending only when its section is supported and its cloud id is
    /// empty. Frame uploads are decided by HasPendingFrameUploads.
    /// </summary>
    private bool HasPendingMotionInputUploads =>
        HasPendingFrameUploads
        || (SupportsReferenceImages && _referenceImages.Any(i => string.IsNullOrEmpty(i.CloudId)))
        || (SupportsReferenceVideos && _referenceVideos.Any(i => string.IsNullOrEmpty(i.CloudId)));

    /// <summary>
    /// Validerar bildgränserna och att alla rader har sitt innehåll. Returnerar
    /// false med felnyckeln i MotionInputErrorKey.
    /// </summary>
    public bool ValidateMotionInputs()
    {
        // The first failing check sets the error key and returns, so limit errors win over frame
        // errors, and frame errors win over video errors. A successful run does not reset
        // MotionInputErrorKey.
        if (!HasMotionInputSections) return true;
        // A null maximum means that section has no limit. The operator image count is always
        // compared against MaxOperatorImages.
        if (OperatorImageCount > MaxOperatorImages
            || (SupportsMiddleFrames && MaxMiddleFrames is int maxM && _middleImages.Count > maxM)
            || (SupportsReferenceImages && MaxReferenceImages is int maxI && _referenceImages.Count > maxI))
        {
            MotionInputErrorKey = "MotionInputImageLimitError";
            return false;
        }
        if (SupportsKeyframes)
        {
            foreach (var frame in AllFrames())
            {
                // An image frame passes with either a local image or a cloud id, so a frame loaded
                // as a cloud-id placeholder is accepted.
                if (frame.FrameSourceType == AiMotionFrameSourceType.Image && frame.Image == null
                    && string.IsNullOrEmpty(frame.CloudId))
                {
                    MotionInputErrorKey = "MotionFrameImageMissing";
                    return false;
                }
                // This uses the same rule as source-prompt pricing, so a prompt needs more than 3
                // trimmed characters.
                if (frame.FrameSourceType == AiMotionFrameSourceType.Prompt
                    && (frame.FramePrompt?.Trim().Length ?? 0) <= 3)
                {
                    MotionInputErrorKey = "MotionFramePromptMissing";
                    return false;
                }
                if (frame.FrameSourceType == AiMotionFrameSourceType.AiEffect
                    && string.IsNullOrEmpty(frame.FrameAiEffectCloudId))
                {
                    MotionInputErrorKey = "MotionFrameAiEffectMissing";
                    return false;
                }
            }
        }
        // Only reference videos with a loaded local video are checked for duration, so cloud-id
        // placeholders are skipped.
        if (SupportsReferenceVideos)
        {
            if (MaxReferenceVideos is int maxV && _referenceVideos.Count > maxV)
            {
                MotionInputErrorKey = "MotionReferenceVideoLimitError";
                return false;
            }
            foreach (var video in _referenceVideos.Where(v => v.Video != null))
            {
                // A non-positive length is reported as unreadable before the range check, so 0
                // never reaches the range error.
                if (video.Seconds <= 0)
                {
                    MotionInputErrorKey = "ReferenceVideoUnreadable";
                    return false;
                }
                // Only the range error records the rejected length, for display. With a range of 3
                // to 30 seconds, a 45-second video sets RejectedMotionVideoSeconds to 45.
                if (video.Seconds < MinReferenceVideoSeconds || video.Seconds > MaxReferenceVideoSeconds)
                {
                    RejectedMotionVideoSeconds = video.Seconds;
                    MotionInputErrorKey = "MotionReferenceVideoRangeError";
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Väntar tills uppladdade bilder och videor har fått CloudId, så "Skapa/Spara" aldrig passerar förrän de verkligen synkats upp.
    /// </summary>
    private async Task<bool> WaitForMotionInputUploadsAsync(bool framesOnly = false)
    {
        // This is the fast path, taken when nothing is pending. With framesOnly, only frame
        // uploads are considered.
        if (framesOnly
            ? !HasPendingFrameUploads
            : !HasPendingMotionInputUploads)
            return true;

        // The importing flag stays on for the whole wait and is reset in the finally block, even
        // if a wait throws.
        IsMotionInputImporting = true;
        try
        {
            // The pending items are copied into a list before any await, so changes to the
            // collections during the waits cannot break the enumeration.
            var pendingImages = (SupportsKeyframes ? AllFrames().Where(FrameImagePending) : Enumerable.Empty<MotionInputMediaItem>())
                .Concat(framesOnly || !SupportsReferenceImages ? Enumerable.Empty<MotionInputMediaItem>() : _referenceImages.Where(i => string.IsNullOrEmpty(i.CloudId)))
                .Concat(framesOnly || !SupportsReferenceVideos ? Enumerable.Empty<MotionInputMediaItem>() : _referenceVideos.Where(i => string.IsNullOrEmpty(i.CloudId)))
                .ToList();
            // Each item is awaited in turn. Items with neither an image nor a video are skipped.
            foreach (var pendingImage in pendingImages)
            {
                if (pendingImage.Image != null)
                {
                    await WaitForImageSyncAsync(
                        pendingImage.Image,
                        i => !string.IsNullOrEmpty(i.CloudId));
                }
                else if (pendingImage.Video != null)
                {
                    await WaitForVideoCloudIdAsync(pendingImage.Video);
                }
            }
        }
        finally
        {
            IsMotionInputImporting = false;
        }
        // Pending state is checked again rather than assumed, so the result is false if any wait
        // returned before a cloud id arrived.
        return framesOnly ? !HasPendingFrameUploads : !HasPendingMotionInputUploads;
    }

    /// <summary>
    /// Subscribing before the second cloud id check covers a sync that finishes between the first
    /// check and the subscription. After 120 seconds the wait ends with false instead of throwing,
    /// and TrySetResult makes repeated signals harmless. The caller checks CloudId itself, because
    /// SyncCompleted alone does not prove an id was set.
    /// </summary>
    private static async Task WaitForVideoCloudIdAsync(VideoLocalEntity video)
    {
        if (!string.IsNullOrEmpty(video.CloudId)) return;
        var tcs = new TaskCompletionSource<bool>();
        EventHandler handler = (_, _) => tcs.TrySetResult(true);
        video.SyncCompleted += handler;
        try
        {
            if (!string.IsNullOrEmpty(video.CloudId)) tcs.TrySetResult(true);
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(120));
            using var registration = cts.Token.Register(() => tcs.TrySetResult(false));
            await tcs.Task;
        }
        finally
        {
            video.SyncCompleted -= handler;
        }
    }

    private void LoadMotionInputs(AiMotionVideoLocalEntity motion)
    {
        // Clearing first keeps a reload from mixing with earlier inputs. A null entity leaves
        // everything empty, and the clear has already sent its notifications.
        ClearMotionInputs();
        if (motion == null) return;

        // Typed frame sources are the single read model; a frame whose image
        // was deleted degrades to a cloudId placeholder instead of vanishing.
        var middle = AiMotionFrameSources.Middle(motion.MiddleFrames, motion.MiddleImageCloudIds);
        // Local ids line up with frames by index, and a missing index gives 0, which forces the
        // cloud id lookup. A frame that resolves to null is dropped, so the list can come out
        // shorter than the stored frames.
        for (var i = 0; i < middle.Count; i++)
        {
            var localId = motion.MiddleImageLocalIds != null && i < motion.MiddleImageLocalIds.Count
                ? motion.MiddleImageLocalIds[i]
                : 0;
            var item = ResolveFrameItem(middle[i], localId);
            if (item != null)
                _middleImages.Add(item);
        }
        var end = AiMotionFrameSources.End(motion.EndFrame, motion.EndImageCloudId);
        // Without a stored end frame, _endImage stays null from the clear.
        if (end != null)
            _endImage = ResolveFrameItem(end, motion.EndImageLocalId);

        _referenceImages.AddRange(ResolveImageItems(motion.ReferenceImageLocalIds, motion.ReferenceImageCloudIds));
        // The count is the longer of the two lists, so either list may be shorter or null. Each
        // index tries the local id, then the cloud id, then a cloud-id placeholder, and otherwise
        // drops the entry. Local ids [7, 0] with cloud ids ["a", "b"] resolve index 0 by id 7,
        // falling back to "a", and index 1 by "b".
        var videoCount = Math.Max(
            motion.ReferenceVideoLocalIds?.Count ?? 0,
            motion.ReferenceVideoCloudIds?.Count ?? 0);
        for (var i = 0; i < videoCount; i++)
        {
            var localId = motion.ReferenceVideoLocalIds != null && i < motion.ReferenceVideoLocalIds.Count
                ? motion.ReferenceVideoLocalIds[i]
                : 0;
            var cloudId = motion.ReferenceVideoCloudIds != null && i < motion.ReferenceVideoCloudIds.Count
                ? motion.ReferenceVideoCloudIds[i]
                : null;
            var video = localId > 0 ? _videoService.Repository.GetById(localId) : null;
            if (video == null && !string.IsNullOrEmpty(cloudId))
            {
                var response = _videoService.Repository.GetByCloudId(cloudId);
                if (response.Success)
                    video = response.ResponseObject;
            }
            if (video != null)
                _referenceVideos.Add(MotionInputMediaItem.FromVideo(video));
            else if (!string.IsNullOrEmpty(cloudId))
                _referenceVideos.Add(MotionInputMediaItem.FromCloudId(cloudId!, isVideo: true));
        }
        // All the collection changes are announced once, after loading finishes.
        NotifyMotionInputsChanged();
    }

    /// <summary>
    /// Sparad ram → lokal post; bildramar slås upp via LocalId och sedan CloudId.
    /// </summary>
    private MotionInputMediaItem? ResolveFrameItem(AiMotionFrameSource frame, int imageLocalId) =>
        frame.SourceType == AiMotionFrameSourceType.Image
            ? ResolveImageItems(new List<int> { imageLocalId }, new List<string> { frame.ImageCloudId ?? "" }).FirstOrDefault()
            : new MotionInputMediaItem
            {
                FrameSourceType = frame.SourceType,
                FramePrompt = frame.Prompt ?? "",
                FrameAiEffectCloudId = frame.AiEffectCloudId ?? "",
                // Name/cover aren't saved on the frame —
                // resolved from the local effect store for display.
                FrameAiEffectName = frame.SourceType == AiMotionFrameSourceType.AiEffect && !string.IsNullOrEmpty(frame.AiEffectCloudId)
                    ? _aiEffectService?.AiEffectRepository.GetByCloudId(frame.AiEffectCloudId).ResponseObject?.Name ?? ""
                    : "",
                FrameAiEffectCoverLocalId = frame.SourceType == AiMotionFrameSourceType.AiEffect && !string.IsNullOrEmpty(frame.AiEffectCloudId)
                    ? _aiEffectService?.AiEffectRepository.GetByCloudId(frame.AiEffectCloudId).ResponseObject?.CoverImageLocalId ?? 0
                    : 0
            };

    /// <summary>
    /// The iterator is lazy, so the repository lookups run only when the caller enumerates it.
    /// ResolveFrameItem passes one-element lists, so an image frame with local id 0 and an empty
    /// cloud id yields nothing.
    /// </summary>
    private IEnumerable<MotionInputMediaItem> ResolveImageItems(List<int>? localIds, List<string>? cloudIds)
    {
        // The count is the longer of the two lists, and a missing entry on either side becomes 0
        // or null.
        var count = Math.Max(localIds?.Count ?? 0, cloudIds?.Count ?? 0);
        for (var i = 0; i < count; i++)
        {
            var localId = localIds != null && i < localIds.Count ? localIds[i] : 0;
            var cloudId = cloudIds != null && i < cloudIds.Count ? cloudIds[i] : null;
            var image = localId > 0 ? _imageService.Repository.GetById(localId) : null;
            if (image == null && !string.IsNullOrEmpty(cloudId))
            {
                var response = _imageService.Repository.GetByCloudId(cloudId!);
                if (response.Success) image = response.ResponseObject;
            }
            if (image != null)
                yield return MotionInputMediaItem.FromImage(image);
            else if (!string.IsNullOrEmpty(cloudId))
                yield return MotionInputMediaItem.FromCloudId(cloudId!, false);
        }
    }

    /// <summary>
    /// The pending frame image target and the error key are reset here too, and notifications are
    /// raised immediately.
    /// </summary>
    private void ClearMotionInputs()
    {
        _middleImages.Clear();
        _endImage = null;
        _referenceImages.Clear();
        _referenceVideos.Clear();
        _pendingFrameImageTarget = null;
        MotionInputErrorKey = "";
        NotifyMotionInputsChanged();
    }

    private void NotifyMotionInputsChanged()
    {
        OnPropertyChanged(nameof(MiddleImages));
        OnPropertyChanged(nameof(EndImage));
        OnPropertyChanged(nameof(ReferenceImages));
        OnPropertyChanged(nameof(ReferenceVideos));
        OnPropertyChanged(nameof(OperatorImageCount));
        OnPropertyChanged(nameof(CanAddMotionInputImage));
        OnPropertyChanged(nameof(CanAddMiddleFrame));
        OnPropertyChanged(nameof(CanAddReferenceImage));
        OnPropertyChanged(nameof(CanAddReferenceVideo));
        OnPropertyChanged(nameof(MaxReferenceVideos));
        OnPropertyChanged(nameof(SupportsAspectRatio));
        OnPropertyChanged(nameof(SupportsMiddleFrames));
        OnPropertyChanged(nameof(MaxDurationSeconds));
        // The duration is snapped after MaxDurationSeconds is announced and before the pricing
        // notifications that follow, so those pricing notifications come after the snap.
        SnapDurationToModel();
        OnPropertyChanged(nameof(TotalReferenceVideoSeconds));
        OnPropertyChanged(nameof(MotionPromptTokens));
        OnPropertyChanged(nameof(TestPromptNeeds));
        OnPropertyChanged(nameof(FrameTestPromptNeeds));
        NotifyDurationPricingChanged();
    }

    /// <summary>
    /// This is the billed duration for the currently selected model.
    /// </summary>
    private int EffectiveDurationSeconds => EffectiveSecondsFor(SelectedModel);
    /// <summary>
    /// A reference-video model bills the real reference video length only when it is the selected
    /// model and a video exists; otherwise it bills its own MinDurationSeconds. A per-second model
    /// bills the duration resolved for the current inputs, and any other model bills a fixed 5.
    /// </summary>
    private int EffectiveSecondsFor(AiMotionModel model)
    {
        if (model.RequiresReferenceVideo)
            return model.GetBilledSecondsForReferenceVideo(
                model == SelectedModel && HasReferenceVideo
                    ? ReferenceVideoSeconds
                    : model.MinDurationSeconds);
        if (model.CreditsPerSecond > 0)
            return ResolveDurationForInputs(model, _newVideoDuration);
        return 5;
    }

    private void NotifyDurationPricingChanged()
    {
        // Pricing notifications end with the extra-credit totals, so the displayed sums include
        // frame credits.
        OnPropertyChanged(nameof(RequiredTestCredits));
        OnPropertyChanged(nameof(RequiredCredits));
        OnPropertyChanged(nameof(RequiredTestCreditsDisplay));
        OnPropertyChanged(nameof(RequiredCreditsDisplay));
        OnPropertyChanged(nameof(EstimatedGenerationTimeSeconds));
        NotifyExtraCreditsChanged();
    }

    private void NotifyModelAxesChanged()
    {
        // A model change can alter every axis listed here, and the closing call refreshes the
        // inputs, the duration and the pricing as well.
        OnPropertyChanged(nameof(RequiresReferenceVideo));
        OnPropertyChanged(nameof(HasReferenceVideo));
        OnPropertyChanged(nameof(ReferenceVideoBilledSeconds));
        OnPropertyChanged(nameof(ReferenceVideoOutOfRange));
        OnPropertyChanged(nameof(NewVideoQuality));
        OnPropertyChanged(nameof(AvailableQualities));
        OnPropertyChanged(nameof(HasQualityOptions));
        OnPropertyChanged(nameof(NewVideoGenerateAudio));
        OnPropertyChanged(nameof(SupportsAudio));
        OnPropertyChanged(nameof(AudioCreditMultiplier));
        OnPropertyChanged(nameof(IsDurationSelectable));
        OnPropertyChanged(nameof(AllowedDurations));
        OnPropertyChanged(nameof(HasDurationOptions));
        OnPropertyChanged(nameof(ShowDurationSlider));
        OnPropertyChanged(nameof(ShowDurationOptions));
        OnPropertyChanged(nameof(MinDurationSeconds));
        OnPropertyChanged(nameof(MaxDurationSeconds));
        OnPropertyChanged(nameof(SupportsKeyframes));
        OnPropertyChanged(nameof(SupportsReferenceImages));
        OnPropertyChanged(nameof(SupportsReferenceVideos));
        OnPropertyChanged(nameof(HasMotionInputSections));
        OnPropertyChanged(nameof(MaxOperatorImages));
        OnPropertyChanged(nameof(MinReferenceVideoSeconds));
        OnPropertyChanged(nameof(MaxReferenceVideoSeconds));
        NotifyMotionInputsChanged();
    }

        /// <summary>
        /// Only operator-selectable models are offered. Distinct leaves one entry per type even
        /// when several models share a type.
        /// </summary>
        public IEnumerable<AiMotionModelType> AvailableModels =>
            AiMotionModel.All
                .Where(m =>
                {
                    if (!m.IsOperatorSelectable) return false;
                    return true;
                })
                .Select(m => m.Type)
                .Distinct();

        /// <summary>
        /// Returns CreditsForModel with its second argument set to true for the given model type.
        /// </summary>
        public float GetModelTestCredits(AiMotionModelType m) => CreditsForModel(m, true);
    }
}
