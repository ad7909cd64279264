/*
 * Backs the template wizard and the canvas editor. Wizard steps pick a template type, format,
 * layout and style; the editor keeps a layer list with an id index, selection, undo and redo
 * stacks, print options and prices. Most data comes from TemplateService: the view model hands out
 * the service's own collections and forwards their counts. It listens to the two editor browse
 * collections and their items, and merges bursts of change into one round of notifications sent
 * through the UI dispatcher. Edits made in editor mode call QueueAutoSave, and switching editor
 * mode off starts a background save.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Text.Json;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.TemplateManagementLibrary.Models.ViewModels;
using GalriVio.Client.TemplateManagementLibrary.Services;
using GalriVio.Client.TemplateManagementLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.TemplateManagementLibrary.Core.Enums;
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;
using CommunityToolkit.Mvvm.ComponentModel;
using Color = System.Drawing.Color;

namespace GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.ViewModels;

public partial class TemplateEditorViewModel : ObservableObject
{
    /// <summary>
    /// Empty when built with the parameterless constructor. The main constructor copies the
    /// injected sequence into a list, so it is enumerated only once.
    /// </summary>
    private readonly IReadOnlyList<ILayerPreviewProvider> _previewProviders;

    /// <summary>
    /// Nullable because the parameterless constructor leaves every service unset. Most members
    /// guard with ?. or return early, but the collection properties below require an instance built
    /// with a service.
    /// </summary>
    private readonly TemplateService? _templateService;
    private readonly ImageProcessorLocalService? _imageService;
    private readonly BlazorMediaHelperService? _blazorMediaHelperService;
    private readonly GalriVio.Client.AppInformationLibrary.Interfaces.IAppTelemetry? _telemetry;
    /// <summary>
    /// Optional. When null, RaiseEditorChanged raises its notifications at once on the calling
    /// thread.
    /// </summary>
    private readonly GalriVio.Client.CommonLibrary.Interfaces.IUiDispatcher? _uiDispatcher;
    /// <summary>
    /// Used as a 0/1 flag through Interlocked. A value of 1 means a dispatched notification is
    /// queued and has not yet run.
    /// </summary>
    private int _editorChangedPending;

    // ─── Template Type ────────────────────────────────────────────────────────
    private TemplateType _creatingTemplateType;
    /// <summary>
    /// Its setter is private, and among the members shown only SetCreatingTemplateType sets it.
    /// </summary>
    private bool _isTypeChosen;
    public bool IsTypeChosen
    {
        get => _isTypeChosen;
        private set => SetProperty(ref _isTypeChosen, value);
    }

    /// <summary>
    /// Stores the type, marks it chosen, loads the mode options for that type and clears any
    /// selected editor template. It then raises CreatingTemplateType and CanGoNext by hand, since
    /// neither goes through SetProperty here.
    /// </summary>
    public void SetCreatingTemplateType(TemplateType type)
    {
        _creatingTemplateType = type;
        IsTypeChosen = true;
        LoadModeOptions(type);
        SelectedEditorTemplateLocalId = null;
        OnPropertyChanged(nameof(CreatingTemplateType));
        OnPropertyChanged(nameof(CanGoNext));
    }

    // ─── Visibility States ────────────────────────────────────────────────────
    private bool _showWizardModal;
    private bool _showBrowseModal;
    private bool _advancedSettingsExpanded;
    private bool _overrideSessionPriceActive;
    private bool _overridePrintPriceActive;

    public bool ShowWizardModal
    {
        get => _showWizardModal;
        set => SetProperty(ref _showWizardModal, value);
    }

    /// <summary>
    /// Calls Initialize before showing the modal, so the wizard opens on that state. It then asks
    /// the service for editor templates; without a service no request is made.
    /// </summary>
    public void OpenWizardModal()
    {
        Initialize();
        ShowWizardModal = true;
        _templateService?.RequestGetEditorTemplates();
    }

    /// <summary>
    /// Logs an abandonment event on every call, with the current step, the template type and the
    /// source. A null source is logged as an empty string, and the modal is hidden after the log
    /// call.
    /// </summary>
    public void CloseWizardModal(string source = "")
    {
        _telemetry?.Log("template_wizard_abandoned",
            ("current_step", _currentStep),
            ("template_type", _creatingTemplateType.ToString()),
            ("source", source ?? ""));
        ShowWizardModal = false;
    }
    public bool ShowBrowseModal
    {
        get => _showBrowseModal;
        set => SetProperty(ref _showBrowseModal, value);
    }
    /// <summary>
    /// Starts as "all", but OpenBrowseModal always overwrites it with the tab that matches the
    /// template type.
    /// </summary>
    private string _browseTab = "all";
    public string BrowseTab
    {
        get => _browseTab;
        set => SetProperty(ref _browseTab, value);
    }

    private string _browseSource = "library";
    public string BrowseSource
    {
        get => _browseSource;
        set => SetProperty(ref _browseSource, value);
    }

    /// <summary>
    /// Maps the template type to a tab: GifVideo gives "video" and VideoPrint gives "videoprint".
    /// It resets the source, shows the modal, then asks the service for editor templates.
    /// </summary>
    public void OpenBrowseModal()
    {
        // Sadece aktif modun tipiyle uyumlu sekmede aç.
        BrowseTab = _creatingTemplateType switch
        {
            TemplateType.GifVideo => "video",
            TemplateType.VideoPrint => "videoprint",
            _ => "photo"
        };
        // Every open starts on the library source. Types other than GifVideo and VideoPrint open on
        // the photo tab.
        BrowseSource = "library";
        ShowBrowseModal = true;

        _templateService?.RequestGetEditorTemplates();
    }

    public void CloseBrowseModal()
    {
        ShowBrowseModal = false;
    }

    /// <summary>
    /// Adds the selected user template to the current event. Returns
    /// whether the service accepted the request.
    /// </summary>
    public bool AddTemplateToCurrentEvent(int templateLocalId)
    {
        // Without a service this returns false instead of throwing, so callers see the same result
        // as a refused request.
        if (_templateService == null) return false;
        var resp = _templateService.AddTemplateToCurrentEvent(templateLocalId);
        return resp.Success;
    }

    public async Task DeleteTemplateFromLibrary(int templateLocalId)
    {
        // Returns without doing anything when there is no service. Otherwise the delete is
        // awaited, so its exceptions reach the caller.
        if (_templateService == null) return;
        await _templateService.DeleteTemplateAsync(templateLocalId);
    }

    // ─── Collections & Queries ────────────────────────────────────────────────
    public ObservableCollection<TemplateCurrentEventViewModel> PhotoCaptureTemplatesOfCurrentEvent => _templateService!.PhotoCaptureTemplatesOfCurrentEvent;
    /// <summary>
    /// These return the service's own collection instances, so the UI binds straight to them.
    /// </summary>
    public ObservableCollection<TemplateCurrentEventViewModel> VideoPrintTemplatesOfCurrentEvent => _templateService!.VideoPrintTemplatesOfCurrentEvent;
    public ObservableCollection<TemplateCurrentEventViewModel> VideoCaptureGifTemplatesOfCurrentEvent => _templateService!.VideoCaptureGifTemplatesOfCurrentEvent;
    public ObservableCollection<TemplatePopupViewModel> DefaultPhotoTemplates => _templateService!.DefaultPhotoTemplates;
    public ObservableCollection<TemplatePopupViewModel> DefaultVideoTemplates => _templateService!.DefaultVideoTemplates;
    public ObservableCollection<TemplatePopupViewModel> AllLocalPhotoTemplates => _templateService!.AllLocalPhotoTemplates;
    public ObservableCollection<TemplatePopupViewModel> AllLocalVideoTemplates => _templateService!.AllLocalVideoTemplates;
    public ObservableCollection<TemplatePopupViewModel> AllLocalVideoGifTemplates => _templateService!.AllLocalVideoGifTemplates;

    // ── Editor browse collections & counts ──────────────────────────────────
    public ObservableCollection<TemplatePopupViewModel> EditorPhotoTemplates => _templateService!.EditorPhotoTemplates;
    public ObservableCollection<TemplatePopupViewModel> EditorVideoGifTemplates => _templateService!.EditorVideoGifTemplates;
    /// <summary>
    /// Each count falls back to 0 when there is no service.
    /// </summary>
    public int EditorPhotoTemplateTotalCount => _templateService?.EditorPhotoTemplateTotalCount ?? 0;
    public int PendingEditorPhotoTemplateCount => _templateService?.PendingEditorPhotoTemplateCount ?? 0;
    public int EditorVideoGifTemplateTotalCount => _templateService?.EditorVideoGifTemplateTotalCount ?? 0;
    public int PendingEditorVideoGifTemplateCount => _templateService?.PendingEditorVideoGifTemplateCount ?? 0;
    private TemplateManagementLibrary.Repositories.TemplateRepository? _blazorTemplateRepository => _templateService?.TemplateRepository;

    /// <summary>
    /// Sets only the preview provider list. All services stay null, so only the guarded members
    /// work on this instance.
    /// </summary>
    public TemplateEditorViewModel()
    {
        _previewProviders = Array.Empty<ILayerPreviewProvider>();
    }

    /// <summary>
    /// Reports a type as not locked when there is no service.
    /// </summary>
    public bool IsLayerTypeLocked(string type)
        => _templateService?.IsLayerTypePlanLocked(type) ?? false;

    /// <summary>
    /// Stores the dependencies, then subscribes to CollectionChanged on both editor browse
    /// collections so that changes reach the Blazor view.
    /// </summary>
    public TemplateEditorViewModel(
        TemplateService templateService,
        ImageProcessorLocalService imageService,
        BlazorMediaHelperService blazorMediaHelperService,
        GalriVio.Client.AppInformationLibrary.Interfaces.IAppTelemetry? telemetry,
        IEnumerable<ILayerPreviewProvider> previewProviders,
        GalriVio.Client.CommonLibrary.Interfaces.IUiDispatcher? uiDispatcher = null)
    {
        _uiDispatcher = uiDispatcher;
        _previewProviders = previewProviders.ToList();
        _templateService = templateService;
        _imageService = imageService;
        _blazorMediaHelperService = blazorMediaHelperService;
        _telemetry = telemetry;

        // TemplateService'deki editor koleksiyonlarındaki BİREYSEL thumbnail
        // değişikliklerini BlazorWebView'a bildir - aksi halde <img src>
        // binding'leri zincir olarak eski value'da kalır.
        if (_templateService != null)
        {
            _templateService.EditorPhotoTemplates.CollectionChanged += OnEditorCollectionChanged;
            _templateService.EditorVideoGifTemplates.CollectionChanged += OnEditorCollectionChanged;
        }
    }

    /// <summary>
    /// Hooks items as they are added and unhooks them as they are removed. An item's property
    /// changes are therefore echoed only while it belongs to one of the two collections. Any
    /// collection change raises the editor notifications, even one that adds or removes nothing.
    /// </summary>
    private void OnEditorCollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        if (e.NewItems != null)
        {
            foreach (var item in e.NewItems.OfType<TemplatePopupViewModel>())
                item.PropertyChanged += OnEditorItemPropertyChanged;
        }
        if (e.OldItems != null)
        {
            foreach (var item in e.OldItems.OfType<TemplatePopupViewModel>())
                item.PropertyChanged -= OnEditorItemPropertyChanged;
        }
        RaiseEditorChanged();
    }

    private void OnEditorItemPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Echo PropertyChanged from any TemplatePopupViewModel up to our own
        // PropertyChanged so the Razor `<RefreshWatcher Property="Editor..."/>`
        // bindings re-evaluate when a gallery item's Thumbnail swaps.
        RaiseEditorChanged();
    }

    // Bulk PropertyChanged değerlendirilmesi $refreshScope fırtınası
    // (Sıçrama ANR'nin ana nedeni), aynı UI turunda birden fazla şablon
    // önbellek indirimi gelince koleksiyon başına 2 bildirim (toplam 4'e
    // kadar) yayar. Dispatcher koleksiyon SnapshotChanged'ı üzerinden
    // birleştir - aynı blinkte varan çağrıları coalesce et.
    private void RaiseEditorChanged()
    {
        // With no dispatcher there is nothing to merge, so the notifications are raised
        // synchronously.
        if (_uiDispatcher == null)
        {
            RaiseEditorChangedNow();
            return;
        }
        // Exchange returns the old value. Example: three thumbnails change in a row. The first
        // call turns 0 into 1 and queues a notification; the second and third see 1 and return.
        // The single dispatched callback then raises all six properties once.
        if (Interlocked.Exchange(ref _editorChangedPending, 1) == 1) return;
        // Runs on the thread pool so the caller does not wait for the UI thread. The task is not
        // awaited.
        _ = Task.Run(async () =>
        {
            try
            {
                await _uiDispatcher.InvokeAsync(() =>
                {
                    // The flag is cleared before raising, so a change that arrives during or after
                    // the raise queues a new notification instead of being lost.
                    Interlocked.Exchange(ref _editorChangedPending, 0);
                    RaiseEditorChangedNow();
                });
            }
            catch (Exception ex)
            {
                // Resetting the flag on failure matters: if it stayed at 1, every later call would
                // return early and no editor notification would ever be raised again.
                Interlocked.Exchange(ref _editorChangedPending, 0);
                System.Diagnostics.Trace.WriteLine("[TplEditor] editor katalog bildirimi gonderilemedi: "
                    + ex.GetType().Name + ": " + ex.Message);
            }
        });
    }

    /// <summary>
    /// Raises all six editor properties. The collection getters return the same instances each
    /// time, so these events are what make bindings read them again.
    /// </summary>
    private void RaiseEditorChangedNow()
    {
        OnPropertyChanged(nameof(EditorPhotoTemplates));
        OnPropertyChanged(nameof(EditorVideoGifTemplates));
        OnPropertyChanged(nameof(EditorPhotoTemplateTotalCount));
        OnPropertyChanged(nameof(PendingEditorPhotoTemplateCount));
        OnPropertyChanged(nameof(EditorVideoGifTemplateTotalCount));
        OnPropertyChanged(nameof(PendingEditorVideoGifTemplateCount));
    }

    /// <summary>
    /// Private readonly lock objects, so no outside code can lock on the same instances.
    /// </summary>
    private readonly object _wizardLogoLock = new();
    private readonly object _saveLock = new();

    // ─── Step 1: Wizard ───────────────────────────────────────────────────────
    private int _currentStep = 1;
    /// <summary>
    /// Starts at 1. CloseWizardModal logs this value.
    /// </summary>
    public int CurrentStep { get => _currentStep; set => SetProperty(ref _currentStep, value); }

    private string _templateName = "";
    public string TemplateName
    {
        get => _templateName;
        // Queues an autosave only when the value really changed and editor mode is on, so typing
        // during wizard steps saves nothing.
        set { if (SetProperty(ref _templateName, value) && IsEditorMode) QueueAutoSave(); }
    }

    private int _coverImageLocalId = -1;
    public int CoverImageLocalId { get => _coverImageLocalId; set => SetProperty(ref _coverImageLocalId, value); }

    private MediaType _coverMediaType = MediaType.Image;
    public MediaType CoverMediaType { get => _coverMediaType; set => SetProperty(ref _coverMediaType, value); }
    /// <summary>
    /// Computed from the backing field on each read.
    /// </summary>
    public bool IsCoverVideo => _coverMediaType == MediaType.Video;

    public bool AdvancedSettingsExpanded
    {
        get => _advancedSettingsExpanded;
        set => SetProperty(ref _advancedSettingsExpanded, value);
    }

    public bool OverrideSessionPriceActive
    {
        get => _overrideSessionPriceActive;
        // Uses the same rule as TemplateName: a save is queued only for a real change made in
        // editor mode.
        set { if (SetProperty(ref _overrideSessionPriceActive, value) && IsEditorMode) QueueAutoSave(); }
    }

    // String-backed so the input can hold partial values ("12.", "1.5")
    // while the user is typing without the double↔string round-trip
    // eating the trailing dot or forcing re-render mid-keystroke.
    private string _overrideSessionPrice = "";
    public string OverrideSessionPrice
    {
        get => _overrideSessionPrice;
        set { if (SetProperty(ref _overrideSessionPrice, value) && IsEditorMode) QueueAutoSave(); }
    }

    public bool OverridePrintPriceActive
    {
        get => _overridePrintPriceActive;
        set { if (SetProperty(ref _overridePrintPriceActive, value) && IsEditorMode) QueueAutoSave(); }
    }

    private string _overridePrintPrice = "";
    public string OverridePrintPrice
    {
        get => _overridePrintPrice;
        set { if (SetProperty(ref _overridePrintPrice, value) && IsEditorMode) QueueAutoSave(); }
    }

    // Best-effort parse with the invariant culture. Empty
    // string / unparseable → null.
    private static double? ParsePrice(string? s)
    {
        if (!double.TryParse((s ?? "").Trim(),
                System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture,
                out var d)) return null;
        return d;
    }

    /// <summary>
    /// Writes at most two decimals with no trailing zeros: 12.0 gives "12", 1.5 gives "1.5" and
    /// null gives "". The result can be read back by ParsePrice.
    /// </summary>
    private static string FormatPrice(double? d)
        => d is null ? "" : d.Value.ToString("0.##",
                System.Globalization.CultureInfo.InvariantCulture);

    // ─── Step 3: Format ───────────────────────────────────────────────────────
    private string _selectedFormatId = "";
    public string SelectedFormatId
    {
        get => _selectedFormatId;
        // On a real change it raises the computed SelectedFormat and reloads the layouts for the
        // new format. Setting the same id does neither.
        set { if (SetProperty(ref _selectedFormatId, value)) { OnPropertyChanged(nameof(SelectedFormat)); LoadLayoutsForFormat(); } }
    }

    private int _customWidth = 1080;
    public int CustomWidth { get => _customWidth; set => SetProperty(ref _customWidth, value); }

    private int _customHeight = 1080;
    public int CustomHeight { get => _customHeight; set => SetProperty(ref _customHeight, value); }

    /// <summary>
    /// A linear search by Id. It returns null when no option matches, for example while the id is
    /// still the initial "".
    /// </summary>
    public FormatOption? SelectedFormat => FormatOptions.FirstOrDefault(f => f.Id == SelectedFormatId);

    // ─── Step 4: Layout ───────────────────────────────────────────────────────
    private string _selectedLayoutId = "";
    public string SelectedLayoutId { get => _selectedLayoutId; set => SetProperty(ref _selectedLayoutId, value); }

    // ─── Step 5: Style ────────────────────────────────────────────────────────
    private string _selectedStyleId = "none";
    public string SelectedStyleId { get => _selectedStyleId; set => SetProperty(ref _selectedStyleId, value); }

    private bool _enableQr;
    public bool EnableQr { get => _enableQr; set => SetProperty(ref _enableQr, value); }

    private string _qrPreviewUrl = "https://v3.guestgallery.example/";
    public string QrPreviewUrl
    {
        get => _qrPreviewUrl;
        // Does not go through SetProperty. It clears the QR cache because every cached image
        // encodes the previous URL.
        set
        {
            _qrPreviewUrl = value;
            _qrPreviewCache.Clear();
        }
    }

    private readonly Dictionary<string, string> _qrPreviewCache = new();
    /// <summary>
    /// The cache key is the raw pair of strings, for example "#000000|#FFFFFF", so "#fff" and "fff"
    /// are separate entries. An empty PNG result is cached as an empty string. An exception returns
    /// empty and is not cached, so the next call tries again. Without an image service it returns
    /// empty before using the cache.
    /// </summary>
    public string GetQrPreviewDataUrl(string textColor, string bgColor)
    {
        var key = textColor + "|" + bgColor;
        if (_qrPreviewCache.TryGetValue(key, out var cached)) return cached;
        if (_imageService == null) return string.Empty;
        try
        {
            var f = ParsePreviewColor(textColor, Color.Black);
            var b = ParsePreviewColor(bgColor, Color.White);
            var png = GalriVio.Client.BarcodeLibrary.Services.BarcodeGenerator.GenerateQrPng(_qrPreviewUrl, f, b);
            var url = png is { Length: > 0 } ? "data:image/png;base64," + Convert.ToBase64String(png) : string.Empty;
            _qrPreviewCache[key] = url;
            return url;
        }
        catch { return string.Empty; }
    }

    /// <summary>
    /// Strips leading '#' characters, needs at least six characters and reads the first three hex
    /// pairs. For example, "#1A2B3C" gives (26, 43, 60), and "#FF000080" gives red because the
    /// extra characters are ignored. Short forms such as "#FFF", or text that is not hex, return
    /// the fallback.
    /// </summary>
    private static Color ParsePreviewColor(string hex, Color fallback)
    {
        hex = (hex ?? "").TrimStart('#');
        if (hex.Length >= 6
            && int.TryParse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber, null, out var r)
            && int.TryParse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber, null, out var g)
            && int.TryParse(hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber, null, out var b))
        {
            return Color.FromArgb(r, g, b);
        }
        return fallback;
    }

    private bool _enableLogo;
    public bool EnableLogo { get => _enableLogo; set => SetProperty(ref _enableLogo, value); }

    // ─── Custom Logo ──────────────────────────────────────────────────────────
    private ImageLocalEntity? _wizardLogo;
    private Task? _wizardLogoLoad;

    // ─── Step 3/4: Data Collections ──────────────────────────────────────────
    private List<FormatOption> _formatOptions = [];
    /// <summary>
    /// SetProperty compares references here, so changing one of these lists in place raises no
    /// notification. Assign a new list instead.
    /// </summary>
    public List<FormatOption> FormatOptions { get => _formatOptions; set => SetProperty(ref _formatOptions, value); }

    private List<LayoutOption> _layoutOptions = [];
    public List<LayoutOption> LayoutOptions { get => _layoutOptions; set => SetProperty(ref _layoutOptions, value); }

    private List<StyleTheme> _styleThemes = [];
    public List<StyleTheme> StyleThemes { get => _styleThemes; set => SetProperty(ref _styleThemes, value); }

    private List<ModeOption> _modeOptions = [];
    public List<ModeOption> ModeOptions { get => _modeOptions; set => SetProperty(ref _modeOptions, value); }

    // ─── Step 6: Canvas Editor ────────────────────────────────────────────────
    private int _canvasWidth = 1200;
    /// <summary>
    /// Defaults to 1200 by 1800 until a format or template sets other values.
    /// </summary>
    public int CanvasWidth { get => _canvasWidth; set => SetProperty(ref _canvasWidth, value); }

    private int _canvasHeight = 1800;
    public int CanvasHeight { get => _canvasHeight; set => SetProperty(ref _canvasHeight, value); }

    private bool _isEditorMode;
    public bool IsEditorMode
    {
        get => _isEditorMode;
        // Extra work happens only when editor mode goes from true to false and there are layers.
        // Turning it on, or leaving with an empty canvas, only changes the flag. Telemetry is
        // logged even when the save is skipped, and a failure is traced instead of thrown.
        set
        {
            var wasEditorMode = _isEditorMode;
            if (!SetProperty(ref _isEditorMode, value)) return;
            if (wasEditorMode && !value && _layers.Count > 0)
            {
                // Cancels any queued autosave so it cannot run alongside the save on exit.
                _autoSaveCts?.Cancel();
                // Checked on the calling thread before Task.Run, so the comparison sees the state
                // at the moment the editor was left.
                var alreadySaved = IsStateSavedByLastManualSave();
                _ = Task.Run(() =>
                {
                    try
                    {
                        if (!alreadySaved) SaveToService(false, "IsEditorMode");
                        _telemetry?.Log("template_editor_saved",
                            ("template_type", _creatingTemplateType.ToString()),
                            ("layer_count", _layers.Count),
                            ("is_edit", !string.IsNullOrEmpty(EditingTemplateId)));
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("[TplEditor] editor save on exit failed: "
                            + ex.GetType().Name + ": " + ex.Message);
                    }
                });
            }
        }
    }

    /// <summary>
    /// _layerIndex maps each layer id to its layer and must be rebuilt whenever _layers changes. If
    /// two layers share an id, the later one in the list wins.
    /// </summary>
    private List<TemplateLayer> _layers = [];
    private Dictionary<string, TemplateLayer> _layerIndex = [];

    private bool _showGrid;
    private bool _clipToCanvas;
    private double _panX;
    private double _panY;
    private bool _lockAspectRatio;

    private List<string>? _systemFonts;

    private List<string>? _supportedFonts;
    private List<string> _missingFonts = [];

    private HashSet<string> _selectedIds = [];

    private int? _selectedEditorTemplateLocalId;
    private bool _shouldNavigateToEditor;
    private string? _pendingWizardSignature;
    private bool _pendingIsWizardGenerated;
    private string? _editingTemplateId;
    private CancellationTokenSource? _autoSaveCts;

    /// <summary>
    /// Volatile because it is read and written from more than one thread.
    /// </summary>
    private volatile bool _userEditedSinceInit;

    private int _editorSessionSeq;
    private string? _pendingThumbnail;
    private bool _showCopyLayerModal;
    private bool _isSavingInFlight;
    private bool _pendingManualSave;
    private string? _loadedStateSnapshot;
    private string? _lastManualSaveSnapshot;
    private int _eagerReuseJunctionLocalId;
    private int _eagerReuseTemplateLocalId;
    private int _zoomPercent = 100;
    private bool _showLayersPanel = true;
    private bool _showPropertiesPanel = true;
    private string _activeTool = "select";

    // True while a template is being loaded into the editor. Keeps the
    // print and AI-effect toggles below from logging telemetry for
    // values the user did not change.
    private bool _isHydrating;

    // Print options, mirror legacy editor checkboxes
    private bool _use2InchCut;
    /// <summary>
    /// Unlike the name and price properties, a change queues an autosave whether or not editor mode
    /// is on. Telemetry is skipped while a template is being loaded.
    /// </summary>
    public bool Use2InchCut
    {
        get => _use2InchCut;
        set
        {
            if (SetProperty(ref _use2InchCut, value))
            {
                QueueAutoSave();
                if (!_isHydrating) _telemetry?.Log("template_print_option_toggled",
                    ("setting", "two_inch_cut"), ("enabled", value), ("template_type", _creatingTemplateType.ToString()));
            }
        }
    }

    private bool _combineTwoUpToFourBySix;
    public bool CombineTwoUpToFourBySix
    {
        get => _combineTwoUpToFourBySix;
        set
        {
            if (SetProperty(ref _combineTwoUpToFourBySix, value))
            {
                QueueAutoSave();
                if (!_isHydrating) _telemetry?.Log("template_print_option_toggled",
                    ("setting", "combine_2up_4x6"), ("enabled", value), ("template_type", _creatingTemplateType.ToString()));
            }
        }
    }

    private bool _printTwoAtOnce;
    public bool PrintTwoAtOnce
    {
        get => _printTwoAtOnce;
        set
        {
            if (SetProperty(ref _printTwoAtOnce, value))
            {
                QueueAutoSave();
                if (!_isHydrating) _telemetry?.Log("template_print_option_toggled",
                    ("setting", "print_two_at_once"), ("enabled", value), ("template_type", _creatingTemplateType.ToString()));
            }
        }
    }

    // ─── Layer Selection (multi-select) ──────────────────────────────────────

    private string? _selectedLayerId;
    private List<TemplateLayer>? _cachedSelectedLayers;

    private List<TemplateLayer>? _clipboard;

    /// <summary>
    /// Assigning a new list rebuilds the index. Assigning the same reference does nothing, so edits
    /// made in place must go through NotifyLayersChanged.
    /// </summary>
    public List<TemplateLayer> Layers
    {
        get => _layers;
        set
        {
            if (SetProperty(ref _layers, value))
                RebuildLayerIndex();
        }
    }

    private void RebuildLayerIndex()
    {
        _layerIndex.Clear();
        foreach (var l in _layers)
            _layerIndex[l.Id] = l;
    }

    /// <summary>
    /// The index is rebuilt and the selection cache dropped before Layers is raised, so handlers
    /// that call FindLayer see the current layers. The autosave is queued last.
    /// </summary>
    private void NotifyLayersChanged()
    {
        RebuildLayerIndex();
        InvalidateSelectedCache();
        OnPropertyChanged(nameof(Layers));
        QueueAutoSave();
    }

    /// <summary>
    /// Returns null for a null id or an id that is not in the index.
    /// </summary>
    public TemplateLayer? FindLayer(string id) => id != null && _layerIndex.TryGetValue(id, out var l) ? l : null;

    /// <summary>
    /// Defaults to solid white. Both colors are set, so a switch to gradient starts from white as
    /// well.
    /// </summary>
    private ColorSettingEntry _backgroundColor = new() { Color1 = "#FFFFFF", Color2 = "#FFFFFF", FillType = ColorFillType.Solid, GradientType = ColorGradientType.Linear };
    public ColorSettingEntry BackgroundColor
    {
        get => _backgroundColor;
        set { if (SetProperty(ref _backgroundColor, value)) QueueAutoSave(); }
    }

    /// <summary>
    /// Use this after changing the current entry in place. The setter reacts only when a different
    /// instance is assigned.
    /// </summary>
    public void NotifyBackgroundColorChanged()
    {
        OnPropertyChanged(nameof(BackgroundColor));
        QueueAutoSave();
    }

    // Undo/Redo Stacks
    private readonly List<List<TemplateLayer>> _undoStack = [];
    private readonly List<List<TemplateLayer>> _redoStack = [];

    private bool _separateAiEffectPerLayer;
    /// <summary>
    /// Follows the same pattern as the print options: every real change queues an autosave, and
    /// telemetry is skipped while a template is being loaded.
    /// </summary>
    public bool SeparateAiEffectPerLayer
    {
        get => _separateAiEffectPerLayer;
        set
        {
            if (SetProperty(ref _separateAiEffectPerLayer, value))
            {
                QueueAutoSave();
                if (!_isHydrating) _telemetry?.Log("template_ai_effect_selection_mode_toggled",
                    ("separate_per_layer", value), ("template_type", _creatingTemplateType.ToString()));
            }
        }
    }
}
