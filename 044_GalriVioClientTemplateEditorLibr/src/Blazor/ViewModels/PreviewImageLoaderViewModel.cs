/*
 * Drives a layer preview panel: it finds the provider whose LayerTypes match the target layer's
 * type, supplies that type's gallery and runs the provider's action. It also tracks two media
 * items, a pending one shown to the user and the original it derives from. A caller sets
 * TargetLayer, then calls UpdateGallerySource. Media then arrives from the gallery, an upload or
 * the camera, and RunActionAsync turns the original into a new pending result. StateChanged is
 * raised after each user-facing change so the view can re-render.
 */
using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.LayerEditor;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.Session;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.TemplateManagementLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using System.Collections.ObjectModel;
using GalriVio.CaptureLibrary.Core.Models;
using GalriVio.CaptureLibrary.Core.Models.Dto;
using GalriVio.Client.CaptureLibrary.Models.Entities;

namespace GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.ViewModels;

public class PreviewImageLoaderViewModel
{
    private readonly ICaptureService _captureService;
    private readonly BlazorMediaHelperService _mediaHelper;
    private readonly ToastService _toastService;
    private readonly IReadOnlyList<ILayerPreviewProvider> _providers;
    private readonly IReadOnlyList<LayerEditorPanelInfo> _panels;
    /// <summary>
    /// Id of the input image sent to providers. An id of zero or less means none, and ClearMedia
    /// uses -1.
    /// </summary>
    private int _pendingImageOriginalLocalId;
    /// <summary>
    /// Id of the image currently shown. It differs from the original once a provider result
    /// replaces it.
    /// </summary>
    private int _pendingImageLocalId;
    public event Action? StateChanged;
    public string LastLayerType { get; set; } = "";
    /// <summary>
    /// UpdateGallerySource replaces this whole collection rather than changing its contents.
    /// </summary>
    private ObservableCollection<IGalleryItemBase> _galleryItems = new();

    public PreviewImageLoaderViewModel(BlazorMediaHelperService mediaHelper, ToastService toastService,
        IEnumerable<ILayerPreviewProvider> providers, IEnumerable<LayerEditorPanelInfo> panels, ICaptureService? captureService = null)
    {
        // The null-forgiving operator only silences the compiler. The field stays null when no
        // capture service is injected, and CanCaptureFromCamera and the null checks below depend
        // on that.
        _captureService = captureService!;
        _mediaHelper  = mediaHelper;
        _toastService = toastService;
        _providers    = providers.ToList();
        _panels       = panels.ToList();
    }

    public bool IsOpen { get; set; }
    public TemplateLayer? TargetLayer { get; set; }
    public bool IsLoading { get; set; }
    public bool ActionVisible { get; set; }
    public bool CanCaptureFromCamera => _captureService != null;

    private string LayerType => TargetLayer?.Type ?? "";
    /// <summary>
    /// Matches layer type case-insensitively and takes the first provider listing it. Without a
    /// TargetLayer the type is "".
    /// </summary>
    private ILayerPreviewProvider? OwnProvider =>
        _providers.FirstOrDefault(p => p.LayerTypes.Any(t => string.Equals(t, LayerType, StringComparison.OrdinalIgnoreCase)));

    /// <summary>
    /// Prefers the layer's own provider action. Failing that, it uses the first provider with a
    /// UtilityAction, flagged isUtility so the request says so. It is null when neither exists.
    /// </summary>
    private (ILayerPreviewProvider provider, LayerPreviewAction action, bool isUtility)? CurrentAction
    {
        get
        {
            var own = OwnProvider;
            var ownAction = own?.GetAction(LayerType);
            if (own is not null && ownAction is not null)
                return (own, ownAction, false);

            var utility = _providers.FirstOrDefault(p => p.UtilityAction is not null);
            return utility is null ? null : (utility, utility.UtilityAction!, true);
        }
    }

    public LayerPreviewAction? Action => CurrentAction?.action;
    public IEnumerable<LayerEditorPanelInfo> Panels(LayerEditorPanelPlacement placement) =>
        _panels.Where(p => p.Placement == placement &&
                           string.Equals(p.LayerType, LayerType, StringComparison.OrdinalIgnoreCase))
               .OrderBy(p => p.Order);
    public IEnumerable<LayerEditorPanelInfo> GalleryCardPanels => Panels(LayerEditorPanelPlacement.GalleryCardOverlay);


    public int PendingImageLocalId => _pendingImageLocalId;
    public string? PendingImage { get; private set; }
    public string? OriginalImage { get; private set; }
    /// <summary>
    /// True only when both ids are set and differ. For example, it is true after a run produced id
    /// 12 from input 7.
    /// </summary>
    public bool HasBeforeAfter => _pendingImageLocalId > 0 && _pendingImageOriginalLocalId > 0 &&
                                  _pendingImageLocalId != _pendingImageOriginalLocalId;

    /// <summary>
    /// With isOriginal true the item becomes both pending and original. With false, the current
    /// original is kept, which is the case for results derived from it.
    /// </summary>
    public void SetMedia(int localId, FileType type, bool isOriginal = true)
    {
        _pendingImageLocalId = localId;
        if (isOriginal)
            SetOriginal(localId);
        PendingImage = localId > 0
            ? _mediaHelper.GetMediaSrc(localId, type, ImageVariantType.Original)
            : null;
    }

    private void SetOriginal(int localId)
    {
        _pendingImageOriginalLocalId = localId;
        // The original is always requested as an image, whatever type the pending item has.
        OriginalImage = localId > 0
            ? _mediaHelper.GetMediaSrc(localId, FileType.Image, ImageVariantType.Original)
            : null;
    }

    public void ClearMedia() => SetMedia(-1, FileType.Image);

    public ObservableCollection<IGalleryItemBase> GalleryItems => _galleryItems;

    /// <summary>
    /// The first matching provider that returns a non-null gallery wins. Otherwise the capture
    /// service's results are used, or a new empty collection when there is no service. The cast
    /// goes through object, so it is checked only at run time.
    /// </summary>
    public ObservableCollection<IGalleryItemBase> GetGallerySource(string layerType)
    {
        foreach (var provider in _providers)
        {
            if (!provider.LayerTypes.Any(t => string.Equals(t, layerType, StringComparison.OrdinalIgnoreCase)))
                continue;
            var gallery = provider.GetGallery(layerType);
            if (gallery != null) return gallery;
        }

        if (_captureService == null)
            return new ObservableCollection<IGalleryItemBase>();

        return (ObservableCollection<IGalleryItemBase>)(object)_captureService.AllResults;
    }

    /// <summary>
    /// Returns false when there is no target or its type equals the last loaded one, so the current
    /// media is kept. Otherwise it clears media and flags, and fills default settings only when the
    /// raw settings are blank. It raises no StateChanged, so a caller should re-render when it
    /// returns true.
    /// </summary>
    public bool UpdateGallerySource()
    {
        if (TargetLayer == null || LastLayerType.Equals(TargetLayer.Type))
            return false;

        ClearMedia();
        IsLoading = false;
        ActionVisible = false;

        if (string.IsNullOrWhiteSpace(TargetLayer.LayerSettingsJsonRaw))
        {
            var defaults = OwnProvider?.CreateDefaultSettingsJson(TargetLayer.Type);
            if (defaults != null)
                TargetLayer.LayerSettingsJsonRaw = defaults;
        }

        _galleryItems = GetGallerySource(TargetLayer.Type);
        LastLayerType = TargetLayer.Type;
        return true;
    }

    public string GetMediaSrc(int mediaLocalId, FileType fileType) => _mediaHelper.GetMediaSrc(mediaLocalId, fileType);

    public (bool Success, int LocalId) ImportFromPath(string filePath)
    {
        var result = _mediaHelper.ImportEntityFromPath(filePath);
        // Failure yields -1, the same no-media marker ClearMedia uses.
        return result.Success ? (true, result.File.LocalId) : (false, -1);
    }

    public void SelectFromGallery(IGalleryItemBase item)
    {
        // A provider selection takes precedence. It may show a result without making it the
        // original, name a separate input as original and rewrite the settings JSON. Without one,
        // the item becomes both pending and original.
        var selection = OwnProvider?.SelectGalleryItem(LayerType, item);
        if (selection != null)
        {
            SetMedia(selection.MediaLocalId, selection.FileType, isOriginal: false);
            if (selection.InputMediaLocalId is { } originalId)
                SetOriginal(originalId);
            if (selection.UpdateSettingsJson != null && TargetLayer != null)
                TargetLayer.LayerSettingsJsonRaw = selection.UpdateSettingsJson(TargetLayer.LayerSettingsJsonRaw);
            ActionVisible = selection.ActionVisible;
        }
        else
        {
            SetMedia(item.MediaLocalId, item.FileType);
            ActionVisible = Action?.VisibleAfterGallery ?? false;
        }
        NotifyStateChanged();
    }

    public void SetUploadedMedia(int localId)
    {
        // An upload becomes both pending and original.
        SetMedia(localId, FileType.Image);
        ActionVisible = Action?.VisibleAfterUpload ?? false;
        NotifyStateChanged();
    }

    public void Reset()
    {
        ClearMedia();
        // Clearing the remembered type forces the next UpdateGallerySource to reload, even for the
        // same layer type.
        LastLayerType = "";
        IsLoading = false;
        ActionVisible = false;
        NotifyStateChanged();
    }

    public async Task RunActionAsync()
    {
        // The request carries the original id rather than the pending one, so repeated runs start
        // from the same input instead of chaining results.
        var current = CurrentAction;
        if (current is null || TargetLayer is null)
            return;

        var (provider, action, isUtility) = current.Value;
        IsLoading = true;
        NotifyStateChanged();

        LayerPreviewResult result;
        try
        {
            result = await provider.RunAsync(new LayerPreviewRequest
            {
                InputImageLocalId = _pendingImageOriginalLocalId,
                Layer = new EditorSessionLayer(TargetLayer),
                IsUtility = isUtility,
            });
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine($"[TPLPREVIEW] {LayerType} onizleme hata: {ex.GetType().Name}: {ex.Message}");
            // Exceptions become a failed result, so IsLoading is always reset and the user sees a
            // toast.
            result = LayerPreviewResult.Fail(null);
        }

        if (result.Success)
        {
            // The result is stored with isOriginal false, which keeps the original for the
            // before/after comparison.
            SetMedia(result.ResultMediaLocalId, FileType.Image, isOriginal: false);
            ActionVisible = action.VisibleAfterRun;
        }
        else
        {
            _toastService.Show(result.Message ?? "Preview failed.");
        }

        IsLoading = false;
        NotifyStateChanged();
    }

    public void CaptureFromCamera()
    {
        if (_captureService == null) return;

        // The handler is attached before capture starts. CaptureAsync is not awaited, so
        // completion arrives only through OnCaptureCompleted.
        var capture = _captureService.GenerateNewCaptureSession(new CaptureRequest(MediaType.Image));
        capture.LocalCaptureCompleted += OnCaptureCompleted;
        _captureService.CaptureAsync(capture);
    }

    /// <summary>
    /// Senders that are not a CaptureResultEntity are ignored.
    /// </summary>
    private void OnCaptureCompleted(object? sender, EventArgs e)
    {
        if (sender is CaptureResultEntity capture)
        {
            // Detaches first, so the handler runs once per session and the session drops its
            // reference to this view model.
            capture.LocalCaptureCompleted -= OnCaptureCompleted;

            if (capture.ResultCode != CaptureResultCode.Success)
            {
                _toastService.Show("Capture failed.");
                IsLoading = false;
                NotifyStateChanged();
                return;
            }

            // The capture is approved before its media is shown.
            _captureService?.ApproveCapture(capture);

            ActionVisible = Action?.VisibleAfterCamera ?? false;
            SetMedia(capture.ResultMediaLocalId, FileType.Image);
            IsLoading = false;
            NotifyStateChanged();
        }
    }

    private void NotifyStateChanged() => StateChanged?.Invoke();

    /// <summary>
    /// Adapts a TemplateLayer to ISessionLayer by reading the layer's current values on each
    /// access.
    /// </summary>
    private sealed class EditorSessionLayer : ISessionLayer
    {
        private readonly TemplateLayer _layer;
        public EditorSessionLayer(TemplateLayer layer) => _layer = layer;
        public string LayerType => _layer.Type;
        /// <summary>
        /// Converts the one-based PoseIndex to a zero-based index and clamps it at zero. PoseIndex
        /// 3 gives 2, and 0 or a negative value gives 0.
        /// </summary>
        public int CaptureIndex => Math.Max(0, _layer.PoseIndex - 1);
        /// <summary>
        /// The threshold is formatted with the invariant culture, so its decimal separator is "."
        /// on every device. Unknown setting names return null.
        /// </summary>
        public string? GetSetting(string name) => name switch
        {
            "ChromeKeyColor" => _layer.ChromeKeyColor,
            "ChromeKeyThreshold" => _layer.ChromeKeyThreshold.ToString(System.Globalization.CultureInfo.InvariantCulture),
            "LayerSettingsJson" => _layer.LayerSettingsJsonRaw,
            "SelectedAiContentType" => _layer.SelectedAiContentType.ToString(),
            _ => null,
        };
    }
}
