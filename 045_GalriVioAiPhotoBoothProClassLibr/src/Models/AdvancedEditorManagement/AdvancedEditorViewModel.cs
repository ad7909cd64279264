/*
 * Holds the editing state for a template canvas: an ordered collection of layers, the selected
 * layer, the chosen aspect-ratio size, and the scale at which the template is drawn inside its
 * container. Most display properties read the settings service each time they are read, and
 * OnAnySettingChanged re-raises PropertyChanged for them when a key changes; background media
 * lookups are cached in fields and cleared on refresh. Layout goes through UpdateCanvasLayout,
 * which computes a fit scale and pushes it to every layer.
 * BeginInitialization/EndInitializationAndRefresh, LoadAdvancedTemplate and CreateDefaultTemplate
 * suppress that method during bulk changes and then run it once. Templates are saved to and loaded
 * from a local repository as lists of layer DTOs, with z-order taken from each layer's position in
 * the collection, and a change of the current event clears the layers and rebuilds a default set.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using GalriVio.Client.CommonLibrary.Helpers;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.VideoProcessorLibrary.Interfaces;
using GalriVio.Client.VideoProcessorLibrary.Models.Entities;
using GalriVio.TemplateManagementLibrary.Core.Models;
using GalriVio.TemplateManagementLibrary.Core.Enums;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using GalriVio.AiPhotoBoothProClassLibrary.Enums;
using GalriVio.AiPhotoBoothProClassLibrary.Helpers;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.Models.Entities;
using SettingsEntryModel = GalriVio.UserDataLibrary.Core.Models.SettingsEntry;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Repositories;
using GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Services;
using GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Models.AdvancedEditorManagement.Entities;
using GalriVio.Client.ImageProcessorLibrary.Interfaces;
using GalriVio.Client.ImageProcessorLibrary.UI.MAUI.Extensions;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.FileManagementLibrary.Models.Entities;

namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Models.AdvancedEditorManagement;

/// <summary>
/// ViewModel for the Advanced Editor page
/// </summary>
public class AdvancedEditorViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// Source for every label, colour, toggle, alignment and background entry read below; when it
    /// is null, each getter returns its hard-coded default and the save path skips its settings
    /// writes.
    /// </summary>
    private readonly ISettingsService? _settingsService;
    /// <summary>
    /// Looks up image records by local id for the background image, for image layers being loaded,
    /// and for custom session button icons.
    /// </summary>
    private readonly ImageProcessorLocalService? _imageService;
    /// <summary>
    /// Looks up video records by local id; only the background video properties use it.
    /// </summary>
    private readonly IVideoProcessorService? _videoService;
    /// <summary>
    /// Stores and reads templates; SaveAdvancedTemplate and LoadAdvancedTemplate return false at
    /// once when it could not be resolved.
    /// </summary>
    private readonly AdvancedTemplateRepository? _advancedTemplateRepository;
    /// <summary>
    /// Supplies the current event id written onto saved templates; its CurrentEventChanged event
    /// resets the editor through OnCurrentEventChanged.
    /// </summary>
    private readonly EventManagementService? _eventManagementService;
    
    // Initial canvas size based on device window dimensions
    private bool _initialTemplateSizeAppliedFromDisplay = false;
    
    /// <summary>
    /// Guard for EnsureBackgroundStateInitialized: the first read of any colour or background
    /// property runs RefreshBackgroundState once, and later reads skip it. RefreshBackgroundState
    /// itself never sets or clears this flag.
    /// </summary>
    private bool _backgroundStateInitialized = false;

    // Indica se l'editor e in fase di inizializzazione (bulk create) – sopprime UpdateCanvasLayout per evitare cascate
    private bool _isInitializing = false;

    /// <summary>
    /// Nesting counter for BeginInitialization; _isInitializing is cleared only when it falls back
    /// to zero. LoadAdvancedTemplate and CreateDefaultTemplate set and clear _isInitializing
    /// directly without touching this counter.
    /// </summary>
    private int _initializationDepth = 0;

    /// <summary>
    /// WelcomeScreenBackground entry as last read. Null makes the next BackgroundMediaSetting read
    /// query the settings service again.
    /// </summary>
    private SettingsEntryModel.FileSettingEntry? _backgroundMediaSetting;
    /// <summary>
    /// Last background image record fetched; getters reuse it while its LocalId matches the
    /// setting's id and fetch again otherwise.
    /// </summary>
    private ImageLocalEntity? _cachedBackgroundImage;
    /// <summary>
    /// Last background video record fetched, reused under the same LocalId rule as the image cache.
    /// </summary>
    private VideoLocalEntity? _cachedBackgroundVideo;

    /// <summary>
    /// Opens a bulk-change section. While the flag is set, UpdateCanvasLayout returns at once, so
    /// building many layers does not recompute the layout for each one. Calls may nest, and each
    /// needs a matching EndInitializationAndRefresh.
    /// </summary>
    public void BeginInitialization()
    {
        _initializationDepth++;
        _isInitializing = true;
    }

    /// <summary>
    /// Closes one BeginInitialization level. Only the outermost close clears the flag and runs a
    /// single layout pass. Missing sizes fall back to the current display size, which is then
    /// passed to UpdateCanvasLayout as the container size with its default padding.
    /// </summary>
    public void EndInitializationAndRefresh(double? containerWidth = null, double? containerHeight = null)
    {
        // Guarded so an extra End call cannot drive the counter below zero and unbalance later
        // Begin calls.
        if (_initializationDepth > 0)
            _initializationDepth--;

        if (_initializationDepth <= 0)
        {
            _isInitializing = false;
            UpdateCanvasLayout(containerWidth ?? CanvasDisplayWidth, containerHeight ?? CanvasDisplayHeight);
        }
    }
    
    /// <summary>
    /// Layer stack. UpdateLayerOrderAndZIndex writes each layer's position here into its ZIndex, so
    /// the order of this collection is the order that gets saved.
    /// </summary>
    public ObservableCollection<AdvancedLayerBase> Layers { get; } = new();
    
    /// <summary>
    /// Factor from template pixels to on-screen units. Only UpdateCanvasLayout changes it, and it
    /// is copied into each layer's DisplayScale.
    /// </summary>
    public double CanvasDisplayScale { get; private set; } = 1.0;
    /// <summary>
    /// On-screen canvas size, equal to the template size times CanvasDisplayScale once a layout
    /// pass has run. Several callers pass these values back into UpdateCanvasLayout as the
    /// container size.
    /// </summary>
    public double CanvasDisplayWidth { get; private set; } = 1920;
    public double CanvasDisplayHeight { get; private set; } = 1080;

    private double _previewScale = 1.0;
    
    /// <summary>
    /// Resolves dependencies from the service locator, preferring an injected settings service, and
    /// subscribes to event and setting changes. Size detection runs here while no template id is
    /// set; TryApplyTemplateSizeFromDisplay skips once a saved template id exists.
    /// </summary>
    public AdvancedEditorViewModel(ISettingsService? settingsService = null)
    {
        _settingsService = settingsService ?? ServiceHelper.GetService<ISettingsService>();
        _imageService = ServiceHelper.GetService<ImageProcessorLocalService>();
        _videoService = ServiceHelper.GetService<IVideoProcessorService>();
        _advancedTemplateRepository = ServiceHelper.GetService<AdvancedTemplateRepository>();
        _eventManagementService = ServiceHelper.GetService<EventManagementService>();
        if (_eventManagementService != null)
        {
            _eventManagementService.CurrentEventChanged += OnCurrentEventChanged;
        }
        
        // Lo stato viene inizializzato lazy al primo accesso tramite EnsureBackgroundStateInitialized().
        
        // Subscribe to setting changes
        if (_settingsService != null)
        {
            _settingsService.AnyValueChanged += OnAnySettingChanged;
        }
        
        // Applica la dimensione del template all'avvio (tentativo iniziale)
        TryApplyTemplateSizeFromDisplay();
    }
    
    /// <summary>
    /// Inizializza lo stato del background SOLO quando viene chiamato esplicitamente.
    /// </summary>
    private void EnsureBackgroundStateInitialized()
    {
        if (_backgroundStateInitialized) return;
        // The flag is set before refreshing. If any listener reads a background property while
        // RefreshBackgroundState raises its notifications, the getter's call here then returns at
        // once instead of recursing.
        _backgroundStateInitialized = true;
        RefreshBackgroundState();
    }
    
    /// <summary>
    /// Forza l'aggiornamento dello stato del background (chiamato dalla View dopo il binding).
    /// </summary>
    public void RefreshBackgroundState()
    {
        // Notifica immediata che le proprietà sono cambiate
        OnPropertyChanged(nameof(ExtraBackgroundColor));
        OnPropertyChanged(nameof(ShouldShowSolidBackground));
        
        // Resetta la cache per forzare il ricaricamento delle immagini/video
        _backgroundMediaSetting = null;
        // Clearing the setting and both record caches makes the notified getters read the setting
        // and repositories again, so a changed file is picked up even when its local id stayed the
        // same.
        _cachedBackgroundImage = null;
        _cachedBackgroundVideo = null;
        
        // Notifica il cambio delle proprietà derivate dal setting
        OnPropertyChanged(nameof(BackgroundMediaSetting));
        OnPropertyChanged(nameof(IsBackgroundMediaAvailable));
        OnPropertyChanged(nameof(BackgroundMediaImageSource));
        OnPropertyChanged(nameof(BackgroundMediaVideoPath));
        OnPropertyChanged(nameof(IsBackgroundVideoVisible));
        
        // Notifica cambi stato overlay
        OnPropertyChanged(nameof(IsLiveCameraPreviewEnabled));
        // Overlay toggles are re-announced so that bound visibility re-reads the current settings
        // values.
        OnPropertyChanged(nameof(IsGuestQREnabled));
        OnPropertyChanged(nameof(IsGalleryButtonEnabled));
        OnPropertyChanged(nameof(IsSessionButtonsEnabled));
    }

    /// <summary>
    /// Cleanup resources
    /// </summary>
    ~AdvancedEditorViewModel()
    {
        // Runs on the finalizer thread. Any exception while detaching the settings handler is
        // swallowed, since an exception escaping a finalizer terminates the process. Only the
        // settings subscription is detached here.
        try
        {
            if (_settingsService != null)
            {
                _settingsService.AnyValueChanged -= OnAnySettingChanged;
            }
        }
        catch
        {
            // Best-effort cleanup
        }
    }

    /// <summary>
    /// Handle global setting value changes to keep UI label in sync
    /// </summary>
    private void OnAnySettingChanged(object? sender, SettingValueChangedEventArgs e)
    {
        // Maps each changed settings key to the properties that read it, so bindings re-query the
        // service. Keys not listed are ignored. The gallery label and the three alignment keys
        // also push the new value into existing layers of the matching type.
        if (e.Key == "UIColorsSecondary")
        {
            OnPropertyChanged(nameof(SecondaryColor));
        }
        else if (e.Key == "GeneralGallery")
        {
            OnPropertyChanged(nameof(GalleryText));
            // The query is materialised with ToList before the loop. The raw new value is copied
            // into every gallery layer, while GalleryText and AddLayer apply ToFirstLetterUpper to
            // the same setting.
            foreach (var layer in Layers.Where(l => l.LayerType == AdvancedLayerType.GalleryButton).ToList())
            {
                // A null new value becomes "Gallery". The equality check leaves layers that
                // already show the text untouched, so they raise no change.
                var newText = e.NewValue?.ToString() ?? "Gallery";
                if (layer.Text != newText)
                    layer.Text = newText;
            }
        }
        else if (e.Key == "WelcomePhotoText")
        {
            OnPropertyChanged(nameof(PhotoText));
        }
        else if (e.Key == "WelcomeGifText")
        {
            OnPropertyChanged(nameof(GifText));
        }
        else if (e.Key == "WelcomeVideoText")
        {
            OnPropertyChanged(nameof(VideoText));
        }
        else if (e.Key == "WelcomeBoomerangText")
        {
            OnPropertyChanged(nameof(BoomerangText));
        }
        else if (e.Key == "ButtonLabel")
        {
            OnPropertyChanged(nameof(IsButtonLabelsEnabled));
        }
        else if (e.Key == "SessionButton")
        {
            OnPropertyChanged(nameof(IsSessionButtonsEnabled));
        }
        else if (e.Key == "WelcomeLiveCameraPreview")
        {
            OnPropertyChanged(nameof(IsLiveCameraPreviewEnabled));
        }
        else if (e.Key == "PhotoOutputFormatActive")
        {
            OnPropertyChanged(nameof(IsPhotoButtonEnabled));
        }
        else if (e.Key == "GifOutputFormatActive")
        {
            OnPropertyChanged(nameof(IsGifButtonEnabled));
        }
        else if (e.Key == "VideoOutputFormatActive")
        {
            OnPropertyChanged(nameof(IsVideoButtonEnabled));
        }
        else if (e.Key == "BoomerangOutputFormatActive")
        {
            OnPropertyChanged(nameof(IsBoomerangButtonEnabled));
        }
        else if (e.Key == "SessionButtonPhotoIcon")
        {
            OnPropertyChanged(nameof(PhotoIconSource));
        }
        else if (e.Key == "SessionButtonGifIcon")
        {
            OnPropertyChanged(nameof(GifIconSource));
        }
        else if (e.Key == "SessionButtonVideoIcon")
        {
            OnPropertyChanged(nameof(VideoIconSource));
        }
        else if (e.Key == "SessionButtonBoomerangIcon")
        {
            OnPropertyChanged(nameof(BoomerangIconSource));
        }
        else if (e.Key == "GalleryButton")
        {
            OnPropertyChanged(nameof(IsGalleryButtonEnabled));
        }
        else if (e.Key == "GuestQR")
        {
            OnPropertyChanged(nameof(IsGuestQREnabled));
        }
        // Background dependencies
        else if (e.Key == "WelcomeScreenBackground")
        {
            // Forza sempre: cleara cache e notifica cambio
            _backgroundMediaSetting = null;
            // Dropping the cached entry and records forces the getters notified below to read the
            // new file entry and look up its record again.
            _cachedBackgroundImage = null;
            _cachedBackgroundVideo = null;
            OnPropertyChanged(nameof(BackgroundMediaSetting));
            OnPropertyChanged(nameof(IsBackgroundMediaAvailable));
            OnPropertyChanged(nameof(ShouldShowSolidBackground));
            OnPropertyChanged(nameof(BackgroundMediaImageSource));
            OnPropertyChanged(nameof(BackgroundMediaVideoPath));
            OnPropertyChanged(nameof(BackgroundMediaType));
        }
        else if (e.Key == "UIColorsBackground")
        {
            OnPropertyChanged(nameof(ExtraBackgroundColor));
        }
        else if (e.Key == "ButtonAlignment")
        {
            // The alignment is read back typed from the service rather than taken from e.NewValue;
            // BottomCenter applies when no value comes back. Only session layers whose alignment
            // differs are assigned.
            var align = _settingsService?.GetValue<AlignmentType>("ButtonAlignment") ?? AlignmentType.BottomCenter;
            foreach (var layer in Layers.Where(l => l.LayerType == AdvancedLayerType.SessionButton).ToList())
            {
                if (layer.Alignment != align)
                    layer.Alignment = align;
            }
        }
        else if (e.Key == "GalleryButtonAlignment")
        {
            // Same pattern for gallery layers, with BottomCenter as the fallback for this key in
            // this handler.
            var align = _settingsService?.GetValue<AlignmentType>("GalleryButtonAlignment") ?? AlignmentType.BottomCenter;
            foreach (var layer in Layers.Where(l => l.LayerType == AdvancedLayerType.GalleryButton).ToList())
            {
                if (layer.Alignment != align)
                    layer.Alignment = align;
            }
        }
        else if (e.Key == "LiveCameraPreviewAlignment")
        {
            // Same pattern for live camera preview layers.
            var align = _settingsService?.GetValue<AlignmentType>("LiveCameraPreviewAlignment") ?? AlignmentType.BottomCenter;
            foreach (var layer in Layers.Where(l => l.LayerType == AdvancedLayerType.LiveCameraPreview).ToList())
            {
                if (layer.Alignment != align)
                    layer.Alignment = align;
            }
        }
    }

    /// <summary>
    /// Evento sparato quando una template viene salvata
    /// </summary>
    public event EventHandler? TemplateSaved;
    
    /// <summary>
    /// Evento globale per notificare che una template è stata salvata
    /// </summary>
    public static event EventHandler? TemplateSavedGlobal;


    /// <summary>
    /// Raised when a property value changes
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Triggers the PropertyChanged event
    /// </summary>
    /// <param name="propertyName">Name of the property that changed</param>
    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        // A null name can only come from an explicit null argument, since CallerMemberName fills
        // it otherwise. Nothing is raised then, where a null name in PropertyChangedEventArgs
        // would mean that every property changed.
        if (propertyName == null)
            return;

        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Gets the secondary color from user settings for dynamic ring styling
    /// Calls the settings service at access time to ensure we get the latest value
    /// </summary>
    public string SecondaryColor 
    { 
        get
        {
            // Reading any colour or background property is what first triggers
            // RefreshBackgroundState.
            EnsureBackgroundStateInitialized();
            // The hex default is used when the service is missing or returns null.
            return _settingsService?.GetValue<string>("UIColorsSecondary") ?? "#6941C6";
        }
    }
    
    /// <summary>
    /// Gets the background color from user settings
    /// Calls the settings service at access time to ensure we get the latest value
    /// </summary>
    public string ExtraBackgroundColor 
    { 
        get
        {
            EnsureBackgroundStateInitialized();
            return _settingsService?.GetValue<string>("UIColorsBackground") ?? "#42307D";
        }
    }
    
    /// <summary>
    /// Gets whether to show the solid background (true when no image/video background is set)
    /// </summary>
    public bool ShouldShowSolidBackground
    {
        get 
        {
            EnsureBackgroundStateInitialized();
            // True whenever IsBackgroundMediaAvailable is false. That includes an entry that is
            // toggled off, has no positive id, or points to a record with an empty path.
            return !IsBackgroundMediaAvailable;
        }
    }
    
    /// <summary>
    /// Gets the raw background media setting (image or video)
    /// </summary>
    public SettingsEntryModel.FileSettingEntry? BackgroundMediaSetting
    {
        get 
        {
            EnsureBackgroundStateInitialized();
            // Only a non-null result is cached, so while no entry exists every access queries the
            // service again.
            if (_backgroundMediaSetting == null)
            {
                _backgroundMediaSetting = _settingsService?.GetValue<SettingsEntryModel.FileSettingEntry>("WelcomeScreenBackground");
            }
            return _backgroundMediaSetting;
        }
    }
    
    /// <summary>
    /// Checks if a background media (image or video) is available
    /// </summary>
    public bool IsBackgroundMediaAvailable
    {
        get
        {
            EnsureBackgroundStateInitialized();
            var setting = BackgroundMediaSetting;
            // Media counts as available only when the entry is toggled on, has a positive local
            // id, and the repository for its type returns a record with a non-empty LocalPath. Any
            // FileType other than Image or Video gives false.
            if (setting == null || setting.LocalId <= 0 || !setting.IsToggled)
                return false;
            
            // Verifica il tipo e che il file esista
            if (setting.Type == UserDataLibrary.Core.Enums.FileType.Image)
            {
                // The cache is keyed by LocalId. Changing the setting from id 5 to id 7 triggers a
                // new GetById(7), while repeated reads for id 5 reuse the stored record.
                if (_cachedBackgroundImage == null || _cachedBackgroundImage.LocalId != setting.LocalId)
                {
                    _cachedBackgroundImage = _imageService?.Repository?.GetById(setting.LocalId);
                }
                return _cachedBackgroundImage != null && !string.IsNullOrEmpty(_cachedBackgroundImage.LocalPath);
            }
            else if (setting.Type == UserDataLibrary.Core.Enums.FileType.Video)
            {
                if (_cachedBackgroundVideo == null || _cachedBackgroundVideo.LocalId != setting.LocalId)
                {
                    _cachedBackgroundVideo = _videoService?.Repository?.GetById(setting.LocalId);
                }
                return _cachedBackgroundVideo != null && !string.IsNullOrEmpty(_cachedBackgroundVideo.LocalPath);
            }
            
            return false;
        }
    }
    
    /// <summary>
    /// Gets the ImageSource for the background image
    /// </summary>
    public ImageSource? BackgroundMediaImageSource
    {
        get
        {
            EnsureBackgroundStateInitialized();
            var setting = BackgroundMediaSetting;
            // Returns null unless the entry is toggled, positive and of Image type. Because the
            // video path requires Video type, the image source and the video path are never both
            // non-null.
            if (setting == null || !setting.IsToggled || setting.LocalId <= 0 || setting.Type != UserDataLibrary.Core.Enums.FileType.Image)
                return null;
            
            if (_cachedBackgroundImage == null || _cachedBackgroundImage.LocalId != setting.LocalId)
            {
                _cachedBackgroundImage = _imageService?.Repository?.GetById(setting.LocalId);
            }
            
            if (_cachedBackgroundImage == null)
                return null;
            
            // No path check is made here, unlike in IsBackgroundMediaAvailable; the record is
            // passed to GetImageSource as it is.
            return _cachedBackgroundImage.GetImageSource();
        }
    }
    
    /// <summary>
    /// Gets the video path for the background video
    /// </summary>
    public string? BackgroundMediaVideoPath
    {
        get
        {
            EnsureBackgroundStateInitialized();
            var setting = BackgroundMediaSetting;
            if (setting == null || !setting.IsToggled || setting.LocalId <= 0 || setting.Type != UserDataLibrary.Core.Enums.FileType.Video)
                return null;
            
            if (_cachedBackgroundVideo == null || _cachedBackgroundVideo.LocalId != setting.LocalId)
            {
                _cachedBackgroundVideo = _videoService?.Repository?.GetById(setting.LocalId);
            }
            
            // Null when the record is missing; an empty path is returned unchanged.
            return _cachedBackgroundVideo?.LocalPath;
        }
    }
    
    /// <summary>
    /// Gets the background video file path
    /// </summary>
    public string? BackgroundVideoFilePath
    {
        get
        {
            EnsureBackgroundStateInitialized();
            return BackgroundMediaVideoPath;
        }
    }
    
    /// <summary>
    /// Gets whether the background is a video (not image)
    /// </summary>
    public bool IsBackgroundVideoVisible
    {
        get
        {
            EnsureBackgroundStateInitialized();
            var setting = BackgroundMediaSetting;
            // Depends only on the setting, not on the record lookup. It can therefore be true for
            // a video entry whose record is missing, while IsBackgroundMediaAvailable is false.
            return setting != null && setting.IsToggled && setting.LocalId > 0 && setting.Type == UserDataLibrary.Core.Enums.FileType.Video;
        }
    }
    
    /// <summary>
    /// Gets the background media type (Image or Video)
    /// </summary>
    public UserDataLibrary.Core.Enums.FileType? BackgroundMediaType
    {
        get
        {
            EnsureBackgroundStateInitialized();
            // Reports the entry's type even when it is toggled off or has no id.
            return BackgroundMediaSetting?.Type;
        }
    }
    
    #region Template Management Properties
    // Advanced template id (null for new templates)
    public int? AdvancedTemplateLocalId { get; private set; }

    /// <summary>
    /// Saves the current advanced template to SQLite database
    /// <param name="setSavedFlag">If true, sets HasAdvancedTemplateBeenSaved flag</param>
    /// </summary>
    public async Task<bool> SaveAdvancedTemplate(bool setSavedFlag = true)
    {
        // Assicura che l'evento corrente corrisponda a quello usato dall'editor
        if (_advancedTemplateRepository == null) return false;
        // With no current event the id is 0. The template id is dropped when the stored row
        // belongs to another event, so the save below inserts a new row for the current event
        // instead of rewriting the other event's row.
        var currentEventId = _eventManagementService?.CurrentEvent?.LocalId ?? 0;
        if (AdvancedTemplateLocalId.HasValue && AdvancedTemplateLocalId.Value > 0)
        {
            var existing = _advancedTemplateRepository.GetById(AdvancedTemplateLocalId.Value);
            if (existing != null && existing.EventLocalId != currentEventId)
            {
                AdvancedTemplateLocalId = null;
            }
        }

        // Before building the entity, ZIndex is renumbered from collection order, so the saved
        // values always run 0 to n-1.
        try
        {
            // Prepare DB entity
            UpdateLayerOrderAndZIndex();
            // The Has flags are derived from which layer types are present, and HasQR is always
            // false. For example, a template with a session layer and a gallery layer but no live
            // preview saves HasSessionButton=true, HasGallery=true and HasLiveView=false.
            var entity = new AdvancedTemplateLocalEntity
            {
                Name = Name,
                OutputSize = ConvertAdvanceToTemplateSize(SelectedTemplateSize, SelectedTemplateSizeType),
                TemplateType = TemplateType.Photo,
                CoverImageLocalId = CoverImageLocalId,
                SelectedCoverImageOptionType = SelectedCoverImageOptionType,
                Favorite = false,
                IsDefault = false,
                HasSessionButton = Layers.Any(l => l.LayerType == AdvancedLayerType.SessionButton),
            };
            entity.EventLocalId = currentEventId;
            entity.HasQR = false;
            entity.HasGallery = Layers.Any(l => l.LayerType == AdvancedLayerType.GalleryButton);
            entity.HasLiveView = Layers.Any(l => l.LayerType == AdvancedLayerType.LiveCameraPreview);

            foreach (var layer in Layers)
            {
                // Each layer converts itself through GetDtoModel, and the DTO list keeps the
                // collection order.
                entity.Layers.Add(layer.GetDtoModel());
            }
            
            // Allinea la preferenza FillScreenOption con il layer Live Preview
            {
                // Copies the live preview layer's fit and mirroring into global settings, and sets
                // WelcomeLiveCameraPreview to whether such a layer exists. These writes happen
                // before the repository call, so they persist even if the database write fails.
                var livePreviewLayer = Layers.FirstOrDefault(l => l.LayerType == AdvancedLayerType.LiveCameraPreview);
                if (livePreviewLayer != null && _settingsService != null)
                {
                    var layerFitEnum = typeof(Client.PhotoCaptureFlowLibrary.Enums.LivePreviewFit);
                    var layerFitValue = livePreviewLayer.LivePreviewFit;
                    // The layer's fit value is converted by name into the capture library's
                    // LivePreviewFit. Enum.Parse throws when that name does not exist there, and
                    // the outer catch then makes the save return false.
                    var livePreviewFit = (Client.PhotoCaptureFlowLibrary.Enums.LivePreviewFit)Enum.Parse(layerFitEnum, layerFitValue.ToString());
                    await _settingsService.SaveSettingAsync<Client.PhotoCaptureFlowLibrary.Enums.LivePreviewFit>("FillScreenOption", livePreviewFit);
                    await _settingsService.SaveSettingAsync<bool>("MirrorLivePreview", livePreviewLayer.MirrorLivePreview);
                    // Attiva WelcomeLiveCameraPreview in base all'effettiva presenza del layer LiveCameraPreview
                    await _settingsService.SaveSettingAsync<bool>("WelcomeLiveCameraPreview", true);
                }
                else if (livePreviewLayer == null && _settingsService != null)
                {
                    // Layer LiveCameraPreview non presente → disattiva la preferenza
                    await _settingsService.SaveSettingAsync<bool>("WelcomeLiveCameraPreview", false);
                }
            }

            // If editing an existing template, update; otherwise insert
            if (AdvancedTemplateLocalId.HasValue && AdvancedTemplateLocalId.Value > 0)
            {
                // Update path: the existing row id is kept and UpdatedTime is stored in UTC.
                entity.LocalId = AdvancedTemplateLocalId.Value;
                entity.UpdatedTime = DateTime.UtcNow;
                var updateResp = _advancedTemplateRepository.Update(entity, false);
                if (updateResp.Success)
                {
                    // Post-save: setta IsAdvancedTemplateActive=true DOPO il salvataggio DB
                    // (se messo prima, il DB reload nel setter viene sovrascritto dal Save successivo)
                    try
                    {
                        // Any failure here, including a missing settings service, is swallowed so
                        // that the saved events below still fire after a successful database
                        // write.
                        await (_settingsService?.SaveSettingAsync<bool>("IsAdvancedTemplateActive", true));
                        if (setSavedFlag)
                            await (_settingsService?.SaveSettingAsync<bool>("HasAdvancedTemplateBeenSaved", true));
                    }
                    catch { }

                    // Both the instance event and the static event are raised, and only after the
                    // repository reported success.
                    TemplateSaved?.Invoke(this, EventArgs.Empty);
                    TemplateSavedGlobal?.Invoke(this, EventArgs.Empty);
                }
                // The result reflects only the repository call; the settings writes and event
                // handlers do not change it.
                return updateResp.Success;
            }
            else
            {
                entity.UpdatedTime = DateTime.UtcNow;
                // New rows start as LocalOnly for sync.
                entity.CurrentSyncStatus = Client.UserDataLibrary.Models.SyncStatus.LocalOnly;
                
                // Insert path. A response with Success but no ResponseObject still returns true,
                // but it fires no events and leaves the template id unset.
                var insertResp = _advancedTemplateRepository!.Insert(entity);
                if (insertResp.Success && insertResp.ResponseObject != null)
                {
                    // Keeping the new id makes the next save update this row instead of inserting
                    // another.
                    AdvancedTemplateLocalId = insertResp.ResponseObject.LocalId;

                    // Post-save: setta IsAdvancedTemplateActive=true DOPO il salvataggio DB
                    try
                    {
                        await (_settingsService?.SaveSettingAsync<bool>("IsAdvancedTemplateActive", true));
                        if (setSavedFlag)
                            await (_settingsService?.SaveSettingAsync<bool>("HasAdvancedTemplateBeenSaved", true));
                    }
                    catch { }

                    TemplateSaved?.Invoke(this, EventArgs.Empty);
                    TemplateSavedGlobal?.Invoke(this, EventArgs.Empty);
                }
                return insertResp.Success;
            }
        }
        catch
        {
            // Any exception during preparation or persistence becomes false.
            // AdvancedTemplateLocalId may already have been cleared by the event check at the top.
            return false;
        }
    }

    /// <summary>
    /// Loads an advanced template from local DB and populates the editor
    /// </summary>
    public bool LoadAdvancedTemplate(int localId)
    {
        // A missing repository returns false before the initializing flag is touched.
        if (_advancedTemplateRepository == null) return false;
        // Set directly so that the size change and the many layer setters below do not trigger
        // UpdateCanvasLayout. The finally clears it and runs one layout pass with zero padding,
        // whether loading succeeded or not.
        _isInitializing = true;
        try
        {
            var template = _advancedTemplateRepository.GetById(localId);
            if (template == null) return false;

            AdvancedTemplateLocalId = template.LocalId;
            Name = template.Name;
            // The size type is inferred from the stored pixel ratio through
            // MapTemplateToAdvanceSizeType rather than read from a stored enum. Its setter also
            // rescales any layers still in the collection before they are cleared below.
            SelectedTemplateSizeType = MapTemplateToAdvanceSizeType(template.OutputSize);
            UpdateCanvasLayout(CanvasDisplayWidth, CanvasDisplayHeight);
            SelectedCoverImageOptionType = template.SelectedCoverImageOptionType;
            CoverImageLocalId = template.CoverImageLocalId;

            // Layers are rebuilt from scratch in ascending saved ZIndex, so the collection order
            // matches the saved stacking order.
            Layers.Clear();
            foreach (var layerDto in template.Layers.OrderBy(l => l.ZIndex))
            {
                try
                {
                    // skip any immutable background layers
                    if (layerDto.LayerType.ToString() == "Background") continue;

                    // The factory builds a layer for the saved type and the current size type. A
                    // null result, or any exception while applying properties, skips only that
                    // layer and keeps the rest of the load going.
                    var layer = GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Models.AdvancedEditorManagement.AdvancedLayerFactory.CreateLayer(
                        layerDto.LayerType, SelectedTemplateSizeType);
                    if (layer == null) continue;

                    // Apply properties from DTO
                    // IMPORTANT: Set DisplayScale FIRST, then UpdateCanvasSize, then ScaleX/Y
                    // The display scale must be set before layout recalculation so ScreenX/ScreenY
                    // are correctly multiplied by DisplayScale when ScaleX/ScaleY are set.
                    layer.DisplayScale = CanvasDisplayScale;
                    layer.UpdateCanvasSize(SelectedTemplateSize.Width, SelectedTemplateSize.Height);
                    layer.Name = layerDto.Name;
                    layer.ZIndex = layerDto.ZIndex;
                    layer.Angle = layerDto.Angle;
                    layer.CornerRadius = layerDto.CornerRadius;
                    layer.SelectedAlignmentType = layerDto.Alignment;
                    
                    // Apply design coordinates and dimensions BEFORE ratio calculations.
                    // SetSkipRatioCalculation(true) ensures ratios are NOT recalculated on
                    // each setter, preserving the saved (x,y,width,height) design values.
                    layer.SetSkipRatioCalculation(true);
                    layer.ScaleX = layerDto.ScaleX;
                    layer.ScaleY = layerDto.ScaleY;
                    layer.SafeDesignX = layerDto.ScaleX;
                    layer.SafeDesignY = layerDto.ScaleY;
                    layer.ScaleWidth = layerDto.ScaleWidth;
                    layer.ScaleHeight = layerDto.ScaleHeight;
                    layer.SafeDesignWidth = layerDto.ScaleWidth;
                    layer.SafeDesignHeight = layerDto.ScaleHeight;
                    layer.CustomScale = layerDto.CustomScale;
                    layer.SetSkipRatioCalculation(false);
                    
                    // Ricalcola tutte le ancore e ratio dopo aver assegnato i valori salvati
                    layer.CalculateCanvasRatios();
                    
                    layer.HasSolidColor = layerDto.HasSolidColor;
                    layer.SolidColor = layerDto.SolidColor;
                    layer.HasGradient = layerDto.HasGradient;
                    layer.GradientStartColor = layerDto.GradientStartColor;
                    layer.GradientEndColor = layerDto.GradientEndColor;
                    layer.GradientDirection = layerDto.GradientDirection;
                    layer.ForegroundColor = layerDto.ForegroundColor;
                    layer.TextForegroundColor = layerDto.TextForegroundColor;
                    layer.SelectedFontFamilyType = layerDto.SelectedFontFamilyType;
                    layer.SelectedFontWeightType = layerDto.SelectedFontWeightType;
                    layer.SelectedFontSizeType = layerDto.SelectedFontSizeType;
                    layer.SelectedTextAlignType = layerDto.SelectedTextAlignType;
                    layer.Text = layerDto.Text;
                    layer.ShapeType = layerDto.ShapeType;

                    // Load image from repository
                    if (layerDto.ImageLocalId > 0 && _imageService != null)
                    {
                        // A missing image record leaves the layer without an image instead of
                        // failing the load.
                        var image = _imageService.Repository?.GetById(layerDto.ImageLocalId);
                        if (image != null) layer.Image = image;
                    }

                    // Ripristina proprietà specifiche per LiveCameraPreview
                    layer.MirrorLivePreview = layerDto.MirrorLivePreview;
                    layer.LivePreviewFit = layerDto.LivePreviewFit;
                    layer.PreserveImageAspectRatio = layerDto.PreserveImageAspectRatio;
                    // Assicura corretta aderenza alle regole FIT per layer legacy salvati con FIT ma coordinate piene
                    if (layer.HasLivePreview && layer.LivePreviewFit == Client.PhotoCaptureFlowLibrary.Enums.LivePreviewFit.Center)
                    {
                        layer.UpdatePositionFromLivePreviewFit(Client.PhotoCaptureFlowLibrary.Enums.LivePreviewFit.Center);
                    }

                    // Ripristina stili bottoni personalizzati per SessionButton
                    layer.SessionButtonsIcon = layerDto.SessionButtonsIcon;

                    Layers.Add(layer);
                }
                catch
                {
                    // skip problematic layer
                }
            }

            // Renumbers ZIndex to close gaps left by skipped background or failed layers: saved
            // values 0, 2 and 5 become 0, 1 and 2.
            UpdateLayerOrderAndZIndex();
            // Selecting the first layer also re-announces the four session icon properties through
            // the SelectedLayer setter.
            SelectedLayer = Layers.FirstOrDefault();
            
            // Quando ci si riallaccia all'edit: se esiste un layer LiveCameraPreview (a prescindere
            // dalla preferenza FillScreenOption), forza WelcomeLiveCameraPreview=true cosi la tab
            // "Live Camera Preview" si apre distinta da Background su tutti i device.
            var hasLivePreviewLayer = Layers.Any(l => l.LayerType == AdvancedLayerType.LiveCameraPreview);
            if (hasLivePreviewLayer && _settingsService != null)
            {
                var currentWelcomeLiveCameraPreview = _settingsService.GetValue<bool>("WelcomeLiveCameraPreview");
                if (!currentWelcomeLiveCameraPreview)
                {
                    // The setting write runs on a background task that is not awaited, so the
                    // method stays synchronous. The notification below can therefore be raised
                    // before that write has completed.
                    Task.Run(async () =>
                    {
                        await _settingsService.SaveSettingAsync<bool>("WelcomeLiveCameraPreview", true);
                    });
                    OnPropertyChanged(nameof(IsLiveCameraPreviewEnabled));
                }
            }
            
            OnPropertyChanged(nameof(Layers));
            OnPropertyChanged(nameof(HasLayers));
            return true;
        }
        catch (Exception)
        {
            // Failures return false. The finally still clears the flag and lays out whatever
            // layers were added before the failure.
            return false;
        }
        finally
        {
            _isInitializing = false;
            // Zero padding lets the full container size be used for fitting.
            UpdateCanvasLayout(CanvasDisplayWidth, CanvasDisplayHeight, 0, 0);
        }
    }

    /// <summary>
    /// A null size falls back to the currently selected size. The pixel dimensions are kept as they
    /// are, and only the type is reduced to landscape or portrait.
    /// </summary>
    private TemplateSize ConvertAdvanceToTemplateSize(AdvanceTemplateSize? size, AdvanceSizeType advanceType)
    {
        if (size == null) size = SelectedTemplateSize;
        return new TemplateSize(MapAdvanceToTemplateSizeType(advanceType), size.Width, size.Height);
    }

    /// <summary>
    /// Every landscape ratio maps to LandscapeWide and every portrait ratio to PortraitWide, so the
    /// exact ratio survives only in the stored width and height.
    /// </summary>
    private TemplateSizeType MapAdvanceToTemplateSizeType(AdvanceSizeType advanceType)
    {
        switch (advanceType)
        {
            case AdvanceSizeType.Ratio16x9: return TemplateSizeType.LandscapeWide;
            case AdvanceSizeType.Ratio9x16: return TemplateSizeType.PortraitWide;
            case AdvanceSizeType.Ratio16x10: return TemplateSizeType.LandscapeWide;
            case AdvanceSizeType.Ratio10x16: return TemplateSizeType.PortraitWide;
            case AdvanceSizeType.Ratio3x2: return TemplateSizeType.LandscapeWide;
            case AdvanceSizeType.Ratio2x3: return TemplateSizeType.PortraitWide;
            case AdvanceSizeType.Ratio4x3: return TemplateSizeType.LandscapeWide;
            case AdvanceSizeType.Ratio3x4: return TemplateSizeType.PortraitWide;
            case AdvanceSizeType.Ratio5x4: return TemplateSizeType.LandscapeWide;
            case AdvanceSizeType.Ratio4x5: return TemplateSizeType.PortraitWide;
            default: return TemplateSizeType.LandscapeWide;
        }
    }

    private AdvanceSizeType MapTemplateToAdvanceSizeType(TemplateSize? templateSize)
    {
        if (templateSize == null) return AdvanceSizeType.Ratio16x9;
        // Zero height gives ratio 0, which matches no window and reaches the fallback, where width
        // < height decides. For example, 1080x1920 gives 0.5625, which is Ratio9x16. A size of
        // 1000x700 gives about 1.4286, outside every ±0.02 window, so being wider than tall it
        // becomes Ratio16x9.
        double ratio = templateSize.Height == 0 ? 0 : (double)templateSize.Width / templateSize.Height;
        // 16:9 = 1.7778 ± 0.02 → 1.7578 a 1.7978
        if (Math.Abs(ratio - 1.7777777777777777) < 0.02) return AdvanceSizeType.Ratio16x9;
        // 9:16 = 0.5625 ± 0.02 → 0.5425 a 0.5825
        if (Math.Abs(ratio - 0.5625) < 0.02) return AdvanceSizeType.Ratio9x16;
        // 16:10 = 1.6 ± 0.02 → 1.58 a 1.62
        if (Math.Abs(ratio - 1.6) < 0.02) return AdvanceSizeType.Ratio16x10;
        // 10:16 = 0.625 ± 0.02 → 0.605 a 0.645
        if (Math.Abs(ratio - 0.625) < 0.02) return AdvanceSizeType.Ratio10x16;
        // 3:2 = 1.5 ± 0.02 → 1.48 a 1.52
        if (Math.Abs(ratio - 1.5) < 0.02) return AdvanceSizeType.Ratio3x2;
        // 2:3 = 0.6667 ± 0.02 → 0.6467 a 0.6867
        if (Math.Abs(ratio - 0.6666666666666666) < 0.02) return AdvanceSizeType.Ratio2x3;
        // 4:3 = 1.3333 ± 0.02 → 1.3133 a 1.3533
        if (Math.Abs(ratio - 1.3333333333333333) < 0.02) return AdvanceSizeType.Ratio4x3;
        // 3:4 = 0.75 ± 0.02 → 0.73 a 0.77
        if (Math.Abs(ratio - 0.75) < 0.02) return AdvanceSizeType.Ratio3x4;
        // 5:4 = 1.25 ± 0.02 → 1.23 a 1.27
        if (Math.Abs(ratio - 1.25) < 0.02) return AdvanceSizeType.Ratio5x4;
        // 4:5 = 0.8 ± 0.02 → 0.78 a 0.82
        if (Math.Abs(ratio - 0.8) < 0.02) return AdvanceSizeType.Ratio4x5;
        // Fallback: portrait → 9:16, landscape → 16:9
        if (templateSize.Width < templateSize.Height) return AdvanceSizeType.Ratio9x16;
        return AdvanceSizeType.Ratio16x9;
    }
    
    /// <summary>
    /// Gets gallery text from settings and applies first-letter-uppercase rule
    /// </summary>
    public string GalleryText
    {
        get
        {
            // Only this label is capitalised with ToFirstLetterUpper; the other welcome labels are
            // returned as stored.
            var raw = _settingsService?.GetValue<string>("GeneralGallery") ?? "Gallery";
            return raw.ToFirstLetterUpper();
        }
    }
    
    /// <summary>
    /// Gets photo text from settings with fallback
    /// </summary>
    public string PhotoText
    {
        get
        {
            // Each welcome label falls back to its English default only when the service is
            // missing or returns null; an empty stored string is returned as it is.
            return _settingsService?.GetValue<string>("WelcomePhotoText") ?? "Photo";
        }
    }
    
    /// <summary>
    /// Gets gif text from settings with fallback
    /// </summary>
    public string GifText
    {
        get
        {
            return _settingsService?.GetValue<string>("WelcomeGifText") ?? "GIF";
        }
    }
    
    /// <summary>
    /// Gets video text from settings with fallback
    /// </summary>
    public string VideoText
    {
        get
        {
            return _settingsService?.GetValue<string>("WelcomeVideoText") ?? "Video";
        }
    }
    
    /// <summary>
    /// Gets boomerang text from settings with fallback
    /// </summary>
    public string BoomerangText
    {
        get
        {
            return _settingsService?.GetValue<string>("WelcomeBoomerangText") ?? "Boomerang";
        }
    }
    
    /// <summary>
    /// Gets whether button labels are enabled from settings
    /// </summary>
    public bool IsButtonLabelsEnabled
    {
        get
        {
            // When no value comes back, toggle defaults differ: session buttons and gallery button
            // default to true, and every other toggle here defaults to false.
            return _settingsService?.GetValue<bool>("ButtonLabel") ?? false;
        }
    }
    
    /// <summary>
    /// Gets whether session buttons are enabled from settings
    /// </summary>
    public bool IsSessionButtonsEnabled
    {
        get
        {
            return _settingsService?.GetValue<bool>("SessionButton") ?? true;
        }
    }
    
    /// <summary>
    /// Gets whether live camera preview is enabled from settings
    /// </summary>
    public bool IsLiveCameraPreviewEnabled
    {
        get
        {
            return _settingsService?.GetValue<bool>("WelcomeLiveCameraPreview") ?? false;
        }
    }
    
    /// <summary>
    /// Gets whether gallery button is enabled from settings
    /// </summary>
    public bool IsGalleryButtonEnabled
    {
        get
        {
            return _settingsService?.GetValue<bool>("GalleryButton") ?? true;
        }
    }
    
    /// <summary>
    /// Gets whether guest QR is enabled from settings
    /// </summary>
    public bool IsGuestQREnabled
    {
        get
        {
            return _settingsService?.GetValue<bool>("GuestQR") ?? false;
        }
    }
    
    /// <summary>
    /// Gets whether photo button is enabled from settings
    /// </summary>
    public bool IsPhotoButtonEnabled
    {
        get
        {
            return _settingsService?.GetValue<bool>("PhotoOutputFormatActive") ?? false;
        }
    }
    
    /// <summary>
    /// Gets whether gif button is enabled from settings
    /// </summary>
    public bool IsGifButtonEnabled
    {
        get
        {
            return _settingsService?.GetValue<bool>("GifOutputFormatActive") ?? false;
        }
    }
    
    /// <summary>
    /// Gets whether video button is enabled from settings
    /// </summary>
    public bool IsVideoButtonEnabled
    {
        get
        {
            return _settingsService?.GetValue<bool>("VideoOutputFormatActive") ?? false;
        }
    }
    
    /// <summary>
    /// Gets whether boomerang button is enabled from settings
    /// </summary>
    public bool IsBoomerangButtonEnabled
    {
        get
        {
            return _settingsService?.GetValue<bool>("BoomerangOutputFormatActive") ?? false;
        }
    }
    
    /// <summary>
    /// Uses the custom photo icon only when the session layer found by GetSessionButtonsLayer has
    /// ShowCustomButtons on and the stored icon entry resolves to an image record with a path.
    /// Otherwise the bundled file name is returned, converted implicitly to an ImageSource.
    /// </summary>
    public ImageSource? PhotoIconSource 
    {
        get
        {
            // Se il SessionButton ha "Set Custom buttons" attivo, usa l'icona custom
            var sessionLayer = GetSessionButtonsLayer();
            if (sessionLayer != null && sessionLayer.ShowCustomButtons)
            {
                var customSetting = _settingsService?.GetValue<SettingsEntryModel.FileSettingEntry>("SessionButtonPhotoIcon");
                if (customSetting != null && customSetting.LocalId > 0)
                {
                    var customImage = _imageService?.Repository?.GetById(customSetting.LocalId);
                    if (customImage != null && !string.IsNullOrEmpty(customImage.LocalPath))
                    {
                        return ImageSource.FromFile(customImage.LocalPath);
                    }
                }
            }
            // Fallback ai defaults
            return "cameraicon.png";
        }
    }
    
    /// <summary>
    /// Same resolution as PhotoIconSource, using the GIF icon key and the GIF default file.
    /// </summary>
    public ImageSource? GifIconSource 
    {
        get
        {
            var sessionLayer = GetSessionButtonsLayer();
            if (sessionLayer != null && sessionLayer.ShowCustomButtons)
            {
                var customSetting = _settingsService?.GetValue<SettingsEntryModel.FileSettingEntry>("SessionButtonGifIcon");
                if (customSetting != null && customSetting.LocalId > 0)
                {
                    var customImage = _imageService?.Repository?.GetById(customSetting.LocalId);
                    if (customImage != null && !string.IsNullOrEmpty(customImage.LocalPath))
                    {
                        return ImageSource.FromFile(customImage.LocalPath);
                    }
                }
            }
            return "gif.png";
        }
    }
    
    /// <summary>
    /// Same resolution as PhotoIconSource, using the video icon key and the video default file.
    /// </summary>
    public ImageSource? VideoIconSource 
    {
        get
        {
            var sessionLayer = GetSessionButtonsLayer();
            if (sessionLayer != null && sessionLayer.ShowCustomButtons)
            {
                var customSetting = _settingsService?.GetValue<SettingsEntryModel.FileSettingEntry>("SessionButtonVideoIcon");
                if (customSetting != null && customSetting.LocalId > 0)
                {
                    var customImage = _imageService?.Repository?.GetById(customSetting.LocalId);
                    if (customImage != null && !string.IsNullOrEmpty(customImage.LocalPath))
                    {
                        return ImageSource.FromFile(customImage.LocalPath);
                    }
                }
            }
            return "videoicon.png";
        }
    }
    
    /// <summary>
    /// Same resolution as PhotoIconSource, using the boomerang icon key and the boomerang default
    /// file.
    /// </summary>
    public ImageSource? BoomerangIconSource 
    {
        get
        {
            var sessionLayer = GetSessionButtonsLayer();
            if (sessionLayer != null && sessionLayer.ShowCustomButtons)
            {
                var customSetting = _settingsService?.GetValue<SettingsEntryModel.FileSettingEntry>("SessionButtonBoomerangIcon");
                if (customSetting != null && customSetting.LocalId > 0)
                {
                    var customImage = _imageService?.Repository?.GetById(customSetting.LocalId);
                    if (customImage != null && !string.IsNullOrEmpty(customImage.LocalPath))
                    {
                        return ImageSource.FromFile(customImage.LocalPath);
                    }
                }
            }
            return "boomerangicon.png";
        }
    }
    
    /// <summary>
    /// Prefers the selected layer when it is a session layer, and otherwise takes the first session
    /// layer in collection order. AddLayer refuses a second session layer, so both lookups normally
    /// find the same one.
    /// </summary>
    private AdvancedLayerBase? GetSessionButtonsLayer()
    {
        // Prima prova il layer selezionato
        var selected = SelectedLayer;
        if (selected != null && selected.LayerType == AdvancedLayerType.SessionButton)
            return selected;
        // Fallback: cerca qualsiasi layer SessionButton
        return Layers.FirstOrDefault(l => l.LayerType == AdvancedLayerType.SessionButton);
    }
    #endregion
    
    // Template Name
    private string _name = "Advanced Template";
    /// <summary>
    /// Copied into saved templates and restored on load. The setter notifies even when the value is
    /// unchanged.
    /// </summary>
    public string Name
    {
        get => _name;
        set
        {
            _name = value;
            OnPropertyChanged(nameof(Name));
        }
    }
    
    // Cover Image
    private CoverImageOptionType _selectedCoverImageOptionType;
    /// <summary>
    /// Also notifies IsCustomCoverImageVisible, which is derived from this value.
    /// </summary>
    public CoverImageOptionType SelectedCoverImageOptionType
    {
        get => _selectedCoverImageOptionType;
        set
        {
            _selectedCoverImageOptionType = value;
            OnPropertyChanged(nameof(SelectedCoverImageOptionType));
            OnPropertyChanged(nameof(IsCustomCoverImageVisible));
        }
    }
    
    public bool IsCustomCoverImageVisible => 
        SelectedCoverImageOptionType == CoverImageOptionType.CustomImage;
    
    /// <summary>
    /// Plain property with no notification. LoadAdvancedTemplate restores it, and
    /// SaveAdvancedTemplate copies it into the entity.
    /// </summary>
    public int CoverImageLocalId { get; set; }
    
    /// <summary>
    /// Computed from the count, so code that changes Layers raises HasLayers itself.
    /// </summary>
    public bool HasLayers => Layers.Count > 0;
    
    private AdvancedLayerBase? _selectedLayer;
    /// <summary>
    /// Clears IsSelected on the previous layer, sets it on the new one, and moves the
    /// PropertyChanged subscription across. The icon properties therefore follow changes on the
    /// selected layer only.
    /// </summary>
    public AdvancedLayerBase? SelectedLayer
    {
        get => _selectedLayer;
        set
        {
            // Unsubscribe from previous layer
            if (_selectedLayer != null)
            {
                // Unsubscribing before subscribing means that assigning the same layer again still
                // leaves a single handler attached.
                _selectedLayer.IsSelected = false;
                _selectedLayer.PropertyChanged -= OnSelectedLayerPropertyChanged;
            }
            
            _selectedLayer = value;
            
            // Subscribe to new layer
            if (_selectedLayer != null)
            {
                _selectedLayer.IsSelected = true;
                _selectedLayer.PropertyChanged += OnSelectedLayerPropertyChanged;
            }
            
            OnPropertyChanged(nameof(SelectedLayer));
            OnPropertyChanged(nameof(HasSelectedLayer));
            
            // Aggiorna icone pulsanti quando si cambia layer (per riflettere lo stato del SessionButton corrente)
            OnPropertyChanged(nameof(PhotoIconSource));
            OnPropertyChanged(nameof(GifIconSource));
            OnPropertyChanged(nameof(VideoIconSource));
            OnPropertyChanged(nameof(BoomerangIconSource));
        }
    }
    
    /// <summary>
    /// Only the two properties that affect icon resolution are forwarded; all other layer changes
    /// are ignored here.
    /// </summary>
    private void OnSelectedLayerPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Aggiorna le icone pulsanti quando cambiano SessionButtonsIcon o ShowCustomButtons
        if (e.PropertyName == nameof(AdvancedLayerBase.SessionButtonsIcon) || e.PropertyName == nameof(AdvancedLayerBase.ShowCustomButtons))
        {
            OnPropertyChanged(nameof(PhotoIconSource));
            OnPropertyChanged(nameof(GifIconSource));
            OnPropertyChanged(nameof(VideoIconSource));
            OnPropertyChanged(nameof(BoomerangIconSource));
        }
    }
    
    public bool HasSelectedLayer => SelectedLayer != null;
    
    /// <summary>
    /// Lists every AdvancedLayerType value for pickers. Enum.GetValues returns them sorted by
    /// underlying value.
    /// </summary>
    public IEnumerable<AdvancedLayerType> LayerTypes => 
        Enum.GetValues(typeof(AdvancedLayerType)).Cast<AdvancedLayerType>();
    private AdvancedLayerType _selectedLayerTypeAny;
    public AdvancedLayerType SelectedLayerTypeAny
    {
        get => _selectedLayerTypeAny;
        set
        {
            _selectedLayerTypeAny = value;
            OnPropertyChanged(nameof(SelectedLayerTypeAny));
        }
    }
    
    public IEnumerable<AdvanceSizeType> TemplateSizeTypes => 
        Enum.GetValues(typeof(AdvanceSizeType)).Cast<AdvanceSizeType>();
    
    private AdvanceSizeType _selectedTemplateSizeType = AdvanceSizeType.Ratio16x9;
    /// <summary>
    /// Changing the type rescales existing layers at once with the current CanvasDisplayScale.
    /// CanvasDisplayScale itself is recomputed only when UpdateCanvasLayout next runs.
    /// </summary>
    public AdvanceSizeType SelectedTemplateSizeType
    {
        get => _selectedTemplateSizeType;
        set
        {
            _selectedTemplateSizeType = value;
            OnPropertyChanged(nameof(SelectedTemplateSizeType));
            OnPropertyChanged(nameof(SelectedTemplateSize));
            OnPropertyChanged(nameof(SelectedTemplateSizeWidth));
            OnPropertyChanged(nameof(SelectedTemplateSizeHeight));
            OnPropertyChanged(nameof(PreviewCanvasWidth));
            OnPropertyChanged(nameof(PreviewCanvasHeight));
            // Aggiorna la skala di ogni layer per riflettere le nuove dimensioni del canvas
            UpdateLayersDisplayScale(CanvasDisplayScale);
        }
    }
    
    /// <summary>
    /// Recomputed from the size type on every access, so width, height and preview height always
    /// follow SelectedTemplateSizeType.
    /// </summary>
    public AdvanceTemplateSize SelectedTemplateSize => 
        AdvanceTemplateSize.GetPaperSize(SelectedTemplateSizeType);
    
    // Direct access to width and height for UI value converters
    public int SelectedTemplateSizeWidth => SelectedTemplateSize.Width;
    public int SelectedTemplateSizeHeight => SelectedTemplateSize.Height;
    
    /// <summary>
    /// Attempts to set the template size based on the current window dimensions
    /// </summary>
    private void TryApplyTemplateSizeFromDisplay()
    {
        // Runs at most once per editor or event context, because the finally sets this guard even
        // when detection fails. OnCurrentEventChanged clears the guard, and a saved template id
        // blocks detection entirely.
        if (_initialTemplateSizeAppliedFromDisplay)
            return;
        
        if (AdvancedTemplateLocalId.HasValue && AdvancedTemplateLocalId.Value > 0)
            return;
        
        try
        {
            // Ottieni dimensioni reali della finestra/display corrente
            double width, height;
            
            // Prova prima con WindowHelper (più accurato per desktop)
            try
            {
                // The window size is tried first. A non-positive size is turned into an exception
                // so that the same catch falls back to the display metrics.
                var (w, h) = WindowHelper.GetWindowSize();
                if (w > 0 && h > 0)
                {
                    width = w;
                    height = h;
                }
                else
                {
                    throw new InvalidOperationException("WindowHelper returned invalid size");
                }
            }
            catch
            {
                // Fallback su Microsoft.Maui.Devices.DeviceDisplay
                var mainDisplayInfo = Microsoft.Maui.Devices.DeviceDisplay.Current.MainDisplayInfo;
                // Physical pixels divided by density give device-independent units. For example,
                // 2560x1600 at density 2 gives 1280x800, ratio 1.6, which maps to Ratio16x10.
                width = mainDisplayInfo.Width / mainDisplayInfo.Density;
                height = mainDisplayInfo.Height / mainDisplayInfo.Density;
            }
            
            // Only the ratio matters. A 1366x768 window gives about 1.7786, which is closest to
            // 16:9.
            double currentRatio = width / height;
            AdvanceSizeType newType = GetClosestSizeType(currentRatio);
            
            if (_selectedTemplateSizeType != newType)
            {
                // The backing field is written directly, so unlike the setter this path neither
                // rescales layers nor notifies the preview sizes itself. UpdateCanvasLayout below
                // does both, but only when the computed scale or size actually changes.
                _selectedTemplateSizeType = newType;
                OnPropertyChanged(nameof(SelectedTemplateSizeType));
                OnPropertyChanged(nameof(SelectedTemplateSize));
                OnPropertyChanged(nameof(SelectedTemplateSizeWidth));
                OnPropertyChanged(nameof(SelectedTemplateSizeHeight));
                UpdateCanvasLayout(CanvasDisplayWidth, CanvasDisplayHeight, 0, 0);
            }
        }
        catch
        {
            // Silently fail if unable to get display info
        }
        finally
        {
            _initialTemplateSizeAppliedFromDisplay = true;
        }
    }
    /// <summary>
    /// Finds the closest built-in template size type for a given aspect ratio
    /// </summary>
    private AdvanceSizeType GetClosestSizeType(double ratio)
    {
        // Non-positive ratios return 16:9. NaN (0/0) and infinity (height 0) also end at 16:9,
        // because their differences never compare as smaller than the starting value.
        if (ratio <= 0)
            return AdvanceSizeType.Ratio16x9;
        
        AdvanceSizeType closestType = AdvanceSizeType.Ratio16x9;
        double closestDiff = double.MaxValue;
        
        // Linear scan for the smallest absolute difference. On a tie the earlier entry in
        // _knownAspectRatios wins, because the comparison is strict.
        foreach (var (type, typeRatio) in _knownAspectRatios)
        {
            double diff = Math.Abs(typeRatio - ratio);
            if (diff < closestDiff)
            {
                closestDiff = diff;
                closestType = type;
            }
        }
        
        return closestType;
    }
    
    /// <summary>
    /// Reset editor state and reapply template size when current event changes
    /// </summary>
    private void OnCurrentEventChanged(object? sender, EventLocalEntity? e)
    {
        // Require a new save: clear current template association
        AdvancedTemplateLocalId = null;

        // Reset size detection so it can be reapplied per new event context
        _initialTemplateSizeAppliedFromDisplay = false;

        // Clear current selection/layers to avoid mixing between events
        Layers.Clear();
        // Clearing the selection also detaches the handler from the previously selected layer and
        // re-announces the icon properties.
        SelectedLayer = null;
        OnPropertyChanged(nameof(Layers));
        OnPropertyChanged(nameof(HasLayers));

        // Reapply template size from display
        TryApplyTemplateSizeFromDisplay();
        // Runs even when size detection left the type unchanged, so the canvas is refitted with
        // zero padding for the new event.
        UpdateCanvasLayout(CanvasDisplayWidth, CanvasDisplayHeight, 0, 0);

        // SEMPRE crea layer default (SessionButton, GalleryButton, Text) per il nuovo evento
        _ = MainThread.InvokeOnMainThreadAsync(async () =>
        {
            try
            {
                // Scheduled on the main thread and not awaited. If an initialization is in
                // progress when it runs, CreateDefaultTemplate returns without building anything,
                // and any error is swallowed.
                await CreateDefaultTemplate();
            }
            catch
            {
                // ignore
            }
        });
    }
    #region Canvas Properties
    
    /// <summary>
    /// Canvas preview scale (0.25 - 2.0)
    /// </summary>
    public double PreviewScale
    {
        get => _previewScale;
        set
        {
            // Changes smaller than 0.0001 are treated as equal and raise nothing.
            if (Math.Abs(_previewScale - value) < 0.0001) return;
            _previewScale = value;
            OnPropertyChanged(nameof(PreviewScale));
            OnPropertyChanged(nameof(PreviewCanvasWidth));
            OnPropertyChanged(nameof(PreviewCanvasHeight));
        }
    }
    
    /// <summary>
    /// Base preview width in device-independent units: 360 on iOS tablets and 510 on every other
    /// platform and idiom.
    /// </summary>
    private double GetPreviewBaseWidth()
    {
        if (!(DeviceInfo.Platform == DevicePlatform.iOS && DeviceInfo.Idiom == DeviceIdiom.Tablet))
        {
            return 510d;
        }
        
        return 360d;
    }
    
    /// <summary>
    /// Canvas width of the preview
    /// </summary>
    public double PreviewCanvasWidth
    {
        get
        {
            return GetPreviewBaseWidth();
        }
    }
    
    /// <summary>
    /// Canvas height based on selected template size
    /// </summary>
    public double PreviewCanvasHeight
    {
        get
        {
            // Calcola la dimensione corrente del canvas in pixel (dipendenti da risoluzione/aspect ratio)
            double baseWidth = SelectedTemplateSize.Width;
            // Keeps the template's aspect ratio. A 1920x1080 template at base width 510 gives 510
            // × 1080 / 1920 = 286.875.
            double baseHeight = SelectedTemplateSize.Height;
            
            // Applica il rapporto di aspetto per mantenere il canvas proporzionale
            return GetPreviewBaseWidth() * (baseHeight / baseWidth);
        }
    }
    /// <summary>
    /// (Recalculate display scale / canvas dimensions after template size or container size change)
    /// </summary>
    public void UpdateCanvasLayout(double containerWidth, double containerHeight, double paddingHorizontal = 32.0, double paddingVertical = 64.0)
    {
        // Skipped entirely during initialization. Each place that sets the flag calls this method
        // again after clearing it.
        if (_isInitializing) return;
        int templateWidth = SelectedTemplateSize.Width;
        int templateHeight = SelectedTemplateSize.Height;

        double availableWidth;
        double availableHeight;
        double scale;
        double displayWidth;
        double displayHeight;

        // Without a usable container size the canvas is shown at half scale; a 1920x1080 template
        // becomes 960x540.
        if (containerWidth <= 0 || containerHeight <= 0)
        {
            scale = 0.5;
            displayWidth = templateWidth * scale;
            displayHeight = templateHeight * scale;
        }
        else
        {
            // Padding is subtracted and each side is clamped to at least 200, so a tiny container
            // still yields a positive scale.
            availableWidth = Math.Max(containerWidth - paddingHorizontal, 200);
            availableHeight = Math.Max(containerHeight - paddingVertical, 200);

            var scaleX = availableWidth / templateWidth;
            var scaleY = availableHeight / templateHeight;
            // Fit-inside scaling: the smaller axis ratio wins. A container of 1200x800 with
            // default padding leaves 1168x736. For a 1920x1080 template, scaleX ≈ 0.6083 and
            // scaleY ≈ 0.6815, so the scale is about 0.6083 and the canvas about 1168x657.
            scale = Math.Min(scaleX, scaleY);
            displayWidth = templateWidth * scale;
            displayHeight = templateHeight * scale;
        }

        // Differences under 0.001 count as no change, so repeated calls with the same container
        // raise no notifications and leave the layers untouched.
        var scaleChanged = Math.Abs(CanvasDisplayScale - scale) > 0.001;
        var widthChanged = Math.Abs(CanvasDisplayWidth - displayWidth) > 0.001;
        var heightChanged = Math.Abs(CanvasDisplayHeight - displayHeight) > 0.001;

        if (scaleChanged || widthChanged || heightChanged)
        {
            CanvasDisplayScale = scale;
            CanvasDisplayWidth = displayWidth;
            CanvasDisplayHeight = displayHeight;

            if (scaleChanged) OnPropertyChanged(nameof(CanvasDisplayScale));
            if (widthChanged) OnPropertyChanged(nameof(CanvasDisplayWidth));
            if (heightChanged) OnPropertyChanged(nameof(CanvasDisplayHeight));
            OnPropertyChanged(nameof(PreviewCanvasWidth));
            OnPropertyChanged(nameof(PreviewCanvasHeight));

            // Layers are rescaled only when the scale or the size actually changed.
            UpdateLayersDisplayScale(CanvasDisplayScale);
        }
    }

    /// <summary>
    /// Aggiorna DisplayScale di tutti i layer esistenti e propaga il canvas aggiornato.
    /// Chiamato quando il template size cambia a runtime.
    /// </summary>
    private void UpdateLayersDisplayScale(double scale)
    {
        // As in LoadAdvancedTemplate, ratio calculation is suspended while each layer's scale and
        // canvas size change, then switched back on for that layer.
        var canvasSize = SelectedTemplateSize;
        foreach (var layer in Layers)
        {
            layer.SetSkipRatioCalculation(true);
            layer.DisplayScale = scale;
            layer.UpdateCanvasSizeProportional(canvasSize.Width, canvasSize.Height);
            layer.SetSkipRatioCalculation(false);
        }
    }
    #endregion
    /// <summary>
    /// Crea un template default con i layer iniziali
    /// </summary>
    public async Task CreateDefaultTemplate()
    {
        // Mentre inizializziamo evitare cascate di aggiornamento (rallentano e causano crash windows su rebind)
        if (_isInitializing) return;
        // Because of the early return above, this method does nothing while any initialization
        // flag is set, including inside a BeginInitialization section.
        try
        {
            // The flag is set inside the try, so the finally always clears it and runs one layout
            // pass with zero padding.
            _isInitializing = true;
            AdvancedTemplateLocalId = null;
            Layers.Clear();
            SelectedLayer = null;
            OnPropertyChanged(nameof(Layers));
            OnPropertyChanged(nameof(HasLayers));

            // AddLayer inserts synchronously only on the main thread. The lookups below rely on
            // the three layers already being in the collection.
            AddLayer(AdvancedLayerType.SessionButton);
            AddLayer(AdvancedLayerType.GalleryButton);
            AddLayer(AdvancedLayerType.Text);

            // Applica impostazioni default ai layer creati se possibile
            var sessionLayer = Layers.FirstOrDefault(l => l.LayerType == AdvancedLayerType.SessionButton);
            if (sessionLayer != null)
            {
                // Set alignment from settings (default center) – will be saved as integer
                var align = _settingsService?.GetValue<AlignmentType>("ButtonAlignment") ?? AlignmentType.BottomCenter;
                sessionLayer.SelectedAlignmentType = align;
            }
            var galleryLayer = Layers.FirstOrDefault(l => l.LayerType == AdvancedLayerType.GalleryButton);
            if (galleryLayer != null)
            {
                // Gallery alignment defaults to CenterRight here when no value comes back.
                var align = _settingsService?.GetValue<AlignmentType>("GalleryButtonAlignment") ?? AlignmentType.CenterRight;
                galleryLayer.SelectedAlignmentType = align;
            }

            var textLayer = Layers.FirstOrDefault(l => l.LayerType == AdvancedLayerType.Text);
            if (textLayer != null)
            {
                // Default call-to-action text: 96-size semibold white, centred.
                textLayer.Text = "Touch to Start";
                textLayer.SelectedFontSizeType = 96;
                textLayer.SelectedFontWeightType = UserDataLibrary.Core.Models.FontWeightType.Semibold;
                textLayer.TextForegroundColor = "#FFFFFF";
                textLayer.SelectedTextAlignType = UserDataLibrary.Core.Models.TextAlignType.Center;
            }

            UpdateLayerOrderAndZIndex();
            // Clears the selection made by the last AddLayer call, so the default template opens
            // with nothing selected.
            SelectedLayer = null;

            // Ripristina ratio iniziali per tutti i layer
            foreach (var layer in Layers)
            {
                // Each layer's canvas size is applied again and its layout properties refreshed
                // after the text and alignment changes above.
                layer.UpdateCanvasSize(SelectedTemplateSize.Width, SelectedTemplateSize.Height);
                layer.RefreshLayoutProperties();
            }

            OnPropertyChanged(nameof(Layers));
            OnPropertyChanged(nameof(HasLayers));
        }
        catch 
        { 
            // ignore errors just to mitigate Windows crash
        }
        finally
        {
            _isInitializing = false;
            UpdateCanvasLayout(CanvasDisplayWidth, CanvasDisplayHeight, 0, 0);
        }
    }

    /// <summary>
    /// Creates a layer of the given type sized to the current canvas, appends it at the end of the
    /// stack, renumbers ZIndex and selects it.
    /// </summary>
    public void AddLayer(AdvancedLayerType type)
    {
        try
        {
            // Pulsanti e LiveCameraPreview: una sola volta per template
            if (new[] { AdvancedLayerType.GalleryButton, AdvancedLayerType.SessionButton, AdvancedLayerType.LiveCameraPreview }.Contains(type)
                && Layers.FirstOrDefault(l => l.LayerType == type) != null)
            {
                // Gallery, session and live preview layers are limited to one each. A duplicate
                // request shows a message without waiting for it and adds nothing.
                var layerTypeName = type switch
                {
                    AdvancedLayerType.GalleryButton => "Gallery Button",
                    AdvancedLayerType.SessionButton => "Session Buttons",
                    AdvancedLayerType.LiveCameraPreview => "Live Camera Preview",
                    _ => "Layer"
                };

                // The dialog service is used when it resolves, and the main page alert otherwise;
                // neither call is awaited.
                var dialogService = Client.CommonLibrary.Helpers.ServiceHelper.GetService<IUserDialogNotifier>();
                if (dialogService != null)
                {
                    _ = dialogService.ShowDialogMessageAsync(
                        UserDialogNotifierType.Info,
                        $"You can only add one {layerTypeName} layer. Please remove the existing one first.",
                        "Limit Reached",
                        "OK");
                }
                else
                {
                    _ = Application.Current?.MainPage?.DisplayAlert(
                        "Limit Reached", 
                        $"You can only add one {layerTypeName} layer. Please remove the existing one first.", 
                        "OK");
                }
                return;
            }
            var newLayer = AdvancedLayerFactory.CreateLayer(type, SelectedTemplateSizeType);
            if (newLayer == null) return;

            var canvasSize = SelectedTemplateSize;
            if (canvasSize == null) return;

            // Prima imposta DisplayScale, poi UpdateCanvasSize per propagare la scala
            newLayer.DisplayScale = CanvasDisplayScale;
            newLayer.UpdateCanvasSize(canvasSize.Width, canvasSize.Height);

            // Per i Gallery Button, imposta il testo iniziale dal setting GeneralGallery e usa il colore secondario
            if (type == AdvancedLayerType.GalleryButton && _settingsService != null)
            {
                // Uses the same capitalisation as GalleryText. A blank label or colour keeps
                // whatever the factory set.
                var galleryText = (_settingsService.GetValue<string>("GeneralGallery") ?? "Gallery").ToFirstLetterUpper();
                if (!string.IsNullOrWhiteSpace(galleryText))
                {
                    newLayer.Text = galleryText;
                }
                
                var secondaryColor = _settingsService.GetValue<string>("UIColorsSecondary");
                if (!string.IsNullOrWhiteSpace(secondaryColor))
                {
                    newLayer.ForegroundColor = secondaryColor;
                }
            }
            
            // Ratios are computed after text and colour are set and before the layer joins the
            // collection.
            newLayer.CalculateCanvasRatios();

            // Collection changes are made on the main thread. Off it, the insertion is queued, and
            // this method returns before the layer is added or selected.
            if (MainThread.IsMainThread)
            {
                Layers.Add(newLayer);
                UpdateLayerOrderAndZIndex();
                SelectedLayer = newLayer;
                newLayer.RefreshLayoutProperties();
                OnPropertyChanged(nameof(Layers));
                OnPropertyChanged(nameof(HasLayers));
            }
            else
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        Layers.Add(newLayer);
                        UpdateLayerOrderAndZIndex();
                        SelectedLayer = newLayer;
                        newLayer.RefreshLayoutProperties();
                        OnPropertyChanged(nameof(Layers));
                        OnPropertyChanged(nameof(HasLayers));
                    }
                    catch
                    {
                        // Silently fail to unblock the invoke
                    }
                });
            }
        }
        catch (Exception)
        {
            // Errors raised before the main-thread hand-off reach the caller unchanged; errors
            // inside the queued block are swallowed there.
            throw;
        }
    }
    
    /// <summary>
    /// Clears the layers and the template id but keeps the name, size and cover settings, so the
    /// next save inserts a new row.
    /// </summary>
    public void ResetTemplate()
    {
        // Require re-save after reset
        AdvancedTemplateLocalId = null;
        Layers.Clear();
        SelectedLayer = null;
        OnPropertyChanged(nameof(Layers));
        OnPropertyChanged(nameof(HasLayers));
    }
    
    public void RemoveLayer(AdvancedLayerBase layer)
    {
        if (layer == null) return;
        
        // Only a layer actually in the collection triggers reselection and renumbering. Removing
        // the selected layer selects the last remaining layer, or null when none are left.
        if (Layers.Remove(layer))
        {
            if (SelectedLayer == layer)
            {
                SelectedLayer = Layers.LastOrDefault();
            }
            UpdateLayerOrderAndZIndex();
            OnPropertyChanged(nameof(Layers));
            OnPropertyChanged(nameof(HasLayers));
        }
    }
    
    public void ReorderLayers(int fromIndex, int toIndex)
    {
        // Out-of-range or equal indices are ignored. Moving index 0 to 2 in [A, B, C] gives [B, C,
        // A], and ZIndex then becomes 0, 1 and 2 in that order.
        if (fromIndex < 0 || fromIndex >= Layers.Count) return;
        if (toIndex < 0 || toIndex >= Layers.Count) return;
        if (fromIndex == toIndex) return;
        
        Layers.Move(fromIndex, toIndex);
        UpdateLayerOrderAndZIndex();
    }
    
    /// <summary>
    /// Afterwards each layer's ZIndex equals its collection index. Callers raise their own
    /// notifications.
    /// </summary>
    private void UpdateLayerOrderAndZIndex()
    {
        for (int i = 0; i < Layers.Count; i++)
        {
            Layers[i].ZIndex = i;
        }
    }

    // Known aspect ratios for the AdvanceSizeType enum
    private static readonly (AdvanceSizeType Type, double Ratio)[] _knownAspectRatios = new[]
    {
        (AdvanceSizeType.Ratio16x9, 16.0 / 9.0),
        (AdvanceSizeType.Ratio9x16, 9.0 / 16.0),
        (AdvanceSizeType.Ratio16x10, 16.0 / 10.0),
        (AdvanceSizeType.Ratio10x16, 10.0 / 16.0),
        (AdvanceSizeType.Ratio3x2, 3.0 / 2.0),
        (AdvanceSizeType.Ratio2x3, 2.0 / 3.0),
        (AdvanceSizeType.Ratio4x3, 4.0 / 3.0),
        (AdvanceSizeType.Ratio3x4, 3.0 / 4.0),
        (AdvanceSizeType.Ratio5x4, 5.0 / 4.0),
        (AdvanceSizeType.Ratio4x5, 4.0 / 5.0),
    };
}
