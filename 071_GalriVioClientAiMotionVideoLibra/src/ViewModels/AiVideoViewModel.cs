using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using GalriVio.Client.AiMotionVideoLibrary.Models.Entities;
using GalriVio.Client.AiMotionVideoLibrary.Models.ViewModels;
using GalriVio.Client.AiMotionVideoLibrary.Services;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.Models.Entities;
using GalriVio.Client.FileManagementLibrary.Interfaces;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.VideoProcessorLibrary.Interfaces;
using GalriVio.Client.VideoProcessorLibrary.Models.Entities;
using GalriVio.AiMotionVideoLibrary.Core.Models;
using GalriVio.AiMotionVideoLibrary.Core.Models.Dto;
using GalriVio.Client.AiEffectLibrary.Services;
using GalriVio.Client.AiEffectLibrary.UI.MAUI.Extensions;
using GalriVio.Client.UserDataLibrary.Services;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.AiEffectLibrary.UI.MAUI.Models;
using GalriVio.Client.MediaTransformersBaseLibrary.Services;
using GalriVio.MediaTransformersBaseLibrary.Core.Models;
using GalriVio.Client.FoundationLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.Models;

namespace GalriVio.Client.AiMotionVideoLibrary.UI.MAUI.Blazor.ViewModels;

public partial class AiVideoViewModel : ObservableObject, IDisposable
{
    private readonly AiMotionVideoService _aiMotionVideoService;
    private readonly ISettingsService _settingsService;
    private readonly ImageProcessorLocalService _imageService;
    private readonly IVideoProcessorService _videoService;
    private readonly ICaptureService _captureService;
    private readonly IFileSaveService _fileSaveService;
    private readonly IAppTelemetry _telemetry;
    private readonly AiEffectService? _aiEffectService;

    // Modal open/epoch bookkeeping.
    private bool _showBrowseModal;
    // Editor (create) modal open state.
    private bool _showCreateModal;
    /// <summary>Bumps on each editor close; late test-job updates must match the bump they were created under.</summary>
    private int _modalEpoch;
    private int _testRunToken;

    // ── Server-side AI asset operator test ──
    // Shared queue service, keyed by tab id so AI-Photo/Effect/Video jobs
    // don't collide. Queue may be null when the editor modal is hosted
    // outside the main UI (e.g. tests). One job slot per tab.
    private readonly AiAssetTestQueue? _testQueue;
    /// <summary>
    /// This id keys the job slot in the shared queue and tags telemetry. Changing it moves this tab
    /// onto a different slot.
    /// </summary>
    public const string AiAssetsTabId = "video";
    private AiAssetTestJob? _ownTestJob;
    private AiAssetTestJob? _attachedTestJob;

    // ── Editor modal state ──
    private bool _newVideoNameError;
    private bool _newVideoPromptError;
    private GenerativeImageSourceType _newVideoGenerativeSourceType = GenerativeImageSourceType.None;
    private int _selectedSourceAiEffectCoverLocalId;
    private ImageLocalEntity? _pendingCoverImage;
    private VideoLocalEntity? _pendingCoverVideo;
    // Set when the user explicitly removes the cover — lets save clear a
    // cover that was relocated server-side (operator fallback upload).
    private bool _coverExplicitlyRemoved;
    private bool _isCoverMediaImporting;
    private bool _newVideoIsPublic;

    // ── Lightbox / preview state ──
    private bool _showResultLightbox;

    // ── Test generation state (mirrors HTML testState + testResult) ──
    private bool _testVideoContentRejected;
    private string? _testVideoErrorResultCode;
    private int _testVideoElapsedSeconds;
    private CancellationTokenSource? _testElapsedCts;
    private ImageLocalEntity? _testInputImage;
    private AiMotionVideoGenerateResultLocalEntity? _testResultEntity;

    // ── Editor modal state (model picker) ──
    private AiMotionModelType _newVideoModelType;
    // Honoured only when SupportsAudio; cleared on model change.
    private bool _newVideoGenerateAudio = false;
    // Absolute minimum on the option list, so the dropdown can always carry
    // a short imported clip's exact duration.
    private const int AbsoluteMinReferenceSeconds = 2;
    // The create modal's default clip length.
    private const int DefaultDurationSeconds = 5;
    private const int ServerFallbackDurationSeconds = 5;
    // Testing flag for modal closed-source model display. Keep false until
    // server/client flags are toggled together for the target release.
    private const bool ShowClosedModelsForTesting = false;
    private bool _isCloneMode;
    private readonly AccountSettingsService? _accountSettings;
    private int _userDefaultApplyVersion;
    private string? _userDefaultTestInputCloudId;
    private bool _isResolvingDefaultTestInput;
    private bool _isTestInputUploading;
    private const string TestInputSourceUserUpload = "user_upload";
    private const string TestInputSourceDefaultSample = "default_sample";
    private const string TestInputSourceRestored = "restored";
    /// <summary>Test input came from the account's default AI test image.</summary>
    private const string TestInputSourceUserDefault = "user_default";

    private string _browseTab = "my"; // "my" | "favorites" | "editor" | "default" — swaps which source list is shown

    /// <summary>
    /// Selections are keyed by LocalId, and the set means picking the same item twice counts once.
    /// </summary>
    private readonly HashSet<int> _selectedBrowseIds = new();

    // ── Page-state back-compat surface for AssetSettingsPopupTest.html ──
    private string _newVideoName = "";
    private string _newVideoPrompt = "";
    private string _newVideoGenerativePrompt = "";

    /// <summary>Values entered in the shared interactive-prompt test editor.</summary>
    public InteractivePromptTestValues TestValues { get; } = new();

    /// <summary>The picked source AI effect's cloud id + display name.</summary>
    private string _selectedSourceAiEffectCloudId = "";
    private string _selectedSourceAiEffectName = "";

    private string _newVideoCoverUrl = "";
    private string _newVideoInputPhotoUrl = "";
    private string _testVideoState = ""; // "", "active", "success", "error"
    private string _testVideoErrorMessage = "";
    private string _testVideoResultUrl = "";
    /// <summary>
    /// Premium is the starting tier. It is replaced by a model's default only when the model
    /// changes.
    /// </summary>
    private AiMotionQuality _newVideoQuality = AiMotionQuality.Res768p;
    private int _newVideoDuration = DefaultDurationSeconds;


    /// <summary>
    /// Frame-source options offered by the editor's per-frame selectors.
    /// </summary>
    public IReadOnlyList<AiMotionFrameSourceType> AvailableFrameSourceTypes { get; } =
        new[] { AiMotionFrameSourceType.Image, AiMotionFrameSourceType.Prompt, AiMotionFrameSourceType.AiEffect };

    /// <summary>Local id of the motion video being edited; -1 when creating a new one.</summary>
    private int _editingMotionVideoLocalId = -1;

    /// <summary>
    /// A fresh editor starts with the default sample as its test input.
    /// </summary>
    private string _testInputSource = TestInputSourceDefaultSample;

    public AiVideoViewModel(
        AiMotionVideoService aiMotionVideoService,
        ISettingsService settingsService,
        ImageProcessorLocalService imageService,
        IVideoProcessorService videoService,
        IFileSaveService fileSaveService,
        IAppTelemetry telemetry,
        AccountSettingsService? accountSettings = null,
        AiEffectService? aiEffectService = null,
        AiAssetTestQueue? testQueue = null)
    {
        _accountSettings = accountSettings;
        _aiEffectService = aiEffectService;
        _testQueue = testQueue;
        _aiMotionVideoService = aiMotionVideoService;
        _settingsService = settingsService;
        _imageService = imageService;
        _videoService = videoService;
        _fileSaveService = fileSaveService;
        _telemetry = telemetry;

        // Through these handlers both services hold a reference to this instance until the
        // handlers are detached.
        _aiMotionVideoService.PropertyChanged += OnServicePropertyChanged;
        _settingsService.AnyValueChanged += OnSettingChanged;
    }

    // ── Bound collections (back the page's live UI) ──
    public ObservableCollection<AiMotionVideoCurrentEventViewModel> ActiveVideos => _aiMotionVideoService.AiMotionVideosOfCurrentEvent;
    public int PendingCount => _aiMotionVideoService.PendingActiveMotionCount;
    public int TotalCount => _aiMotionVideoService.TotalActiveMotionCount;
    public ObservableCollection<AiMotionVideoPopupViewModel> AllVideos => _aiMotionVideoService.AllLocalAiMotionVideos;
    /// <summary>
    /// The editor gallery holds only public, editor-flagged, non-default videos that exist in the
    /// cloud.
    /// </summary>
    public IEnumerable<AiMotionVideoPopupViewModel> EditorVideos => AllVideos.Where(v => v.AiMotionVideo != null && v.AiMotionVideo.IsCloudObjectExist && !v.AiMotionVideo.IsDefault && v.AiMotionVideo.IsPublic && v.AiMotionVideo.IsEditor);
    /// <summary>
    /// My videos are non-default, ready-to-use videos owned by the current user; cloud presence
    /// isn't required.
    /// </summary>
    public IEnumerable<AiMotionVideoPopupViewModel> MyVideos => AllVideos.Where(v => v.AiMotionVideo != null && !v.AiMotionVideo.IsDefault && !v.AiMotionVideo.NotReadyToUse && v.AiMotionVideo.IsOwnedByUser(AiMotionVideoService.CurrentUserId));
    public ObservableCollection<AiMotionVideoPopupViewModel> DefaultVideos => _aiMotionVideoService.DefaultAiMotionVideos;
    public ObservableCollection<AiMotionVideoPopupViewModel> FavoriteVideos => _aiMotionVideoService.FavoriteAiMotionVideos;

    // ── Master toggle ──
    public bool SurpriseEffect
    {
        // There is no backing field because the value lives in settings, so the setter raises
        // PropertyChanged itself.
        get => _settingsService.GetValue<bool>("AiMotionSurpriseActive");
        set
        {
            // Every set, changed or not, saves the setting and logs a telemetry event.
            _settingsService.SaveSettingAsync("AiMotionSurpriseActive", value);
            _telemetry.Log("surprise_effect_toggled", ("tab", AiAssetsTabId), ("enabled", value));
            OnPropertyChanged(nameof(SurpriseEffect));
        }
    }

    public bool ShowBrowseModal
    {
        get => _showBrowseModal;
        set
        {
            // Setting the same value leaves the galleries alone: SetProperty raises nothing here,
            // and SetBrowseGalleriesActive runs only on a real open or close.
            if (_showBrowseModal == value)
            {
                SetProperty(ref _showBrowseModal, value);
                return;
            }

            // The service is switched before the property notifies, so anything reacting to
            // ShowBrowseModal sees the galleries already active or inactive.
            _aiMotionVideoService.SetBrowseGalleriesActive(value);
            SetProperty(ref _showBrowseModal, value);
        }
    }

    public string BrowseTab { get => _browseTab; set => SetProperty(ref _browseTab, value); }

    public int SelectedBrowseCount => _selectedBrowseIds.Count;
    public bool IsBrowseSelected(AiMotionVideoPopupViewModel item) => _selectedBrowseIds.Contains(item.LocalId);
    public bool IsVideoAlreadyAdded(AiMotionVideoPopupViewModel item) => item.AddedToCurrentEvent;
    // ── Editor (Create Motion Video) popup ──
    public bool ShowCreateModal
    {
        get => _showCreateModal;
        set
        {
            if (SetProperty(ref _showCreateModal, value))
            {
                // The epoch advances on every open and every close. A late test-job update
                // carrying an older epoch belongs to an earlier editor session.
                _modalEpoch++;
                // Disown any attached job's UI on open/close; the shared
                // queue keeps it running under its own slot owner.
                if (_attachedTestJob is not null)
                {
                    StopElapsedCounter(_testElapsedCts);
                }

                _ownTestJob = null;
                _attachedTestJob = null;
            }
        }
    }
    public string NewVideoName
    {
        get => _newVideoName;
        set
        {
            // The name error clears only when the text really changes, but the prompt error below
            // clears on every write to the name, even an identical one.
            if (SetProperty(ref _newVideoName, value))
            {
                NewVideoNameError = false;
            }
            NewVideoPromptError = false;
        }
    }
    public bool NewVideoNameError { get => _newVideoNameError; set => SetProperty(ref _newVideoNameError, value); }
    public string NewVideoPrompt
    {
        get => _newVideoPrompt;
        set { if (SetProperty(ref _newVideoPrompt, value)) NewVideoPromptError = false; }
    }
    public bool NewVideoPromptError { get => _newVideoPromptError; set => SetProperty(ref _newVideoPromptError, value); }
    public string NewVideoGenerativePrompt
    {
        get => _newVideoGenerativePrompt;
        // The generative prompt feeds the extra-credit figure, so edits re-announce it.
        set { if (SetProperty(ref _newVideoGenerativePrompt, value)) NotifyExtraCreditsChanged(); }
    }
    /// <summary>Registered by the app once (app-side like
    /// <see cref="MediaHelper"/>): runs the generative pre-transform on the
    /// test image, returning the new local image + a prompt and a parameters
    /// string, or (null,…) when cancelled. Kept in the app so this generic
    /// library never depends on the pre-transform implementation.</summary>
    public static Func<string, ImageLocalEntity, InteractivePromptParameters,
        Task<(ImageLocalEntity? PostImage, string PostPrompt, string Parameters)>>? GenerativePreTransformRunner { get; set; }

    /// <summary>Renders the selected source AI effect on the test image for
    /// the motion test. Returns (null,…) on cancel. App-owned like
    /// <see cref="GenerativePreTransformRunner"/>.</summary>
    public static Func<string, ImageLocalEntity, InteractivePromptParameters,
        Task<(ImageLocalEntity? PostImage, string PostPrompt, string Parameters)>>? AiEffectSourceRunner { get; set; }

    /// <summary>Slots the motion-video prompt declares for the shared test
    /// editor.</summary>
    public InteractivePromptNeeds MotionTestPromptNeeds => InteractivePromptNeeds.GetNeeds(NewVideoPrompt);

    /// <summary>Slots the generative source prompt declares (only when the
    /// prompt source is picked).</summary>
    public InteractivePromptNeeds GenerativeTestPromptNeeds => IsGenerativeSourcePrompt
        ? InteractivePromptNeeds.GetNeeds(NewVideoGenerativePrompt) : new InteractivePromptNeeds();

    /// <summary>Combined test-modal surface: motion prompt, generative
    /// source prompt and frame prompts.</summary>
    public InteractivePromptNeeds TestPromptNeeds =>
        InteractivePromptTestValues.Merge(
            InteractivePromptTestValues.Merge(MotionTestPromptNeeds, GenerativeTestPromptNeeds),
            FrameTestPromptNeeds);

    /// <summary>
    /// Needs declared by the prompts of locally designed frames, so the
    /// slots they reference are offered in the test editor. Empty when the
    /// selected model doesn't support keyframes.
    /// </summary>
    public InteractivePromptNeeds FrameTestPromptNeeds
    {
        get
        {
            var combined = new InteractivePromptNeeds();
            // Frames aren't scanned when the model lacks keyframes, so slots from leftover frames
            // don't appear in the test editor.
            if (!SupportsKeyframes) return combined;
            // Only Prompt frames contribute prompt slots, and a null frame prompt counts as
            // empty.
            foreach (MotionInputMediaItem frame in AllFrames().Where(f => f.FrameSourceType == AiMotionFrameSourceType.Prompt))
            {
                // Each frame's needs are folded into the running set, which starts empty.
                combined = InteractivePromptTestValues.Merge(
                    combined,
                    InteractivePromptNeeds.GetNeeds(frame.FramePrompt ?? ""));
            }
            return combined;
        }
    }
    public GenerativeImageSourceType NewVideoGenerativeSourceType
    {
        get => _newVideoGenerativeSourceType;
        set
        {
            // The three Is* flags are computed from this field, so each is raised by hand. The
            // source choice also re-announces extra credits.
            if (SetProperty(ref _newVideoGenerativeSourceType, value))
            {
                OnPropertyChanged(nameof(IsGenerativeSourcePrompt));
                OnPropertyChanged(nameof(IsGenerativeSourceAiEffect));
                OnPropertyChanged(nameof(IsGenerativeSourceNone));
                NotifyExtraCreditsChanged();
            }
        }
    }
    public bool IsGenerativeSourcePrompt => _newVideoGenerativeSourceType == GenerativeImageSourceType.Prompt;
    public bool IsGenerativeSourceAiEffect => _newVideoGenerativeSourceType == GenerativeImageSourceType.AiEffect;
    public bool IsGenerativeSourceNone => _newVideoGenerativeSourceType == GenerativeImageSourceType.None;
    /// <summary>
    /// This lists every enum value, None included, in declaration order.
    /// </summary>
    public IEnumerable<GenerativeImageSourceType> AvailableGenerativeSourceTypes =>
        (GenerativeImageSourceType[])Enum.GetValues(typeof(GenerativeImageSourceType));

    public string SelectedSourceAiEffectCloudId
    {
        get => _selectedSourceAiEffectCloudId;
        private set
        {
            if (SetProperty(ref _selectedSourceAiEffectCloudId, value))
            {
                OnPropertyChanged(nameof(HasSelectedSourceAiEffect));
            }
        }
    }
    public string SelectedSourceAiEffectName { get => _selectedSourceAiEffectName; private set => SetProperty(ref _selectedSourceAiEffectName, value); }
    public int SelectedSourceAiEffectCoverLocalId { get => _selectedSourceAiEffectCoverLocalId; private set => SetProperty(ref _selectedSourceAiEffectCoverLocalId, value); }
    public bool HasSelectedSourceAiEffect => !string.IsNullOrEmpty(SelectedSourceAiEffectCloudId);

    /// <summary>Called after the picker saves (empty args = cleared source).</summary>
    public void SetSourceAiEffect(string? cloudId, string? name, int coverLocalId)
    {
        // Null ids and names become "", which makes HasSelectedSourceAiEffect false. The cover id
        // is stored as given, even when the source is cleared.
        SelectedSourceAiEffectCloudId = cloudId ?? "";
        SelectedSourceAiEffectName = name ?? "";
        SelectedSourceAiEffectCoverLocalId = coverLocalId;
        // Source-AI-effect charge toggles with whether an effect is picked.
        NotifyExtraCreditsChanged();
    }
    // URL strings the page's HTML/Razor still binds against for the asset tile preview.
    public string NewVideoCoverUrl { get => _newVideoCoverUrl; set { if (SetProperty(ref _newVideoCoverUrl, value)) OnPropertyChanged(nameof(NewVideoCoverPosterUrl)); } }
    /// <summary>Cover thumbnail URL when the cover is a video entity (the
    /// page binds it to a muted autoplay &lt;video&gt; poster).</summary>
    public string NewVideoCoverPosterUrl => _pendingCoverVideo?.LocalId > 0
        ? MediaHelper?.GetVideoCoverSrc(_pendingCoverVideo.LocalId) ?? "" : "";
    /// <summary>True when the pending cover is a video — the adjust/crop
    /// button is image-only, so video covers hide it.</summary>
    public bool NewVideoCoverIsVideo => _pendingCoverVideo != null;

    /// <summary>True when either flavor of cover media is attached.</summary>
    public bool HasCoverMedia => _pendingCoverImage != null || _pendingCoverVideo != null;

    public bool IsCoverMediaImporting
    {
        get => _isCoverMediaImporting;
        set => SetProperty(ref _isCoverMediaImporting, value);
    }

    public bool NewVideoIsPublic { get => _newVideoIsPublic; set => SetProperty(ref _newVideoIsPublic, value); }
    public string NewVideoInputPhotoUrl { get => _newVideoInputPhotoUrl; set => SetProperty(ref _newVideoInputPhotoUrl, value); }

    /// <summary>Orientation and aspect style for the editor's input photo —
    /// the tile/modal preview sizes to the photo's own orientation instead
    /// of rendering it squished into the 9:16 tile.</summary>
    public string PreviewInputOrientation => _testInputImage.PreviewOrientation();
    public string PreviewInputAspectStyle => _testInputImage.PreviewAspectStyle();

    // ── Lightbox / preview state ──
    public bool ShowResultLightbox { get => _showResultLightbox; set => SetProperty(ref _showResultLightbox, value); }

    // ── Test generation state ──
    public string TestVideoState { get => _testVideoState; set => SetProperty(ref _testVideoState, value); }
    public string TestVideoErrorMessage { get => _testVideoErrorMessage; set => SetProperty(ref _testVideoErrorMessage, value); }
    public bool TestVideoErrorIsContentFiltered => _testVideoContentRejected;

    /// <summary>Resolved modal text key for the test's last failure code;
    /// empty when no code arrived.</summary>
    public string TestVideoErrorKey
    {
        get
        {
            // With no failure code the key is empty, so the page can hide the friendly line. A
            // pre-transform failure passed with "" lands here too.
            if (string.IsNullOrEmpty(_testVideoErrorResultCode))
            {
                return "";
            }
            // The modal is an operator tool, so it uses the operator-test wording.
            return AiFailureMessageKeys.ForOperatorTest(_testVideoErrorResultCode);
        }
    }

    /// <summary>True when the test's last failure code is provider-fault
    /// class — the raw provider detail is shown alongside the friendly key
    /// then.</summary>
    public bool TestVideoErrorShowsProviderDetail =>
        !string.IsNullOrEmpty(_testVideoErrorResultCode)
        && AiFailureMessageKeys.IsProviderFault(AiFailureMessageKeys.ForResultCode(_testVideoErrorResultCode));

    /// <summary>Funnel for every pre-transform failure the test flow can hit.
    /// `failureCode` is the classifier's fixed key ("" = generic).</summary>
    private void SetPreTransformTestError(string failureCode)
    {
        // The failure code and content-rejected flag are set before the state flips to "error",
        // because TestVideoErrorKey, TestVideoErrorShowsProviderDetail and
        // TestVideoErrorIsContentFiltered raise no notifications of their own. They are read when
        // the state change re-renders. The message is cleared so only the key-based text shows,
        // and "ContentRejected" must match exactly, case included.
        _testVideoErrorResultCode = failureCode;
        TestVideoErrorMessage = "";
        _testVideoContentRejected = failureCode == "ContentRejected";
        TestVideoState = "error";
    }
    public string TestVideoResultUrl { get => _testVideoResultUrl; set => SetProperty(ref _testVideoResultUrl, value); }
    public int TestVideoElapsedSeconds { get => _testVideoElapsedSeconds; set => SetProperty(ref _testVideoElapsedSeconds, value); }

    // ── Model selection ──
    public AiMotionModelType NewVideoModelType
    {
        get => _newVideoModelType;
        set
        {
            if (SetProperty(ref _newVideoModelType, value))
            {
                // Snap quality to this model's real default.
                _newVideoQuality = DefaultQualityFor(value);
                if (!SelectedModel.SupportsAudio)
                {
                    // Audio is dropped when the new model can't produce it, so a stale true never
                    // reaches a model without audio. It is left as is when the new model supports
                    // audio.
                    _newVideoGenerateAudio = false;
                }
                // The snap runs after quality and audio are settled, so the duration is fitted to
                // the new model at its new tier.
                SnapDurationToModel();
                NotifyModelAxesChanged();
            }
        }
    }

    public AiMotionQuality NewVideoQuality
    {
        get => _newVideoQuality;
        set
        {
            if (SetProperty(ref _newVideoQuality, value))
            {
                SnapDurationToModel();
                NotifyModelAxesChanged();
            }
        }
    }

    /// <summary>Quality tiers the selected model ships (registry-driven;
    /// empty for single-resolution models → dropdown hidden).</summary>
    public IReadOnlyList<AiMotionQuality> AvailableQualities =>
        AiMotionModel.GetAvailableQualities(_newVideoModelType);

    /// <summary>
    /// An empty tier list hides the quality dropdown.
    /// </summary>
    public bool HasQualityOptions => AvailableQualities.Count > 0;

    /// <summary>Provider tier → resolution label (never the tier code itself).</summary>
    public static string GetQualityDisplayName(AiMotionQuality q) => q switch
    {
        AiMotionQuality.Res480p => "480p",
        AiMotionQuality.Res720p => "720p",
        AiMotionQuality.Res768p => "768p",
        AiMotionQuality.Res1080p => "1080p",
        _ => string.Empty
    };

    /// <summary>
    /// The model's real default tier: the tier the model resolves for an
    /// unspecified quality when it is one of the model's tiers, otherwise
    /// the model's first tier.
    /// </summary>
    private static AiMotionQuality DefaultQualityFor(AiMotionModelType type)
    {
        var available = AiMotionModel.GetAvailableQualities(type);
        if (available.Length == 0)
        {
            // No tier choices at all — the server still resolves a valid tier.
            return AiMotionQuality.Default;
        }

        // For example, if a model offers [High, Pro] and resolves Default to Premium, the result
        // is High, its first tier. If it resolves Default to Pro, Pro is kept.
        var baseDefault = AiMotionModel.GetAiMotionModel(type, AiMotionQuality.Default).Quality;
        return Array.IndexOf(available, baseDefault) >= 0 ? baseDefault : available[0];
    }

    /// <summary>
    /// "Generate synced audio" toggle — availability lives in the model
    /// (<see cref="AiMotionModel.SupportsAudio"/>).
    /// </summary>
    public bool NewVideoGenerateAudio
    {
        get => _newVideoGenerateAudio;
        // Turning audio on or off re-announces duration pricing.
        set { if (SetProperty(ref _newVideoGenerateAudio, value)) NotifyDurationPricingChanged(); }
    }

    // ── Reference video state ──
    /// <summary>Whether the selected model needs a reference video.</summary>
    public bool RequiresReferenceVideo => SelectedModel.RequiresReferenceVideo;
    public bool HasReferenceVideo => _referenceVideo != null;
    public int ReferenceVideoLocalId => _referenceVideo?.LocalId ?? 0;
    public string ReferenceVideoCloudId => _referenceVideo?.CloudId ?? string.Empty;
    /// <summary>Measured length (0 when unknown) — drives the resulting-
    /// duration badge and the min-length enforcement.</summary>
    public double ReferenceVideoSeconds => _referenceVideo?.Duration.TotalSeconds ?? 0;

    /// <summary>
    /// Stream URL for the page's &lt;video src&gt;; empty when no
    /// reference video is set.
    /// </summary>
    public string ReferenceVideoUrl => _referenceVideo?.LocalId > 0
        ? MediaHelper?.GetVideoStreamUrl(_referenceVideo.LocalId) ?? "" : "";
}
