/*
 * Drives an AI effects tab: browsing effect galleries and adding selected effects to the current
 * event, and a create, edit or clone modal that collects provider, quality, prompt, reference,
 * background and cover settings, runs test generations, and saves the effect through
 * AiEffectService. Most form state lives in private fields. _cloneSourceLocalId decides the save
 * path: -1 means a new effect, a positive id means edit when CloneModalIsEditMode is set, and a
 * copy otherwise. Tests and saves first wait, for a bounded time, for editor images to get a
 * CloudId, and uploads that are still pending are attached after saving. Each test run is guarded
 * by _testRunToken and _modalEpoch, so only the latest run of the current modal session updates
 * visible state. When an AiAssetTestQueue is supplied, each run is also tracked as a job that can
 * be reopened later. MediaHelper must be set by the host, because every media URL here comes from
 * it and is "" while it is null.
 */
using GalriVio.AiEffectLibrary.Core.Enums;
using GalriVio.AiEffectLibrary.Core.Models;
using GalriVio.AiEffectLibrary.Core.Models.Api;
using GalriVio.AiEffectLibrary.Core.Models.Dto;
using GalriVio.Client.AiEffectLibrary.Models.Entities;
using GalriVio.Client.AiEffectLibrary.Models.ViewModels;
using GalriVio.Client.AiEffectLibrary.Services;
using GalriVio.Client.AiEffectLibrary.UI.MAUI.Models;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.FileManagementLibrary.Helpers;
using GalriVio.Client.FileManagementLibrary.Interfaces;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.LocalizationLibrary.UI.MAUI.Services;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.Entities;
using GalriVio.Client.MediaTransformersBaseLibrary.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Models;
using GalriVio.Client.UserDataLibrary.Services;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Repositories;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui.Storage;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using GalriVio.Client.AiEffectLibrary.UI.MAUI.Extensions;
using GalriVio.UserDataLibrary.Core.Models.Dto;

namespace GalriVio.Client.AiEffectLibrary.UI.MAUI.Blazor.ViewModels;

/// <summary>
/// Raises property changes through ObservableObject. The constructor subscribes to service and
/// settings events, so Dispose must be called to unsubscribe them and to switch off the browse
/// galleries if the browse modal is still open.
/// </summary>
public class AiEffectsViewModel : ObservableObject, IDisposable
{
    private readonly AiEffectService                    _aiEffectService;
    private readonly ISettingsService                   _settingsService;
    private readonly ImageProcessorLocalService         _imageService;
    private readonly IFileSaveService                   _fileSaveService;
    private readonly IAppTelemetry                      _telemetry;
    /// <summary>
    /// Optional. While it is null, ApplyUserDefaultTestInputAsync returns at once,
    /// CanSaveTestInputAsDefault is false and SaveTestInputAsDefaultAsync returns false, so the
    /// per-user default test input feature is disabled.
    /// </summary>
    private readonly AccountSettingsService?            _accountSettings;
    /// <summary>
    /// Optional. While it is null, StartTestJob returns null, CompleteTestJob returns early and no
    /// queued job is found when a modal opens, so tests still run but are not tracked as jobs.
    /// </summary>
    private readonly AiAssetTestQueue?                  _testQueue;

    // ── Shared state ──
    private bool _showBrowseModal;
    /// <summary>
    /// Set only when the browse modal is opened in picker mode. PickEffect reads it before
    /// CloseBrowseModal clears it.
    /// </summary>
    private Action<AiEffectPopupViewModel>? _onEffectPicked;

    /// <summary>
    /// Used as the TabId of every test job this view model starts, and as the key for FindLatest
    /// when an effect's modal is reopened.
    /// </summary>
    public const string AiAssetsTabId = "effects";

    /// <summary>
    /// Job started by this instance's own latest test run. StartTestJob sets it, and every change
    /// of ShowCreateModal clears it.
    /// </summary>
    private AiAssetTestJob? _ownTestJob;
    /// <summary>
    /// A job the modal is showing after it was reopened while that job was running.
    /// BindRunningTestJobTo prefers it over _ownTestJob, and OnTestJobCompleted only reacts to this
    /// job.
    /// </summary>
    private AiAssetTestJob? _attachedTestJob;

    public AiEffectsViewModel(AiEffectService aiEffectService, ISettingsService settingsService,
        ImageProcessorLocalService imageService, IFileSaveService fileSaveService,
        IAppTelemetry telemetry, AccountSettingsService? accountSettings = null,
        AiAssetTestQueue? testQueue = null)
    {
        _accountSettings = accountSettings;
        _testQueue = testQueue;
        _aiEffectService = aiEffectService;
        _settingsService = settingsService;
        _imageService = imageService;
        _fileSaveService = fileSaveService;
        _telemetry = telemetry;

        // Any service property change re-raises the five collection properties (see
        // OnServicePropertyChanged), and any settings change re-raises SurpriseEffect. Dispose
        // removes both handlers.
        _aiEffectService.PropertyChanged += OnServicePropertyChanged;
        _settingsService.AnyValueChanged += OnSettingChanged;
    }

    // ── Active Effects MODAL ──

    public ObservableCollection<AiEffectCurrentEventViewModel> ActiveEffects => _aiEffectService.AiEffectsOfCurrentEvent;
    public int PendingCount => _aiEffectService.PendingActiveEffectCount;
    public int TotalCount => _aiEffectService.ActiveEffectTotalCount;

    public int PendingEditorCount => _aiEffectService.PendingEditorEffectCount;
    public int EditorTotalCount => _aiEffectService.EditorEffectTotalCount;
    public int PendingMyCount => _aiEffectService.PendingMyEffectCount;
    public int MyTotalCount => _aiEffectService.MyEffectTotalCount;
    public int PendingDefaultCount => _aiEffectService.PendingDefaultEffectCount;
    public int DefaultTotalCount => _aiEffectService.DefaultEffectTotalCount;

    public bool EditorEffectsLoaded => _aiEffectService.EditorEffectsLoaded;
    public bool MyEffectsLoaded => _aiEffectService.MyEffectsLoaded;
    public bool DefaultEffectsLoaded => _aiEffectService.DefaultEffectsLoaded;

    /// <summary>Aktif alt tabın efektleri henüz yüklenmediyse false döner.</summary>
    public bool CurrentBrowseTabLoaded => BrowseTab switch
    {
        "editor" => EditorEffectsLoaded,
        "my" => MyEffectsLoaded,
        "defaults" => DefaultEffectsLoaded,
        _ => true
    };

    /// <summary>Aktif alt tabda gerçekten kaç efekt olduğu — "Select All" sınırı.</summary>
    public int CurrentBrowseTabTotalCount => BrowseTab switch
    {
        "editor" => EditorTotalCount,
        "my" => MyTotalCount,
        "defaults" => DefaultTotalCount,
        "favorites" => FavoriteEffects.Count,
        _ => 0
    };

    /// <summary>
    /// These return the service's own collections and keep no copy, so a change made in the service
    /// is seen here at once.
    /// </summary>
    public ObservableCollection<AiEffectPopupViewModel> EditorEffects => _aiEffectService.EditorAiEffects;
    public ObservableCollection<AiEffectPopupViewModel> MyEffects => _aiEffectService.MyAiEffects;
    public ObservableCollection<AiEffectPopupViewModel> FavoriteEffects => _aiEffectService.FavoriteAiEffects;
    public ObservableCollection<AiEffectPopupViewModel> DefaultEffects => _aiEffectService.DefaultAiEffects;

    /// <summary>
    /// The value is read from the settings service on every get. The setter writes the setting,
    /// logs telemetry and raises the change itself. OnSettingChanged also raises it whenever any
    /// setting changes.
    /// </summary>
    public bool SurpriseEffect
    {
        get => _settingsService.GetValue<bool>("AiEffectSurpriseActive");
        set
        {
            // The task returned by SaveSettingAsync is not awaited, so the setter returns before
            // the save completes.
            _settingsService.SaveSettingAsync("AiEffectSurpriseActive", value);
            _telemetry.Log("surprise_effect_toggled", ("tab", "effect"), ("enabled", value));
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The service is told to switch the browse galleries on or off only when the value actually
    /// changes. Setting the same value again only goes through SetProperty, which then raises
    /// nothing.
    /// </summary>
    public bool ShowBrowseModal
    {
        get => _showBrowseModal;
        set
        {
            if (_showBrowseModal != value)
            {
                _aiEffectService.SetBrowseGalleriesActive(value);
                SetProperty(ref _showBrowseModal, value);
            }
            else
            {
                SetProperty(ref _showBrowseModal, value);
            }
        }
    }

    /// <summary>
    /// The switches above recognise "editor", "my", "defaults" and "favorites". Any other value
    /// reports the tab as loaded with a total of 0. OpenBrowseModalInternal resets the tab to
    /// "editor" on every open.
    /// </summary>
    public string BrowseTab { get => _browseTab; set => SetProperty(ref _browseTab, value); }
    private string _browseTab = "editor";

    /// <summary>Modal bir efekt seçmek için (seçim modunda) açıldıysa true.</summary>
    public bool IsPickerMode { get; private set; }

    /// <summary>
    /// Holds the LocalIds of the cards selected in the browse modal. As a set it cannot hold
    /// duplicates. Opening the modal, closing it and deleting from the library all clear it.
    /// </summary>
    private readonly HashSet<int> _selectedBrowseIds = new();

    public int SelectedBrowseCount => _selectedBrowseIds.Count;

    /// <summary>
    /// Selection is matched by LocalId, so two view model instances for the same effect count as
    /// the same selection.
    /// </summary>
    public bool IsBrowseSelected(AiEffectPopupViewModel item) => _selectedBrowseIds.Contains(item.LocalId);

    /// <summary>Efektin o an etkinliğe eklenmiş olup olmadığı.</summary>
    public bool IsEffectAlreadyAdded(AiEffectPopupViewModel item) => item.AddedToCurrentEvent;

    // ── Create modal ──

    public bool ShowCreateModal
    {
        get => _showCreateModal;
        set
        {
            // Runs only when the value actually changes, on both open and close. Incrementing
            // _modalEpoch makes Alive() false for every run already in flight, so late results
            // update only the queue and not this window. Example: a run starts at epoch 3 and the
            // modal is closed, making it 4; when the result arrives it is passed to
            // CompleteTestJob with shownInWindow false.
            if (SetProperty(ref _showCreateModal, value))
            {
                _modalEpoch++;
                if (_attachedTestJob != null)
                {
                    // Only an attached job's counter is stopped here. A run of this instance's own
                    // stops its counter itself when it completes.
                    StopElapsedCounter(_testElapsedCts);
                }
                _ownTestJob = null;
                _attachedTestJob = null;
            }
        }
    }
    private bool _showCreateModal;

    /// <summary>
    /// Counts modal open and close transitions. RunTestEffectCore captures it at start to detect
    /// that the session has ended.
    /// </summary>
    private int _modalEpoch;
    /// <summary>
    /// Incremented by each RunTestEffectCore call. A run updates the window only while its captured
    /// value is still the latest.
    /// </summary>
    private int _testRunToken;
    private bool _newEffectNameError;

    public string NewEffectName
    {
        get => _newEffectName;
        // A change to the name clears the name validation flag that SaveEffect set.
        set { if (SetProperty(ref _newEffectName, value)) NewEffectNameError = false; NewEffectPromptError = false; }
    }
    private string _newEffectName = "";

    public bool NewEffectNameError
    {
        get => _newEffectNameError;
        set => SetProperty(ref _newEffectNameError, value);
    }

    /// <summary>
    /// Fixed list of style choices shown by the form. GetStyleLabel supplies their captions.
    /// </summary>
    public IReadOnlyList<AiEffectStyle> StyleOptions { get; } = new[]
    {
        AiEffectStyle.Stylized, AiEffectStyle.UltraHDStylized, AiEffectStyle.Realistic
    };

    /// <summary>
    /// On a real change, the quality is coerced into the new provider's tier set before the
    /// dependent properties are raised. This way bindings that read QualityOptions already see a
    /// matching quality value.
    /// </summary>
    public AiEffectProvider NewEffectProvider
    {
        get => _newEffectProvider;
        set
        {
            if (SetProperty(ref _newEffectProvider, value))
            {
                NewEffectQuality = CoerceQualityForProvider(value, _newEffectQuality);
                OnPropertyChanged(nameof(AiProviders));
                OnPropertyChanged(nameof(QualityOptions));
                OnPropertyChanged(nameof(QualitySectionLabelKey));
                OnPropertyChanged(nameof(QualitySectionHintKey));
                OnPropertyChanged(nameof(NewEffectRetiredProviderWarningVisible));
                OnPropertyChanged(nameof(NewEffectQualityVisible));
                OnPropertyChanged(nameof(NewEffectReferenceOriginalVisible));
                OnPropertyChanged(nameof(NewEffectStyleVisible));
                OnPropertyChanged(nameof(NewEffectGenderDetectionVisible));
                OnPropertyChanged(nameof(NewEffectGoogleImageSearchVisible));
                OnPropertyChanged(nameof(NewEffectFaceSwapVisible));
                OnPropertyChanged(nameof(NewEffectAdvancedOptionsVisible));
                OnPropertyChanged(nameof(NewEffectMaxRefImages));
                OnPropertyChanged(nameof(NewEffectRefImagesVisible));
                OnPropertyChanged(nameof(NewEffectCanAddRefImage));
                // The search options are visible only for two providers. They are switched off
                // here, so a value set under a previous provider is not carried into a test or
                // save while it is hidden.
                if (!NewEffectGoogleImageSearchVisible)
                {
                    NewEffectGoogleSearch = false;
                    NewEffectImageSearch = false;
                }
                // Runs after the limits have changed. Example: switching from a provider allowing
                // 14 references to one allowing 2, with 5 images attached, keeps the first 2 and
                // drops the rest.
                TrimRefImagesToLimit();
            }
        }
    }
    /// <summary>
    /// Same default provider that OpenCreateModal assigns.
    /// </summary>
    private AiEffectProvider _newEffectProvider = AiEffectProvider.GptImage25Flare;

    public AiEffectQuality NewEffectQuality
    {
        get => _newEffectQuality;
        set => SetProperty(ref _newEffectQuality, value);
    }
    private AiEffectQuality _newEffectQuality = AiEffectQuality.QualityLow;

    /// <summary>
    /// The quality section is shown only for providers in one of the two tier families. Other
    /// providers keep whatever quality is stored.
    /// </summary>
    public bool NewEffectQualityVisible => ProviderHasTiers(NewEffectProvider);

    private static bool IsGptImage25Family(AiEffectProvider p) =>
        p is AiEffectProvider.GptImage25Flare or AiEffectProvider.GptImage25Sunburst;
    private static bool IsNanoBananaTierFamily(AiEffectProvider p) =>
        p is AiEffectProvider.NanoBanana2 or AiEffectProvider.NanoBananaPro
          or AiEffectProvider.NanoBananaV21;
    /// <summary>
    /// True for both the resolution-tier family and the effort-tier family.
    /// CoerceQualityForProvider and NewEffectQualityVisible both rely on it.
    /// </summary>
    private static bool ProviderHasTiers(AiEffectProvider p) =>
        IsNanoBananaTierFamily(p) || IsGptImage25Family(p);

    /// <summary>Sağlayıcı değişince seçili kalite yeni ailenin kümesinde
    /// yoksa en yakın eşdeğerine eşlenir.</summary>
    private static AiEffectQuality CoerceQualityForProvider(AiEffectProvider provider, AiEffectQuality current)
    {
        // A provider without tiers keeps the current value unchanged. Worked round trip: Quality2K
        // under NanoBanana2 becomes QualityMedium when switched to GptImage25Flare, and
        // QualityMedium switched back to NanoBanana2 becomes Quality2K.
        if (!ProviderHasTiers(provider)) return current;
        if (IsGptImage25Family(provider))
        {
            // For the effort family, the resolution tiers map to the nearest effort tier: Quality2K →
            // QualityMedium, Quality4K → QualityHigh, anything else (Quality1K, NotSelected) → QualityLow.
            if (EffortTiers.Contains(current)) return current;
            return current switch
            {
                AiEffectQuality.Quality2K => AiEffectQuality.QualityMedium,
                AiEffectQuality.Quality4K => AiEffectQuality.QualityHigh,
                _ => AiEffectQuality.QualityLow
            };
        }
        // For the resolution family: QualityMedium → Quality2K; QualityHigh, QualityXHigh or QualityMax → Quality4K;
        // QualityLow or NotSelected → Quality1K. So Quality4K → QualityHigh → Quality4K round-trips.
        if (ResolutionTiers.Contains(current)) return current;
        return current switch
        {
            AiEffectQuality.QualityMedium => AiEffectQuality.Quality2K,
            AiEffectQuality.QualityHigh or AiEffectQuality.QualityXHigh or AiEffectQuality.QualityMax => AiEffectQuality.Quality4K,
            _ => AiEffectQuality.Quality1K
        };
    }

    /// <summary>
    /// These arrays serve twice: as the options QualityOptions offers, and as the membership sets
    /// that decide whether coercion is needed.
    /// </summary>
    private static readonly AiEffectQuality[] ResolutionTiers =
        { AiEffectQuality.Quality1K, AiEffectQuality.Quality2K, AiEffectQuality.Quality4K };
    private static readonly AiEffectQuality[] EffortTiers =
        { AiEffectQuality.QualityLow, AiEffectQuality.QualityMedium, AiEffectQuality.QualityHigh, AiEffectQuality.QualityXHigh, AiEffectQuality.QualityMax };

    /// <summary>
    /// Every provider outside the GptImage25 family gets the resolution keys, including providers
    /// without tiers, whose section is hidden anyway.
    /// </summary>
    public string QualitySectionLabelKey => IsGptImage25Family(NewEffectProvider) ? "QualityTier" : "Resolution";
    public string QualitySectionHintKey => IsGptImage25Family(NewEffectProvider) ? "QualityTierHint" : "ResolutionHint";

    /// <summary>
    /// Returns the shared static arrays themselves, not copies.
    /// </summary>
    public IReadOnlyList<AiEffectQuality> QualityOptions =>
        IsGptImage25Family(NewEffectProvider) ? EffortTiers : ResolutionTiers;

    /// <summary>
    /// Values not listed fall back to the enum name. For example, NotSelected is shown as
    /// "NotSelected".
    /// </summary>
    public string GetQualityLabel(AiEffectQuality q) => q switch
    {
        AiEffectQuality.Quality1K => "1K",
        AiEffectQuality.Quality2K    => "2K",
        AiEffectQuality.Quality4K     => "4K",
        AiEffectQuality.QualityLow       => "Low",
        AiEffectQuality.QualityMedium    => "Medium",
        AiEffectQuality.QualityHigh      => "High",
        AiEffectQuality.QualityXHigh     => "XHigh",
        AiEffectQuality.QualityMax       => "Max",
        _ => q.ToString()
    };

    /// <summary>
    /// Unlisted providers are shown by their enum name, so a new provider still shows a caption
    /// before it gets an entry here.
    /// </summary>
    public string GetProviderDisplayName(AiEffectProvider provider) => provider switch
    {
        AiEffectProvider.NanoBanana           => "Nano Banana",
        AiEffectProvider.NanoBanana2       => "Nano Banana 2",
        AiEffectProvider.NanoBanana2Lite   => "Nano Banana 2 Lite",
        AiEffectProvider.NanoBananaV21     => "Nano Banana 2.1",
        AiEffectProvider.NanoBananaPro         => "Nano Banana Pro",
        AiEffectProvider.GptImage2           => "GPT Image 2",
        AiEffectProvider.GptImage25Flare    => "GPT Image 2.5 Flare",
        AiEffectProvider.GptImage25Sunburst => "GPT Image 2.5 Sunburst",
        _ => provider.ToString()
    };

    public string GetProviderDescription(AiEffectProvider provider)
    {
        // Maps each known provider to a localization key in the "Settings" category.
        var key = provider switch
        {
            AiEffectProvider.NanoBanana           => "ProviderDescNanoBanana",
            AiEffectProvider.NanoBanana2       => "ProviderDescNanoBanana2",
            AiEffectProvider.NanoBanana2Lite   => "ProviderDescNanoBanana2Lite",
            AiEffectProvider.NanoBananaV21     => "ProviderDescNanoBananaV21",
            AiEffectProvider.NanoBananaPro         => "ProviderDescNanoBananaPro",
            AiEffectProvider.GptImage2           => "ProviderDescGptImage2",
            AiEffectProvider.GptImage25Flare    => "ProviderDescGptImage25Flare",
            AiEffectProvider.GptImage25Sunburst => "ProviderDescGptImage25Sunburst",
            _ => null
        };
        // An unknown provider has no key, and the method then returns "" without a lookup.
        return key != null ? LocalizationService.GetValue(key, category: "Settings") : "";
    }

    /// <summary>(EstimatedGenerationTimeSeconds, RequiredTestCredits, RequiredCredits)</summary>
    public (int EstimatedGenerationTimeSeconds, int RequiredTestCredits, int RequiredCredits) GetProviderModelInfo(AiEffectProvider provider)
        => GetProviderModelInfo(provider, NewEffectQuality);

    public (int EstimatedGenerationTimeSeconds, int RequiredTestCredits, int RequiredCredits) GetProviderModelInfo(
        AiEffectProvider provider, AiEffectQuality quality)
    {
        // NotSelected is estimated as Quality1K, the same default the form uses when it loads an
        // effect.
        var q = quality == AiEffectQuality.NotSelected ? AiEffectQuality.Quality1K : quality;
        // A throwaway create/edit view model is built only to read its Model's time and credit
        // figures. No field of this class changes.
        var vm = new AiEffectCreateEditViewModel { Provider = provider, Quality = q };
        return (vm.Model.EstimatedGenerationTimeSeconds, vm.Model.RequiredTestCredits, vm.Model.RequiredCredits);
    }

    public bool CloneModalIsEditMode { get; private set; }
    /// <summary>
    /// Both modes need a real source id. After OpenCreateModal sets -1, IsEditMode and IsCloneMode
    /// are both false.
    /// </summary>
    public bool IsEditMode => _cloneSourceLocalId > 0 && CloneModalIsEditMode;
    public bool IsCloneMode => _cloneSourceLocalId > 0 && !CloneModalIsEditMode;

    public bool NewEffectFaceSwap
    {
        get => _newEffectFaceSwap;
        set => SetProperty(ref _newEffectFaceSwap, value);
    }
    private bool _newEffectFaceSwap;

    public bool NewEffectReferenceOriginal
    {
        get => _newEffectReferenceOriginal;
        set
        {
            // A change raises the two visibility properties that were listed as depending on this
            // option.
            if (SetProperty(ref _newEffectReferenceOriginal, value))
            {
                OnPropertyChanged(nameof(NewEffectStyleVisible));
                OnPropertyChanged(nameof(NewEffectGenderDetectionVisible));
            }
        }
    }
    private bool _newEffectReferenceOriginal;

    public AiEffectStyle NewEffectStyle
    {
        get => _newEffectStyle;
        set => SetProperty(ref _newEffectStyle, value);
    }
    private AiEffectStyle _newEffectStyle = AiEffectStyle.Stylized;

    public bool NewEffectGenderDetection
    {
        get => _newEffectGenderDetection;
        set => SetProperty(ref _newEffectGenderDetection, value);
    }
    private bool _newEffectGenderDetection;

    public bool NewEffectGoogleSearch
    {
        get => _newEffectGoogleSearch;
        set => SetProperty(ref _newEffectGoogleSearch, value);
    }
    private bool _newEffectGoogleSearch;

    public bool NewEffectImageSearch
    {
        get => _newEffectImageSearch;
        set => SetProperty(ref _newEffectImageSearch, value);
    }
    private bool _newEffectImageSearch;

    /// <summary>
    /// Maximum number of reference images per provider. A provider not listed gets 0, which hides
    /// the section and makes AddNewEffectRefImage ignore every add.
    /// </summary>
    public int NewEffectMaxRefImages => NewEffectProvider switch
    {
        AiEffectProvider.NanoBanana            => 2,
        AiEffectProvider.NanoBanana2       => 6,
        AiEffectProvider.NanoBanana2Lite   => 14,
        AiEffectProvider.NanoBananaV21     => 6,
        AiEffectProvider.NanoBananaPro         => 8,
        AiEffectProvider.GptImage2           => 6,
        AiEffectProvider.GptImage25Flare    => 6,
        AiEffectProvider.GptImage25Sunburst => 6,
        _ => 0
    };

    public bool NewEffectRefImagesVisible => NewEffectMaxRefImages > 0;
    /// <summary>
    /// Compares the exposed list with the current provider's limit. Every change to the list
    /// reassigns NewEffectRefImages, so this is raised together with it.
    /// </summary>
    public bool NewEffectCanAddRefImage => NewEffectRefImages.Count < NewEffectMaxRefImages;

    public bool NewEffectReferenceOriginalVisible => false;
    public bool NewEffectStyleVisible => false;
    public bool NewEffectGenderDetectionVisible => false;

    /// <summary>
    /// True only for NanoBanana2 and NanoBananaV21. When a provider change makes it false, both
    /// search flags are reset.
    /// </summary>
    public bool NewEffectGoogleImageSearchVisible => NewEffectProvider is
        AiEffectProvider.NanoBanana2 or AiEffectProvider.NanoBananaV21;

    /// <summary>Tüm model ailelerinde aktif.</summary>
    public bool NewEffectFaceSwapVisible => true;

    /// <summary>
    /// NewEffectFaceSwapVisible is constant true, so this is true for every provider.
    /// </summary>
    public bool NewEffectAdvancedOptionsVisible => NewEffectFaceSwapVisible || NewEffectGoogleImageSearchVisible;

    public string GetStyleLabel(AiEffectStyle s) => s switch
    {
        AiEffectStyle.Stylized  => "Stylized",
        AiEffectStyle.UltraHDStylized => "Ultra HD",
        AiEffectStyle.Realistic => "Realistic",
        _ => s.ToString()
    };

    public string NewEffectPrompt
    {
        get => _newEffectPrompt;
        // A change to the prompt clears the prompt validation flag that SaveEffect set.
        set { if (SetProperty(ref _newEffectPrompt, value)) NewEffectPromptError = false; }
    }
    private string _newEffectPrompt = "";

    public bool NewEffectPromptError
    {
        get => _newEffectPromptError;
        set => SetProperty(ref _newEffectPromptError, value);
    }
    private bool _newEffectPromptError;

    /// <summary>
    /// Values the operator enters for the prompt's interactive placeholders. RunTestEffectCore
    /// passes them to InteractivePromptTestValues.BuildIfNeeded together with the needs parsed from
    /// the prompt.
    /// </summary>
    public InteractivePromptTestValues TestValues { get; } = new();

    /// <summary>
    /// Computed again from the current prompt on every read, so it follows edits without any extra
    /// notification.
    /// </summary>
    public GalriVio.MediaTransformersBaseLibrary.Core.Models.InteractivePromptNeeds TestPromptNeeds
        => GalriVio.MediaTransformersBaseLibrary.Core.Models.InteractivePromptNeeds.GetNeeds(NewEffectPrompt);

    public string NewEffectCoverUrl
    {
        get => _newEffectCoverUrl;
        set => SetProperty(ref _newEffectCoverUrl, value);
    }
    private string _newEffectCoverUrl = "";

    public bool NewEffectIsPublic
    {
        get => _newEffectIsPublic;
        set => SetProperty(ref _newEffectIsPublic, value);
    }
    private bool _newEffectIsPublic;

    // ── Custom Background ──

    public CustomBackgroundType NewEffectBackgroundType
    {
        get => _newEffectBackgroundType;
        set => SetProperty(ref _newEffectBackgroundType, value);
    }
    private CustomBackgroundType _newEffectBackgroundType = CustomBackgroundType.None;

    /// <summary>
    /// The three background modes the form offers. ApplyBackgroundToViewModel decides which of the
    /// background fields each mode keeps.
    /// </summary>
    public List<CustomBackgroundType> BackgroundTypeOptions { get; } = new()
    {
        CustomBackgroundType.None,
        CustomBackgroundType.UploadImage,
        CustomBackgroundType.WritePrompt
    };

    /// <summary>
    /// Every value other than UploadImage and WritePrompt is shown with the localized "None"
    /// caption.
    /// </summary>
    public string GetBackgroundTypeLabel(CustomBackgroundType type) => type switch
    {
        CustomBackgroundType.UploadImage  => LocalizationService.GetValue("Photo",  category: "Settings"),
        CustomBackgroundType.WritePrompt => LocalizationService.GetValue("Prompt", category: "Settings"),
        _                           => LocalizationService.GetValue("None",   category: "Settings")
    };

    public string NewEffectBackgroundPrompt
    {
        get => _newEffectBackgroundPrompt;
        set => SetProperty(ref _newEffectBackgroundPrompt, value);
    }
    private string _newEffectBackgroundPrompt = "";

    public string NewEffectBackgroundImageUrl
    {
        get => _newEffectBackgroundImageUrl;
        set => SetProperty(ref _newEffectBackgroundImageUrl, value);
    }
    private string _newEffectBackgroundImageUrl = "";

    // ── Input Photo ──

    public string NewEffectInputPhotoUrl
    {
        get => _newEffectInputPhotoUrl;
        set => SetProperty(ref _newEffectInputPhotoUrl, value);
    }
    private string _newEffectInputPhotoUrl = "";

    /// <summary>
    /// Both preview values are derived from the current test input image through extension methods.
    /// The UI may need to re-read them after the input changes.
    /// </summary>
    public string PreviewInputOrientation => _testInputImage.PreviewOrientation();
    public string PreviewInputAspectStyle => _testInputImage.PreviewAspectStyle();

    // ── Reference Images ──

    public List<PendingImage> NewEffectRefImages { get => _newEffectRefImages; set { if(SetProperty(ref _newEffectRefImages, value)) OnPropertyChanged(nameof(NewEffectCanAddRefImage)); } }
    /// <summary>
    /// Working list that add, remove, trim and load change in place. Each change then assigns a
    /// fresh copy to NewEffectRefImages, so SetProperty sees a new reference and raises the change.
    /// </summary>
    private List<PendingImage> _newEffectRefImages = new();

    // ── Inline Test ──

    public string TestEffectState
    {
        get => _testEffectState;
        set => SetProperty(ref _testEffectState, value);
    }
    private string _testEffectState = "";

    public string TestEffectErrorMessage
    {
        get => _testEffectErrorMessage;
        set => SetProperty(ref _testEffectErrorMessage, value);
    }
    private string _testEffectErrorMessage = "";

    public bool TestEffectErrorIsContentFiltered => _testEffectContentRejected;
    /// <summary>
    /// "" when no result code is stored, as after an input upload timeout. Otherwise the code is
    /// mapped to its operator-test message key.
    /// </summary>
    public string TestEffectErrorKey => string.IsNullOrEmpty(_testEffectErrorResultCode)
        ? "" : AiFailureMessageKeys.ForOperatorTest(_testEffectErrorResultCode);
    /// <summary>
    /// True only when a result code is stored and its general message key is classed as a provider
    /// fault, so the raw provider message may be shown.
    /// </summary>
    public bool TestEffectErrorShowsProviderDetail => !string.IsNullOrEmpty(_testEffectErrorResultCode)
        && AiFailureMessageKeys.IsProviderFault(AiFailureMessageKeys.ForResultCode(_testEffectErrorResultCode));
    /// <summary>
    /// Set only for the ContentRejected result code. Every new run, attach or reset clears it.
    /// </summary>
    private bool _testEffectContentRejected;
    /// <summary>
    /// Result code text of the last failed run or job. It stays null for local failures such as a
    /// missing input, which makes TestEffectErrorKey empty.
    /// </summary>
    private string? _testEffectErrorResultCode;

    public bool ShowResultLightbox
    {
        get => _showResultLightbox;
        set => SetProperty(ref _showResultLightbox, value);
    }
    private bool _showResultLightbox;

    public string TestEffectResultUrl
    {
        get => _testEffectResultUrl;
        set => SetProperty(ref _testEffectResultUrl, value);
    }
    private string _testEffectResultUrl = "";

    /// <summary>
    /// Incremented once a second by the background loop that StartElapsedCounter starts. Attaching
    /// to a running job sets it to that job's age.
    /// </summary>
    public int TestEffectElapsedSeconds { get => _testEffectElapsedSeconds; set => SetProperty(ref _testEffectElapsedSeconds, value); }
    private int _testEffectElapsedSeconds;
    /// <summary>
    /// Token source of the counter that is currently ticking. StartElapsedCounter replaces it, and
    /// StopElapsedCounter clears it only when given this same instance.
    /// </summary>
    private CancellationTokenSource? _testElapsedCts;
    /// <summary>
    /// Image that the next test uses as input. It is set by the operator's import, the default
    /// sample, a restored last input, the user's saved default, or a queued form snapshot.
    /// </summary>
    private ImageLocalEntity? _testInputImage;
    /// <summary>
    /// Result entity of the latest run started in this session, or of a job outcome that was
    /// applied. Save and cover logic read its ResultMediaCloudId.
    /// </summary>
    private AiEffectGenerateResultLocalEntity? _testResultEntity;
    /// <summary>
    /// CloudId of the result image on screen. DownloadTestResultAsync prefers it over
    /// _testResultEntity, so a restored result can be downloaded before any new run.
    /// </summary>
    private string? _displayedTestResultCloudId;

    /// <summary>
    /// -1 means a brand-new effect. A positive value is the LocalId of the effect being edited or
    /// copied.
    /// </summary>
    private int _cloneSourceLocalId = -1;
    /// <summary>
    /// One of the TestInputSource constants. It goes to telemetry and decides whether
    /// CanSaveTestInputAsDefault can be true.
    /// </summary>
    private string _testInputSource = TestInputSourceDefaultSample;
    private ImageLocalEntity? _customCoverImage;
    /// <summary>
    /// Tells "cover removed by the user" apart from "cover untouched". Only when it is set does an
    /// edit save clear the stored cover.
    /// </summary>
    private bool _coverExplicitlyRemoved;
    private ImageLocalEntity? _customBackgroundImage;
    /// <summary>
    /// Background CloudId loaded from the stored effect. It is used until a new background image is
    /// imported or the background is removed.
    /// </summary>
    private string? _existingBackgroundImageCloudId;
    private readonly List<string> _importedRefImageCloudIds = new();
    /// <summary>
    /// LocalIds of the reference images in use. ResolveRefImageCloudIds and the deferred attach
    /// calls read the CloudIds from this list, not from _importedRefImageCloudIds.
    /// </summary>
    private readonly List<int> _importedRefImageLocalIds = new();
    /// <summary>
    /// While it is false, tests and saves leave the effect's stored reference list untouched.
    /// Adding, removing, trimming or loading a single legacy reference sets it.
    /// </summary>
    private bool _refImagesDirty;
    /// <summary>
    /// 0 or 1, changed with Interlocked.Exchange. It blocks a second RunTestEffect only while the
    /// first is still waiting for editor uploads.
    /// </summary>
    private int _testPreWaitBusy;
    /// <summary>
    /// Incremented by each ApplyUserDefaultTestInputAsync call. Older resolutions compare against
    /// it and stop once a newer one has started.
    /// </summary>
    private int _userDefaultApplyVersion;
    /// <summary>
    /// CloudId of the saved per-user default test input as last read or written.
    /// CanSaveTestInputAsDefault compares the current input against it.
    /// </summary>
    private string? _userDefaultTestInputCloudId;
    private bool _isResolvingDefaultTestInput;
    /// <summary>
    /// 0 or 1, changed with Interlocked.Exchange, so overlapping SaveEffect calls cannot both run
    /// SaveEffectCore.
    /// </summary>
    private int _saveBusy;

    // ── AI Provider selection ──

    private static readonly List<AiEffectProvider> SelectableProviders = new()
    {
        AiEffectProvider.NanoBanana,
        AiEffectProvider.NanoBanana2,
        AiEffectProvider.NanoBanana2Lite,
        AiEffectProvider.NanoBananaV21,
        AiEffectProvider.NanoBananaPro,
        AiEffectProvider.GptImage2,
        AiEffectProvider.GptImage25Flare,
        AiEffectProvider.GptImage25Sunburst
    };

    /// <summary>
    /// When the form holds a provider that is no longer selectable, such as one loaded from an
    /// older effect, it is appended to the list so the picker can still show it. That case builds a
    /// new list on every read.
    /// </summary>
    public IReadOnlyList<AiEffectProvider> AiProviders
    {
        get
        {
            if (!SelectableProviders.Contains(NewEffectProvider))
                return SelectableProviders.Concat([NewEffectProvider]).ToList();
            return SelectableProviders;
        }
    }

    /// <summary>
    /// True exactly when AiProviders had to append the current provider.
    /// </summary>
    public bool NewEffectRetiredProviderWarningVisible => !SelectableProviders.Contains(NewEffectProvider);

    /// <summary>
    /// GptImage2 effects open as GptImage2, so every stored provider is kept as it is.
    /// </summary>
    private static AiEffectProvider NormalizeProvider(AiEffectProvider provider) => provider switch
    {
        AiEffectProvider.GptImage2 => AiEffectProvider.GptImage2,
        _ => provider
    };

    public void OpenBrowseModal() => OpenBrowseModalInternal(null);

    /// <summary>Modalı seçim modunda açar; seçilen efekt <paramref name="onPicked"/>'e verilir.</summary>
    public void OpenBrowseModalForPick(Action<AiEffectPopupViewModel> onPicked)
        => OpenBrowseModalInternal(onPicked);

    /// <summary>
    /// Shared by the normal and picker entry points. It sets the picker state, resets the tab and
    /// selection, and fetches editor effects only when none are loaded yet. It then requests
    /// gallery refreshes, and only after that shows the modal, which switches the galleries on.
    /// </summary>
    private void OpenBrowseModalInternal(Action<AiEffectPopupViewModel>? onPicked)
    {
        _onEffectPicked = onPicked;
        IsPickerMode = onPicked != null;
        OnPropertyChanged(nameof(IsPickerMode));

        BrowseTab = "editor";
        _selectedBrowseIds.Clear();

        if (_aiEffectService.EditorAiEffects.Count == 0)
            _aiEffectService.RequestGetEditorEffects();

        _aiEffectService.RequestUpdateMyEffectsEffectsGalleryList(-1);
        _aiEffectService.RequestUpdateFavoriteEffectsGalleryList(-1);
        _aiEffectService.RequestUpdateDefaultEffectsGalleryList();
        _aiEffectService.RequestUpdateEditorEffectsEffectsGalleryList();
        ShowBrowseModal = true;
    }

    /// <summary>
    /// Clears the selection and the pick callback, then hides the modal. Picker mode is reset and
    /// announced only if it was on.
    /// </summary>
    public void CloseBrowseModal()
    {
        _selectedBrowseIds.Clear();
        OnPropertyChanged(nameof(SelectedBrowseCount));
        ShowBrowseModal = false;
        _onEffectPicked = null;

        if (IsPickerMode)
        {
            IsPickerMode = false;
            OnPropertyChanged(nameof(IsPickerMode));
        }
    }

    /// <summary>Seçim modunda bir kartı seçer, modalı kapatır ve seçimi geri bildirir.</summary>
    public void PickEffect(AiEffectPopupViewModel item)
    {
        // The callback is taken before CloseBrowseModal clears it, and it is called after the
        // modal is closed, so it runs with the browse state already reset.
        var cb = _onEffectPicked;
        CloseBrowseModal();
        cb?.Invoke(item);
    }

    public void ToggleBrowseSelection(AiEffectPopupViewModel item)
    {
        // Remove returns false when the id was not selected, and the id is then added, so each
        // call flips the card's selection.
        if (!_selectedBrowseIds.Remove(item.LocalId)) _selectedBrowseIds.Add(item.LocalId);
        OnPropertyChanged(nameof(SelectedBrowseCount));
    }

    public void AddSelectedEffects()
    {
        // Each selected id is added to the current event one at a time. Telemetry reads the count
        // before CloseBrowseModal clears the set, and reads TotalCount after the adds.
        foreach (var id in _selectedBrowseIds)
            _aiEffectService.AddEffectToCurrentEventByEffectId(id);
        _telemetry.Log("ai_effect_added_to_event",
            ("count", _selectedBrowseIds.Count),
            ("active_effect_total", TotalCount));
        CloseBrowseModal();
    }

    /// <summary>
    /// Removal is by the event-effect junction id, not by the effect's own id.
    /// </summary>
    public void RemoveEffect(AiEffectCurrentEventViewModel item)
    {
        _aiEffectService.DeleteFromCurrentEventByJuncId(item.EffectEventJunc.LocalId);
    }

    public void RemoveAllEffects()
    {
        // Iterates over a snapshot, because each delete may change ActiveEffects while the loop is
        // running.
        foreach (var item in ActiveEffects.ToList())
            _aiEffectService.DeleteFromCurrentEventByJuncId(item.EffectEventJunc.LocalId);
    }

    /// <summary>Seçili efektlerden yalnız kullanıcıya ait olanların (default olmayan)
    /// CloudId'leri.</summary>
    public IReadOnlyList<string> SelectedBrowseCloudIdsToDelete()
    {
        var ids = new List<string>();
        // Uses the same filter as DeleteSelectedFromLibraryAsync: ids whose effect is missing,
        // default, or not owned by the current user are skipped. Example: three selected cards,
        // one of them a default effect, give two CloudIds.
        foreach (var localId in _selectedBrowseIds.ToList())
        {
            var e = _aiEffectService.AiEffectRepository.GetById(localId);
            if (e != null && !e.IsDefault && e.IsOwnedByUser(AiEffectService.CurrentUserId))
                ids.Add(e.CloudId);
        }
        return ids;
    }

    /// <summary>Seçili, kullanıcıya ait efektleri kütüphaneden siler ve seçimi temizler.</summary>
    public async Task DeleteSelectedFromLibraryAsync()
    {
        // The selection is copied first, and each eligible effect is deleted in turn, awaiting
        // every delete. Skipped ids are still cleared from the selection at the end.
        var ids = _selectedBrowseIds.ToList();
        foreach (var localId in ids)
        {
            var e = _aiEffectService.AiEffectRepository.GetById(localId);
            if (e != null && !e.IsDefault && e.IsOwnedByUser(AiEffectService.CurrentUserId))
                await _aiEffectService.DeleteAsync(e);
        }
        _selectedBrowseIds.Clear();
        OnPropertyChanged(nameof(SelectedBrowseCount));
    }

    public void ToggleFavorite(AiEffectCurrentEventViewModel item)
    {
        // The flag is flipped in memory and then persisted alone with UpdateFavoriteOnly. After
        // that the favorites gallery is refreshed around this effect's LocalId.
        item.AiEffect.Favorite = !item.AiEffect.Favorite;
        _aiEffectService.UpdateFavoriteOnly(item.AiEffect);
        _aiEffectService.RequestUpdateFavoriteEffectsGalleryList(item.AiEffect.LocalId);
    }

    public void ToggleFavorite(AiEffectPopupViewModel item)
    {
        item.AiEffect.Favorite = !item.AiEffect.Favorite;
        _aiEffectService.UpdateFavoriteOnly(item.AiEffect);
        _aiEffectService.RequestUpdateFavoriteEffectsGalleryList(item.AiEffect.LocalId);
        // The popup card also raises its visual properties so its favorite marker redraws.
        item.SetVisualPropertiesChanged();
    }

    public void ReorderEffect(int fromIndex, int toIndex)
    {
        // Both indexes must lie in range and differ, otherwise nothing happens. Example: with 3
        // active effects, (0, 3) and (1, 1) are both ignored.
        if (fromIndex < 0 || fromIndex >= ActiveEffects.Count || toIndex < 0 || toIndex >= ActiveEffects.Count || fromIndex == toIndex)
            return;
        var item = ActiveEffects[fromIndex];
        // The move is done by the service through the junction id. ActiveEffects is not reordered
        // here.
        _aiEffectService.PutOrderToOtherEffectOrder(item.EffectEventJunc.LocalId, toIndex, true);
    }

    // ── Methods: Create Modal ──

    public void OpenCreateModal()
    {
        // Resets every form and test field to create-mode defaults. ShowCreateModal is set true
        // last, which bumps the epoch and drops any job reference.
        _cloneSourceLocalId = -1;
        CloneModalIsEditMode = false;
        NewEffectName = "";
        // The provider is set before the quality because the provider setter coerces the quality.
        // The explicit QualityLow that follows then stands.
        NewEffectProvider = AiEffectProvider.GptImage25Flare;
        NewEffectQuality = AiEffectQuality.QualityLow;
        NewEffectFaceSwap = false;
        NewEffectReferenceOriginal = false;
        NewEffectStyle = AiEffectStyle.Stylized;
        NewEffectGenderDetection = false;
        NewEffectGoogleSearch = false;
        NewEffectImageSearch = false;
        NewEffectPrompt = "";
        NewEffectInputPhotoUrl = "";
        // A fresh list replaces the exposed reference list, and the backing field now points at
        // this same new instance.
        NewEffectRefImages = new List<PendingImage>();
        TestEffectState = "";
        TestEffectErrorMessage = "";
        _testEffectContentRejected = false;
        _testEffectErrorResultCode = null;
        TestEffectResultUrl = "";
        NewEffectCoverUrl = "";
        NewEffectIsPublic = false;
        NewEffectNameError = false;
        NewEffectPromptError = false;
        _testInputImage = null;
        _testInputSource = TestInputSourceDefaultSample;
        _testResultEntity = null;
        _customCoverImage = null;
        _coverExplicitlyRemoved = false;
        NewEffectBackgroundType = CustomBackgroundType.None;
        NewEffectBackgroundPrompt = "";
        NewEffectBackgroundImageUrl = "";
        _customBackgroundImage = null;
        _existingBackgroundImageCloudId = null;
        _importedRefImageCloudIds.Clear();
        _importedRefImageLocalIds.Clear();
        _refImagesDirty = false;
        ShowCreateModal = true;
        // Started without awaiting. The modal shows at once while the user's saved default input
        // is resolved in the background.
        ApplyUserDefaultTestInputAsync();
    }

    public void CloseCreateModal()
    {
        ShowResultLightbox = false;
        // Closing bumps _modalEpoch through the ShowCreateModal setter, so any test still running
        // stops updating this window.
        ShowCreateModal = false;
        NewEffectNameError = false;
        NewEffectPromptError = false;
    }

    // ── Test input import (mobile native pick + web file pick) ──

    private bool _isTestInputUploading;
    /// <summary>
    /// Wait task for the latest operator-picked input upload. RunTestEffectCore and
    /// SaveTestInputAsDefaultAsync await this same task instead of registering their own wait.
    /// </summary>
    private Task<bool>? _testInputUploadTask;

    /// <summary>True while the operator's picked test input image is still uploading.</summary>
    public bool IsTestInputUploading
    {
        get => _isTestInputUploading;
        private set
        {
            if (_isTestInputUploading == value) return;
            _isTestInputUploading = value;
            OnPropertyChanged(nameof(IsTestInputUploading));
        }
    }

    /// <summary>
    /// Returns true at once when the image already has a CloudId. Otherwise it listens for
    /// SyncCompleted and treats 30 seconds without the event as failure. IsTestInputUploading stays
    /// true for the whole wait.
    /// </summary>
    private async Task<bool> WaitForTestInputCloudIdAsync(ImageLocalEntity image)
    {
        if (!string.IsNullOrEmpty(image.CloudId)) return true;
        IsTestInputUploading = true;
        try
        {
            var tcs = new TaskCompletionSource<bool>();
            EventHandler? handler = null;
            handler = (_, _) =>
            {
                image.SyncCompleted -= handler;
                tcs.TrySetResult(true);
            };
            image.SyncCompleted += handler;

            // Checked again after subscribing, so a sync that finished between the first check and
            // the subscription is not missed.
            if (!string.IsNullOrEmpty(image.CloudId))
                tcs.TrySetResult(true);

            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(30));
            using var registration = cts.Token.Register(() => tcs.TrySetResult(false));
            // The event alone is not enough: the CloudId must be non-empty as well, so a sync that
            // completes without producing one yields false.
            return (await tcs.Task) && !string.IsNullOrEmpty(image.CloudId);
        }
        finally
        {
            IsTestInputUploading = false;
        }
    }

    // ── Test input source classification ──

    private const string TestInputSourceUserUpload  = "user_upload";
    /// <summary>
    /// The four TestInputSource values. Only user_upload and restored make
    /// CanSaveTestInputAsDefault true.
    /// </summary>
    private const string TestInputSourceDefaultSample  = "default_sample";
    private const string TestInputSourceRestored  = "restored";
    private const string TestInputSourceUserDefault         = "user_default";

    public async Task<string> ImportTestInputImageAsync(string filePath)
    {
        // Returns "" for an empty path, a failed import or any exception. On success it returns
        // the full-size media URL even if the upload is still pending after the 30-second wait.
        if (string.IsNullOrEmpty(filePath)) return "";
        try
        {
            var result = _imageService.ImportFromLocalPath(filePath);
            if (!result.Success || result.Image == null)
            {
                System.Diagnostics.Trace.WriteLine($"[HEICDIAG] AiEffect test-input import FAILED path={filePath} msg={result?.Message}");
                _telemetry.Log("ai_asset_test_input_picked",
                    ("asset_type", "effect"), ("outcome", "import_failed"));
                return "";
            }

            _testInputImage = result.Image;
            // Operator's explicit choice — must outrank any delayed automatic assignment.
            _testInputSource = TestInputSourceUserUpload;
            // The image is marked high priority and persisted only when it is not already marked,
            // so its upload is moved ahead.
            if (!_testInputImage.HighPriority)
            {
                _testInputImage.HighPriority = true;
                _imageService.Repository.Update(_testInputImage, true);
            }

            // Stored before it is awaited, so a test or a default save started meanwhile waits on
            // this same task.
            _testInputUploadTask = WaitForTestInputCloudIdAsync(_testInputImage);
            await _testInputUploadTask;

            _telemetry.Log("ai_asset_test_input_picked",
                ("asset_type", "effect"), ("outcome", "imported"),
                ("upload", string.IsNullOrEmpty(_testInputImage.CloudId) ? "pending" : "uploaded"));

            // "" when MediaHelper has not been set.
            return MediaHelper?.GetMediaSrcFullSize(_testInputImage.LocalId) ?? "";
        }
        catch (Exception ex)
        {
            _telemetry.Log("ai_asset_test_input_picked",
                ("asset_type", "effect"), ("outcome", "error"), ("error", ex.GetType().Name));
            return "";
        }
    }

    public void LogTestInputPickerCancelled()
        => _telemetry.Log("ai_asset_test_input_picked",
            ("asset_type", "effect"), ("outcome", "picker_cancelled"));

    // ── Cover image ──

    public async Task SetCustomCoverFromDataUrlAsync(string dataUrl)
    {
        // An empty data URL means the cover is removed. _coverExplicitlyRemoved is set so an edit
        // save clears the stored cover, not just leaves it unchanged.
        if (string.IsNullOrEmpty(dataUrl))
        {
            _customCoverImage = null;
            _coverExplicitlyRemoved = true;
            NewEffectCoverUrl = "";
            _telemetry.Log("ai_asset_cover_set",
                ("asset_type", "effect"), ("cover_source", "upload"), ("outcome", "removed"));
            return;
        }

        var commaIdx = dataUrl.IndexOf(',');
        // Requires a "data:" prefix and a comma. Everything after the first comma is treated as
        // base64 data.
        if (commaIdx < 0 || !dataUrl.StartsWith("data:"))
        {
            _customCoverImage = null;
            _telemetry.Log("ai_asset_cover_set",
                ("asset_type", "effect"), ("cover_source", "upload"), ("outcome", "bad_data_url"));
            return;
        }

        byte[] bytes;
        // A decode failure only clears the pending custom cover and logs it. NewEffectCoverUrl is
        // left as it was.
        try { bytes = Convert.FromBase64String(dataUrl[(commaIdx + 1)..]); }
        catch
        {
            _customCoverImage = null;
            _telemetry.Log("ai_asset_cover_set",
                ("asset_type", "effect"), ("cover_source", "upload"), ("outcome", "decode_failed"));
            return;
        }

        var meta = dataUrl[..commaIdx];
        // The file extension comes from the MIME type in the header. Example:
        // "data:image/webp;base64,…" gives ".webp", and any type other than png, webp or gif gives
        // ".jpg".
        string extension = meta.Contains("image/png") ? ".png" : meta.Contains("image/webp") ? ".webp" : meta.Contains("image/gif") ? ".gif" : ".jpg";
        // The bytes are written to a uniquely named cache file because ImportFromLocalPath takes a
        // path.
        var tempPath = Path.Combine(FileSystem.CacheDirectory, $"cover_{Guid.NewGuid():N}{extension}");
        try
        {
            await FileHelper.WriteAllBytesAsync(tempPath, bytes);
            var result = _imageService.ImportFromLocalPath(tempPath);
            if (!result.Success || result.Image == null)
            {
                _customCoverImage = null;
                _telemetry.Log("ai_asset_cover_set",
                    ("asset_type", "effect"), ("cover_source", "upload"), ("outcome", "import_failed"));
                return;
            }
            _customCoverImage = result.Image;
            PromoteEditorUpload(_customCoverImage);
            _coverExplicitlyRemoved = false;

            _telemetry.Log("ai_asset_cover_set",
                ("asset_type", "effect"), ("cover_source", "upload"), ("outcome", "applied"),
                ("cover_cloud_ready", !string.IsNullOrEmpty(_customCoverImage.CloudId)),
                ("bytes", (double)bytes.Length));
        }
        finally
        {
            // The temp file is removed whether the import succeeded or not. Errors while deleting
            // are ignored so they cannot replace the method's outcome.
            try { if (FileHelper.Exists(tempPath)) FileHelper.Delete(tempPath); } catch { }
        }
    }

    /// <summary>
    /// Wait budget: 20 seconds for one pending image, plus 10 for each further one, capped at 60.
    /// Examples: 1 image gives 20s, 3 give 40s, 5 or more give 60s.
    /// </summary>
    private static TimeSpan PendingEditorUploadWaitFor(int pendingCount)
        => TimeSpan.FromSeconds(Math.Min(60, 20 + 10 * Math.Max(0, pendingCount - 1)));

    /// <summary>Waits (bounded) until the editor's reference, background and cover
    /// uploads have a CloudId before a test or save is sent.</summary>
    private async Task WaitForPendingEditorUploadsAsync(string trigger, Action? onWaitStarted = null)
    {
        // Collects the reference, background and cover LocalIds. The check below skips ids that
        // are not positive.
        var ids = new List<int>(_importedRefImageLocalIds);
        if (_customBackgroundImage != null) ids.Add(_customBackgroundImage.LocalId);
        if (_customCoverImage != null) ids.Add(_customCoverImage.LocalId);
        // Reads each image fresh from the repository on every poll, because the upload worker
        // writes the CloudId to the stored record.
        int PendingCount()
        {
            int n = 0;
            foreach (var id in ids)
            {
                if (id <= 0) continue;
                var image = _imageService.Repository.GetById(id);
                if (image != null && string.IsNullOrEmpty(image.CloudId)) n++;
            }
            return n;
        }

        int pendingAtStart = PendingCount();
        // When nothing is pending the method returns without calling onWaitStarted and without
        // logging telemetry.
        if (pendingAtStart == 0) return;
        // Lets RunTestEffect show the generating state while this wait is in progress.
        onWaitStarted?.Invoke();

        var sw = System.Diagnostics.Stopwatch.StartNew();
        int remaining = pendingAtStart;
        var maxWait = PendingEditorUploadWaitFor(pendingAtStart);
        // Polls every 200 ms until every image has a CloudId or the budget runs out. When time
        // runs out the caller continues anyway, and deferred attach calls at save fill in late
        // CloudIds.
        while (remaining > 0 && sw.Elapsed < maxWait)
        {
            await Task.Delay(200);
            remaining = PendingCount();
        }

        System.Diagnostics.Trace.WriteLine($"[AIEFFREF] WaitForPendingEditorUploads: trigger={trigger} bekleyen={pendingAtStart} kalan={remaining} sure={sw.ElapsedMilliseconds}ms");
        _telemetry.Log("ai_effect_editor_upload_wait",
            ("trigger", trigger), ("pending_count", pendingAtStart), ("still_pending", remaining), ("waited_ms", (int)sw.ElapsedMilliseconds));
    }

    /// <summary>Editor-sourced images that are not uploaded yet get high upload priority.</summary>
    private void PromoteEditorUpload(ImageLocalEntity? image)
    {
        // Does nothing for null, for images already marked high priority, or for images that
        // already have a CloudId. Otherwise it marks the image and persists the flag.
        if (image == null) return;
        if (image.HighPriority) return;
        if (!string.IsNullOrEmpty(image.CloudId)) return;
        image.HighPriority = true;
        _imageService.Repository.Update(image, true);
    }

    // ── Background image methods ──

    public string ImportBackgroundImage(string filePath)
    {
        // Returns the image's media URL, or "" on an empty path, a failed import or an exception.
        // Clearing _existingBackgroundImageCloudId makes the new image replace the stored one.
        if (string.IsNullOrEmpty(filePath)) return "";
        try
        {
            var result = _imageService.ImportFromLocalPath(filePath);
            if (!result.Success || result.Image == null) return "";

            _customBackgroundImage = result.Image;
            PromoteEditorUpload(_customBackgroundImage);
            _existingBackgroundImageCloudId = null;
            System.Diagnostics.Trace.WriteLine($"[AIEFFBG] ImportBackgroundImage: localId={result.Image.LocalId} " +
                $"cloudId={(string.IsNullOrEmpty(result.Image.CloudId) ? "<boş — upload sürüyor>" : result.Image.CloudId)} " +
                $"{result.Image.Width}x{result.Image.Height}");
            return MediaHelper?.GetMediaSrc(result.Image.LocalId, MediaType.Image) ?? "";
        }
        catch (Exception)
        {
            return "";
        }
    }

    /// <summary>
    /// Only clears the image. The background type is kept, so an UploadImage background then
    /// resolves to an empty CloudId.
    /// </summary>
    public void RemoveBackgroundImage()
    {
        _customBackgroundImage = null;
        _existingBackgroundImageCloudId = null;
        NewEffectBackgroundImageUrl = "";
    }

    /// <summary>
    /// Order: the new custom image's live CloudId. If that image has not finished uploading, "" is
    /// returned and the deferred attach after saving supplies the id. With no new image, the stored
    /// CloudId from the loaded effect is used, or "".
    /// </summary>
    private string ResolveBackgroundImageCloudId()
    {
        if (_customBackgroundImage != null)
        {
            // UI'da bind edilmiş entity DEĞİL, repo'nun canlı kaydı okunur:
            // worker'ın sync'i repo kaydına yazar, bind edilmiş nesneye
            // yazmayabilir.
            var live = _imageService.Repository.GetById(_customBackgroundImage.LocalId);
            var liveId = live?.CloudId;
            if (!string.IsNullOrEmpty(liveId)) return liveId;
            System.Diagnostics.Trace.WriteLine($"[AIEFFBG] ResolveBackgroundImageCloudId: localId={_customBackgroundImage.LocalId} CloudId HÂLÂ BOŞ (upload bitmemiş) → boş gönderiliyor, deferred yama devrede");
            return "";
        }
        return _existingBackgroundImageCloudId ?? "";
    }

    // ── Import (Reference Images) ──

    public (int LocalId, string DataUrl) ImportRefImage(string filePath)
    {
        // Returns (-1, "") when the import fails. On success it only records the LocalId. The
        // pending-image list is not changed here.
        var result = _imageService.ImportFromLocalPath(filePath);
        if (!result.Success || result.Image == null) return (-1, "");

        var img = result.Image;
        PromoteEditorUpload(img);
        // Importing the same local image twice does not add a second tracking entry.
        if (!_importedRefImageLocalIds.Contains(img.LocalId))
            _importedRefImageLocalIds.Add(img.LocalId);

        // Track CloudId when sync completes
        if (string.IsNullOrEmpty(img.CloudId))
        {
            // While the image is still uploading, a one-shot handler records its CloudId when sync
            // completes, skipping duplicates.
            EventHandler? handler = null;
            handler = (_, _) =>
            {
                img.SyncCompleted -= handler;
                if (!string.IsNullOrEmpty(img.CloudId) && !_importedRefImageCloudIds.Contains(img.CloudId))
                    _importedRefImageCloudIds.Add(img.CloudId);
            };
            img.SyncCompleted += handler;
        }

        return (img.LocalId, MediaHelper?.GetMediaSrc(img.LocalId, MediaType.Image) ?? "");
    }

    // ── Load existing image from DB by CloudId ──

    private void LoadExistingRefImage(string cloudId)
    {
        // Returns without change when the image is not in the local repository or no media URL can
        // be built, for example while MediaHelper is null.
        var result = _imageService.Repository.GetByCloudId(cloudId);
        if (!result.Success || result.ResponseObject == null) return;

        string dataUrl = MediaHelper?.GetMediaSrc(result.ResponseObject.LocalId, MediaType.Image) ?? "";
        if (string.IsNullOrEmpty(dataUrl)) return;

        _importedRefImageCloudIds.Add(cloudId);
        if (!_importedRefImageLocalIds.Contains(result.ResponseObject.LocalId))
            _importedRefImageLocalIds.Add(result.ResponseObject.LocalId);
        // Adds to the backing list without raising a change. FillFormFrom publishes a copy once
        // all references are loaded.
        _newEffectRefImages.Add(new PendingImage { CloudId = cloudId, LocalId = result.ResponseObject.LocalId, DataUrl = dataUrl });
    }

    // ── Test Create ──

    public async Task RunTestEffect()
    {
        // A second call while the first is still waiting for uploads returns at once. The flag is
        // reset before generation starts, so a later call can start a new run, and the run tokens
        // then decide which run updates the window.
        if (Interlocked.Exchange(ref _testPreWaitBusy, 1) == 1) return;
        try
        {
            await WaitForPendingEditorUploadsAsync("test", () =>
            {
                TestEffectErrorMessage = "";
                TestEffectState = "generating";
            });
        }
        finally { Interlocked.Exchange(ref _testPreWaitBusy, 0); }

        // A new effect has no stored entity, so the test uses a view model built only from the
        // form.
        if (_cloneSourceLocalId <= 0)
        {
            await RunTestEffectCore(BuildCreateEditViewModel());
            return;
        }

        // The source may have been deleted since the modal opened. In that case the test ends in
        // the error state with no result code.
        var sourceEntity = _aiEffectService.AiEffectRepository.GetById(_cloneSourceLocalId);
        if (sourceEntity == null)
        {
            _testEffectErrorResultCode = null;
            TestEffectState = "error";
            return;
        }

        // Built on the stored entity, so settings the form does not show keep their stored values.
        // The prompt replaces the stored one only when it is not blank, references only when
        // dirty, and the cover only when an uploaded custom cover already has a CloudId.
        var createEditVm = new AiEffectCreateEditViewModel(sourceEntity)
        {
            Name = (NewEffectName ?? "").Trim(),
            Provider = NewEffectProvider,
            Quality = NewEffectQuality,
            FaceSwapEnabled = NewEffectFaceSwap,
            ReferenceOriginalEnabled = NewEffectReferenceOriginal,
            Style = NewEffectStyle,
            GenderDetectionEnabled = NewEffectGenderDetection,
            GoogleSearch = NewEffectGoogleSearch,
            ImageSearch = NewEffectImageSearch,
            IsPublic = NewEffectIsPublic
        };
        if (!string.IsNullOrWhiteSpace(NewEffectPrompt)) createEditVm.Prompt = NewEffectPrompt;
        ApplyBackgroundToViewModel(createEditVm);
        if (_refImagesDirty)
        {
            var refIds = ResolveRefImageCloudIds();
            createEditVm.MultipleImagePromptCloudIds = refIds;
        }
        if (_customCoverImage != null && !string.IsNullOrEmpty(_customCoverImage.CloudId))
        {
            createEditVm.CoverImageCloudId = _customCoverImage.CloudId;
            createEditVm.CoverImageLocalId = _customCoverImage.LocalId;
            createEditVm.SelectedCoverImageOptionType = EffectCoverImageOptionType.CustomImage;
        }

        await RunTestEffectCore(createEditVm);

        // Edit modunda son test sonucu ve girdisi efektin kaydına yazılır ki
        // modal yeniden açıldığında kaybolmasın.
        var latestSource = _aiEffectService.AiEffectRepository.GetById(sourceEntity.LocalId);
        // The entity is read again after the run, and only in edit mode with a successful result
        // is the result, and the input if uploaded, written back, so reopening the modal restores
        // them.
        if (latestSource != null && CloneModalIsEditMode && _testResultEntity != null && !string.IsNullOrEmpty(_testResultEntity.ResultMediaCloudId))
        {
            latestSource.LastTestResultImageCloudId = _testResultEntity.ResultMediaCloudId;
            if (_testInputImage != null && !string.IsNullOrEmpty(_testInputImage.CloudId))
                latestSource.LastTestInputImageCloudId = _testInputImage.CloudId;
            _aiEffectService.UpdateAiEffect(latestSource);
        }
    }

    private void LogTestNotSent(string reason, string inputSource)
    {
        System.Diagnostics.Trace.WriteLine($"[AIEFFGEN] TEST gonderilemedi: reason={reason} inputSource={inputSource}");
        _telemetry.Log("ai_asset_test_not_sent",
            ("asset_type", "effect"), ("reason", reason), ("input_source", inputSource ?? ""));
    }

    /// <summary>
    /// Run flow: ensure an input exists, start a queue job, wait for the input's upload, build and
    /// send the request, await the service callback, then show the outcome if the run is still
    /// current. It also stores a successful result on a saved effect, completes the job and logs
    /// telemetry.
    /// </summary>
    private async Task RunTestEffectCore(AiEffectCreateEditViewModel createEditVm)
    {
        // A run only updates the window while it is still the latest run of the same modal session.
        int runToken = ++_testRunToken;
        int modalEpoch = _modalEpoch;
        // Example: run A takes token 1, then run B takes token 2. When A finishes later, Alive()
        // is false for A, so its result reaches only the queue job while B's state stays on
        // screen.
        bool Alive() => runToken == _testRunToken && modalEpoch == _modalEpoch;
        // With no input yet, the default sample is imported. That import waits up to 30 seconds
        // for its upload.
        if (_testInputImage == null)
        {
            await ImportDefaultTestInputImageAsync();
        }
        // Captured now because a later import may change _testInputSource while this run is in
        // progress.
        var runInputSource = _testInputSource;
        var job = StartTestJob(createEditVm);
        // Held in a using block, so the guard is disposed on every return path, including the
        // early error returns.
        using var jobGuard = job != null ? _testQueue.Guard(job) : null;

        // The input exists but is still uploading. The window shows the generating state with its
        // own counter during the wait, and the stored picker upload task is reused when there is
        // one.
        if (_testInputImage != null && string.IsNullOrEmpty(_testInputImage.CloudId))
        {
            CancellationTokenSource? preElapsedCts = null;
            if (Alive())
            {
                TestEffectState = "generating";
                TestEffectErrorMessage = "";
                _testEffectContentRejected = false;
                _testEffectErrorResultCode = null;
                StartElapsedCounter();
                preElapsedCts = _testElapsedCts;
            }
            var uploadOk = _testInputUploadTask != null
                ? await _testInputUploadTask
                : await WaitForTestInputCloudIdAsync(_testInputImage);
            // Stops only the counter started for this wait. A newer run's counter, if one has
            // taken its place, keeps running.
            StopElapsedCounter(preElapsedCts);
            // Upload did not finish in time. The run is logged as not sent, shows an error with no
            // result code if still current, and completes the job with no result.
            if (!uploadOk)
            {
                LogTestNotSent("input_upload_timeout", runInputSource);
                var shown = Alive();
                if (shown)
                {
                    _testEffectErrorResultCode = null;
                    TestEffectState = "error";
                }
                CompleteTestJob(job, null, null, "", shown);
                return;
            }
        }
        // Covers a failed default-sample import (no input) and an input that still has no CloudId
        // after waiting.
        if (_testInputImage == null || string.IsNullOrEmpty(_testInputImage.CloudId))
        {
            LogTestNotSent(_testInputImage == null ? "input_missing" : "input_not_uploaded", runInputSource);
            var shown = Alive();
            if (shown)
            {
                _testEffectErrorResultCode = null;
                TestEffectState = "error";
            }
            CompleteTestJob(job, null, null, "", shown);
            return;
        }

        // Kept for the end of the run, so the input saved with a successful result is the one this
        // request used.
        var runInputImage = _testInputImage;
        var runStartedAt = DateTime.UtcNow;

        CancellationTokenSource? runElapsedCts = null;
        // Visible state is reset to generating only if this run is still current. A stale run
        // still sends its request.
        if (Alive())
        {
            TestEffectState = "generating";
            TestEffectErrorMessage = "";
            _testEffectContentRejected = false;
            _testEffectErrorResultCode = null;
            TestEffectResultUrl = "";
            ShowResultLightbox = false;
            _displayedTestResultCloudId = null;
            StartElapsedCounter();
            runElapsedCts = _testElapsedCts;
        }

        var dto = createEditVm.GetDtoModel();
        System.Diagnostics.Trace.WriteLine($"[AIEFFGEN] TEST request: provider={createEditVm.Provider} quality={createEditVm.Quality} " +
            $"→ model={createEditVm.Model?.GetType().Name} liveCredits={createEditVm.Model?.RequiredCredits} testCredits={createEditVm.Model?.RequiredTestCredits} " +
            $"estSec={createEditVm.Model?.EstimatedGenerationTimeSeconds} | DTO.Provider={dto?.Provider} DTO.Quality={dto?.Quality} " +
            $"name='{createEditVm.Name}' inputImg={_testInputImage!.CloudId} ({_testInputImage.Width}x{_testInputImage.Height})");
        // Placeholder needs are taken from the view model's prompt, which for an edit may be the
        // stored prompt when the form prompt is blank.
        var promptNeeds = GalriVio.MediaTransformersBaseLibrary.Core.Models.InteractivePromptNeeds.GetNeeds(createEditVm.Prompt);
        var request = new AiEffectGenerateRunRequest
        {
            Data = dto,
            InputImageCloudId = _testInputImage.CloudId,
            InputParameters = new AiEffectGenerateInputParameters
            {
                Width = _testInputImage.Width,
                Height = _testInputImage.Height
            },
            InteractivePromptParameters = InteractivePromptTestValues.BuildIfNeeded(promptNeeds, TestValues)
        };
        // A new result entity is created, given the request and input image, and run. The
        // completion callback resolves the task source, and TrySetResult ignores any later call.
        var resultEntity = _aiEffectService.GenerateAiEffectResult(-1);
        _aiEffectService.SetAiEffectRequest(resultEntity, request);
        _aiEffectService.SetAiEffectInputImage(resultEntity, _testInputImage);
        _testResultEntity = resultEntity;
        var tcs = new TaskCompletionSource<AiEffectGenerateResultLocalEntity>();
        _aiEffectService.RunAiEffectResult(resultEntity, entity => tcs.TrySetResult(entity));
        // This await has no timeout of its own. It ends only when the service calls back.
        var completed = await tcs.Task;
        StopElapsedCounter(runElapsedCts);
        // Currency is checked after completion, because the modal may have closed or a newer run
        // started while waiting.
        var shownInWindow = Alive();

        string state;
        // Success needs both the Success code and a media cloud id. Success with an empty id
        // goes to the error branch and is reported with the code "Success".
        if (completed.ResultCode == AiEffectResultCode.Success && !string.IsNullOrEmpty(completed.ResultMediaCloudId))
        {
            state = "done";
            // The result image is looked up locally. If it is not found, the run still counts as
            // done but no URL is shown and the lightbox stays closed.
            var imageRepoResult = _imageService.Repository.GetByCloudId(completed.ResultMediaCloudId);
            if (imageRepoResult.Success && imageRepoResult.ResponseObject != null)
            {
                createEditVm.LastTestResultImageCloudId = completed.ResultMediaCloudId;
                LogTestResultFile("fresh", imageRepoResult.ResponseObject);
                if (shownInWindow)
                {
                    TestEffectResultUrl = MediaHelper?.GetMediaSrcFullSize(imageRepoResult.ResponseObject.LocalId) ?? "";
                    _displayedTestResultCloudId = completed.ResultMediaCloudId;
                }
            }
            if (shownInWindow)
            {
                TestEffectState = "done";
                ShowResultLightbox = !string.IsNullOrEmpty(TestEffectResultUrl);
            }
        }
        else
        {
            state = "error";
            if (shownInWindow)
            {
                // The code text is kept for TestEffectErrorKey and
                // TestEffectErrorShowsProviderDetail. ContentRejected also sets the content-filter
                // flag.
                _testEffectErrorResultCode = completed.ResultCode.ToString();
                TestEffectState = "error";
                TestEffectErrorMessage = completed.Message ?? "";
                _testEffectContentRejected = completed.ResultCode == AiEffectResultCode.ContentRejected;
            }
        }

        // A successful run on a saved effect is stored as its last test result.
        if (job != null && job.ItemLocalId > 0 && state == "done")
        {
            // ItemLocalId may have been set by BindRunningTestJobTo when the form was saved during
            // the run. The result is then written to that effect, but only when it differs from
            // the stored one.
            var efekt = _aiEffectService.AiEffectRepository.GetById(job.ItemLocalId);
            if (efekt != null && efekt.LastTestResultImageCloudId != completed.ResultMediaCloudId)
            {
                efekt.LastTestResultImageCloudId = completed.ResultMediaCloudId;
                if (!string.IsNullOrEmpty(runInputImage?.CloudId))
                    efekt.LastTestInputImageCloudId = runInputImage.CloudId;
                _aiEffectService.UpdateAiEffect(efekt);
            }
        }
        // The job is completed with the same code and message, and records whether this window
        // displayed the outcome.
        CompleteTestJob(job, completed, completed.ResultCode.ToString(), completed.Message ?? "", shownInWindow);
        var errMsg = completed.Message ?? "";
        // The message is cut to its first 200 characters before it goes into telemetry.
        if (errMsg.Length > 200) errMsg = errMsg[..200];
        _telemetry.Log("ai_asset_test_generated",
            ("asset_type", "effect"), ("state", state),
            ("result_code", completed.ResultCode.ToString()), ("message", errMsg),
            ("provider", createEditVm.Provider.ToString()), ("quality", createEditVm.Quality.ToString()),
            ("elapsed_seconds", (int)Math.Round((DateTime.UtcNow - runStartedAt).TotalSeconds)),
            ("test_credits", (double)(createEditVm.Model?.RequiredTestCredits ?? 0)),
            ("input_source", runInputSource));
    }

    /// <summary>Chained pre-transformation for layered workflow — runs one
    /// AI effect on an already-uploaded source image and hands back the
    /// RESULTING local image so the caller can use it as the next input.
    /// Deliberately does NOT touch this tab's visible test-result state.
    /// Does NOT save an effect entity.</summary>
    /// <returns>(resulting image, failure result code, failure message);
    /// image null on any failure.</returns>
    public async Task<(ImageLocalEntity?, string?, string?)> RunGenerativePreTransformAsync(string prompt, ImageLocalEntity inputImage, GalriVio.MediaTransformersBaseLibrary.Core.Models.InteractivePromptParameters? interactivePromptParameters = null)
    {
        // Returns (null, null, null) when the input is missing or not uploaded yet, with no
        // request sent.
        if (inputImage == null || string.IsNullOrEmpty(inputImage.CloudId)) return (null, null, null);

        // The request data is built from the prompt alone. No effect entity is created or saved.
        var request = new AiEffectGenerateRunRequest
        {
            Data = GalriVio.Client.AiEffectLibrary.Models.PromptImageGeneration.CreateData(prompt),
            InputImageCloudId = inputImage.CloudId,
            InputParameters = new AiEffectGenerateInputParameters
            {
                Width = inputImage.Width,
                Height = inputImage.Height
            },
            InteractivePromptParameters = interactivePromptParameters ?? new GalriVio.MediaTransformersBaseLibrary.Core.Models.InteractivePromptParameters()
        };
        var resultEntity = _aiEffectService.GenerateAiEffectResult(-1);
        _aiEffectService.SetAiEffectRequest(resultEntity, request);
        _aiEffectService.SetAiEffectInputImage(resultEntity, inputImage);
        var tcs = new TaskCompletionSource<AiEffectGenerateResultLocalEntity>();
        _aiEffectService.RunAiEffectResult(resultEntity, entity => tcs.TrySetResult(entity));
        var completed = await tcs.Task;

        return ToPreTransformResult(completed);
    }

    /// <summary>Applies an EXISTING saved AI effect as one step of the layered
    /// test — unlike <see cref="RunGenerativePreTransformAsync"/>, this reads the
    /// saved entity's parameters via its cloud id, so the step behaves like
    /// running that effect alone. Never touches this tab's visible result state.</summary>
    /// <returns>(resulting image, failure result code, failure message);
    /// image null on any failure.</returns>
    public async Task<(ImageLocalEntity?, string?, string?)> RunAiEffectSourceAsync(string effectCloudId,
        ImageLocalEntity inputImage, GalriVio.MediaTransformersBaseLibrary.Core.Models.InteractivePromptParameters? interactivePromptParameters = null)
    {
        if (inputImage == null || string.IsNullOrEmpty(inputImage.CloudId)) return (null, null, null);
        if (string.IsNullOrEmpty(effectCloudId)) return (null, null, null);

        // The effect must exist in the local repository. A missing effect returns (null, null,
        // null), the same result as a precondition failure.
        var effect = _aiEffectService.AiEffectRepository.GetByCloudId(effectCloudId).ResponseObject;
        if (effect == null) return (null, null, null);

        var request = new AiEffectGenerateRunRequest
        {
            Data = effect.GetDtoModel(),
            InputImageCloudId = inputImage.CloudId,
            InputParameters = new AiEffectGenerateInputParameters
            {
                Width = inputImage.Width,
                Height = inputImage.Height
            },
            InteractivePromptParameters = interactivePromptParameters ?? new GalriVio.MediaTransformersBaseLibrary.Core.Models.InteractivePromptParameters()
        };
        var resultEntity = _aiEffectService.GenerateAiEffectResult(-1);
        _aiEffectService.SetAiEffectRequest(resultEntity, request);
        _aiEffectService.SetAiEffectInputImage(resultEntity, inputImage);
        var tcs = new TaskCompletionSource<AiEffectGenerateResultLocalEntity>();
        _aiEffectService.RunAiEffectResult(resultEntity, entity => tcs.TrySetResult(entity));
        var completed = await tcs.Task;

        return ToPreTransformResult(completed);
    }

    /// <summary>Shared tail of RunGenerativePreTransformAsync /
    /// RunAiEffectSourceAsync; only the request construction upstream differs.</summary>
    private (ImageLocalEntity?, string?, string?) ToPreTransformResult(AiEffectGenerateResultLocalEntity completed)
    {
        // A non-Success code, or Success without a media CloudId, returns the code text and
        // message. A result image missing locally returns all nulls, which cannot be told apart
        // from a precondition failure.
        if (completed.ResultCode != AiEffectResultCode.Success || string.IsNullOrEmpty(completed.ResultMediaCloudId))
            return (null, completed.ResultCode.ToString(), completed.Message);
        var imageRepoResult = _imageService.Repository.GetByCloudId(completed.ResultMediaCloudId);
        if (imageRepoResult.Success && imageRepoResult.ResponseObject != null)
            return (imageRepoResult.ResponseObject, null, null);
        return (null, null, null);
    }

    /// <summary>Test-window elapsed counter — ticks every second while a test runs.</summary>
    private void StartElapsedCounter(int startSeconds = 0)
    {
        // Any counter still running is cancelled first, so at most one loop belongs to
        // _testElapsedCts. startSeconds lets a reattached job continue from its age.
        _testElapsedCts?.Cancel();
        _testElapsedCts = new CancellationTokenSource();
        TestEffectElapsedSeconds = startSeconds;
        var token = _testElapsedCts.Token;
        // The loop runs on a thread-pool thread and raises TestEffectElapsedSeconds from there.
        // Cancelling the token ends the loop through the caught OperationCanceledException.
        _ = Task.Run(async () =>
        {
            try
            {
                while (!token.IsCancellationRequested)
                {
                    await Task.Delay(1000, token);
                    TestEffectElapsedSeconds++;
                }
            }
            catch (OperationCanceledException) { }
        }, token);
    }

    private void StopElapsedCounter(CancellationTokenSource? cts)
    {
        cts?.Cancel();
        // The field is cleared only when it is still this instance, so stopping an older run's
        // counter does not drop a newer one.
        if (cts == _testElapsedCts) _testElapsedCts = null;
    }

    // ── Default sample test image ──

    /// <summary>Web path of the default sample test image; the setting
    /// "AiSampleTestImagePath" overrides the built-in sample.</summary>
    public string SampleTestImageWebPath
    {
        get
        {
            var p = _settingsService.GetValue<string>("AiSampleTestImagePath");
            // Example: a setting of "/custom/sample.jpg" gives "custom/sample.jpg".
            // ImportDefaultTestInputImageAsync prefixes the result with "wwwroot/".
            return string.IsNullOrWhiteSpace(p) ? "img/ai-sample/test-photo.jpg" : p.Trim().TrimStart('/');
        }
    }

    private async Task ImportDefaultTestInputImageAsync()
    {
        // On failure, _testInputImage stays as it was, which is null when RunTestEffectCore called
        // this method.
        var result = await _imageService.ImportFromResources("wwwroot/" + SampleTestImageWebPath);
        if (!result.Success || result.Image == null) return;

        _testInputImage = result.Image;
        _testInputSource = TestInputSourceDefaultSample;
        PromoteEditorUpload(_testInputImage);
        // Waits up to 30 seconds for the sample's upload and ignores the outcome.
        // RunTestEffectCore checks the CloudId afterwards.
        if (string.IsNullOrEmpty(_testInputImage.CloudId))
        {
            // Ready-flow gate: wait (bounded) for the sample image's upload.
            var tcs = new TaskCompletionSource<bool>();
            EventHandler? handler = null;
            handler = (_, _) =>
            {
                _testInputImage!.SyncCompleted -= handler;
                tcs.TrySetResult(true);
            };
            _testInputImage.SyncCompleted += handler;
            using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(30)))
            {
                cts.Token.Register(() => tcs.TrySetResult(false));
                await tcs.Task;
            }
        }
    }

    // ── Default-test-input sync ──

    /// <summary>The current test input was picked or restored by the operator
    /// and differs from the saved default.</summary>
    public bool CanSaveTestInputAsDefault =>
        _accountSettings != null && _testInputImage != null
        && (_testInputSource == TestInputSourceUserUpload || _testInputSource == TestInputSourceRestored)
        && (string.IsNullOrEmpty(_testInputImage.CloudId)
            || _testInputImage.CloudId != _userDefaultTestInputCloudId);

    /// <summary>
    /// True while the user's saved default input is being fetched for a form that has no input yet.
    /// </summary>
    public bool IsResolvingDefaultTestInput
    {
        get => _isResolvingDefaultTestInput;
        private set
        {
            if (_isResolvingDefaultTestInput == value) return;
            _isResolvingDefaultTestInput = value;
            OnPropertyChanged(nameof(IsResolvingDefaultTestInput));
        }
    }

    /// <summary>
    /// Each call takes a new version. Only the newest call clears the indicator, so an older call
    /// finishing late cannot hide it while a newer one is still in progress.
    /// </summary>
    private async Task ApplyUserDefaultTestInputAsync()
    {
        if (_accountSettings == null) return;
        var version = ++_userDefaultApplyVersion;
        // Sadece henüz bir girdi yoksa bekleme gösterilir.
        IsResolvingDefaultTestInput = _testInputImage == null;
        try
        {
            await ApplyUserDefaultTestInputCoreAsync(version);
        }
        finally
        {
            if (version == _userDefaultApplyVersion) IsResolvingDefaultTestInput = false;
        }
    }

    private async Task ApplyUserDefaultTestInputCoreAsync(int version)
    {
        // After each await the version is compared again. A resolution started earlier stops as
        // soon as a newer one exists.
        var cloudId = await _accountSettings!.GetFileCloudIdAsync("AiEffectDefaultTestInputImage");
        if (version != _userDefaultApplyVersion) return;
        // Cached even when the image is not applied below, so CanSaveTestInputAsDefault can
        // compare against the saved default.
        _userDefaultTestInputCloudId = cloudId;
        // Nothing is applied when there is no saved default, the modal is closed, or an input has
        // already been chosen.
        if (string.IsNullOrEmpty(cloudId) || !ShowCreateModal || _testInputImage != null) return;

        var importResult = await _imageService.ImportFromCloudByCloudIdAsync(cloudId, true, false);
        var image = importResult.Success ? importResult.Image : null;
        if (image == null)
        {
            Trace.WriteLine($"[DEFAULTINPUT] effect import failed cid={cloudId} msg={importResult.Message}");
            return;
        }

        // When the imported image has no local file yet, the method waits up to 30 seconds for it.
        // Timing out does not stop the apply.
        if (string.IsNullOrEmpty(image.LocalPath))
            await WaitForSyncCompletedAsync(image, TimeSpan.FromSeconds(30));
        // Checked again after the awaits: the operator may have picked an input, or closed the
        // modal, in the meantime.
        if (version != _userDefaultApplyVersion || !ShowCreateModal || _testInputImage != null) return;

        _testInputImage = image;
        _testInputSource = TestInputSourceUserDefault;
        NewEffectInputPhotoUrl = MediaHelper?.GetMediaSrcFullSize(image.LocalId) ?? "";
        Trace.WriteLine($"[DEFAULTINPUT] effect applied cid={cloudId} localId={image.LocalId}");
    }

    /// <summary>Waits until the image's file is available locally, or the timeout elapses.</summary>
    private static async Task WaitForSyncCompletedAsync(ImageLocalEntity image, TimeSpan timeout)
    {
        // Completes when SyncCompleted fires, when the file already exists locally, or with false
        // when the timeout passes. The handler is removed on every path that reaches the end of
        // the await.
        var tcs = new TaskCompletionSource<bool>();
        EventHandler? handler = null;
        handler = (_, _) =>
        {
            image.SyncCompleted -= handler;
            tcs.TrySetResult(true);
        };
        image.SyncCompleted += handler;
        if (!string.IsNullOrEmpty(image.LocalPath)) tcs.TrySetResult(true);
        var cts = new CancellationTokenSource(timeout);
        try
        {
            using var __ = cts.Token.Register(() => tcs.TrySetResult(false));
            await tcs.Task;
            image.SyncCompleted -= handler;
        }
        finally { cts?.Dispose(); }
    }

    /// <summary>Saves the current test input as the user's default test input.</summary>
    public async Task<bool> SaveTestInputAsDefaultAsync()
    {
        // Requires account settings and an input. An input that is not yet uploaded is waited for
        // first, and false is returned if it still has no CloudId.
        if (_accountSettings == null || _testInputImage == null) return false;
        var image = _testInputImage;
        if (string.IsNullOrEmpty(image.CloudId))
        {
            var ok = _testInputUploadTask != null
                ? await _testInputUploadTask
                : await WaitForTestInputCloudIdAsync(image);
            if (!ok || string.IsNullOrEmpty(image.CloudId)) return false;
        }
        var setSuccess = await _accountSettings.SetFileAsync(
            "AiEffectDefaultTestInputImage", image.CloudId, GalriVio.UserDataLibrary.Core.Enums.FileType.Image);
        // The cached default is updated only when storing succeeded, so CanSaveTestInputAsDefault
        // turns false after a save.
        if (setSuccess) _userDefaultTestInputCloudId = image.CloudId;
        _telemetry.Log("ai_asset_test_input_default_saved",
            ("asset_type", "effect"), ("outcome", setSuccess ? "saved" : "failed"));
        return setSuccess;
    }

    // ── Test result download ──

    public async Task DownloadTestResultAsync()
    {
        // The result on screen wins over the latest run's entity, so a restored result can be
        // downloaded too.
        var cloudId = !string.IsNullOrEmpty(_displayedTestResultCloudId)
            ? _displayedTestResultCloudId
            : _testResultEntity?.ResultMediaCloudId;
        if (string.IsNullOrEmpty(cloudId)) return;

        var imageRepoResult = _imageService.Repository.GetByCloudId(cloudId);
        if (!imageRepoResult.Success || imageRepoResult.ResponseObject == null) return;
        var sourcePath = imageRepoResult.ResponseObject.LocalPath;
        // Nothing is saved unless the image has a local file that exists.
        if (string.IsNullOrEmpty(sourcePath) || !FileHelper.Exists(sourcePath)) return;

        var extension = Path.GetExtension(sourcePath).ToLowerInvariant();
        // Example: a PNG result with LocalId 42 is suggested as "effect-test-result-42.png".
        var suggestedFileName = $"effect-test-result-{imageRepoResult.ResponseObject.LocalId}{extension}";
        using var stream = FileHelper.OpenRead(sourcePath);
        await _fileSaveService.SaveAsync(suggestedFileName, stream);
    }

    // ── Code: Reference images ──

    public void AddNewEffectRefImage(string? name, string dataUrl, int localId = -1)
    {
        // Adds beyond the provider's limit are dropped without notice.
        if (_newEffectRefImages.Count >= NewEffectMaxRefImages) return;
        _newEffectRefImages.Add(new PendingImage { Name = name, DataUrl = dataUrl, LocalId = localId });
        _refImagesDirty = true;
        NewEffectRefImages = new List<PendingImage>(_newEffectRefImages);
    }

    public void RemoveNewEffectRefImage(PendingImage img)
    {
        // The image is also removed from both tracking lists, so ResolveRefImageCloudIds and the
        // deferred attach no longer include it.
        _newEffectRefImages.Remove(img);
        if (img.LocalId > 0) _importedRefImageLocalIds.Remove(img.LocalId);
        if (!string.IsNullOrEmpty(img.CloudId)) _importedRefImageCloudIds.Remove(img.CloudId);
        _refImagesDirty = true;
        NewEffectRefImages = new List<PendingImage>(_newEffectRefImages);
    }

    /// <summary>Drops any reference images past the provider's current
    /// capacity — keeps what's already in range.</summary>
    private void TrimRefImagesToLimit()
    {
        // Example: limit 6 with 8 images keeps the first 6 and untracks the last 2. A list already
        // within the limit is left as it is and not marked dirty.
        var max = NewEffectMaxRefImages;
        if (_newEffectRefImages.Count <= max) return;

        foreach (var img in _newEffectRefImages.Skip(max).ToList())
        {
            if (img.LocalId > 0) _importedRefImageLocalIds.Remove(img.LocalId);
            if (!string.IsNullOrEmpty(img.CloudId)) _importedRefImageCloudIds.Remove(img.CloudId);
        }
        _newEffectRefImages = _newEffectRefImages.Take(max).ToList();
        _refImagesDirty = true;
        NewEffectRefImages = new List<PendingImage>(_newEffectRefImages);
    }

    // ── Background / reference helpers ──

    private void ApplyBackgroundToViewModel(AiEffectCreateEditViewModel vm)
    {
        // Each background type clears the fields it does not use, so a stored prompt or image from
        // another type is not sent.
        vm.BackgroundType = NewEffectBackgroundType;
        if (NewEffectBackgroundType == CustomBackgroundType.WritePrompt)
        {
            vm.CustomBackgroundPrompt = NewEffectBackgroundPrompt?.Trim() ?? "";
            vm.CustomBackgroundImageCloudId = "";
            vm.CustomBackgroundImageLocalId = 0;
        }
        else if (NewEffectBackgroundType == CustomBackgroundType.UploadImage)
        {
            vm.CustomBackgroundPrompt = "";
            var cloudId = ResolveBackgroundImageCloudId();
            vm.CustomBackgroundImageCloudId = cloudId;
            // With a new image, its LocalId is sent. With no new image, the LocalId is zeroed only
            // when no CloudId resolved; otherwise the view model keeps the LocalId it already had.
            if (_customBackgroundImage != null)
                vm.CustomBackgroundImageLocalId = _customBackgroundImage.LocalId;
            else if (string.IsNullOrEmpty(cloudId))
                vm.CustomBackgroundImageLocalId = 0;
        }
        else
        {
            vm.CustomBackgroundPrompt = "";
            vm.CustomBackgroundImageCloudId = "";
            vm.CustomBackgroundImageLocalId = 0;
        }
        Trace.WriteLine($"[AIEFFBG] Apply → vm: type={vm.BackgroundType} " +
            $"imageCloudId={(string.IsNullOrEmpty(vm.CustomBackgroundImageCloudId) ? "<boş>" : vm.CustomBackgroundImageCloudId)} " +
            $"imageLocalId={vm.CustomBackgroundImageLocalId} promptLen={vm.CustomBackgroundPrompt?.Length ?? 0}");
    }

    private void AttachPendingBackgroundImageIfNeeded(AiEffectLocalEntity? entity)
    {
        // Acts only for an UploadImage background whose new image has no CloudId yet. The service
        // then links the CloudId to the entity once the upload completes.
        if (entity == null || NewEffectBackgroundType != CustomBackgroundType.UploadImage
            || _customBackgroundImage == null || !string.IsNullOrEmpty(_customBackgroundImage.CloudId))
            return;
        _aiEffectService.AttachPendingBackgroundImageCloudIdSync(entity, _customBackgroundImage.LocalId);
    }

    /// <summary>
    /// Reads each tracked image's current CloudId from the repository, in tracking order. Images
    /// still uploading are left out and counted in telemetry. Example: 3 references, one pending,
    /// give 2 ids and a log entry with pending_count 1.
    /// </summary>
    private List<string> ResolveRefImageCloudIds()
    {
        var cloudIds = new List<string>();
        int pending = 0;
        foreach (var localId in _importedRefImageLocalIds)
        {
            var cloudId = _imageService.Repository.GetById(localId)?.CloudId;
            if (!string.IsNullOrEmpty(cloudId)) cloudIds.Add(cloudId);
            else pending++;
        }
        if (pending > 0)
        {
            _telemetry.Log("ai_effect_ref_image_pending_at_save",
                ("pending_count", pending), ("resolved_count", cloudIds.Count));
        }
        return cloudIds;
    }

    // ── Save ──

    public bool IsSaveBusy => _saveBusy != 0;

    public async Task<bool> SaveEffect()
    {
        // Both checks run before returning, so a missing name and a missing prompt are flagged
        // together.
        NewEffectNameError = string.IsNullOrWhiteSpace(NewEffectName);
        NewEffectPromptError = string.IsNullOrWhiteSpace(NewEffectPrompt);
        if (NewEffectNameError || NewEffectPromptError) return false;
        // A save already in progress makes this call return true at once, without saving again.
        if (Interlocked.Exchange(ref _saveBusy, 1) == 1) return true;
        try
        {
            // Pending editor uploads are waited for first, so more CloudIds are present when the
            // entity is built.
            await WaitForPendingEditorUploadsAsync("save");
            return await SaveEffectCore();
        }
        finally { Interlocked.Exchange(ref _saveBusy, 0); }
    }

    /// <summary>
    /// Three paths: a new effect is created from the form; an owned, non-default source is updated
    /// in place; any other source is saved as a new copy. Every path that finds its source closes
    /// the modal.
    /// </summary>
    private async Task<bool> SaveEffectCore()
    {
        if (_cloneSourceLocalId <= 0)
        {
            var createEditVm = BuildCreateEditViewModel();
            AiEffectLocalEntity? createdEntity = null;
            // The service call runs on a thread-pool thread. The created entity, or null on
            // failure, is read back after the await.
            await Task.Run(async () =>
            {
                var response = await _aiEffectService.GenerateNewAiEffectAsync(createEditVm, null, false);
                createdEntity = response?.ResponseObject;
            });
            // References still pending at save get their CloudIds attached later by the service. A
            // copy of the tracking list is passed.
            if (_refImagesDirty && createdEntity != null && _importedRefImageLocalIds.Count > 0)
                _aiEffectService.AttachPendingImageCloudIdSync(createdEntity, new List<int>(_importedRefImageLocalIds));
            if (createdEntity != null && _customCoverImage != null && string.IsNullOrEmpty(_customCoverImage.CloudId))
                _aiEffectService.AttachPendingCoverImageCloudIdSync(createdEntity, _customCoverImage.LocalId);
            if (createdEntity != null)
                AttachPendingBackgroundImageIfNeeded(createdEntity);
            // A test still running is linked to the new entity, so its result is stored on that
            // effect when it completes.
            BindRunningTestJobTo(createdEntity);
            if (createdEntity != null)
            {
                _telemetry.Log("ai_effect_created",
                    ("mode", "create"), ("provider", NewEffectProvider.ToString()), ("quality", NewEffectQuality.ToString()),
                    ("face_swap", NewEffectFaceSwap), ("is_public", NewEffectIsPublic),
                    ("ref_image_count", _importedRefImageLocalIds.Count), ("has_custom_cover", _customCoverImage != null));
            }
            else
            {
                _telemetry.Log("ai_effect_create_failed",
                    ("mode", "create"), ("provider", NewEffectProvider.ToString()), ("quality", NewEffectQuality.ToString()));
            }
            // The modal closes and true is returned even when creation failed, which is recorded
            // only in telemetry.
            CloseCreateModal();
            return true;
        }

        // The source may have been deleted since the modal opened. The modal closes and false is
        // returned.
        var source = _aiEffectService.AiEffectRepository.GetById(_cloneSourceLocalId);
        if (source == null)
        {
            CloseCreateModal();
            return false;
        }

        var editVm = new AiEffectCreateEditViewModel(source)
        {
            Name = NewEffectName.Trim(),
            Provider = NewEffectProvider,
            Quality = NewEffectQuality,
            FaceSwapEnabled = NewEffectFaceSwap,
            ReferenceOriginalEnabled = NewEffectReferenceOriginal,
            Style = NewEffectStyle,
            GenderDetectionEnabled = NewEffectGenderDetection,
            GoogleSearch = NewEffectGoogleSearch,
            ImageSearch = NewEffectImageSearch,
            IsPublic = NewEffectIsPublic
        };
        if (!string.IsNullOrWhiteSpace(NewEffectPrompt)) editVm.Prompt = NewEffectPrompt;
        ApplyBackgroundToViewModel(editVm);
        if (_refImagesDirty)
        {
            var refIds = ResolveRefImageCloudIds();
            editVm.MultipleImagePromptCloudIds = refIds;
        }
        // An uploaded cover replaces the stored one; an explicit removal clears the CloudId and
        // sets LocalId -1; otherwise the stored cover is kept.
        if (_customCoverImage != null)
        {
            editVm.CoverImageCloudId = _customCoverImage.CloudId ?? "";
            editVm.CoverImageLocalId = _customCoverImage.LocalId;
            editVm.SelectedCoverImageOptionType = EffectCoverImageOptionType.CustomImage;
        }
        else if (_coverExplicitlyRemoved)
        {
            editVm.CoverImageCloudId = "";
            editVm.CoverImageLocalId = -1;
        }
        if (_testResultEntity != null && !string.IsNullOrEmpty(_testResultEntity.ResultMediaCloudId))
            editVm.LastTestResultImageCloudId = _testResultEntity.ResultMediaCloudId;
        if (_testInputImage != null && !string.IsNullOrEmpty(_testInputImage.CloudId))
            editVm.LastTestInputImageCloudId = _testInputImage.CloudId;

        // Same ownership rule as OpenCloneModalCore: only the user's own, non-default effects are
        // edited in place.
        if (source.IsOwnedByUser(AiEffectService.CurrentUserId) && !source.IsDefault)
        {
            source.UpdateParameters(editVm);
            _aiEffectService.UpdateAiEffect(source);
            if (_refImagesDirty && _importedRefImageLocalIds.Count > 0)
                _aiEffectService.AttachPendingImageCloudIdSync(source, new List<int>(_importedRefImageLocalIds));
            if (_customCoverImage != null && string.IsNullOrEmpty(_customCoverImage.CloudId))
                _aiEffectService.AttachPendingCoverImageCloudIdSync(source, _customCoverImage.LocalId);
            AttachPendingBackgroundImageIfNeeded(source);
            BindRunningTestJobTo(source);
            _telemetry.Log("ai_effect_edited",
                ("mode", "edit"), ("provider", NewEffectProvider.ToString()), ("quality", NewEffectQuality.ToString()),
                ("face_swap", NewEffectFaceSwap), ("is_public", NewEffectIsPublic),
                ("has_custom_cover", _customCoverImage != null));
        }
        else
        {
            // LocalId -1 makes the service create a new entity instead of changing the source.
            editVm.LocalId = -1;
            AiEffectLocalEntity? clonedEntity = null;
            await Task.Run(async () =>
            {
                var response = await _aiEffectService.GenerateNewAiEffectAsync(editVm, null, false);
                clonedEntity = response?.ResponseObject;
            });
            if (_refImagesDirty && clonedEntity != null && _importedRefImageLocalIds.Count > 0)
                _aiEffectService.AttachPendingImageCloudIdSync(clonedEntity, new List<int>(_importedRefImageLocalIds));
            if (clonedEntity != null && _customCoverImage != null && string.IsNullOrEmpty(_customCoverImage.CloudId))
                _aiEffectService.AttachPendingCoverImageCloudIdSync(clonedEntity, _customCoverImage.LocalId);
            if (clonedEntity != null)
                AttachPendingBackgroundImageIfNeeded(clonedEntity);
            BindRunningTestJobTo(clonedEntity);
            if (clonedEntity != null)
            {
                _telemetry.Log("ai_effect_created",
                    ("mode", "clone"), ("provider", NewEffectProvider.ToString()), ("quality", NewEffectQuality.ToString()),
                    ("face_swap", NewEffectFaceSwap), ("is_public", NewEffectIsPublic));
            }
            else
            {
                _telemetry.Log("ai_effect_create_failed",
                    ("mode", "clone"), ("provider", NewEffectProvider.ToString()), ("quality", NewEffectQuality.ToString()));
            }
        }
        CloseCreateModal();
        return true;
    }

    // ── Clone / edit modal ──

    public void OpenCloneModal(AiEffectCurrentEventViewModel item) => OpenCloneModal(item.AiEffect);

    public void OpenCloneModal(AiEffectPopupViewModel item) => OpenCloneModal(item.AiEffect);

    public void OpenCloneModal(AiEffectLocalEntity? aiEffect)
    {
        if (aiEffect == null) return;
        // Only in edit mode does the modal look for the latest queued test job of this effect and
        // attach to it.
        if (OpenCloneModalCore(aiEffect))
            AttachToTestJob(_testQueue?.FindLatest(AiAssetsTabId, aiEffect.LocalId));
    }

    /// <summary>Opens the modal in edit mode for the user's own effects, otherwise as a copy.</summary>
    private bool OpenCloneModalCore(AiEffectLocalEntity aiEffect)
    {
        var isEditMode = aiEffect.IsOwnedByUser(AiEffectService.CurrentUserId) && !aiEffect.IsDefault;
        var name = aiEffect.Name ?? "";
        // Copies get " (Copy)" appended to the name. Example: "Sunset" opens as "Sunset (Copy)"
        // for a default effect.
        FillFormFrom(aiEffect, aiEffect.LocalId, isEditMode, isEditMode ? name : name + " (Copy)");
        return isEditMode;
    }

    /// <summary>
    /// Loads an effect's settings into the form. The provider is set before the quality so that the
    /// provider's coercion does not override the loaded quality.
    /// </summary>
    private void FillFormFrom(AiEffectLocalEntity aiEffect, int cloneSourceLocalId, bool isEditMode, string name)
    {
        _cloneSourceLocalId = cloneSourceLocalId;
        CloneModalIsEditMode = isEditMode;
        NewEffectName = name;
        NewEffectProvider = NormalizeProvider(aiEffect.Provider);
        // Older effects with NotSelected open as Quality1K.
        NewEffectQuality = aiEffect.Quality == AiEffectQuality.NotSelected ? AiEffectQuality.Quality1K : aiEffect.Quality;
        NewEffectFaceSwap = aiEffect.FaceSwapEnabled;
        NewEffectReferenceOriginal = aiEffect.ReferenceOriginalEnabled;
        NewEffectStyle = aiEffect.Style;
        NewEffectGenderDetection = aiEffect.GenderDetectionEnabled;
        NewEffectGoogleSearch = aiEffect.GoogleSearch;
        NewEffectImageSearch = aiEffect.ImageSearch;
        NewEffectPrompt = aiEffect.Prompt ?? "";
        NewEffectCoverUrl = aiEffect.CoverImageLocalId <= 0
            ? ""
            : MediaHelper?.GetMediaSrc(aiEffect.CoverImageLocalId, MediaType.Image) ?? "";
        // Only in edit mode is the public flag loaded. A copy always starts private.
        NewEffectIsPublic = CloneModalIsEditMode && aiEffect.IsPublic;
        NewEffectNameError = false;
        NewEffectPromptError = false;
        _customCoverImage = null;
        _coverExplicitlyRemoved = false;

        // A stored background type whose data is missing is shown as None. Example: UploadImage
        // with an empty CloudId opens as None.
        var backgroundType = aiEffect.BackgroundType;
        if (backgroundType == CustomBackgroundType.UploadImage && string.IsNullOrEmpty(aiEffect.CustomBackgroundImageCloudId))
            backgroundType = CustomBackgroundType.None;
        else if (backgroundType == CustomBackgroundType.WritePrompt && string.IsNullOrWhiteSpace(aiEffect.CustomBackgroundPrompt))
            backgroundType = CustomBackgroundType.None;
        NewEffectBackgroundType = backgroundType;
        NewEffectBackgroundPrompt = aiEffect.CustomBackgroundPrompt ?? "";
        _customBackgroundImage = null;
        _existingBackgroundImageCloudId = string.IsNullOrEmpty(aiEffect.CustomBackgroundImageCloudId)
            ? null : aiEffect.CustomBackgroundImageCloudId;
        NewEffectBackgroundImageUrl = "";
        // The background preview uses the stored LocalId when there is one. Otherwise the image is
        // looked up locally by CloudId, and it stays empty if it is not there.
        if (!string.IsNullOrEmpty(aiEffect.CustomBackgroundImageCloudId))
        {
            if (aiEffect.CustomBackgroundImageLocalId > 0)
            {
                NewEffectBackgroundImageUrl = MediaHelper?.GetMediaSrc(aiEffect.CustomBackgroundImageLocalId, MediaType.Image) ?? "";
            }
            else
            {
                var bgResult = _imageService.Repository.GetByCloudId(aiEffect.CustomBackgroundImageCloudId);
                if (bgResult.Success && bgResult.ResponseObject != null)
                    NewEffectBackgroundImageUrl = MediaHelper?.GetMediaSrc(bgResult.ResponseObject.LocalId, MediaType.Image) ?? "";
            }
        }

        NewEffectRefImages = new List<PendingImage>();
        _importedRefImageCloudIds.Clear();
        _importedRefImageLocalIds.Clear();
        _refImagesDirty = false;
        // A single legacy reference takes precedence over the list and marks the references dirty,
        // so the next test or save sends it as the multiple-reference list.
        if (!string.IsNullOrEmpty(aiEffect.ImagePromptCloudId))
        {
            LoadExistingRefImage(aiEffect.ImagePromptCloudId);
            _refImagesDirty = true;
        }
        else if (aiEffect.MultipleImagePromptCloudIds != null)
        {
            foreach (var cloudId in aiEffect.MultipleImagePromptCloudIds)
            {
                if (!string.IsNullOrEmpty(cloudId))
                    LoadExistingRefImage(cloudId);
            }
        }
        if (_newEffectRefImages.Count > 0)
            NewEffectRefImages = new List<PendingImage>(_newEffectRefImages);

        // The test state is reset, then the effect's last result and input are restored when they
        // exist locally. A restored input is marked restored for the default-save check.
        _testResultEntity = null;
        _testInputImage = null;
        _testInputSource = TestInputSourceDefaultSample;
        NewEffectInputPhotoUrl = "";
        TestEffectState = "";
        TestEffectErrorMessage = "";
        _testEffectContentRejected = false;
        _testEffectErrorResultCode = null;
        TestEffectResultUrl = "";
        _displayedTestResultCloudId = null;

        if (!string.IsNullOrEmpty(aiEffect.LastTestResultImageCloudId))
        {
            var resultImage = _imageService.Repository.GetByCloudId(aiEffect.LastTestResultImageCloudId);
            if (resultImage.Success && resultImage.ResponseObject != null)
            {
                TestEffectResultUrl = MediaHelper?.GetMediaSrcFullSize(resultImage.ResponseObject.LocalId) ?? "";
                LogTestResultFile("restore", resultImage.ResponseObject);
                if (!string.IsNullOrEmpty(TestEffectResultUrl))
                {
                    TestEffectState = "done";
                    _displayedTestResultCloudId = aiEffect.LastTestResultImageCloudId;
                }
            }
        }
        if (!string.IsNullOrEmpty(aiEffect.LastTestInputImageCloudId))
        {
            var inputImage = _imageService.Repository.GetByCloudId(aiEffect.LastTestInputImageCloudId);
            if (inputImage.Success && inputImage.ResponseObject != null)
            {
                _testInputImage = inputImage.ResponseObject;
                _testInputSource = TestInputSourceRestored;
                NewEffectInputPhotoUrl = MediaHelper?.GetMediaSrcFullSize(inputImage.ResponseObject.LocalId) ?? "";
            }
        }

        // As in OpenCreateModal, showing the modal bumps the epoch, and the saved default input is
        // resolved without awaiting. It is applied only if no input was restored.
        ShowCreateModal = true;
        ApplyUserDefaultTestInputAsync();
    }

    // ── Test result as cover ──

    public bool CanUseTestResultAsCover
    {
        // True when this session produced a result, or when the source effect has a stored last
        // result.
        get
        {
            if (_testResultEntity != null && !string.IsNullOrEmpty(_testResultEntity.ResultMediaCloudId))
                return true;
            if (_cloneSourceLocalId > 0)
            {
                var source = _aiEffectService.AiEffectRepository.GetById(_cloneSourceLocalId);
                return source != null && !string.IsNullOrEmpty(source.LastTestResultImageCloudId);
            }
            return false;
        }
    }

    /// <summary>
    /// Uses this session's result first and falls back to the source effect's stored last result.
    /// The image must exist locally to become the cover.
    /// </summary>
    public void UseTestResultAsCover()
    {
        var cloudId = _testResultEntity?.ResultMediaCloudId;
        if (string.IsNullOrEmpty(cloudId) && _cloneSourceLocalId > 0)
            cloudId = _aiEffectService.AiEffectRepository.GetById(_cloneSourceLocalId)?.LastTestResultImageCloudId;
        if (string.IsNullOrEmpty(cloudId))
        {
            _telemetry.Log("ai_asset_cover_set",
                ("asset_type", "effect"), ("cover_source", "test_result"), ("outcome", "no_result"));
            return;
        }

        var imageRepoResult = _imageService.Repository.GetByCloudId(cloudId);
        if (!imageRepoResult.Success || imageRepoResult.ResponseObject == null)
        {
            _telemetry.Log("ai_asset_cover_set",
                ("asset_type", "effect"), ("cover_source", "test_result"), ("outcome", "image_missing"));
            return;
        }

        // The test result image becomes the custom cover. If it has no CloudId yet, save attaches
        // it later.
        _customCoverImage = imageRepoResult.ResponseObject;
        _coverExplicitlyRemoved = false;
        NewEffectCoverUrl = MediaHelper?.GetMediaSrc(imageRepoResult.ResponseObject.LocalId, MediaType.Image) ?? "";
        _telemetry.Log("ai_asset_cover_set",
            ("asset_type", "effect"), ("cover_source", "test_result"), ("outcome", "applied"),
            ("cover_cloud_ready", !string.IsNullOrEmpty(_customCoverImage.CloudId)));
    }

    // ── Test ──

    /// <summary>Modal form alanlarından yeni bir <see cref="AiEffectCreateEditViewModel"/> üretir.</summary>
    private AiEffectCreateEditViewModel BuildCreateEditViewModel()
    {
        // The form values are copied into a fresh view model with no stored entity behind it, so
        // every field comes from the modal.
        var createEditVm = new AiEffectCreateEditViewModel
        {
            Name = NewEffectName.Trim(),
            Provider = NewEffectProvider,
            Quality = NewEffectQuality,
            FaceSwapEnabled = NewEffectFaceSwap,
            ReferenceOriginalEnabled = NewEffectReferenceOriginal,
            Style = NewEffectStyle,
            GenderDetectionEnabled = NewEffectGenderDetection,
            GoogleSearch = NewEffectGoogleSearch,
            ImageSearch = NewEffectImageSearch,
            Prompt = NewEffectPrompt,
            IsPublic = NewEffectIsPublic
        };
        ApplyBackgroundToViewModel(createEditVm);
        if (_refImagesDirty)
        {
            var refIds = ResolveRefImageCloudIds();
            createEditVm.MultipleImagePromptCloudIds = refIds;
        }
        if (_testInputImage != null && !string.IsNullOrEmpty(_testInputImage.CloudId))
            createEditVm.LastTestInputImageCloudId = _testInputImage.CloudId;
        if (_testResultEntity != null && !string.IsNullOrEmpty(_testResultEntity.ResultMediaCloudId))
            createEditVm.LastTestResultImageCloudId = _testResultEntity.ResultMediaCloudId;
        // Uploaded custom cover takes priority; otherwise use the test
        // result image as cover.
        if (_customCoverImage != null)
        {
            // A custom cover that is still uploading is sent with an empty CloudId and its
            // LocalId. Save then attaches the CloudId later.
            createEditVm.CoverImageCloudId = _customCoverImage.CloudId ?? "";
            createEditVm.CoverImageLocalId = _customCoverImage.LocalId;
            createEditVm.SelectedCoverImageOptionType = EffectCoverImageOptionType.CustomImage;
        }
        else if (_testResultEntity != null && !string.IsNullOrEmpty(_testResultEntity.ResultMediaCloudId))
        {
            createEditVm.CoverImageCloudId = _testResultEntity.ResultMediaCloudId;
            createEditVm.SelectedCoverImageOptionType = EffectCoverImageOptionType.LatestTestResult;
            var img = _imageService.Repository.GetByCloudId(_testResultEntity.ResultMediaCloudId);
            if (img.Success && img.ResponseObject != null)
                createEditVm.CoverImageLocalId = img.ResponseObject.LocalId;
        }
        return createEditVm;
    }

    private AiAssetTestJob? StartTestJob(AiEffectCreateEditViewModel createEditVm)
    {
        // With no queue, tests run without a job, and CompleteTestJob also returns early.
        if (_testQueue == null) return null;
        // Only an edit of a saved effect links the job to an existing item. New effects and copies
        // use a form snapshot instead.
        int? existingLocalId = CloneModalIsEditMode && _cloneSourceLocalId > 0 ? _cloneSourceLocalId : null;
        var job = _testQueue.Start(new AiAssetTestJob
        {
            TabId = AiAssetsTabId,
            Name = (createEditVm.Name ?? "").Trim(),
            ThumbUrl = MediaHelper?.GetMediaSrcSmall(_testInputImage?.LocalId ?? 0) ?? "",
            ItemLocalId = existingLocalId ?? 0,
            EstimatedSeconds = Convert.ToInt32(createEditVm.Model?.EstimatedGenerationTimeSeconds ?? 0),
            // Saved effects are reopened from the database; unsaved forms keep a snapshot.
            FormSnapshot = existingLocalId != null ? null
                : new TestFormSnapshot(new AiEffectLocalEntity(createEditVm), _cloneSourceLocalId,
                    NewEffectName ?? "", NewEffectIsPublic, _testInputImage, _testInputSource, _refImagesDirty,
                    _customCoverImage, _coverExplicitlyRemoved, NewEffectCoverUrl ?? "",
                    _customBackgroundImage, _existingBackgroundImageCloudId, NewEffectBackgroundImageUrl ?? "")
        });
        // Starting a run makes this job the one the modal follows and detaches any job opened
        // earlier.
        _ownTestJob = job;
        _attachedTestJob = null;
        return job;
    }
    /// <summary>
    /// Everything OpenUnsavedFormFrom needs to rebuild an unsaved form, including pending image
    /// entities that are not in the saved entity.
    /// </summary>
    private sealed record TestFormSnapshot(
        AiEffectLocalEntity Form, int CloneSourceLocalId, string Name, bool IsPublic,
        ImageLocalEntity? TestInput, string TestInputSource, bool RefImagesDirty,
        ImageLocalEntity? CustomCover, bool CoverExplicitlyRemoved, string CoverUrl,
        ImageLocalEntity? CustomBackgroundImage, string? ExistingBackgroundImageCloudId, string BackgroundImageUrl);
    private void CompleteTestJob(AiAssetTestJob? job, AiEffectGenerateResultLocalEntity? result,
        string? failureCode, string failureMessage, bool shownInWindow)
    {
        // A success sets no failure fields. A failure with an empty code gets no text key, as with
        // the local input errors that pass null.
        if (job == null || _testQueue == null) return;
        // Success uses the same rule as the run: Success plus a non-empty media cloud id.
        var success = result != null && result.ResultCode == AiEffectResultCode.Success
            && !string.IsNullOrEmpty(result.ResultMediaCloudId);
        job.Result = result;
        job.FailureCode = success ? null : failureCode;
        job.FailureMessage = success ? "" : failureMessage;
        job.FailureTextKey = success || string.IsNullOrEmpty(failureCode)
            ? null : AiFailureMessageKeys.ForOperatorTest(failureCode);
        _testQueue.Complete(job, success, shownInWindow);
    }

    private void BindRunningTestJobTo(AiEffectLocalEntity? entity)
    {
        // The attached job wins when both exist. Only a job that is still running is relinked, and
        // a blank entity name keeps the job's name.
        var job = _attachedTestJob ?? _ownTestJob;
        if (job == null || entity == null || job.State != AiAssetTestState.Running) return;
        job.ItemLocalId = entity.LocalId;
        if (!string.IsNullOrWhiteSpace(entity.Name)) job.Name = entity.Name;
    }

    /// <summary>Opens the modal for a queued test job — the saved effect if it
    /// exists, otherwise the unsaved form snapshot.</summary>
    public void OpenTestJob(AiAssetTestJob job)
    {
        // Ignored while the modal is open. A saved effect is reopened first, the snapshot is used
        // if there is none, and a job with neither is dismissed.
        if (job == null || ShowCreateModal) return;
        if (job.State == AiAssetTestState.Running) _testQueue?.LogReopenedWhileRunning(job);
        var saved = job.ItemLocalId > 0 ? _aiEffectService.AiEffectRepository.GetById(job.ItemLocalId) : null;
        if (saved != null) { OpenCloneModalCore(saved); AttachToTestJob(job); return; }
        if (job.FormSnapshot is TestFormSnapshot snap) { OpenUnsavedFormFrom(snap); AttachToTestJob(job); return; }
        Trace.WriteLine($"[AITESTQUEUE] efekt satiri acilamadi: oge yok item={job.ItemLocalId} state={job.State}");
        _testQueue?.Dismiss(job, "open_missing");
    }

    private void OpenUnsavedFormFrom(TestFormSnapshot s)
    {
        // FillFormFrom resets the form and shows the modal. The snapshot values that the saved
        // entity cannot hold are then applied on top.
        FillFormFrom(s.Form, s.CloneSourceLocalId, isEditMode: false, s.Name);
        NewEffectIsPublic = s.IsPublic;
        _refImagesDirty = s.RefImagesDirty;
        _customCoverImage = s.CustomCover;
        _coverExplicitlyRemoved = s.CoverExplicitlyRemoved;
        NewEffectCoverUrl = s.CoverUrl;
        _customBackgroundImage = s.CustomBackgroundImage;
        _existingBackgroundImageCloudId = s.ExistingBackgroundImageCloudId;
        NewEffectBackgroundImageUrl = s.BackgroundImageUrl;
        if (s.TestInput != null)
        {
            _testInputImage = s.TestInput;
            _testInputSource = s.TestInputSource;
            NewEffectInputPhotoUrl = MediaHelper?.GetMediaSrcFullSize(s.TestInput.LocalId) ?? "";
        }
    }

    /// <summary>Shows a running job's progress in the modal, or its outcome if it has finished.</summary>
    private void AttachToTestJob(AiAssetTestJob? job)
    {
        // A running job puts the modal into the generating state, with the counter starting at the
        // job's age. A finished job shows its outcome at once without the preview and is dismissed
        // from the queue.
        if (job == null) return;
        _attachedTestJob = job;
        if (job.State == AiAssetTestState.Running)
        {
            TestEffectErrorMessage = "";
            _testEffectContentRejected = false;
            _testEffectErrorResultCode = null;
            ShowResultLightbox = false;
            TestEffectResultUrl = "";
            _displayedTestResultCloudId = null;
            TestEffectState = "generating";
            // Example: a job started 37 seconds ago resumes the counter at 37. A start time in the
            // future is clamped to 0.
            StartElapsedCounter((int)Math.Max(0, (DateTime.UtcNow - job.StartedAtUtc).TotalSeconds));
            if (job.State == AiAssetTestState.Running) return;
        }
        _attachedTestJob = null;
        ApplyTestJobOutcome(job, openPreview: false);
        _testQueue?.Dismiss(job, "open");
    }

    /// <summary>Shows a finished job's outcome if the modal is attached to it.</summary>
    public void OnTestJobCompleted(AiAssetTestJob job)
    {
        // Reacts only to the job this open modal is attached to, shows the result with the
        // preview, and marks the job as shown in the window.
        if (job == null || !ShowCreateModal || job != _attachedTestJob) return;
        _attachedTestJob = null;
        ApplyTestJobOutcome(job, openPreview: true);
        job.MarkShownInWindow();
    }

    /// <summary>
    /// Stops any running counter. A done job with a media CloudId becomes the current result;
    /// anything else shows the job's stored failure.
    /// </summary>
    private void ApplyTestJobOutcome(AiAssetTestJob job, bool openPreview)
    {
        StopElapsedCounter(_testElapsedCts);
        var result = job.Result as AiEffectGenerateResultLocalEntity;
        if (job.State == AiAssetTestState.Done && result != null
            && !string.IsNullOrEmpty(result.ResultMediaCloudId))
        {
            _testResultEntity = result;
            var imageRepoResult = _imageService.Repository.GetByCloudId(result.ResultMediaCloudId);
            // A result image that is missing locally still shows the done state, but with an empty
            // URL and no preview.
            var url = (imageRepoResult.Success && imageRepoResult.ResponseObject != null)
                ? MediaHelper?.GetMediaSrcFullSize(imageRepoResult.ResponseObject.LocalId) ?? "" : "";
            TestEffectErrorMessage = "";
            _testEffectContentRejected = false;
            _testEffectErrorResultCode = null;
            TestEffectResultUrl = url;
            _displayedTestResultCloudId = result.ResultMediaCloudId;
            TestEffectState = "done";
            ShowResultLightbox = openPreview && !string.IsNullOrEmpty(url);
        }
        else
        {
            _testEffectErrorResultCode = job.FailureCode;
            TestEffectErrorMessage = job.FailureMessage ?? "";
            // The stored failure code is text, so the content filter is detected by comparing it
            // with the enum's name.
            _testEffectContentRejected = job.FailureCode == AiEffectResultCode.ContentRejected.ToString();
            ShowResultLightbox = false;
            TestEffectResultUrl = "";
            _displayedTestResultCloudId = null;
            TestEffectState = "error";
        }
    }

    public void OnTabClosed()
    {
        // Closing through CloseCreateModal bumps the epoch, so runs still in progress stop
        // updating this view model's visible state.
        if (ShowCreateModal) CloseCreateModal();
    }

    /// <summary>
    /// Set by the host after construction. While it is null, every URL this class builds is "".
    /// </summary>
    internal GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services.BlazorMediaHelperService? MediaHelper { get; set; }

    // ── Events ──

    private void OnServicePropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Any service property change re-raises all five collection properties, whichever property
        // actually changed.
        OnPropertyChanged(nameof(ActiveEffects));
        OnPropertyChanged(nameof(EditorEffects));
        OnPropertyChanged(nameof(MyEffects));
        OnPropertyChanged(nameof(FavoriteEffects));
        OnPropertyChanged(nameof(DefaultEffects));
    }

    private void OnSettingChanged(object? sender, EventArgs e) => OnPropertyChanged(nameof(SurpriseEffect));

    // ── Cleanup ──

    public void Dispose()
    {
        // The browse galleries are switched off directly, bypassing the ShowBrowseModal setter and
        // its change notification.
        if (_showBrowseModal)
        {
            _showBrowseModal = false;
            _aiEffectService.SetBrowseGalleriesActive(false);
        }

        _aiEffectService.PropertyChanged -= OnServicePropertyChanged;
        _settingsService.AnyValueChanged -= OnSettingChanged;
    }

    /// <summary>Logs the test result image's local file state (size and first bytes).</summary>
    private static void LogTestResultFile(string kind, ImageLocalEntity image)
    {
        // Writes a trace line with the image's ids, sync status, file size and up to the first 12
        // bytes as hex. An error reading the file is traced instead of thrown.
        try
        {
            var path = image.LocalPath;
            string fileInfo;
            if (string.IsNullOrEmpty(path))
                fileInfo = "LocalPath BOS";
            else if (!FileHelper.Exists(path))
                fileInfo = "dosya YOK";
            else
            {
                using var fs = FileHelper.OpenRead(path);
                var head = new byte[12];
                var n = fs.Read(head, 0, head.Length);
                fileInfo = $"size={fs.Length} head={Convert.ToHexString(head, 0, n)}";
            }
            Trace.WriteLine($"[AITESTRESULT] {kind} localId={image.LocalId} cid={image.CloudId} sync={image.CurrentSyncStatus} file={Path.GetFileName(path)} {fileInfo}");
        }
        catch (Exception x)
        {
            Trace.WriteLine($"[AITESTRESULT] {kind} localId={image.LocalId} okunamadi: {x.GetType().Name}: {x.Message}");
        }
    }
}
