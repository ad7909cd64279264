/*
 * Drives a Blazor page for video-to-AI-video effects: it exposes the service's active, library,
 * default and favorite lists, a browse modal for adding or deleting items, and a create/edit/clone
 * form. The form covers model, quality, duration, credits, cover media and a test input video.
 * Test runs go to the service and, when a queue is supplied, are tracked as jobs that can finish
 * after the form closes. Stale async work is dropped by comparing _modalEpoch, _testRunToken and
 * _userDefaultApplyVersion with the values captured when that work started. The page must set
 * MediaHelper before URLs resolve, and Dispose must be called to unhook the two event
 * subscriptions made in the constructor.
 */
using GalriVio.Client.AiEffectLibrary.UI.MAUI.Extensions;
using GalriVio.Client.AiEffectLibrary.UI.MAUI.Models;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.FileManagementLibrary.Helpers;
using GalriVio.Client.FileManagementLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.Models.Entities;
using GalriVio.Client.MediaTransformersBaseLibrary.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.UserDataLibrary.Services;
using GalriVio.Client.VideoProcessorLibrary.Models;
using GalriVio.Client.VideoProcessorLibrary.Models.Entities;
using GalriVio.Client.VideoProcessorLibrary.Interfaces;
using GalriVio.Client.VideoToAiVideoLibrary.Models.Entities;
using GalriVio.Client.VideoToAiVideoLibrary.Models.ViewModels;
using GalriVio.Client.VideoToAiVideoLibrary.Services;
using GalriVio.MediaTransformersBaseLibrary.Core.Models;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using GalriVio.VideoToAiVideoLibrary.Core.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text.RegularExpressions;
using CoverMediaOptionType = GalriVio.VideoToAiVideoLibrary.Core.Models.Dto.CoverMediaOptionType;
using VideoToAiVideoResultCode = GalriVio.VideoToAiVideoLibrary.Core.Enums.VideoToAiVideoResultCode;

namespace GalriVio.Client.VideoToAiVideoLibrary.UI.MAUI.Blazor.ViewModels;

/// <summary>
/// Property changes are raised through ObservableObject's SetProperty and OnPropertyChanged. Many
/// computed properties have no backing field, so the methods that change their inputs raise their
/// names explicitly.
/// </summary>
public class VideoToAiVideoViewModel : ObservableObject, IDisposable
{
    private readonly VideoToAiVideoService _videoToAiVideoService;
    private readonly ISettingsService _settingsService;
    private readonly ImageProcessorLocalService _imageService;
    private readonly IVideoProcessorService _videoService;
    private readonly IFileSaveService _fileSaveService;
    private readonly IAppTelemetry _telemetry;

    /// <summary>
    /// Length of the window in which fade-in and fade-out must fit together; each fade setter
    /// clamps against the other so that fade-in plus fade-out never exceeds 8 seconds.
    /// </summary>
    public const double FadeNominalDurationSeconds = 8.0;

    // Per-tab UI state: shown when user presses "+" for this tab
    private bool _showBrowseModal;
    private bool _showCreateModal;

    /// <summary>
    /// Incremented each time ShowCreateModal really changes value, on open and on close.
    /// RunTestVideo compares a captured copy after its await, so a run started before a
    /// close/reopen never writes into the new form.
    /// </summary>
    private int _modalEpoch;
    /// <summary>
    /// Incremented per RunTestVideo call, so that when two runs overlap only the newest one updates
    /// the visible state.
    /// </summary>
    private int _testRunToken;
    /// <summary>
    /// Optional shared queue; when null, StartTestJob returns null and every job-related method
    /// returns early.
    /// </summary>
    private readonly AiAssetTestQueue? _testQueue;
    /// <summary>
    /// Tag put on every job this view model starts and used with FindLatest to locate the latest
    /// job for an item.
    /// </summary>
    public const string AiAssetsTabId = "videotoai";

    /// <summary>
    /// Job started by this instance's most recent test run; cleared whenever the create modal opens
    /// or closes.
    /// </summary>
    private AiAssetTestJob? _ownTestJob;

    /// <summary>
    /// Job reopened from the queue while it may still be running; OnTestJobCompleted only reacts
    /// when the completed job is this exact reference.
    /// </summary>
    private AiAssetTestJob? _attachedTestJob;

    // Edit / create form state
    private bool _newVideoNameError;
    private bool _newVideoPromptError;

    /// <summary>
    /// Cover chosen in the form but not yet saved. An image and a video are mutually exclusive:
    /// each import or selection clears the other.
    /// </summary>
    private ImageLocalEntity? _pendingCoverImage;
    private VideoLocalEntity? _pendingCoverVideo;
    /// <summary>
    /// Distinguishes "the user removed the cover" from "no cover chosen"; on save it writes an
    /// empty cover with the LatestTestResult option instead of leaving the old cover in place.
    /// </summary>
    private bool _coverExplicitlyRemoved;
    private bool _isCoverMediaImporting;
    private bool _newVideoIsPublic;
    private bool _showResultLightbox;
    /// <summary>
    /// Set when the last failure's result code was ContentRejected; read by
    /// TestVideoErrorIsContentFiltered.
    /// </summary>
    private bool _testVideoContentRejected;
    /// <summary>
    /// Result code as a string; null when there is no error or when the run failed before reaching
    /// the service, which keeps TestVideoErrorKey empty.
    /// </summary>
    private string? _testVideoErrorResultCode;

    // Test result tracking
    private int _testVideoResultMediaLocalId;
    private int _testVideoElapsedSeconds;
    /// <summary>
    /// Cancels the one-second ticker that drives TestVideoElapsedSeconds; replaced by each
    /// StartElapsedCounter call.
    /// </summary>
    private CancellationTokenSource? _testElapsedCts;
    /// <summary>
    /// Input video sent with a test run; RunTestVideo refuses to start unless it has a CloudId. Its
    /// duration also drives the credit and time estimates.
    /// </summary>
    private VideoLocalEntity? _testInputVideo;
    /// <summary>
    /// Latest successful test result produced or attached in this form; used for cover fallback,
    /// "use as cover" and download.
    /// </summary>
    private VideoToAiVideoGenerateResultLocalEntity? _testResultEntity;
    private VideoToAiVideoModelType _newVideoModelType = VideoToAiVideoModelType.Seedance20Fast;
    private VideoToAiVideoQuality _newVideoQuality;
    /// <summary>
    /// Used as the fallback duration when an entity or DurationForSave has none, and as the fixed
    /// duration for the per-model credit listings.
    /// </summary>
    private const int DefaultExtendSeconds = 5;

    private const bool ShowClosedModelsForTesting = false;
    private bool _isCloneMode;

    /// <summary>
    /// Optional; when null there is no per-user default test input and CanSaveTestInputAsDefault is
    /// always false.
    /// </summary>
    private readonly GalriVio.Client.UserDataLibrary.Services.AccountSettingsService? _accountSettings;
    /// <summary>
    /// Incremented by each ImportInitialTestInputVideoAsync call; every await in the default-input
    /// path rechecks it, and a resolution that has been superseded returns without touching state.
    /// </summary>
    private int _userDefaultApplyVersion;
    /// <summary>
    /// Cloud id of the user's saved default input, cached so that CanSaveTestInputAsDefault hides
    /// the option when that same video is already loaded.
    /// </summary>
    private string? _userDefaultTestInputCloudId;
    /// <summary>
    /// Local id of the bundled sample input, so that the sample itself can never be saved as the
    /// user's default.
    /// </summary>
    private int _sampleTestInputVideoLocalId;
    private bool _isResolvingDefaultTestInput;

    /// <summary>
    /// Values for interactive placeholders in the prompt; they are only sent when TestPromptNeeds
    /// says the prompt uses them.
    /// </summary>
    public InteractivePromptTestValues TestValues { get; } = new();


    /// <summary>
    /// Browse tab key; OpenBrowseModal resets it to "my" on every open.
    /// </summary>
    private string _browseTab = "my";

    /// <summary>
    /// Local ids checked in the browse modal. It is a set, so toggling is a plain remove-or-add,
    /// and its changes are not observable until SelectedBrowseCount is raised by hand.
    /// </summary>
    private readonly HashSet<int> _selectedBrowseIds = [];

    private string _newVideoName = "";
    private string _newVideoPrompt = "";
    private string _newVideoCoverUrl = "";
    private string _newVideoInputVideoUrl = "";
    private string _testVideoState = ""; // "", "generating", "done", "error"
    private string _testVideoErrorMessage = "";
    private string _testVideoResultUrl = "";
    private int _newVideoDuration = DefaultExtendSeconds;
    /// <summary>
    /// -1 means the form creates a new item; IsEditMode tests for a value above 0, so 0 also counts
    /// as not editing.
    /// </summary>
    private int _editingVideoLocalId = -1;

    /// <summary>
    /// Subscribes to service property changes and to setting changes; Dispose removes both,
    /// otherwise the longer-lived services keep this instance referenced.
    /// </summary>
    public VideoToAiVideoViewModel(VideoToAiVideoService videoToAiVideoService, ISettingsService settingsService,
        ImageProcessorLocalService imageService, IVideoProcessorService videoService, IFileSaveService fileSaveService,
        IAppTelemetry telemetry, AccountSettingsService? accountSettings = null, AiAssetTestQueue? testQueue = null)
    {
        _accountSettings = accountSettings;
        _testQueue = testQueue;
        _videoToAiVideoService = videoToAiVideoService;
        _settingsService = settingsService;
        _imageService = imageService;
        _videoService = videoService;
        _fileSaveService = fileSaveService;
        _telemetry = telemetry;

        _videoToAiVideoService.PropertyChanged += OnServicePropertyChanged;
        _settingsService.AnyValueChanged += OnSettingChanged;
    }

    // ── Service data ──────────────────────────────────────────────────────────

    public ObservableCollection<VideoToAiVideoCurrentEventViewModel> ActiveVideos => _videoToAiVideoService.VideoToAiVideosOfCurrentEvent;
    public int PendingCount => _videoToAiVideoService.PendingActiveVideoCount;
    public int TotalCount => _videoToAiVideoService.TotalActiveVideoCount;

    public ObservableCollection<VideoToAiVideoPopupViewModel> AllVideos => _videoToAiVideoService.AllLocalVideoToAiVideos;

    /// <summary>
    /// Re-filtered on every read: public items flagged as editor items that exist in the cloud and
    /// are not defaults.
    /// </summary>
    public IEnumerable<VideoToAiVideoPopupViewModel> EditorVideos =>
        AllVideos.Where(v => v.VideoToAiVideo is not null && v.VideoToAiVideo.IsCloudObjectExist && v.VideoToAiVideo.IsDefault == false && v.VideoToAiVideo.IsPublic && v.VideoToAiVideo.IsEditor);

    /// <summary>
    /// Re-filtered on every read: the current user's own non-default items that are ready to use.
    /// </summary>
    public IEnumerable<VideoToAiVideoPopupViewModel> MyVideos =>
        AllVideos.Where(v => v.VideoToAiVideo is not null && v.VideoToAiVideo.IsDefault == false && v.VideoToAiVideo.NotReadyToUse == false && v.VideoToAiVideo.IsOwnedByUser(VideoToAiVideoService.CurrentUserId));

    public ObservableCollection<VideoToAiVideoPopupViewModel> DefaultVideos => _videoToAiVideoService.DefaultVideoToAiVideos;

    public ObservableCollection<VideoToAiVideoPopupViewModel> FavoriteVideos => _videoToAiVideoService.FavoriteVideoToAiVideos;

    // ── Settings ──────────────────────────────────────────────────────────────

    public bool SurpriseEffect
    {
        // The save is started but not awaited, so the change is raised before the value has been
        // persisted.
        get => _settingsService.GetValue<bool>("VideoToAiVideoSurpriseActive");
        set { _settingsService.SaveSettingAsync("VideoToAiVideoSurpriseActive", value); OnPropertyChanged(); }
    }

    public double FadeInSeconds
    {
        get => _settingsService.GetValue<double>("VideoToAiVideoFadeInSeconds");
        set
        {
            // Caps fade-in at the room left by fade-out. Example: with fade-out 3, setting fade-in
            // to 6 stores 5 (8 minus 3). FadeOutStartSeconds and FadeEnabled derive from these
            // values, so they are raised too.
            var clamped = Math.Clamp(value, 0, FadeNominalDurationSeconds - FadeOutSeconds);
            _settingsService.SaveSettingAsync("VideoToAiVideoFadeInSeconds", clamped);
            OnPropertyChanged();
            OnPropertyChanged(nameof(FadeOutStartSeconds));
            OnPropertyChanged(nameof(FadeEnabled));
        }
    }

    public double FadeOutSeconds
    {
        get => _settingsService.GetValue<double>("VideoToAiVideoFadeOutSeconds");
        set
        {
            // Mirror of the fade-in clamp. Example: with fade-in 2, asking for a fade-out of 7
            // stores 6.
            var clamped = Math.Clamp(value, 0, FadeNominalDurationSeconds - FadeInSeconds);
            _settingsService.SaveSettingAsync("VideoToAiVideoFadeOutSeconds", clamped);
            OnPropertyChanged();
            OnPropertyChanged(nameof(FadeOutStartSeconds));
            OnPropertyChanged(nameof(FadeEnabled));
        }
    }

    public double FadeDurationSeconds
    {
        get
        {
            var v = _settingsService.GetValue<double>("VideoToAiVideoFadeDurationSeconds");
            // A stored value of 0 or less, which includes an unset setting reading as 0, yields
            // the default 0.5; any other value is forced into 0.1–2, so a stored 3 reads as 2.
            return v > 0 ? Math.Clamp(v, 0.1, 2) : 0.5;
        }
        set
        {
            // The lower bound of 0.1 means this setter can never store 0, so the default branch of
            // the getter only applies to values that were never set or were written elsewhere.
            var clamped = Math.Clamp(value, 0.1, 2);
            _settingsService.SaveSettingAsync("VideoToAiVideoFadeDurationSeconds", clamped);
            OnPropertyChanged();
        }
    }

    /// <summary>Convenience: the second at which the fade-out begins within the nominal 8 s window.</summary>
    public double FadeOutStartSeconds
    {
        // Example: a fade-out of 2 s starts at second 6. Setting a start of 6.5 asks for a 1.5 s
        // fade-out, which the FadeOutSeconds setter then clamps against the current fade-in.
        get => FadeNominalDurationSeconds - FadeOutSeconds;
        set => FadeOutSeconds = FadeNominalDurationSeconds - value;
    }

    public bool FadeEnabled => FadeInSeconds > 0 || FadeOutSeconds > 0;

    // ── Browse modal ──────────────────────────────────────────────────────────

    public bool ShowBrowseModal
    {
        get => _showBrowseModal;
        set => SetProperty(ref _showBrowseModal, value);
    }

    public string BrowseTab
    {
        get => _browseTab;
        set => SetProperty(ref _browseTab, value);
    }

    /// <summary>How many items are currently checked in the modal.</summary>
    public int SelectedBrowseCount => _selectedBrowseIds.Count;

    /// <summary>
    /// Selection is keyed by LocalId, so two view-model objects for the same item share one
    /// checkbox state.
    /// </summary>
    public bool IsBrowseSelected(VideoToAiVideoPopupViewModel item) => _selectedBrowseIds.Contains(item.LocalId);

    public bool IsVideoAlreadyAdded(VideoToAiVideoPopupViewModel item) => item.AddedToCurrentEvent;

    // ── Create modal ──────────────────────────────────────────────────────────

    public bool ShowCreateModal
    {
        get => _showCreateModal;
        set
        {
            // SetProperty returns true only on a real change, so reassigning the same value
            // neither bumps the epoch nor drops job references. The counter is stopped only for an
            // attached job because RunTestVideo stops its own run's counter after its await.
            if (SetProperty(ref _showCreateModal, value))
            {
                _modalEpoch++;
                if (_attachedTestJob is not null)
                    StopElapsedCounter(_testElapsedCts);
                // Dropping both job references means a later OnTestJobCompleted for the old form
                // finds no match and is ignored.
                _ownTestJob = null;
                _attachedTestJob = null;
            }
        }
    }

    public string NewVideoName
    {
        get => _newVideoName;
        set { if (SetProperty(ref _newVideoName, value)) NewVideoNameError = false; NewVideoPromptError = false; }
    }

    public bool NewVideoNameError
    {
        get => _newVideoNameError;
        set => SetProperty(ref _newVideoNameError, value);
    }

    public string NewVideoPrompt
    {
        get => _newVideoPrompt;
        // Typing in the prompt clears the prompt validation error that SaveNewVideo set.
        set { if (SetProperty(ref _newVideoPrompt, value)) NewVideoPromptError = false; }
    }

    public bool NewVideoPromptError
    {
        get => _newVideoPromptError;
        set => SetProperty(ref _newVideoPromptError, value);
    }

    /// <summary>
    /// Recomputed from the prompt text on every read; RunTestVideo passes it to BuildIfNeeded to
    /// decide whether TestValues are sent.
    /// </summary>
    public InteractivePromptNeeds TestPromptNeeds => InteractivePromptNeeds.GetNeeds(NewVideoPrompt);

    /// <summary>Selected cover image or video (picker only).</summary>
    public string NewVideoCoverUrl
    {
        get => _newVideoCoverUrl;
        // The poster depends on the pending cover video, so it is raised together with the URL.
        set { if (SetProperty(ref _newVideoCoverUrl, value)) OnPropertyChanged(nameof(NewVideoCoverPosterUrl)); }
    }

    public string NewVideoCoverPosterUrl
    {
        get
        {
            // Only video covers that already have a stored LocalId get a poster; image covers and
            // unsaved videos give "", as does a missing MediaHelper.
            if (_pendingCoverVideo is null || _pendingCoverVideo.LocalId <= 0) return "";
            return MediaHelper?.GetVideoCoverSrc(_pendingCoverVideo.LocalId) ?? "";
        }
    }

    public bool NewVideoCoverIsVideo => _pendingCoverVideo is not null;

    public bool HasCoverMedia => _pendingCoverImage is not null || _pendingCoverVideo is not null;

    /// <summary>True while picking/importing a cover image or video (shows a wait overlay).</summary>
    public bool IsCoverMediaImporting
    {
        get => _isCoverMediaImporting;
        set => SetProperty(ref _isCoverMediaImporting, value);
    }

    public bool NewVideoIsPublic
    {
        get => _newVideoIsPublic;
        set => SetProperty(ref _newVideoIsPublic, value);
    }

    /// <summary>Test için giriş videosu.</summary>
    public string NewVideoInputVideoUrl
    {
        get => _newVideoInputVideoUrl;
        // The input poster depends on _testInputVideo, which callers assign before this URL, so
        // raising the poster here picks up the new video.
        set { if (SetProperty(ref _newVideoInputVideoUrl, value)) OnPropertyChanged(nameof(NewVideoInputPosterUrl)); }
    }

    public string NewVideoInputPosterUrl
    {
        get
        {
            // Uses the full-size cover, unlike the cover poster above, and returns "" until the
            // input video has a local id.
            if (_testInputVideo is null || _testInputVideo.LocalId <= 0) return "";
            return MediaHelper?.GetVideoCoverSrcFullSize(_testInputVideo.LocalId) ?? "";
        }
    }

    /// <summary>
    /// Both preview values are derived from the current test input video by the extension methods,
    /// so they follow whatever video was last loaded.
    /// </summary>
    public string PreviewInputOrientation => PreviewAspectExtensions.PreviewOrientation(_testInputVideo);

    public string PreviewInputAspectStyle => PreviewAspectExtensions.PreviewAspectStyle(_testInputVideo);

    /// <summary>True only when opening the result preview from a fresh/completed test run.</summary>
    public bool ShowResultLightbox
    {
        get => _showResultLightbox;
        set => SetProperty(ref _showResultLightbox, value);
    }

    // ── Test video state ──────────────────────────────────────────────────────

    public string TestVideoState
    {
        get => _testVideoState;
        set => SetProperty(ref _testVideoState, value);
    }

    public string TestVideoErrorMessage
    {
        get => _testVideoErrorMessage;
        set => SetProperty(ref _testVideoErrorMessage, value);
    }

    public bool TestVideoErrorIsContentFiltered => _testVideoContentRejected;

    /// <summary>
    /// Empty when no result code was recorded, for example when a run was refused for lacking an
    /// uploaded input; otherwise the code is mapped to an operator-test message key.
    /// </summary>
    public string TestVideoErrorKey => string.IsNullOrEmpty(_testVideoErrorResultCode)
        ? "" : AiFailureMessageKeys.ForOperatorTest(_testVideoErrorResultCode);

    /// <summary>
    /// Provider detail is shown only when the code's general message key is classed as a provider
    /// fault.
    /// </summary>
    public bool TestVideoErrorShowsProviderDetail =>
        !string.IsNullOrEmpty(_testVideoErrorResultCode)
        && AiFailureMessageKeys.IsProviderFault(AiFailureMessageKeys.ForResultCode(_testVideoErrorResultCode));

    /// <summary>URL of the generated test asset (local stream path).</summary>
    public string TestVideoResultUrl
    {
        get => _testVideoResultUrl;
        set
        {
            // Clearing the URL also clears the media id so the poster goes blank. Setting a
            // non-empty URL leaves the id alone; callers assign it themselves.
            if (string.IsNullOrEmpty(value))
            {
                _testVideoResultMediaLocalId = 0;
            }

            if (SetProperty(ref _testVideoResultUrl, value))
                OnPropertyChanged(nameof(TestVideoResultPosterUrl));
        }
    }

    public string TestVideoResultPosterUrl
    {
        get
        {
            if (_testVideoResultMediaLocalId <= 0) return "";
            return MediaHelper?.GetVideoCoverSrcFullSize(_testVideoResultMediaLocalId) ?? "";
        }
    }

    public int TestVideoElapsedSeconds
    {
        get => _testVideoElapsedSeconds;
        set => SetProperty(ref _testVideoElapsedSeconds, value);
    }

    // ── Model / quality / duration ─────────────────────────────────────────────

    public VideoToAiVideoModelType NewVideoModelType
    {
        get => _newVideoModelType;
        set
        {
            // Changing the model writes quality straight to the field, to the model's default, and
            // re-resolves the duration against the new model/quality pair; NotifyModelAxesChanged
            // then raises quality, duration and every limit at once.
            if (SetProperty(ref _newVideoModelType, value))
            {
                _newVideoQuality = DefaultQualityFor(value);
                _newVideoDuration = SelectedModel.ResolveDurationSeconds(_newVideoDuration);
                NotifyModelAxesChanged();
            }
        }
    }

    public VideoToAiVideoQuality NewVideoQuality
    {
        get => _newVideoQuality;
        set
        {
            // A different quality can select a model variant with other duration limits, so the
            // stored duration is passed through the new variant again.
            if (SetProperty(ref _newVideoQuality, value))
            {
                _newVideoDuration = SelectedModel.ResolveDurationSeconds(_newVideoDuration);
                NotifyModelAxesChanged();
            }
        }
    }

    public int NewVideoDuration
    {
        get => _newVideoDuration;
        set
        {
            // The requested value is always passed through the model. If the stored value changes,
            // credits are raised. If it stays the same but the request was adjusted (the model
            // turns the input into the value already stored), the property is still raised so the
            // bound control snaps back to the stored value.
            var resolved = SelectedModel.ResolveDurationSeconds(value);
            if (SetProperty(ref _newVideoDuration, resolved)) NotifyCreditsChanged();
            else if (resolved != value) OnPropertyChanged();
        }
    }

    /// <summary>
    /// Looked up anew on every read from the current type and quality, so it always reflects the
    /// latest form state.
    /// </summary>
    private VideoToAiVideoModel SelectedModel =>
        VideoToAiVideoModel.GetVideoToAiVideoModel(_newVideoModelType, _newVideoQuality);

    public IReadOnlyList<VideoToAiVideoQuality> AvailableQualities =>
        VideoToAiVideoModel.GetAvailableQualities(_newVideoModelType);

    public bool HasQualityOptions => AvailableQualities.Count > 0;

    /// <summary>
    /// Only per-second-priced models whose output length is not tied to the input let the user
    /// choose a duration; DurationForSave returns null otherwise.
    /// </summary>
    public bool IsDurationSelectable => SelectedModel.CreditsPerSecond > 0 && !SelectedModel.OutputMatchesInputVideo;

    /// <summary>
    /// Pricing uses the real input length when a test input with a positive duration is loaded;
    /// otherwise it falls back to the model's minimum duration.
    /// </summary>
    private double PricingInputSeconds => (_testInputVideo is not null && _testInputVideo.Duration.TotalSeconds > 0)
        ? _testInputVideo.Duration.TotalSeconds
        : SelectedModel.MinDurationSeconds;

    /// <summary>
    /// When output mirrors the input, the model resolves the output length from the input seconds
    /// with a requested length of 0; otherwise the user's chosen duration is used.
    /// </summary>
    private int OutputSecondsFor(double inputSeconds) =>
        SelectedModel.OutputMatchesInputVideo ? SelectedModel.ResolveOutputSeconds(0, inputSeconds) : _newVideoDuration;

    /// <summary>
    /// A model minimum of 0 or less is shown as 1 so the duration control never offers 0.
    /// </summary>
    public int MinDurationSeconds => SelectedModel.MinDurationSeconds > 0 ? SelectedModel.MinDurationSeconds : 1;

    public int MaxDurationSeconds => SelectedModel.MaxDurationSeconds;

    public int MaxTotalOutputSeconds => SelectedModel.MaxTotalOutputSeconds;
    /// <summary>
    /// Floors the limit for display, e.g. the 8.5 s fallback is shown as 8.
    /// </summary>
    public int MaxInputVideoSecondsDisplay => (int)Math.Floor(MaxInputSecondsForSelectedModel);

    /// <summary>
    /// Only the two known resolutions have labels; any other quality, Default included, shows as an
    /// empty string.
    /// </summary>
    public static string GetQualityDisplayName(VideoToAiVideoQuality q) => q switch
    {
        VideoToAiVideoQuality.Res720p => "720p",
        VideoToAiVideoQuality.Res1080p => "1080p",
        _ => string.Empty
    };

    /// <summary>
    /// A model with no quality axis gets Default. Otherwise the quality that Default resolves to is
    /// used if the model offers it, else the first offered quality. Example: offered [720p, 1080p]
    /// and Default resolving to 1080p gives 1080p; if it resolved to something unlisted, 720p.
    /// </summary>
    private static VideoToAiVideoQuality DefaultQualityFor(VideoToAiVideoModelType type)
    {
        var axes = VideoToAiVideoModel.GetAvailableQualities(type);
        if (axes.Length == 0) return VideoToAiVideoQuality.Default;
        var preferred = VideoToAiVideoModel.GetVideoToAiVideoModel(type, VideoToAiVideoQuality.Default).Quality;
        return Array.IndexOf(axes, preferred) >= 0 ? preferred : axes[0];
    }

    /// <summary>
    /// Null for models without quality options, so saved items and requests carry no quality for
    /// them.
    /// </summary>
    public VideoToAiVideoQuality? QualityForSave => HasQualityOptions ? _newVideoQuality : null;

    /// <summary>
    /// Null when the duration is not user-selectable; otherwise the current duration is resolved
    /// once more through the model before saving.
    /// </summary>
    public int? DurationForSave => IsDurationSelectable ? SelectedModel.ResolveDurationSeconds(_newVideoDuration) : null;

    /// <summary>
    /// Uses the model's input limit only for per-second models that declare one; every other case
    /// uses an 8.5 s limit, which EnsureMaxInputDuration trims to.
    /// </summary>
    private double MaxInputSecondsForSelectedModel =>
        SelectedModel.CreditsPerSecond > 0 && SelectedModel.MaxInputVideoSeconds > 0
            ? SelectedModel.MaxInputVideoSeconds
            : 8.5;

    /// <summary>
    /// Raises every property that depends on the model/quality pair, then the credit-related ones;
    /// the model and quality setters call it because they write the backing fields directly.
    /// </summary>
    private void NotifyModelAxesChanged()
    {
        OnPropertyChanged(nameof(NewVideoQuality));
        OnPropertyChanged(nameof(NewVideoDuration));
        OnPropertyChanged(nameof(AvailableQualities));
        OnPropertyChanged(nameof(HasQualityOptions));
        OnPropertyChanged(nameof(IsDurationSelectable));
        OnPropertyChanged(nameof(MinDurationSeconds));
        OnPropertyChanged(nameof(MaxDurationSeconds));
        OnPropertyChanged(nameof(MaxTotalOutputSeconds));
        NotifyCreditsChanged();
    }

    /// <summary>
    /// Credits and estimated time depend on model, duration and the loaded input's length, so any
    /// of those changes must call this.
    /// </summary>
    private void NotifyCreditsChanged()
    {
        OnPropertyChanged(nameof(RequiredTestCredits));
        OnPropertyChanged(nameof(RequiredCredits));
        OnPropertyChanged(nameof(EstimatedGenerationTimeSeconds));
    }

    // ── Available models ──────────────────────────────────────────────────────

    public IEnumerable<VideoToAiVideoModelType> AvailableModels =>
        VideoToAiVideoModel.All.Where(m => m.IsOperatorSelectable)
            .Select(m => m.Type)
            .Distinct();

    /// <summary>
    /// Strips a trailing resolution suffix of three or four digits plus "p", e.g. "Model 1080p"
    /// becomes "Model"; a blank name falls back to the enum name.
    /// </summary>
    public static string GetModelDisplayName(VideoToAiVideoModelType m)
    {
        var name = VideoToAiVideoModel.GetVideoToAiVideoModel(m).Name;
        if (string.IsNullOrWhiteSpace(name)) return m.ToString();
        return Regex.Replace(name, @"\s+\d{3,4}p$", string.Empty);
    }

    /// <summary>Test-mode credits for a model at its default quality.</summary>
    public float GetModelTestCredits(VideoToAiVideoModelType m) =>
        VideoToAiVideoModel.GetVideoToAiVideoModel(m, DefaultQualityFor(m)).GetRequiredCredits(DefaultExtendSeconds, true);

    /// <summary>Normal mod credits for a model.</summary>
    public float GetModelCredits(VideoToAiVideoModelType m) =>
        VideoToAiVideoModel.GetVideoToAiVideoModel(m, DefaultQualityFor(m)).GetRequiredCredits(DefaultExtendSeconds, false);

    /// <summary>
    /// Estimated from the output length that pricing would use, so it changes when the input video
    /// or the duration changes.
    /// </summary>
    public int EstimatedGenerationTimeSeconds =>
        SelectedModel.GetEstimatedGenerationTimeSeconds(OutputSecondsFor(PricingInputSeconds));

    /// <summary>Credits for the current test-mode settings.</summary>
    public float RequiredTestCredits => !SelectedModel.OutputMatchesInputVideo
        ? SelectedModel.GetRequiredCredits(_newVideoDuration, isTestRequest: true)
        : SelectedModel.GetRequiredCredits(OutputSecondsFor(PricingInputSeconds), isTestRequest: true, inputVideoSeconds: PricingInputSeconds);

    /// <summary>Credits for the current normal-mode settings.</summary>
    public float RequiredCredits => !SelectedModel.OutputMatchesInputVideo
        ? SelectedModel.GetRequiredCredits(_newVideoDuration, isTestRequest: false)
        : SelectedModel.GetRequiredCredits(OutputSecondsFor(PricingInputSeconds), isTestRequest: false, inputVideoSeconds: PricingInputSeconds);

    // ── Commands-like methods (called from Razor) ─────────────────────────────

    /// <summary>Open the browse modal pre-selected to the correct tab.</summary>
    public void OpenBrowseModal()
    {
        // Resets the tab and selection, asks the service to refresh the default, favorites and
        // editor lists, then shows the modal; the refreshes are requested, not awaited.
        BrowseTab = "my";
        _selectedBrowseIds.Clear();
        _videoToAiVideoService.RequestUpdateDefaultVideoToAiVideosGalleryList();
        _videoToAiVideoService.RequestUpdateFavoritesVideoToAiVideosGalleryList(-1);
        _videoToAiVideoService.RequestGetEditorAiVideos();
        ShowBrowseModal = true;
    }

    public void CloseBrowseModal()
    {
        _selectedBrowseIds.Clear();
        // The set's change is not observable by itself, so the count is raised by hand before the
        // modal closes.
        OnPropertyChanged(nameof(SelectedBrowseCount));
        ShowBrowseModal = false;
    }

    public void ToggleBrowseSelection(VideoToAiVideoPopupViewModel item)
    {
        // Remove returns false when the id was not checked, in which case it is added, so each
        // call flips the item's state.
        if (!_selectedBrowseIds.Remove(item.LocalId))
            _selectedBrowseIds.Add(item.LocalId);
        OnPropertyChanged(nameof(SelectedBrowseCount));
    }

    public void AddSelectedVideos()
    {
        // Logged before adding, so active_video_total is the count before these items join the
        // event.
        _telemetry.Log("video_to_ai_video_added_to_event", ("count", _selectedBrowseIds.Count), ("active_video_total", TotalCount));
        foreach (var localId in _selectedBrowseIds)
            _videoToAiVideoService.AddVideoToAiVideoToCurrentEventByVideoToAiVideoId(localId);
        CloseBrowseModal();
    }

    public async Task DeleteSelectedFromLibraryAsync()
    {
        // Iterates a copy because the set can change while DeleteAsync is awaited, for example by
        // a toggle from the UI.
        var idsToDelete = _selectedBrowseIds.ToList();
        var deletedCount = 0;
        foreach (var localId in idsToDelete)
        {
            var entity = _videoToAiVideoService.VideoToAiVideoRepository.GetById(localId);
            // Defaults, items of other users and ids no longer in the repository are skipped
            // silently; only actual deletions are counted.
            if (entity is not null && entity.IsDefault == false && entity.IsOwnedByUser(VideoToAiVideoService.CurrentUserId))
            {
                await _videoToAiVideoService.DeleteAsync(entity);
                deletedCount++;
            }
        }
        // count is what was selected and deleted_count what was actually removed, so the two
        // differ when skipped items were selected.
        _telemetry.Log("video_to_ai_video_deleted", ("count", idsToDelete.Count), ("deleted_count", deletedCount));
        _selectedBrowseIds.Clear();
        OnPropertyChanged(nameof(SelectedBrowseCount));
    }

    /// <summary>
    /// Removes the item from the current event only, by its event junction id; the library item
    /// stays.
    /// </summary>
    public void RemoveVideo(VideoToAiVideoCurrentEventViewModel item) =>
        _videoToAiVideoService.DeleteFromCurrentEventByJuncId(item.EffectEventJunc.LocalId);

    public void RemoveAllVideos()
    {
        // Iterates a copy because each deletion removes an entry from the collection being
        // enumerated.
        foreach (var item in ActiveVideos.ToList())
            _videoToAiVideoService.DeleteFromCurrentEventByJuncId(item.EffectEventJunc.LocalId);
    }
    public void ToggleFavorite(VideoToAiVideoCurrentEventViewModel item)
    {
        // The favorite time is set only when favoriting; unfavoriting leaves the old timestamp.
        // The entity is persisted before the favorites list refresh is requested for that id.
        item.VideoToAiVideo.Favorite = !item.VideoToAiVideo.Favorite;
        if (item.VideoToAiVideo.Favorite)
            item.VideoToAiVideo.FavoritedTime = DateTime.UtcNow;
        _videoToAiVideoService.VideoToAiVideoRepository.Update(item.VideoToAiVideo);
        _videoToAiVideoService.RequestUpdateFavoritesVideoToAiVideosGalleryList(item.VideoToAiVideo.LocalId);
    }

    public void ToggleFavorite(VideoToAiVideoPopupViewModel item)
    {
        // Same flow as the event-item overload, plus a visual refresh so the modal tile redraws
        // its favorite state.
        item.VideoToAiVideo.Favorite = !item.VideoToAiVideo.Favorite;
        if (item.VideoToAiVideo.Favorite)
            item.VideoToAiVideo.FavoritedTime = DateTime.UtcNow;
        _videoToAiVideoService.VideoToAiVideoRepository.Update(item.VideoToAiVideo);
        _videoToAiVideoService.RequestUpdateFavoritesVideoToAiVideosGalleryList(item.VideoToAiVideo.LocalId);
        item.SetVisualPropertiesChanged();
    }

    public void ReorderVideo(int fromIndex, int toIndex)
    {
        // Out-of-range indexes or a move onto itself are ignored, so a drag that ends where it
        // began writes nothing.
        if (fromIndex < 0 || fromIndex >= ActiveVideos.Count || toIndex < 0 || toIndex >= ActiveVideos.Count || fromIndex == toIndex)
            return;
        var item = ActiveVideos[fromIndex];
        // The move is keyed by the junction's local id and handed to the service, which owns the
        // order.
        _videoToAiVideoService.PutOrderToOtherVideoToAiVideoOrder(item.EffectEventJunc.LocalId, toIndex, true);
    }


    /// <summary>
    /// True only for a positive id; both the create and clone paths set -1.
    /// </summary>
    public bool IsEditMode => _editingVideoLocalId > 0;

    public bool IsCloneMode
    {
        get => _isCloneMode;
        set => SetProperty(ref _isCloneMode, value);
    }

    /// <summary>
    /// Resets the form through the public setters so the UI is notified. The model is set before
    /// quality and duration because the model setter overwrites both. _testInputVideo is cleared
    /// before ShowCreateModal so the default-input resolution started last finds no input and the
    /// modal open.
    /// </summary>
    public void OpenCreateModal()
    {
        _editingVideoLocalId = -1;
        IsCloneMode = false;
        NewVideoName = "";
        NewVideoPrompt = "";
        NewVideoInputVideoUrl = "";
        TestVideoState = "";
        TestVideoErrorMessage = "";
        _testVideoContentRejected = false; _testVideoErrorResultCode = null;
        TestVideoResultUrl = "";
        NewVideoCoverUrl = "";
        NewVideoIsPublic = false;
        NewVideoModelType = VideoToAiVideoModelType.Seedance20Fast;
        NewVideoQuality = DefaultQualityFor(VideoToAiVideoModelType.Seedance20Fast);
        NewVideoDuration = DefaultExtendSeconds;
        NewVideoNameError = false;
        NewVideoPromptError = false;
        _testInputVideo = null;
        _testResultEntity = null;
        _pendingCoverImage = null;
        _pendingCoverVideo = null;
        _coverExplicitlyRemoved = false;
        OnPropertyChanged(nameof(HasCoverMedia));
        OnPropertyChanged(nameof(NewVideoCoverIsVideo));
        ShowCreateModal = true;
        // Fire-and-forget; the core method requires ShowCreateModal to be true, so it must run
        // after the modal is shown.
        _ = ImportInitialTestInputVideoAsync();
    }

    /// <summary>
    /// Loads an existing item into the form, restores its last test result, cover and input video,
    /// then reattaches any queued test job for it. Saving later updates this entity in place.
    /// </summary>
    public void OpenEditModal(VideoToAiVideoCurrentEventViewModel item)
    {
        var actual = item?.VideoToAiVideo;
        if (actual is null) return;

        _editingVideoLocalId = actual.LocalId;
        IsCloneMode = false;
        NewVideoName = actual.Name ?? string.Empty;
        NewVideoPrompt = actual.Prompt ?? string.Empty;
        NewVideoIsPublic = actual.IsPublic;
        // Model first, because its setter resets quality and duration; the stored values are
        // applied afterwards, falling back to the model default and to 5 seconds.
        NewVideoModelType = actual.ModelType;
        NewVideoQuality = actual.Quality ?? DefaultQualityFor(actual.ModelType);
        NewVideoDuration = actual.Duration ?? DefaultExtendSeconds;
        NewVideoInputVideoUrl = "";
        TestVideoState = "";
        TestVideoErrorMessage = "";
        _testVideoContentRejected = false; _testVideoErrorResultCode = null;
        TestVideoResultUrl = "";
        NewVideoNameError = false;
        NewVideoPromptError = false;
        _testInputVideo = null;
        _testResultEntity = null;
        // Restores the item's last test output; the state becomes "done" only when MediaHelper
        // produced a URL.
        if (actual.LastTestMediaLocalId > 0)
        {
            // The id is set before the URL so the poster notification raised by the URL setter
            // already sees it.
            _testVideoResultMediaLocalId = actual.LastTestMediaLocalId;
            TestVideoResultUrl = MediaHelper?.GetVideoStreamUrl(actual.LastTestMediaLocalId) ?? "";
            if (!string.IsNullOrEmpty(TestVideoResultUrl)) TestVideoState = "done";
        }
        _pendingCoverImage = null;
        _pendingCoverVideo = null;
        _coverExplicitlyRemoved = false;
        // The cover's media type picks the repository; a cover id that no longer resolves leaves
        // the form without a cover.
        if (actual.CoverMediaLocalId > 0)
        {
            if (actual.CoverMediaType == MediaType.Video)
            {
                var video = _videoService.Repository.GetById(actual.CoverMediaLocalId);
                if (video is not null) _pendingCoverVideo = video;
            }
            else
            {
                var image = _imageService.Repository.GetById(actual.CoverMediaLocalId);
                if (image is not null) _pendingCoverImage = image;
            }
        }
        NewVideoCoverUrl = ResolveCoverPreviewUrl();
        OnPropertyChanged(nameof(HasCoverMedia));
        OnPropertyChanged(nameof(NewVideoCoverIsVideo));
        // Shown after loading but before the job attach, because this assignment clears both job
        // references; attaching afterwards keeps the reattached job.
        ShowCreateModal = true;
        if (actual.LastTestInputVideoLocalId > 0)
        {
            var inputVideo = _videoService.Repository.GetById(actual.LastTestInputVideoLocalId);
            if (inputVideo is not null) { _testInputVideo = inputVideo; NewVideoInputVideoUrl = MediaHelper?.GetVideoStreamUrl(inputVideo.LocalId) ?? ""; }
        }
        // The user default or the bundled sample is only loaded when the item has no stored input
        // video.
        if (_testInputVideo is null) _ = ImportInitialTestInputVideoAsync();

        // FindLatest may return null, which AttachToTestJob ignores.
        AttachToTestJob(_testQueue?.FindLatest(AiAssetsTabId, actual.LocalId));
    }

    public void OpenCloneModal(VideoToAiVideoCurrentEventViewModel item)
    {
        var actual = item?.VideoToAiVideo;
        if (actual is null) return;

        // Opens an unsaved copy named with a " (Copy)" suffix; saving creates a new item rather
        // than changing the source.
        OpenUnsavedFormFrom(actual, (actual.Name ?? string.Empty) + " (Copy)", isCloneMode: true);
    }

    /// <summary>
    /// Fills the form from an entity without binding to it (editing id -1), so saving creates a new
    /// item. Unlike edit mode it restores cover and input video but not the previous test result.
    /// </summary>
    private void OpenUnsavedFormFrom(VideoToAiVideoLocalEntity entity, string name, bool isCloneMode)
    {
        _editingVideoLocalId = -1;
        IsCloneMode = isCloneMode;
        NewVideoName = name;
        NewVideoPrompt = entity.Prompt ?? string.Empty;
        NewVideoIsPublic = entity.IsPublic;
        NewVideoModelType = entity.ModelType;
        NewVideoQuality = entity.Quality ?? DefaultQualityFor(entity.ModelType);
        NewVideoDuration = entity.Duration ?? DefaultExtendSeconds;
        NewVideoNameError = false;
        NewVideoPromptError = false;
        TestVideoState = "";
        TestVideoErrorMessage = "";
        _testVideoContentRejected = false; _testVideoErrorResultCode = null;
        TestVideoResultUrl = "";
        _testInputVideo = null;
        _testResultEntity = null;
        _pendingCoverImage = null;
        _pendingCoverVideo = null;
        _coverExplicitlyRemoved = false;
        if (entity.CoverMediaLocalId > 0)
        {
            if (entity.CoverMediaType == MediaType.Video)
            {
                var video = _videoService.Repository.GetById(entity.CoverMediaLocalId);
                if (video is not null) _pendingCoverVideo = video;
            }
            else
            {
                var image = _imageService.Repository.GetById(entity.CoverMediaLocalId);
                if (image is not null) _pendingCoverImage = image;
            }
        }
        NewVideoCoverUrl = ResolveCoverPreviewUrl();
        OnPropertyChanged(nameof(HasCoverMedia));
        OnPropertyChanged(nameof(NewVideoCoverIsVideo));
        ShowCreateModal = true;
        NewVideoInputVideoUrl = "";
        if (entity.LastTestInputVideoLocalId > 0)
        {
            var inputVideo = _videoService.Repository.GetById(entity.LastTestInputVideoLocalId);
            if (inputVideo is not null) { _testInputVideo = inputVideo; NewVideoInputVideoUrl = MediaHelper?.GetVideoStreamUrl(inputVideo.LocalId) ?? ""; }
        }
        if (_testInputVideo is null) _ = ImportInitialTestInputVideoAsync();
    }

    /// <summary>
    /// Runs synchronously and returns a completed task. The importing flag is cleared in finally
    /// even when import fails, and a failed import leaves the current cover untouched.
    /// </summary>
    public Task ImportCoverImageAsync(string filePath)
    {
        IsCoverMediaImporting = true;
        try
        {
            var result = _imageService.ImportFromLocalPath(filePath);
            if (!result.Success || result.Image is null) return Task.CompletedTask;

            _pendingCoverImage = result.Image;
            // A newly imported cover is marked for priority upload; the image then replaces any
            // video cover.
            PromoteEditorUpload(_pendingCoverImage);
            _pendingCoverVideo = null;
            _coverExplicitlyRemoved = false;
            NewVideoCoverUrl = ResolveCoverPreviewUrl();
            OnPropertyChanged(nameof(HasCoverMedia));
            OnPropertyChanged(nameof(NewVideoCoverIsVideo));
            return Task.CompletedTask;
        }
        finally
        {
            IsCoverMediaImporting = false;
        }
    }

    /// <summary>Import an MP4 cover (e.g. generated test result) via video import pipeline.</summary>
    public Task ImportCoverVideoAsync(string filePath)
    {
        IsCoverMediaImporting = true;
        try
        {
            // Only a result whose File is a video entity is accepted; anything else leaves the
            // current cover as it was.
            var result = _videoService.ImportFileFromLocalPath(filePath);
            if (!result.Success || result.File is not VideoLocalEntity video) return Task.CompletedTask;

            _pendingCoverVideo = video;
            PromoteEditorUpload(_pendingCoverVideo);
            _pendingCoverImage = null;
            _coverExplicitlyRemoved = false;
            NewVideoCoverUrl = ResolveCoverPreviewUrl();
            OnPropertyChanged(nameof(HasCoverMedia));
            OnPropertyChanged(nameof(NewVideoCoverIsVideo));
            return Task.CompletedTask;
        }
        finally
        {
            IsCoverMediaImporting = false;
        }
    }

    /// <summary>
    /// The flag makes saving write an empty cover rather than keep the entity's old one or fall
    /// back to the test result.
    /// </summary>
    public void RemoveCoverMedia()
    {
        _pendingCoverImage = null;
        _pendingCoverVideo = null;
        _coverExplicitlyRemoved = true;
        NewVideoCoverUrl = "";
        OnPropertyChanged(nameof(HasCoverMedia));
        OnPropertyChanged(nameof(NewVideoCoverIsVideo));
    }

    /// <summary>
    /// True with a fresh test result in this form, or in edit mode when the saved item records a
    /// last test video; new forms without a fresh result return false.
    /// </summary>
    public bool CanUseTestResultAsCover
    {
        get
        {
            if (_testResultEntity?.ResultMediaLocalId > 0) return true;
            if (!IsEditMode) return false;
            var entity = _videoToAiVideoService.VideoToAiVideoRepository.GetById(_editingVideoLocalId);
            return entity is not null && entity.LastTestMediaLocalId > 0;
        }
    }

    /// <summary>
    /// Uses the same lookup order as CanUseTestResultAsCover; the chosen video becomes the pending
    /// cover without being marked for priority upload.
    /// </summary>
    public void UseTestResultAsCover()
    {
        var mediaLocalId = 0;
        if (_testResultEntity?.ResultMediaLocalId > 0)
            mediaLocalId = _testResultEntity.ResultMediaLocalId;
        else if (IsEditMode)
        {
            var entity = _videoToAiVideoService.VideoToAiVideoRepository.GetById(_editingVideoLocalId);
            if (entity is not null && entity.LastTestMediaLocalId > 0)
                mediaLocalId = entity.LastTestMediaLocalId;
        }

        if (mediaLocalId <= 0) return;

        var video = _videoService.Repository.GetById(mediaLocalId);
        if (video is null) return;

        _pendingCoverVideo = video;
        _pendingCoverImage = null;
        _coverExplicitlyRemoved = false;
        NewVideoCoverUrl = ResolveCoverPreviewUrl();
        OnPropertyChanged(nameof(HasCoverMedia));
        OnPropertyChanged(nameof(NewVideoCoverIsVideo));
    }

    /// <summary>Save generated test video to a device file (e.g. Downloads).</summary>
    public async Task DownloadTestResultAsync()
    {
        // Same source order as the cover lookup: the fresh result first, then in edit mode the
        // item's last test video.
        var mediaLocalId = 0;
        if (_testResultEntity?.ResultMediaLocalId > 0)
            mediaLocalId = _testResultEntity.ResultMediaLocalId;
        else if (IsEditMode)
        {
            var entity = _videoToAiVideoService.VideoToAiVideoRepository.GetById(_editingVideoLocalId);
            if (entity is not null && entity.LastTestMediaLocalId > 0)
                mediaLocalId = entity.LastTestMediaLocalId;
        }

        if (mediaLocalId <= 0) return;

        var video = _videoService.Repository.GetById(mediaLocalId);
        var localPath = video?.LocalPath;
        // Nothing is saved when the video has no local path or the file is gone.
        if (string.IsNullOrEmpty(localPath) || !FileHelper.Exists(localPath)) return;

        // Example: media id 42 stored as ".MP4" is offered as "video-test-result-42.mp4".
        var ext = Path.GetExtension(localPath).ToLowerInvariant();
        var suggestedName = $"video-test-result-{mediaLocalId}{ext}";
        // The read stream is disposed after SaveAsync completes.
        using var stream = FileHelper.OpenRead(localPath);
        await _fileSaveService.SaveAsync(suggestedName, stream);
    }

    /// <summary>
    /// Returns the input unchanged when it fits the model's input limit. A longer video is trimmed
    /// into a new uniquely named mp4 in local storage, re-encoded to mp4 when the trim yields a
    /// virtual or non-mp4 path, then imported. Example: a 12 s video with the 8.5 s fallback limit
    /// becomes an 8.5 s copy. Any failure or exception returns the original video.
    /// </summary>
    private VideoLocalEntity EnsureMaxInputDuration(VideoLocalEntity video)
    {
        var maxSecs = MaxInputSecondsForSelectedModel;
        if (video.Duration.TotalSeconds <= maxSecs) return video;
        try
        {
            var localPath = Path.Combine(_videoService.Repository.LocalStoragePath, Guid.NewGuid().ToString("N") + ".mp4");
            var trimmed = _videoService.TrimToMaxDuration(video.LocalPath, localPath, maxSecs);
            // A successful trim with no reported path falls back to the path that was requested.
            var src = trimmed.Success ? trimmed.FilePath ?? localPath : null;
            if (string.IsNullOrEmpty(src))
                return video;

            if (_videoService.IsVirtualPath(src) || !src.EndsWith(".mp4", StringComparison.OrdinalIgnoreCase))
            {
                var mp4Path = Path.Combine(_videoService.Repository.LocalStoragePath, Guid.NewGuid().ToString("N") + ".mp4");
                var optimized = _videoService.Optimize(src, mp4Path);
                if (!optimized.Success || string.IsNullOrEmpty(optimized.FilePath) || _videoService.IsVirtualPath(optimized.FilePath))
                    return video;
                src = optimized.FilePath;
            }

            // The trimmed file becomes a new video entity; if import does not give a video, the
            // untrimmed original is kept.
            var imported = ((IFileProcessorService)_videoService).ImportFileFromLocalPath(src);
            return imported.Success && imported.File is VideoLocalEntity trimmedVideo ? trimmedVideo : video;
        }
        catch (Exception)
        {
            return video;
        }
    }

    /// <summary>
    /// A video cover wins over an image; videos use a stream URL and images a media source URL, and
    /// a missing MediaHelper or unsaved media gives "".
    /// </summary>
    private string ResolveCoverPreviewUrl()
    {
        if (_pendingCoverVideo is not null && _pendingCoverVideo.LocalId > 0)
            return MediaHelper?.GetVideoStreamUrl(_pendingCoverVideo.LocalId) ?? "";

        if (_pendingCoverImage is not null && _pendingCoverImage.LocalId > 0)
            return MediaHelper?.GetMediaSrc(_pendingCoverImage.LocalId, FileType.Image) ?? "";

        return "";
    }

    /// <summary>True only when the in-RAM loaded input exists and is NOT the bundled sample (so it can become the default).</summary>
    public bool CanSaveTestInputAsDefault =>
        _accountSettings is not null && _testInputVideo is not null
        && _testInputVideo.LocalId != _sampleTestInputVideoLocalId
        && (string.IsNullOrEmpty(_testInputVideo.CloudId) || _testInputVideo.CloudId != _userDefaultTestInputCloudId);

    /// <summary>
    /// The setter raises only on an actual change; it is private because the default-input methods
    /// own this flag.
    /// </summary>
    public bool IsResolvingDefaultTestInput
    {
        get => _isResolvingDefaultTestInput;
        private set
        {
            if (_isResolvingDefaultTestInput == value)
                return;

            _isResolvingDefaultTestInput = value;
            OnPropertyChanged(nameof(IsResolvingDefaultTestInput));
        }
    }

    /// <summary>
    /// Bumps the version so earlier resolutions abandon themselves. The indicator is shown only
    /// when a per-user default can exist, and finally clears it only if no newer resolution has
    /// started, so an older one cannot hide a newer one's indicator.
    /// </summary>
    private async Task ImportInitialTestInputVideoAsync()
    {
        var version = ++_userDefaultApplyVersion;
        IsResolvingDefaultTestInput = _accountSettings is not null;
        try
        {
            await ImportInitialTestInputVideoCoreAsync(version);
        }
        finally
        {
            if (version == _userDefaultApplyVersion)
                IsResolvingDefaultTestInput = false;
        }
    }

    /// <summary>
    /// Tries the user's saved default input first, rechecking the version after every await, and
    /// falls back to the bundled sample when there is no saved default, the form closed, an input
    /// was already chosen, or the import failed.
    /// </summary>
    private async Task ImportInitialTestInputVideoCoreAsync(int version)
    {
        if (_accountSettings is not null)
        {
            var cloudId = await _accountSettings.GetFileCloudIdAsync("VideoToAiVideoDefaultTestInputVideo");
            if (version != _userDefaultApplyVersion)
                return; // A newer open superseded this resolution.
            _userDefaultTestInputCloudId = cloudId;
            // The cloud import is attempted only while the form is open and no input has been
            // chosen.
            if (!string.IsNullOrEmpty(cloudId) && ShowCreateModal && _testInputVideo is null)
            {
                var imported = await _videoService.ImportFromCloudByCloudIdAsync(cloudId, highPriority: true);
                var video = imported.Success ? imported.Video : null;
                if (video is not null)
                {
                    // A cloud import can return before the file exists locally; this waits up to
                    // 120 s for a local path.
                    if (string.IsNullOrEmpty(video.LocalPath))
                        await WaitForVideoSyncAsync(video, v => !string.IsNullOrEmpty(v.LocalPath));
                    if (version != _userDefaultApplyVersion || !ShowCreateModal || _testInputVideo is not null)
                        return; // superseded, or the user already manually imported in the meantime
                    _testInputVideo = video;
                    NewVideoInputVideoUrl = MediaHelper?.GetVideoStreamUrl(video.LocalId) ?? "";
                    System.Diagnostics.Trace.WriteLine($"[DEFAULTINPUT] video2ai applied cid={cloudId} localId={video.LocalId}");
                    return;
                }

                // A failed cloud import is traced and falls through to the bundled sample below.
                System.Diagnostics.Trace.WriteLine($"[DEFAULTINPUT] video2ai import failed cid={cloudId} msg={imported.Message}");
            }
        }

        if (version != _userDefaultApplyVersion || !ShowCreateModal || _testInputVideo is not null)
            return;
        // The indicator is cleared before the sample import, so the bundled sample loads without
        // the waiting overlay.
        IsResolvingDefaultTestInput = false;
        await ImportDefaultTestInputVideoAsync();
    }

    /// <summary>
    /// Returns at once when the condition already holds. Otherwise it waits for SyncCompleted or a
    /// 120 s timeout and then returns the condition itself, so a timeout, or a sync that still
    /// leaves it false, gives false.
    /// </summary>
    private static async Task<bool> WaitForVideoSyncAsync(VideoLocalEntity video, Func<VideoLocalEntity, bool> done)
    {
        if (done(video))
            return true;
        var tcs = new TaskCompletionSource<bool>();
        EventHandler handler = (_, _) => tcs.TrySetResult(true);
        video.SyncCompleted += handler;
        try
        {
            // Rechecked after subscribing so a sync that completed between the first check and the
            // subscription is not missed.
            if (done(video))
                tcs.TrySetResult(true);
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(120));
            using var registration = cts.Token.Register(() => tcs.TrySetResult(false));
            await tcs.Task;
        }
        finally
        {
            // The handler is removed whether the wait ended by event, timeout or exception.
            video.SyncCompleted -= handler;
        }
        return done(video);
    }

    /// <summary>
    /// Needs account settings and a loaded input. It waits until the input has a CloudId, saves it
    /// as the user's default, and caches the id on success so CanSaveTestInputAsDefault turns false
    /// for this video.
    /// </summary>
    public async Task<bool> SaveTestInputAsDefaultAsync()
    {
        if (_accountSettings is null || _testInputVideo is null)
            return false;
        var video = _testInputVideo;
        if (!await WaitForVideoSyncAsync(video, v => !string.IsNullOrEmpty(v.CloudId)))
            return false;

        var ok = await _accountSettings.SetFileAsync("VideoToAiVideoDefaultTestInputVideo", video.CloudId, FileType.Video);
        if (ok) _userDefaultTestInputCloudId = video.CloudId;
        _telemetry.Log("ai_asset_test_input_default_saved", ("asset_type", "video_to_ai_video"), ("outcome", ok ? "saved" : "failed"));
        return ok;
    }

    /// <summary>
    /// Skips media that is already prioritised or already has a CloudId; otherwise it flags the
    /// media as high priority and persists that through the repository.
    /// </summary>
    private void PromoteEditorUpload(ImageLocalEntity? image)
    {
        if (image is null || image.HighPriority || !string.IsNullOrEmpty(image.CloudId)) return;
        image.HighPriority = true;
        _imageService.Repository.Update(image, true);
    }

    private void PromoteEditorUpload(VideoLocalEntity? video)
    {
        if (video is null || video.HighPriority || !string.IsNullOrEmpty(video.CloudId)) return;
        video.HighPriority = true;
        _videoService.Repository.Update(video, true);
    }

    /// <summary>
    /// Reads the version without bumping it, so it belongs to the resolution that called it. It
    /// loads the bundled sample, trims it, records it as the sample so it cannot become the
    /// default, prioritises it and waits up to 120 s for a CloudId, which RunTestVideo requires.
    /// </summary>
    private async Task ImportDefaultTestInputVideoAsync()
    {
        var version = _userDefaultApplyVersion;
        var imported = await _videoService.ImportFromResources("videotoaivideodefaultinput.mp4");
        if (!imported.Success || imported.Video is null) return;
        if (version != _userDefaultApplyVersion || !ShowCreateModal || _testInputVideo is not null) return;

        _testInputVideo = EnsureMaxInputDuration(imported.Video);
        NotifyCreditsChanged();
        _sampleTestInputVideoLocalId = _testInputVideo.LocalId;
        NewVideoInputVideoUrl = MediaHelper?.GetVideoStreamUrl(_testInputVideo.LocalId) ?? "";

        if (!_testInputVideo.HighPriority)
        {
            _testInputVideo.HighPriority = true;
            _videoService.Repository.Update(_testInputVideo, true);
        }

        if (string.IsNullOrEmpty(_testInputVideo.CloudId))
        {
            var tcs = new TaskCompletionSource<bool>();
            EventHandler? handler = null;
            handler = (_, _) =>
            {
                // The handler removes itself so it fires at most once.
                _testInputVideo.SyncCompleted -= handler!;
                tcs.TrySetResult(true);
            };
            _testInputVideo.SyncCompleted += handler;
            // Rechecks after subscribing in case the upload finished in between.
            if (!string.IsNullOrEmpty(_testInputVideo.CloudId)) { _testInputVideo.SyncCompleted -= handler!; tcs.TrySetResult(true); }
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(120));
            cts.Token.Register(() => tcs.TrySetResult(false));
            await tcs.Task;
        }
    }

    /// <summary>
    /// Closing bumps the epoch through ShowCreateModal, so a run still in flight completes its job
    /// but no longer writes into this form.
    /// </summary>
    public void CloseCreateModal()
    {
        ShowResultLightbox = false;
        ShowCreateModal = false;
        NewVideoNameError = false;
        NewVideoPromptError = false;
    }

    /// <summary>
    /// For a file the user picked: imports it, trims it to the model limit, refreshes credits
    /// (pricing uses its length), prioritises the upload and waits up to 120 s for a CloudId. It
    /// returns the stream URL, or "" when the file is not a video. Because _testInputVideo is now
    /// set, a pending default-input resolution will not overwrite it.
    /// </summary>
    public async Task<string> ImportTestInputVideoAsync(string filePath)
    {
        var result = _videoService.ImportFileFromLocalPath(filePath);
        if (!result.Success || result.File is not VideoLocalEntity video) return "";

        _testInputVideo = EnsureMaxInputDuration(video);
        NotifyCreditsChanged();

        if (!_testInputVideo.HighPriority)
        {
            _testInputVideo.HighPriority = true;
            _videoService.Repository.Update(_testInputVideo, true);
        }

        if (string.IsNullOrEmpty(_testInputVideo.CloudId))
        {
            var tcs = new TaskCompletionSource<bool>();
            EventHandler? handler = null;
            handler = (_, _) =>
            {
                _testInputVideo.SyncCompleted -= handler!;
                tcs.TrySetResult(true);
            };
            _testInputVideo.SyncCompleted += handler;
            if (!string.IsNullOrEmpty(_testInputVideo.CloudId)) { _testInputVideo.SyncCompleted -= handler!; tcs.TrySetResult(true); }
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(120));
            using var reg = cts.Token.Register(() => tcs.TrySetResult(false));
            await tcs.Task;
        }

        return MediaHelper?.GetVideoStreamUrl(_testInputVideo.LocalId) ?? "";
    }

    /// <summary>
    /// Runs a test generation with the current create/edit settings.
    /// </summary>
    public async Task RunTestVideo()
    {
        // A run needs an uploaded input. Without one the form shows an error with no result code,
        // so no error message key is derived.
        if (_testInputVideo is null || string.IsNullOrEmpty(_testInputVideo.CloudId))
        {
            _testVideoErrorResultCode = null;
            TestVideoState = "error";
            return;
        }

        // Captures the run token, epoch, edited id (0 for a new item) and input id before the
        // first await, because the form may change while the run is pending.
        var runToken = ++_testRunToken;
        var modalEpoch = _modalEpoch;
        var runEditingLocalId = IsEditMode ? _editingVideoLocalId : 0;
        var runInputVideoLocalId = _testInputVideo?.LocalId ?? 0;
        // Null without a queue. The guard is disposed when this method returns, whatever path it
        // takes.
        var job = StartTestJob(runEditingLocalId);
        using var jobGuard = job is null ? null : _testQueue!.Guard(job);

        TestVideoState = "generating";
        TestVideoErrorMessage = "";
        _testVideoContentRejected = false; _testVideoErrorResultCode = null;
        ShowResultLightbox = false;
        TestVideoResultUrl = "";
        // This run's CTS is kept separately because a newer run or an attach can replace
        // _testElapsedCts before this run finishes.
        StartElapsedCounter();
        var runElapsedCts = _testElapsedCts;

        // The request data carries no cover; only name, prompt, visibility, model, quality and
        // duration matter for generation.
        var createEditVm = new VideoToAiVideoCreateEditViewModel
        {
            Name = NewVideoName.Trim(),
            Prompt = NewVideoPrompt,
            IsPublic = NewVideoIsPublic,
            ModelType = NewVideoModelType,
            Quality = QualityForSave,
            Duration = DurationForSave
        };

        // Output duration: when output mirrors the input it is resolved from the input's own
        // length; otherwise it is DurationForSave, falling back to 5 s when the duration is not
        // selectable. Negative dimensions are sent as 0.
        var request = new GalriVio.VideoToAiVideoLibrary.Core.Models.Api.VideoToAiVideoGenerateRunRequest
        {
            Data = createEditVm.GetDtoModel(),
            InputVideoCloudId = _testInputVideo.CloudId,
            InputParameters = new GalriVio.VideoToAiVideoLibrary.Core.Models.VideoToAiVideoGenerateInputParameters
            {
                Width = Math.Max(0, _testInputVideo.Width),
                Height = Math.Max(0, _testInputVideo.Height),
                Duration = SelectedModel.OutputMatchesInputVideo
                    ? OutputSecondsFor(_testInputVideo.Duration.TotalSeconds)
                    : DurationForSave ?? DefaultExtendSeconds
            },
            InteractivePromptParameters = InteractivePromptTestValues.BuildIfNeeded(TestPromptNeeds, TestValues)
        };

        // The service creates a result record, receives the request and input, and runs it; the
        // callback completes the awaited task with the updated result.
        var genResult = _videoToAiVideoService.GenerateResult(-1);
        _videoToAiVideoService.SetRequest(genResult, request);
        _videoToAiVideoService.SetInputVideo(genResult, _testInputVideo);
        var runCompletion = new TaskCompletionSource<VideoToAiVideoGenerateResultLocalEntity>();
        _videoToAiVideoService.RunResult(genResult, entity => runCompletion.TrySetResult(entity));
        var updatedResult = await runCompletion.Task;
        StopElapsedCounter(runElapsedCts);

        // Only a run that is both the newest and started in the current modal session may update
        // the visible state.
        var isLatest = runToken == _testRunToken && modalEpoch == _modalEpoch;

        // Success requires a produced media id as well as the success flag.
        if (updatedResult.IsSuccess && updatedResult.ResultMediaLocalId > 0)
        {
            if (isLatest) _testResultEntity = updatedResult;
            var mediaUrl = MediaHelper?.GetVideoStreamUrl(updatedResult.ResultMediaLocalId) ?? "";
            if (isLatest) { _testVideoResultMediaLocalId = updatedResult.ResultMediaLocalId; TestVideoResultUrl = mediaUrl; TestVideoState = "done"; ShowResultLightbox = !string.IsNullOrEmpty(mediaUrl); }

            // The job's item id wins because BindRunningTestJobTo can point it at an entity saved
            // while the run was in progress, so a run started on a new form still records its
            // result on the created item. Persisting happens even when the run is no longer the
            // latest.
            var persistEntityId = job?.ItemLocalId ?? runEditingLocalId;
            if (persistEntityId > 0)
            {
                var editEntity = _videoToAiVideoService.VideoToAiVideoRepository.GetById(persistEntityId);
                if (editEntity is not null)
                {
                    editEntity.LastTestMediaLocalId = updatedResult.ResultMediaLocalId;
                    editEntity.LastTestInputVideoLocalId = runInputVideoLocalId;
                    _videoToAiVideoService.VideoToAiVideoRepository.Update(editEntity);
                }
            }
        }
        else if (isLatest)
        {
            _testVideoErrorResultCode = updatedResult.ResultCode.ToString();
            TestVideoState = "error";
            TestVideoErrorMessage = updatedResult.Message ?? "";
            _testVideoContentRejected = updatedResult.ResultCode == VideoToAiVideoResultCode.ContentRejected;
        }
        // The job is completed for every outcome; isLatest tells the queue whether the result was
        // already seen in the form.
        CompleteTestJob(job, updatedResult, updatedResult.ResultCode.ToString(), updatedResult.Message ?? "", isLatest);
    }

    // ── Test elapsed counter ───────────────────────────

    private void StartElapsedCounter(int startSeconds = 0)
    {
        // Any previous ticker is cancelled first. The new one counts from startSeconds on a
        // thread-pool task, incrementing once per second until its token is cancelled.
        _testElapsedCts?.Cancel();
        _testElapsedCts = new CancellationTokenSource();
        TestVideoElapsedSeconds = startSeconds;
        var token = _testElapsedCts.Token;
        _ = Task.Run(async () =>
        {
            try { while (!token.IsCancellationRequested) { await Task.Delay(1000, token); TestVideoElapsedSeconds++; } }
            catch (OperationCanceledException) { }
        }, token);
    }

    /// <summary>
    /// Clears the field only when the given CTS is still the current one, so stopping an older
    /// run's counter leaves a newer counter running.
    /// </summary>
    private void StopElapsedCounter(CancellationTokenSource? cts)
    {
        cts?.Cancel();
        if (ReferenceEquals(cts, _testElapsedCts)) _testElapsedCts = null;
    }

    // ── Test queue ───────────────────

    private AiAssetTestJob? StartTestJob(int editingLocalId)
    {
        // Jobs for existing items are found again by ItemLocalId; new forms get a snapshot of the
        // form instead, so OpenTestJob can rebuild them.
        if (_testQueue is null) return null;
        var job = _testQueue.Start(new AiAssetTestJob
        {
            TabId = AiAssetsTabId,
            Name = (NewVideoName ?? "").Trim(),
            ThumbUrl = MediaHelper?.GetVideoCoverSrc(_testInputVideo?.LocalId ?? 0) ?? "",
            ItemLocalId = editingLocalId,
            EstimatedSeconds = EstimatedGenerationTimeSeconds,
            FormSnapshot = editingLocalId > 0 ? null : BuildTestFormSnapshot(),
        });
        // The new job becomes this form's own job and any attached job is let go.
        _ownTestJob = job;
        _attachedTestJob = null;
        return job;
    }

    /// <summary>
    /// Built from the same data as a save, cover included, plus the input video id, so reopening
    /// restores the test input as well.
    /// </summary>
    private TestFormSnapshot BuildTestFormSnapshot() => new(
        Form: new VideoToAiVideoLocalEntity(BuildCreateEditVmForSave())
        {
            LastTestInputVideoLocalId = _testInputVideo?.LocalId ?? 0,
        },
        IsCloneMode: IsCloneMode);

    /// <summary>
    /// Success needs the flag and a media id. Failure code and message are stored only on failure,
    /// and a failure text key only when a code exists.
    /// </summary>
    private void CompleteTestJob(AiAssetTestJob? job, VideoToAiVideoGenerateResultLocalEntity result, string failureCode, string failureMessage, bool shownInWindow)
    {
        if (job is null || _testQueue is null) return;
        var succeeded = result is not null && result.IsSuccess && result.ResultMediaLocalId > 0;
        job.Result = result;
        job.FailureCode = succeeded ? null : failureCode;
        job.FailureMessage = succeeded ? "" : failureMessage;
        job.FailureTextKey = succeeded || string.IsNullOrEmpty(failureCode) ? null : AiFailureMessageKeys.ForOperatorTest(failureCode);
        _testQueue.Complete(job, succeeded, shownInWindow);
    }

    /// <summary>
    /// Prefers the attached job over the form's own one. Only a running job is rebound, to the
    /// saved entity's id and, when present, its name, so the later result lands on that entity.
    /// </summary>
    private void BindRunningTestJobTo(VideoToAiVideoLocalEntity entity)
    {
        var job = _attachedTestJob ?? _ownTestJob;
        if (job is null || entity is null || job.State != AiAssetTestState.Running) return;
        job.ItemLocalId = entity.LocalId;
        if (!string.IsNullOrWhiteSpace(entity.Name))
            job.Name = entity.Name;
    }

    /// <summary>
    /// Ignored while the form is open. A job for an item still in the current event reopens that
    /// item in edit mode; a job for an unsaved form is rebuilt from its snapshot and attached;
    /// anything else is traced and dismissed with the reason "open_missing".
    /// </summary>
    public void OpenTestJob(AiAssetTestJob? job)
    {
        if (job is null || ShowCreateModal) return;
        if (job.State == AiAssetTestState.Running)
            _testQueue?.LogReopenedWhileRunning(job);

        // Only active event items are searched, so an item that is not in the current event falls
        // through to the snapshot branch.
        var item = job.ItemLocalId > 0
            ? ActiveVideos.FirstOrDefault(v => v.VideoToAiVideo is not null && v.VideoToAiVideo.LocalId == job.ItemLocalId)
            : null;
        if (item is not null)
        {
            OpenEditModal(item);
            return;
        }

        if (job.FormSnapshot is TestFormSnapshot snapshot)
        {
            OpenUnsavedFormFrom(snapshot.Form, snapshot.Form.Name ?? string.Empty, snapshot.IsCloneMode);
            AttachToTestJob(job);
            return;
        }

        System.Diagnostics.Trace.WriteLine($"[AITESTQUEUE] videotoai satiri acilamadi: oge etkinlikte yok item={job.ItemLocalId} state={job.State}");
        _testQueue?.Dismiss(job, "open_missing");
    }

    /// <summary>
    /// A running job puts the form into "generating" and resumes the counter from the job's start
    /// time, e.g. a job started 42 s ago shows 42. The state is checked again because the job may
    /// finish during setup; a finished job is applied at once without preview and dismissed.
    /// </summary>
    private void AttachToTestJob(AiAssetTestJob? job)
    {
        if (job is null) return;
        _attachedTestJob = job;
        if (job.State == AiAssetTestState.Running)
        {
            TestVideoErrorMessage = ""; _testVideoContentRejected = false; _testVideoErrorResultCode = null;
            ShowResultLightbox = false;
            TestVideoResultUrl = "";
            TestVideoState = "generating";
            StartElapsedCounter((int)Math.Max(0, (DateTime.UtcNow - job.StartedAtUtc).TotalSeconds));
            // The job may have finished in the meantime; if not, wait for OnTestJobCompleted.
            if (job.State == AiAssetTestState.Running) return;
        }
        _attachedTestJob = null;
        ApplyTestJobOutcome(job, openPreview: false);
        _testQueue?.Dismiss(job, "open");
    }

    /// <summary>
    /// Acts only when the form is open and the finished job is the attached one; the result is
    /// applied with preview, and the job is marked as seen in the window.
    /// </summary>
    public void OnTestJobCompleted(AiAssetTestJob? job)
    {
        if (job is null || !ShowCreateModal || !ReferenceEquals(job, _attachedTestJob)) return;
        _attachedTestJob = null;
        ApplyTestJobOutcome(job, openPreview: true);
        job.MarkShownInWindow();
    }

    /// <summary>
    /// Stops the ticker, then shows either the result (Done with a media id) or an error. The
    /// preview opens only when requested and a URL exists.
    /// </summary>
    private void ApplyTestJobOutcome(AiAssetTestJob job, bool openPreview)
    {
        StopElapsedCounter(_testElapsedCts);
        var result = job.Result as VideoToAiVideoGenerateResultLocalEntity;
        if (job.State == AiAssetTestState.Done && result is not null && result.ResultMediaLocalId > 0)
        {
            _testResultEntity = result;
            var mediaUrl = MediaHelper?.GetVideoStreamUrl(result.ResultMediaLocalId) ?? "";
            TestVideoErrorMessage = ""; _testVideoContentRejected = false; _testVideoErrorResultCode = null;
            TestVideoResultUrl = mediaUrl;
            _testVideoResultMediaLocalId = result.ResultMediaLocalId;
            TestVideoState = "done";
            ShowResultLightbox = openPreview && !string.IsNullOrEmpty(mediaUrl);
        }
        else
        {
            _testVideoErrorResultCode = job.FailureCode;
            TestVideoErrorMessage = job.FailureMessage ?? "";
            // Failure codes are stored as result-code strings from ToString in RunTestVideo, so
            // comparing with the enum member's name detects content rejection.
            _testVideoContentRejected = job.FailureCode == nameof(VideoToAiVideoResultCode.ContentRejected);
            ShowResultLightbox = false;
            TestVideoResultUrl = "";
            TestVideoState = "error";
        }
    }

    /// <summary>
    /// Closing the tab closes an open form, which bumps the epoch so runs still in flight no longer
    /// write into it.
    /// </summary>
    public void OnTabClosed()
    {
        if (ShowCreateModal)
            CloseCreateModal();
    }

    // ── Save new video ─────────────────────────────────────────

    private VideoToAiVideoCreateEditViewModel BuildCreateEditVmForSave()
    {
        // Shared by save and the test snapshot: trimmed name, the model axes as they would be
        // saved, and then the cover selection.
        var vm = new VideoToAiVideoCreateEditViewModel
        {
            Name      = (NewVideoName ?? "").Trim(),
            Prompt    = NewVideoPrompt,
            IsPublic  = NewVideoIsPublic,
            ModelType = NewVideoModelType,
            Quality   = QualityForSave,
            Duration  = DurationForSave
        };

        ApplyCoverToCreateEditVm(vm);
        return vm;
    }

    /// <summary>
    /// Validates first and returns false on a blank name or prompt. Edit mode updates the stored
    /// entity in place and returns true even if it no longer exists. Create mode builds the item
    /// through the service and returns false if that fails. The form closes only on success.
    /// </summary>
    public async Task<bool> SaveNewVideo()
    {
        // Both flags are set before returning so both errors show at once.
        NewVideoNameError   = string.IsNullOrWhiteSpace(NewVideoName);
        NewVideoPromptError = string.IsNullOrWhiteSpace(NewVideoPrompt);

        if (NewVideoNameError || NewVideoPromptError)
            return false;

        if (IsEditMode)
        {
            var entity = _videoToAiVideoService.VideoToAiVideoRepository.GetById(_editingVideoLocalId);
            if (entity is not null)
            {
                entity.Name = NewVideoName.Trim();
                entity.Prompt = NewVideoPrompt;
                entity.IsPublic = NewVideoIsPublic;
                entity.ModelType = NewVideoModelType;
                entity.Quality = QualityForSave;
                entity.Duration = DurationForSave;
                // The cover goes onto the entity before it is persisted; a cover still waiting for
                // its upload is then handed to the service, and a running test job is bound to
                // this entity.
                ApplyCoverToEntity(entity);
                _videoToAiVideoService.VideoToAiVideoRepository.Update(entity);
                AttachPendingCoverIfNeeded(entity);
                BindRunningTestJobTo(entity);
            }
            _telemetry.Log("video_to_ai_video_edited",
                ("mode", "edit"),
                ("model_type", NewVideoModelType.ToString()),
                ("is_public", NewVideoIsPublic));
            CloseCreateModal();
            return true;
        }

        // Captured before the thread-pool hop so the background work reads a fixed snapshot of the
        // form.
        var testResultMediaLocalId = _testResultEntity?.ResultMediaLocalId ?? 0;
        var testInputVideoLocalId = _testInputVideo?.LocalId ?? 0;
        var createEditVm = BuildCreateEditVmForSave();

        VideoToAiVideoLocalEntity? createdEntity = null;
        // Creation runs on the thread pool and is awaited; the created entity is handed back
        // through the captured variable.
        await Task.Run(async () =>
        {
            var editEntityDbInfo = await _videoToAiVideoService.GenerateNewVideoToAiVideoAsync(createEditVm);
            if (editEntityDbInfo.Success && editEntityDbInfo.ResponseObject is not null)
            {
                var editEntity = editEntityDbInfo.ResponseObject;
                createdEntity = editEntity;
                // The last test output is copied onto the new item only when this form produced a
                // test result.
                if (testResultMediaLocalId > 0)
                {
                    editEntity.LastTestMediaLocalId = testResultMediaLocalId;
                    if (testInputVideoLocalId > 0) editEntity.LastTestInputVideoLocalId = testInputVideoLocalId;
                    _videoToAiVideoService.VideoToAiVideoRepository.Update(editEntity);
                }
            }
        });

        if (createdEntity is not null)
        {
            // A cover without a CloudId is handed to the service, then any still-running test job
            // is pointed at the new item.
            AttachPendingCoverIfNeeded(createdEntity);
            BindRunningTestJobTo(createdEntity);
            _telemetry.Log("video_to_ai_video_created",
                ("mode", "create"),
                ("model_type", NewVideoModelType.ToString()),
                ("is_public", NewVideoIsPublic));
        }
        else
        {
            _telemetry.Log("video_to_ai_video_create_failed",
                ("mode", "create"),
                ("model_type", NewVideoModelType.ToString()));
            return false;
        }
        CloseCreateModal();
        return true;
    }

    /// <summary>
    /// Only a pending cover without a CloudId is handed on, as entity, local id and media type; a
    /// pending video is checked before an image.
    /// </summary>
    private void AttachPendingCoverIfNeeded(VideoToAiVideoLocalEntity entity)
    {
        if (_pendingCoverVideo is not null && string.IsNullOrEmpty(_pendingCoverVideo.CloudId))
        {
            _videoToAiVideoService.AttachPendingCoverMediaCloudIdSync(
                entity,
                _pendingCoverVideo.LocalId,
                MediaType.Video);
        }
        else if (_pendingCoverImage is not null && string.IsNullOrEmpty(_pendingCoverImage.CloudId))
        {
            _videoToAiVideoService.AttachPendingCoverMediaCloudIdSync(
                entity,
                _pendingCoverImage.LocalId,
                MediaType.Image);
        }
    }

    /// <summary>
    /// Cover priority: pending video, pending image, explicit removal, then a fresh test result
    /// that already has a CloudId. If none apply, the view model's cover fields keep their
    /// defaults.
    /// </summary>
    private void ApplyCoverToCreateEditVm(VideoToAiVideoCreateEditViewModel vm)
    {
        if (_pendingCoverVideo is not null)
        {
            vm.CoverMediaLocalId = _pendingCoverVideo.LocalId;
            vm.CoverMediaCloudId = _pendingCoverVideo.CloudId ?? string.Empty;
            vm.CoverMediaType = FileType.Video;
            vm.SelectedCoverMediaOptionType = CoverMediaOptionType.Custom;
        }
        else if (_pendingCoverImage is not null)
        {
            vm.CoverMediaLocalId = _pendingCoverImage.LocalId;
            vm.CoverMediaCloudId = _pendingCoverImage.CloudId ?? string.Empty;
            vm.CoverMediaType = FileType.Image;
            vm.SelectedCoverMediaOptionType = CoverMediaOptionType.Custom;
        }
        else if (_coverExplicitlyRemoved)
        {
            vm.CoverMediaLocalId = 0;
            vm.CoverMediaCloudId = string.Empty;
            vm.CoverMediaType = FileType.Video;
            vm.SelectedCoverMediaOptionType = CoverMediaOptionType.LatestTestResult;
        }
        else if (_testResultEntity?.ResultMediaLocalId > 0 && !string.IsNullOrEmpty(_testResultEntity.ResultMediaCloudId))
        {
            vm.CoverMediaLocalId = _testResultEntity.ResultMediaLocalId;
            vm.CoverMediaCloudId = _testResultEntity.ResultMediaCloudId;
            vm.CoverMediaType = FileType.Video;
            vm.SelectedCoverMediaOptionType = CoverMediaOptionType.LatestTestResult;
        }
    }

    /// <summary>
    /// Same priority as for the view model, but with MediaType on the entity; if no branch applies,
    /// the entity keeps its existing cover.
    /// </summary>
    private void ApplyCoverToEntity(VideoToAiVideoLocalEntity entity)
    {
        if (_pendingCoverVideo is not null)
        {
            entity.CoverMediaLocalId = _pendingCoverVideo.LocalId;
            entity.CoverMediaCloudId = _pendingCoverVideo.CloudId ?? string.Empty;
            entity.CoverMediaType = MediaType.Video;
            entity.SelectedCoverMediaOptionType = CoverMediaOptionType.Custom;
        }
        else if (_pendingCoverImage is not null)
        {
            entity.CoverMediaLocalId = _pendingCoverImage.LocalId;
            entity.CoverMediaCloudId = _pendingCoverImage.CloudId ?? string.Empty;
            entity.CoverMediaType = MediaType.Image;
            entity.SelectedCoverMediaOptionType = CoverMediaOptionType.Custom;
        }
        else if (_coverExplicitlyRemoved)
        {
            entity.CoverMediaLocalId = 0;
            entity.CoverMediaCloudId = string.Empty;
            entity.CoverMediaType = MediaType.Video;
            entity.SelectedCoverMediaOptionType = CoverMediaOptionType.LatestTestResult;
        }
        else if (_testResultEntity?.ResultMediaLocalId > 0 && !string.IsNullOrEmpty(_testResultEntity.ResultMediaCloudId))
        {
            entity.CoverMediaLocalId = _testResultEntity.ResultMediaLocalId;
            entity.CoverMediaCloudId = _testResultEntity.ResultMediaCloudId;
            entity.CoverMediaType = MediaType.Video;
            entity.SelectedCoverMediaOptionType = CoverMediaOptionType.LatestTestResult;
        }
    }

    // ── Media helper ─────────────────────────────────────────────────────────

    /// <summary>Embedding page sets BlazorMediaHelperService after render.</summary>
    internal SettingsLibrary.UI.MAUI.Blazor.Services.BlazorMediaHelperService? MediaHelper { get; set; }

    // ── Event handling ────────────────────────────────────────────────────────

    private void OnServicePropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Any service property change, whatever its name, is forwarded as a refresh of all four
        // collection properties.
        OnPropertyChanged(nameof(ActiveVideos));
        OnPropertyChanged(nameof(AllVideos));
        OnPropertyChanged(nameof(DefaultVideos));
        OnPropertyChanged(nameof(FavoriteVideos));
    }

    private void OnSettingChanged(object? sender, EventArgs e)
    {
        // Every setting change re-raises all setting-backed properties, since the event does not
        // say which key changed.
        OnPropertyChanged(nameof(SurpriseEffect));
        OnPropertyChanged(nameof(FadeInSeconds));
        OnPropertyChanged(nameof(FadeOutSeconds));
        OnPropertyChanged(nameof(FadeOutStartSeconds));
        OnPropertyChanged(nameof(FadeDurationSeconds));
        OnPropertyChanged(nameof(FadeEnabled));
    }

    /// <summary>
    /// Removes the two subscriptions made in the constructor; it does not stop a running ticker or
    /// touch queued jobs.
    /// </summary>
    public void Dispose()
    {
        _videoToAiVideoService.PropertyChanged -= OnServicePropertyChanged;
        _settingsService.AnyValueChanged -= OnSettingChanged;
    }

    /// <summary>
    /// Stored on a job as its FormSnapshot for unsaved forms; OpenTestJob matches on this type to
    /// rebuild the form and its clone flag.
    /// </summary>
    private sealed record TestFormSnapshot(VideoToAiVideoLocalEntity Form, bool IsCloneMode);
}
