using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GalriVio.AiMotionVideoLibrary.Core.Models;
using GalriVio.Client.FileManagementLibrary.Models;
using GalriVio.Client.VideoProcessorLibrary.Models.Entities;

namespace GalriVio.Client.AiMotionVideoLibrary.UI.MAUI.Blazor.ViewModels;

public partial class AiVideoViewModel
{
    private VideoLocalEntity? _referenceVideo;
    private bool _isReferenceVideoImporting;
    // Inline error state for a rejected reference video (localized key +
    // the offending length), rendered next to the picker.
    private string _referenceVideoErrorKey = "";
    /// <summary>
    /// Only meaningful while the error key is the range error. Other failures leave the previous
    /// value as it was.
    /// </summary>
    private double _rejectedReferenceVideoSeconds;

    public bool IsReferenceVideoImporting
    {
        get => _isReferenceVideoImporting;
        private set => SetProperty(ref _isReferenceVideoImporting, value);
    }

    /// <summary>Local poster URL, consistent with how avatar thumbnails are
    /// served.</summary>
    public string ReferenceVideoPosterUrl =>
        _referenceVideo is { LocalId: > 0 } v
            ? MediaHelper?.GetVideoCoverSrc(v.LocalId) ?? ""
            : "";

    // Inline error for a rejected reference video.
    public string ReferenceVideoErrorKey
    {
        get => _referenceVideoErrorKey;
        private set
        {
            // SetProperty returns true only on an actual change, so HasReferenceVideoError is
            // raised only when the key changes.
            if (SetProperty(ref _referenceVideoErrorKey, value))
                OnPropertyChanged(nameof(HasReferenceVideoError));
        }
    }

    public bool HasReferenceVideoError => !string.IsNullOrEmpty(ReferenceVideoErrorKey);

    public double RejectedReferenceVideoSeconds
    {
        get => _rejectedReferenceVideoSeconds;
        private set => SetProperty(ref _rejectedReferenceVideoSeconds, value);
    }

    /// <summary>The reference range's own lower bound is treated as 2s even
    /// if the model declares otherwise (defensive floor).</summary>
    public int EffectiveMinReferenceSeconds =>
        Math.Max(2, SelectedModel.MinDurationSeconds > 0 ? SelectedModel.MinDurationSeconds : 2);

    /// <summary>Disallowed mime/extension or non-video — surface a specific
    /// inline message.</summary>
    public void RejectReferenceVideoFormat()
    {
        ReferenceVideoErrorKey = "ReferenceVideoFormatError";
        _telemetry.Log("ai_video_reference_set", ("outcome", "rejected_format"));
    }

    /// <summary>Billed seconds for the current reference, as computed by the
    /// selected model.</summary>
    public int ReferenceVideoBilledSeconds =>
        SelectedModel.GetBilledSecondsForReferenceVideo(ReferenceVideoSeconds);

    /// <summary>True when a reference is set but outside the model's range.</summary>
    public bool ReferenceVideoOutOfRange =>
        HasReferenceVideo
        && (ReferenceVideoSeconds < SelectedModel.MinDurationSeconds
            || ReferenceVideoSeconds > SelectedModel.MaxDurationSeconds);

    /// <summary>Whether the selected model supports audio generation.</summary>
    public bool SupportsAudio => SelectedModel.SupportsAudio;

    /// <summary>Credit multiplier applied by the selected model for audio.</summary>
    public float AudioCreditMultiplier => SelectedModel.AudioCreditMultiplier;

    // ---- video length — slider / quick options per model ----

    public int MinDurationSeconds =>
        SelectedModel.MinDurationSeconds > 0 ? SelectedModel.MinDurationSeconds : 1;

    /// <summary>Configured max, lowered further (view-only) to the
    /// end-image-inclusive max when an end image is set.</summary>
    public int MaxDurationSeconds
    {
        get
        {
            var cap = EndFrameDurationCap;
            // The end-frame cap can only lower the model maximum, never raise it.
            return cap is { } c ? Math.Min(SelectedModel.MaxDurationSeconds, c) : SelectedModel.MaxDurationSeconds;
        }
    }

    /// <summary>The end-inclusive ceiling, or null when no end image / not
    /// keyframes (no extra cap). Source of truth: AiMotionModel.MaxDurationWithEndFrameSeconds.</summary>
    private int? EndFrameDurationCap =>
        SupportsKeyframes && _endImage != null ? SelectedModel.MaxDurationWithEndFrameSeconds : null;

    /// <summary>ResolveDurationSeconds, clamped to the end-inclusive ceiling
    /// when applying to the currently selected model — applied on any input
    /// path so a reattached end frame also lowers an already-chosen
    /// duration.</summary>
    private int ResolveDurationForInputs(AiMotionModel model, int requested)
    {
        var resolved = model.ResolveDurationSeconds(requested);
        // Only the selected model gets the end-frame cap, since the cap is read from
        // SelectedModel. Any other model is resolved without it. Over the cap, the cap itself goes
        // back through the model's resolution rather than being used raw: a request of 10 with a
        // cap of 8 resolves from 8.
        if (ReferenceEquals(model, SelectedModel)
            && EndFrameDurationCap is { } cap
            && resolved > cap)
            resolved = model.ResolveDurationSeconds(cap);
        return resolved;
    }

    public int NewVideoDuration
    {
        get => _newVideoDuration;
        set
        {
            var resolved = ResolveDurationForInputs(SelectedModel, value);
            if (SetProperty(ref _newVideoDuration, resolved))
                NotifyDurationPricingChanged();
            else if (resolved != value)
            {
                // SetProperty short-circuits when the resolved value equals the
                // current value, so a clamped input would not be reported back.
                // Force a re-pull of the clamped value; no infinite loop (the
                // re-render sends the clamped value, SetProperty no-ops).
                OnPropertyChanged(nameof(NewVideoDuration));
            }
        }
    }

    private AiMotionModel SelectedModel =>
        AiMotionModel.GetAiMotionModel(_newVideoModelType, _newVideoQuality);

    /// <summary>Duration is selectable only for models billed per second
    /// that don't take their length from a reference video.</summary>
    public bool IsDurationSelectable =>
        SelectedModel.CreditsPerSecond > 0f && !SelectedModel.RequiresReferenceVideo;

    /// <summary>An optional quick-pick list replacing the slider.</summary>
    public IReadOnlyList<int> AllowedDurations => SelectedModel.AllowedDurationSeconds ?? Array.Empty<int>();

    public bool HasDurationOptions => AllowedDurations.Count > 0;

    /// <summary>Continuous slider — used for any model that doesn't define
    /// explicit quick options.</summary>
    public bool ShowDurationSlider => IsDurationSelectable && !HasDurationOptions;

    /// <summary>Quick-pick chips for models that define explicit duration
    /// options.</summary>
    public bool ShowDurationOptions => IsDurationSelectable && HasDurationOptions;

    /// <summary>Called when the model changes so a duration that's
    /// out-of-range for the newly selected model is corrected without the
    /// user having to touch the slider again.</summary>
    private void SnapDurationToModel()
    {
        int resolved = ResolveDurationForInputs(SelectedModel, _newVideoDuration);
        // Writes the field directly instead of using the setter, so only NewVideoDuration is
        // raised and NotifyDurationPricingChanged is not. An unchanged value raises nothing.
        if (resolved == _newVideoDuration)
            return;
        _newVideoDuration = resolved;
        OnPropertyChanged(nameof(NewVideoDuration));
    }

    /// <summary>The resolved duration when it is selectable; otherwise null.</summary>
    public int? DurationForSave =>
        IsDurationSelectable ? ResolveDurationForInputs(SelectedModel, _newVideoDuration) : null;

    /// <summary>Quality choice; null for models without quality options.</summary>
    public AiMotionQuality? QualityForSave =>
        HasQualityOptions ? NewVideoQuality : null;

    // Aspect ratio for models that support it.
    private AiMotionAspectRatio _newVideoAspectRatio = AiMotionAspectRatio.Landscape16x9;

    public AiMotionAspectRatio NewVideoAspectRatio
    {
        get => _newVideoAspectRatio;
        set => SetProperty(ref _newVideoAspectRatio, value);
    }

    public bool SupportsAspectRatio => SelectedModel.SupportsAspectRatio;

    /// <summary>
    /// Null when the model has no aspect ratio. The stored choice is kept and applies again after
    /// switching to a model that supports it.
    /// </summary>
    public AiMotionAspectRatio? AspectRatioForSave =>
        SupportsAspectRatio ? NewVideoAspectRatio : null;

    /// <summary>Requested audio — the user's choice when the model supports
    /// audio; otherwise null.</summary>
    public bool? AudioForSave =>
        SupportsAudio ? NewVideoGenerateAudio : null;

    /// <summary>Cloud id of the reference video for models that require one:
    /// empty when none is set yet, null for other models.</summary>
    public string? InputVideoCloudIdForSave =>
        !RequiresReferenceVideo
            ? null
            : (HasReferenceVideo ? _referenceVideo!.CloudId ?? string.Empty : string.Empty);

    /// <summary>Local id of the reference video paired with
    /// InputVideoCloudIdForSave; 0 for models without a reference video.</summary>
    public int InputVideoLocalIdForSave =>
        !RequiresReferenceVideo
            ? 0
            : ReferenceVideoLocalId;

    /// <summary>
    /// Returns an already-completed task because the import runs synchronously on the caller's
    /// thread.
    /// </summary>
    public Task ImportReferenceVideoAsync(string filePath)
    {
        // The busy flag is set and the previous error cleared before importing. Every return path,
        // including the catch, leaves through the finally that resets the flag.
        IsReferenceVideoImporting = true;
        ReferenceVideoErrorKey = "";
        try
        {
            var importResult = _videoService.ImportFileFromLocalPath(filePath);
            if (!importResult.Success || importResult.File is not VideoLocalEntity video)
            {
                ReferenceVideoErrorKey = "ReferenceVideoImportFailed";
                _telemetry.Log("ai_video_reference_set", ("outcome", "import_failed"));
                return Task.CompletedTask;
            }

            // This runs before the duration checks, so clips rejected below are promoted too.
            PromoteEditorUpload(video);

            var seconds = video.Duration.TotalSeconds;
            // Zero or negative length means the duration could not be read. It is checked before
            // the range test so the range message never reports 0s.
            if (seconds <= 0)
            {
                ReferenceVideoErrorKey = "ReferenceVideoUnreadable";
                _telemetry.Log("ai_video_reference_set", ("outcome", "rejected_zero_duration"));
                return Task.CompletedTask;
            }

            // A clip outside the accepted range is rejected inline here with
            // a specific message.
            if (seconds < EffectiveMinReferenceSeconds
                || seconds > SelectedModel.MaxDurationSeconds)
            {
                // The lower bound here is at least 2s even if the model declares less, so with a
                // model minimum of 1 a 1.5s clip is rejected. The length is stored before the
                // error key so the range message has it when the error appears.
                RejectedReferenceVideoSeconds = seconds;
                ReferenceVideoErrorKey = "ReferenceVideoRangeError";
                // Math.Round defaults to banker's rounding, so 2.5s logs as 2 and 3.5s as 4.
                _telemetry.Log(
                    "ai_video_reference_set",
                    ("outcome", "rejected_out_of_range"),
                    ("seconds", (int)Math.Round(seconds)));
                return Task.CompletedTask;
            }

            // A previously accepted reference stays in place on every rejection path above and is
            // replaced only here.
            _referenceVideo = video;
            _telemetry.Log(
                "ai_video_reference_set",
                ("outcome", "applied"),
                ("seconds", (int)Math.Round(seconds)),
                ("cloud_ready", !string.IsNullOrEmpty(_referenceVideo.CloudId)));
            NotifyReferenceVideoChanged();
            return Task.CompletedTask;
        }
        catch
        {
            // Any exception ends as the import-failed message with no telemetry event. The finally
            // block still clears the busy flag.
            ReferenceVideoErrorKey = "ReferenceVideoImportFailed";
            return Task.CompletedTask;
        }
        finally
        {
            IsReferenceVideoImporting = false;
        }
    }

    public void RemoveReferenceVideo()
    {
        _referenceVideo = null;
        ReferenceVideoErrorKey = "";
        NotifyReferenceVideoChanged();
    }

    /// <summary>
    /// Every property derived from _referenceVideo is raised here. A new derived property must be
    /// added to this list or the view keeps its old value.
    /// </summary>
    private void NotifyReferenceVideoChanged()
    {
        OnPropertyChanged(nameof(HasReferenceVideo));
        OnPropertyChanged(nameof(ReferenceVideoUrl));
        OnPropertyChanged(nameof(ReferenceVideoPosterUrl));
        OnPropertyChanged(nameof(ReferenceVideoLocalId));
        OnPropertyChanged(nameof(ReferenceVideoSeconds));
        OnPropertyChanged(nameof(ReferenceVideoBilledSeconds));
        OnPropertyChanged(nameof(ReferenceVideoOutOfRange));
        NotifyDurationPricingChanged();
    }
}
