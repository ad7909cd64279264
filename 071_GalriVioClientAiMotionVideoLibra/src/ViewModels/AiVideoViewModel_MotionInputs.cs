/*
 * Keeps the motion inputs for an AI video in one view model: middle frames, an optional end frame,
 * reference images and reference videos. Every limit is read from SelectedModel. One shared image
 * budget (MaxTotalImages minus the start image) caps middle, end and reference images together,
 * and each kind may add its own cap. Imports run through the image and video services, check the
 * limits and store the result. Removal, reordering and frame edits clear the error key and raise
 * NotifyMotionInputsChanged. BeginFrameImagePick marks a frame so that the next image import
 * attaches to it instead of adding an entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalriVio.AiMotionVideoLibrary.Core.Models.Dto;
using GalriVio.Client.AiMotionVideoLibrary.Models;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.VideoProcessorLibrary.Models.Entities;
using FileType = GalriVio.UserDataLibrary.Core.Enums.FileType;
using MediaType = GalriVio.UserDataLibrary.Core.Models.Dto.MediaType;

namespace GalriVio.Client.AiMotionVideoLibrary.UI.MAUI.Blazor.ViewModels;

public partial class AiVideoViewModel
{
    private bool _isMotionInputImporting;
    private string _motionInputErrorKey = "";
    /// <summary>
    /// The frame that the next image import attaches to, set by BeginFrameImagePick or taken from
    /// an existing end frame. A successful attach or CancelFrameImagePick clears it; a failed
    /// import leaves it set, so the next pick still targets that frame.
    /// </summary>
    private MotionInputMediaItem? _pendingFrameImageTarget;

    // ---- limits (the selected model's AiMotionModel is the SINGLE source) ----

    public bool SupportsKeyframes => SelectedModel.SupportsKeyframes;

    public bool SupportsReferenceImages => SelectedModel.SupportsReferenceImages;

    public bool SupportsReferenceVideos => SelectedModel.SupportsReferenceVideos;

    public bool HasMotionInputSections =>
        SupportsKeyframes || SupportsReferenceImages || SupportsReferenceVideos;

    /// <summary>
    /// MaxMiddleFrames of null means no per-kind cap, so middle frames stay enabled; only an
    /// explicit 0 turns them off.
    /// </summary>
    public bool SupportsMiddleFrames =>
        SupportsKeyframes && SelectedModel.MaxMiddleFrames != 0;

    public int? MaxMiddleFrames => SelectedModel.MaxMiddleFrames;

    public int? MaxReferenceImages => SelectedModel.MaxReferenceImages;

    /// <summary>
    /// Middle frames kept from an earlier model do not count against the budget while the current
    /// model has no middle frames.
    /// </summary>
    private int ActiveMiddleCount => SupportsMiddleFrames ? _middleImages.Count : 0;

    /// <summary>
    /// Both the shared budget and the per-kind cap must allow a new frame; a null cap skips the
    /// second check. With MaxMiddleFrames 2 and two frames present this is false even if the budget
    /// has room.
    /// </summary>
    public bool CanAddMiddleFrame =>
        SupportsMiddleFrames
        && CanAddMotionInputImage
        && (MaxMiddleFrames is not { } mm || _middleImages.Count < mm);

    public bool CanAddReferenceImage =>
        CanAddMotionInputImage
        && (MaxReferenceImages is not { } mr || _referenceImages.Count < mr);

    /// <summary>
    /// The model's video cap may depend on length, so it uses the duration after
    /// ResolveDurationForInputs, which also applies the end-frame ceiling.
    /// </summary>
    public int? MaxReferenceVideos =>
        SupportsReferenceVideos
            ? SelectedModel.GetMaxReferenceVideos(
                ResolveDurationForInputs(SelectedModel, _newVideoDuration))
            : null;

    /// <summary>
    /// Null means no cap. Reference videos are not counted in the image budget.
    /// </summary>
    public bool CanAddReferenceVideo =>
        MaxReferenceVideos is not { } mv || _referenceVideos.Count < mv;

    // ---- collections ----

    private readonly List<MotionInputMediaItem> _middleImages = new();
    private readonly List<MotionInputMediaItem> _referenceImages = new();
    private readonly List<MotionInputMediaItem> _referenceVideos = new();
    /// <summary>
    /// A single slot rather than a list; null means no end frame.
    /// </summary>
    private MotionInputMediaItem? _endImage;

    public IReadOnlyList<MotionInputMediaItem> MiddleImages => _middleImages;

    public MotionInputMediaItem? EndImage => _endImage;

    public IReadOnlyList<MotionInputMediaItem> ReferenceImages => _referenceImages;

    public IReadOnlyList<MotionInputMediaItem> ReferenceVideos => _referenceVideos;

    /// <summary>Images available beyond the start image within the model's
    /// MaxTotalImages budget: the start image already fills one slot, so
    /// only the leftover capacity is available for middle/end/reference
    /// uploads.</summary>
    public int MaxOperatorImages => Math.Max(0, SelectedModel.MaxTotalImages - 1);

    /// <summary>
    /// Only counts kinds the current model supports, so items left from another model use no
    /// budget. Example: MaxTotalImages 4 gives MaxOperatorImages 3, and one middle frame plus an
    /// end frame plus one reference image make 3.
    /// </summary>
    public int OperatorImageCount =>
        (SupportsKeyframes ? ActiveMiddleCount + (_endImage is null ? 0 : 1) : 0)
        + (SupportsReferenceImages ? _referenceImages.Count : 0);

    /// <summary>
    /// With the example above, 3 &lt; 3 is false, so every further image add is refused.
    /// </summary>
    public bool CanAddMotionInputImage => OperatorImageCount < MaxOperatorImages;

    /// <summary>Reference video length window — mirrors
    /// AiMotionModel.MinReferenceVideoSeconds/MaxReferenceVideoSeconds.</summary>
    public int MinReferenceVideoSeconds => SelectedModel.MinReferenceVideoSeconds;

    public int MaxReferenceVideoSeconds => SelectedModel.MaxReferenceVideoSeconds;

    /// <summary>
    /// Zero when the model takes no reference videos, even if entries remain in the list.
    /// </summary>
    public double TotalReferenceVideoSeconds =>
        SupportsReferenceVideos ? _referenceVideos.Sum(v => v.Seconds) : 0;

    public bool IsMotionInputImporting
    {
        get => _isMotionInputImporting;
        private set => SetProperty(ref _isMotionInputImporting, value);
    }

    public string MotionInputErrorKey
    {
        get => _motionInputErrorKey;
        private set
        {
            // SetProperty returns true only on a real change; HasMotionInputError is derived, so
            // its notification has to be raised here.
            if (SetProperty(ref _motionInputErrorKey, value))
                OnPropertyChanged(nameof(HasMotionInputError));
        }
    }

    public bool HasMotionInputError => !string.IsNullOrEmpty(MotionInputErrorKey);

    /// <summary>The rejected clip length in seconds for the range-error
    /// message.</summary>
    public double RejectedMotionVideoSeconds { get; private set; }

    /// <summary>Local thumbnail URL for a picked entity (image or video
    /// poster).</summary>
    public string GetMotionInputThumbnailUrl(MotionInputMediaItem item)
    {
        // A null item or non-positive LocalId yields an empty URL, as does a missing MediaHelper.
        if (item is null || item.LocalId <= 0)
            return "";
        return item.IsVideo
            ? MediaHelper?.GetVideoCoverSrc(item.LocalId) ?? ""
            : MediaHelper?.GetMediaSrc(item.LocalId, FileType.Image) ?? "";
    }

    // ---- imports ----

    public Task ImportMotionInputImageAsync(MotionInputImageSlot slot, string filePath)
    {
        // Clearing first means an error from an earlier action never outlives a new attempt.
        MotionInputErrorKey = "";

        // A pick for an already-present end frame replaces that frame's
        // image instead of adding a new entry.
        var isEndFrameImageTarget = slot == MotionInputImageSlot.End && _endImage is not null;
        // An explicit BeginFrameImagePick target takes precedence over the end frame.
        if (isEndFrameImageTarget && _pendingFrameImageTarget is null)
        {
            _pendingFrameImageTarget = _endImage;
        }

        // Replacing a frame's image adds no slot, so the limit checks run only when a new entry
        // would be created. An End pick with no end frame is checked only against the shared
        // budget.
        if (!isEndFrameImageTarget && _pendingFrameImageTarget is null)
        {
            if (!CanAddMotionInputImage
                || (slot == MotionInputImageSlot.Middle && !CanAddMiddleFrame)
                || (slot == MotionInputImageSlot.Reference && !CanAddReferenceImage))
            {
                MotionInputErrorKey = "MotionInputImageLimitError";
                return Task.CompletedTask;
            }
        }

        // The method runs synchronously and returns a completed task; the flag still brackets the
        // work for bindings.
        IsMotionInputImporting = true;

        try
        {
            var importResult = _imageService.ImportFromLocalPath(filePath);

            if (!importResult.Success || importResult.Image is null)
            {
                MotionInputErrorKey = "MotionInputImportFailed";
                _telemetry.Log("ai_video_motion_input_set", ("kind", slot.ToString()), ("outcome", "import_failed"));
                return Task.CompletedTask;
            }

            var image = importResult.Image;

            // Promote the uploaded file at the point of use.
            if (!image.HighPriority)
            {
                image.HighPriority = true;
                _imageService.Repository.Update(image, true);
            }

            var entry = MotionInputMediaItem.FromImage(image);

            // In the attach path the image goes onto the targeted frame, the slot lists stay
            // unchanged, and no telemetry is logged.
            if (_pendingFrameImageTarget is not null)
            {
                _pendingFrameImageTarget.AttachImage(image);
                _pendingFrameImageTarget = null;
                NotifyMotionInputsChanged();
                return Task.CompletedTask;
            }

            // The default branch covers Reference and any other slot value.
            switch (slot)
            {
                case MotionInputImageSlot.Middle: _middleImages.Add(entry); break;
                case MotionInputImageSlot.End: _endImage = entry; break;
                default: _referenceImages.Add(entry); break;
            }

            // cloud_ready records whether the image already has a CloudId; frames without one
            // count as pending uploads in HasPendingFrameUploads.
            _telemetry.Log(
                "ai_video_motion_input_set",
                ("kind", slot.ToString()),
                ("outcome", "applied"),
                ("cloud_ready", !string.IsNullOrEmpty(image.CloudId)));
            NotifyMotionInputsChanged();
            return Task.CompletedTask;
        }
        catch
        {
            // Any exception maps to the generic failure key without telemetry; the finally block
            // still resets the importing flag.
            MotionInputErrorKey = "MotionInputImportFailed";
            return Task.CompletedTask;
        }
        finally
        {
            // Runs on every early return as well, so the flag never stays true.
            IsMotionInputImporting = false;
        }
    }

    public Task ImportMotionReferenceVideoAsync(string filePath)
    {
        MotionInputErrorKey = "";

        // Only the per-model video count is checked; there is no shared budget for videos.
        if (!CanAddReferenceVideo)
        {
            MotionInputErrorKey = "MotionReferenceVideoLimitError";
            return Task.CompletedTask;
        }

        IsMotionInputImporting = true;

        try
        {
            var importResult = _videoService.ImportFileFromLocalPath(filePath);
            if (!importResult.Success || importResult.File is not VideoLocalEntity video)
            {
                MotionInputErrorKey = "ReferenceVideoImportFailed";
                _telemetry.Log("ai_video_motion_input_set", ("kind", "ReferenceVideo"), ("outcome", "import_failed"));
                return Task.CompletedTask;
            }

            // Promotion happens before the duration checks, so clips rejected below have already
            // been promoted.
            PromoteEditorUpload(video);

            var seconds = video.Duration.TotalSeconds;
            // A zero or negative duration means the length could not be read; this is reported
            // apart from the range error.
            if (seconds <= 0)
            {
                MotionInputErrorKey = "ReferenceVideoUnreadable";
                _telemetry.Log("ai_video_motion_input_set", ("kind", "ReferenceVideo"), ("outcome", "rejected_zero_duration"));
                return Task.CompletedTask;
            }

            // Both bounds are inclusive. With a range of 3 to 10 seconds, 2.5 and 10.4 are
            // rejected and 10.0 is accepted.
            if (seconds < MinReferenceVideoSeconds || seconds > MaxReferenceVideoSeconds)
            {
                // This property raises no change notification of its own, so it is set before the
                // error key, whose change makes the view re-read it.
                RejectedMotionVideoSeconds = seconds;
                MotionInputErrorKey = "MotionReferenceVideoRangeError";
                _telemetry.Log(
                    "ai_video_motion_input_set",
                    ("kind", "ReferenceVideo"),
                    ("outcome", "rejected_out_of_range"),
                    ("seconds", (int)Math.Round(seconds)));
                return Task.CompletedTask;
            }

            var entry = MotionInputMediaItem.FromVideo(video);
            _referenceVideos.Add(entry);
            _telemetry.Log(
                "ai_video_motion_input_set",
                ("kind", "ReferenceVideo"),
                ("outcome", "applied"),
                ("seconds", (int)Math.Round(seconds)),
                ("cloud_ready", !string.IsNullOrEmpty(video.CloudId)));
            NotifyMotionInputsChanged();
            return Task.CompletedTask;
        }
        catch
        {
            MotionInputErrorKey = "ReferenceVideoImportFailed";
            return Task.CompletedTask;
        }
        finally
        {
            IsMotionInputImporting = false;
        }
    }

    /// <summary>Disallowed mime/extension — surface a specific inline
    /// message.</summary>
    public void RejectMotionReferenceVideoFormat()
    {
        // Only sets the key; unlike the single reference-video path, no telemetry is logged.
        MotionInputErrorKey = "ReferenceVideoFormatError";
    }

    // ---- removal / reorder / frames ----

    public void RemoveMiddleImage(int index)
    {
        // An index outside the list is ignored silently, and the error stays as it was.
        if (index >= 0 && index < _middleImages.Count)
        {
            _middleImages.RemoveAt(index);
            MotionInputErrorKey = "";
            NotifyMotionInputsChanged();
        }
    }

    public void RemoveEndImage()
    {
        // Unconditional. Without an end frame, EndFrameDurationCap is null, so the end-frame
        // duration ceiling no longer applies.
        _endImage = null;
        MotionInputErrorKey = "";
        NotifyMotionInputsChanged();
    }

    public void RemoveReferenceImage(int index)
    {
        if (index >= 0 && index < _referenceImages.Count)
        {
            _referenceImages.RemoveAt(index);
            MotionInputErrorKey = "";
            NotifyMotionInputsChanged();
        }
    }

    public void RemoveReferenceVideoAt(int index)
    {
        if (index >= 0 && index < _referenceVideos.Count)
        {
            _referenceVideos.RemoveAt(index);
            MotionInputErrorKey = "";
            NotifyMotionInputsChanged();
        }
    }

    /// <summary>Adjacent swap of two middle frames (order = frame
    /// sequence).</summary>
    public void MoveMiddleImage(int index, int delta)
    {
        // Any delta that lands inside the list swaps those two positions, not only neighbours.
        // With 3 frames, (2, +1) targets 3 and does nothing.
        var target = index + delta;
        if (index < 0 || index >= _middleImages.Count || target < 0 || target >= _middleImages.Count)
            return;
        (_middleImages[index], _middleImages[target]) = (_middleImages[target], _middleImages[index]);
        NotifyMotionInputsChanged();
    }

    /// <summary>The frame at a slot: End = the end image, Middle = the
    /// picked list at the index. Null when the slot/index has no frame.</summary>
    private MotionInputMediaItem? FrameAt(MotionInputImageSlot slot, int index) =>
        slot switch
        {
            MotionInputImageSlot.End => _endImage,
            MotionInputImageSlot.Middle when index >= 0 && index < _middleImages.Count => _middleImages[index],
            _ => null
        };

    /// <summary>Every picked frame across the middle and end slots.</summary>
    private IEnumerable<MotionInputMediaItem> AllFrames() =>
        (SupportsMiddleFrames ? _middleImages : Enumerable.Empty<MotionInputMediaItem>())
        .Concat(_endImage is not null ? new[] { _endImage } : Array.Empty<MotionInputMediaItem>());

    /// <summary>Adds an AI-effect frame to the end slot or as a middle
    /// frame, within the image limits.</summary>
    public void AddGeneratedFrame(MotionInputImageSlot slot)
    {
        MotionInputErrorKey = "";

        // The limit is checked only when no end frame exists. An existing end frame is replaced
        // outright, dropping its image, prompt and effect.
        if (slot == MotionInputImageSlot.End)
        {
            if (_endImage is null && !CanAddMotionInputImage)
            {
                MotionInputErrorKey = "MotionInputImageLimitError";
                return;
            }
            _endImage = MotionInputMediaItem.FromFrameSource(AiMotionFrameSourceType.AiEffect);
        }
        else
        {
            // CanAddMiddleFrame already includes the shared image budget.
            if (!CanAddMiddleFrame)
            {
                MotionInputErrorKey = "MotionInputImageLimitError";
                return;
            }
            _middleImages.Add(MotionInputMediaItem.FromFrameSource(AiMotionFrameSourceType.AiEffect));
        }

        NotifyMotionInputsChanged();
    }

    /// <summary>Changes the source type of a frame.</summary>
    public void SetFrameSourceType(
        MotionInputImageSlot slot, int index, AiMotionFrameSourceType type)
    {
        // Changing the type keeps the frame's image, prompt and effect fields; ToFrameSource later
        // reads only those matching the new type.
        var item = FrameAt(slot, index);
        if (item is null || item.FrameSourceType == type)
            return;
        item.FrameSourceType = type;
        MotionInputErrorKey = "";
        NotifyMotionInputsChanged();
    }

    public void SetFramePrompt(MotionInputImageSlot slot, int index, string? prompt)
    {
        var item = FrameAt(slot, index);
        if (item is null)
            return;
        // Null is stored as empty. Only prompt and credit notifications are raised, because a
        // prompt changes pricing but not the frame lists.
        item.FramePrompt = prompt ?? "";
        OnPropertyChanged(nameof(TestPromptNeeds));
        OnPropertyChanged(nameof(FrameTestPromptNeeds));
        NotifyExtraCreditsChanged();
    }

    public void SetFrameAiEffect(
        MotionInputImageSlot slot, int index, string? cloudId, string? name, int coverLocalId)
    {
        var item = FrameAt(slot, index);
        if (item is null)
            return;
        // Nulls become empty strings. The cover id is stored as given, and GetFrameThumbnailUrl
        // shows a cover only when it is above 0.
        item.FrameAiEffectCloudId = cloudId ?? "";
        item.FrameAiEffectName = name ?? "";
        item.FrameAiEffectCoverLocalId = coverLocalId;
        MotionInputErrorKey = "";
        NotifyMotionInputsChanged();
    }

    /// <summary>Marks the frame that the next image pick is attached to.</summary>
    public void BeginFrameImagePick(MotionInputImageSlot slot, int index)
    {
        // FrameAt returns null for an invalid slot or index, which clears any earlier target, so
        // the next import takes the normal add path.
        _pendingFrameImageTarget = FrameAt(slot, index);
    }

    public void CancelFrameImagePick()
    {
        _pendingFrameImageTarget = null;
    }

    /// <summary>The frame's thumbnail: none for a prompt frame, the effect
    /// cover for an AI-effect frame, otherwise the picked file.</summary>
    public string GetFrameThumbnailUrl(MotionInputMediaItem? item)
    {
        if (item is null)
            return "";
        // Prompt frames have no thumbnail, and an AI-effect frame without a cover id yields an
        // empty URL. Any other type falls through to the picked file's thumbnail.
        return item.FrameSourceType switch
        {
            AiMotionFrameSourceType.Prompt => "",
            AiMotionFrameSourceType.AiEffect => item.FrameAiEffectCoverLocalId > 0
                ? MediaHelper?.GetMediaSrc(item.FrameAiEffectCoverLocalId, MediaType.Image) ?? ""
                : "",
            _ => GetMotionInputThumbnailUrl(item),
        };
    }

    /// <summary>Converts a picked frame into its save-time frame source.</summary>
    private static AiMotionFrameSource ToFrameSource(MotionInputMediaItem item) =>
        item.FrameSourceType switch
        {
            AiMotionFrameSourceType.Prompt => new AiMotionFrameSource
            {
                SourceType = AiMotionFrameSourceType.Prompt,
                Prompt = item.FramePrompt?.Trim() ?? ""
            },
            AiMotionFrameSourceType.AiEffect => new AiMotionFrameSource
            {
                SourceType = AiMotionFrameSourceType.AiEffect,
                AiEffectCloudId = item.FrameAiEffectCloudId ?? ""
            },
            _ => AiMotionFrameSources.Image(item.CloudId),
        };

    /// <summary>True while a picked frame's image file hasn't finished
    /// uploading yet (CloudId not set).</summary>
    private static bool FrameImagePending(MotionInputMediaItem item) =>
        item.FrameSourceType == AiMotionFrameSourceType.Image
        && item.Image is not null
        && string.IsNullOrEmpty(item.CloudId);

    /// <summary>
    /// False whenever keyframes are off. Middle frames count only when the model supports them, the
    /// same rule AllFrames applies.
    /// </summary>
    private bool HasPendingFrameUploads =>
        SupportsKeyframes && AllFrames().Any(FrameImagePending);
}
