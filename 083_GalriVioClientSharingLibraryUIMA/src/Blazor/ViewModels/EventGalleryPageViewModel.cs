/*
 * Presents a gallery of session results from an ISharingGallery as a Blazor page state. It exposes
 * the gallery's items and counts, builds theme colours and CSS backgrounds from settings with
 * fixed fallbacks, and resolves media URLs through the media helper. It also runs one
 * bulk-selection state shared by hidden mode and the registered gallery actions. The constructor
 * subscribes to settings, gallery and current-event notifications, and each handler ends by
 * raising StateChanged so the page can re-render. Selected session ids live in one set that is
 * cleared whenever the selection mode changes. Dispose must be called to drop the subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using GalriVio.Client.CommonStyleSetLibrary.UI.MAUI.Helpers;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Helpers;
using GalriVio.Client.InAppLibrary.Interfaces;
using GalriVio.Client.InAppLibrary.Models;
using GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.SessionManagementLibrary.Data.Interfaces;
using GalriVio.Client.SessionManagementLibrary.Models.ViewModels;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.Models.Entities;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;

namespace GalriVio.Client.SharingLibrary.UI.MAUI.Blazor.ViewModels;

public class EventGalleryPageViewModel : IDisposable
{
    private readonly BlazorMediaHelperService _mediaHelper;
    private readonly ISettingsService _settingsService;
    private readonly ISharingGallery _gallery;
    private readonly EventManagementService _eventManagementService;
    private readonly ISharingPolicy _policy;
    private readonly IGuestTexts _texts;
    private readonly FileTypeMauiMapper? _fileTypeMapper;
    /// <summary>
    /// Optional second media helper, used only to resolve the page background; item thumbnails and
    /// streams always go through _mediaHelper.
    /// </summary>
    private readonly BlazorMediaHelperService? _mediaServer;
    private readonly IReadOnlyList<GalleryActionInfo> _galleryActions;
    private readonly IAppTelemetry _telemetry;
    /// <summary>
    /// Raised after every state change the page must render. Only the current-event handler
    /// marshals to the main thread; other handlers raise it on whatever thread raised the source
    /// event.
    /// </summary>
    public event Action? StateChanged;
    /// <summary>
    /// LocalIds picked in the running bulk selection. Being a set, toggling an id twice removes it
    /// again.
    /// </summary>
    private readonly HashSet<int> _selectedIds = new();
    /// <summary>
    /// Placeholder until the constructor calls LoadBackgroundMedia, which overwrites it with the
    /// configured source.
    /// </summary>
    public string BackgroundMediaSrc { get; private set; } = BoothBackgroundDefaults.Sample;

    public EventGalleryPageViewModel(
        BlazorMediaHelperService mediaHelper,
        ISettingsService settingsService,
        ISharingGallery gallery,
        EventManagementService eventManagementService,
        ISharingPolicy policy,
        IGuestTexts texts,
        IAppTelemetry telemetry,
        FileTypeMauiMapper? fileTypeMapper = null,
        BlazorMediaHelperService? mediaServer = null,
        IEnumerable<GalleryActionInfo>? galleryActions = null)
    {
        _mediaHelper = mediaHelper;
        // Actions are normalised once here and stay fixed for the view model's lifetime; only
        // their visibility is re-evaluated later, in AvailableGalleryActions.
        _galleryActions = BuildGalleryActions(galleryActions);
        _settingsService = settingsService;
        _gallery = gallery;
        _eventManagementService = eventManagementService;
        _policy = policy;
        _texts = texts;
        _telemetry = telemetry;
        _fileTypeMapper = fileTypeMapper;
        _mediaServer = mediaServer;
        // Each subscription here is undone in Dispose. Without that, these longer-lived services
        // would keep this instance reachable and keep calling its handlers.
        _settingsService.AnyValueChanged += OnAnySettingChanged;
        _gallery.SessionCompleted += OnSessionCompleted;
        _gallery.StatusChanged += OnGalleryStatusChanged;
        if (_eventManagementService != null)
        {
            _eventManagementService.CurrentEventChanged += OnCurrentEventChanged;
        }
        // Runs last because the resolver reads _fileTypeMapper and _mediaServer, which must
        // already be assigned.
        LoadBackgroundMedia();
    }

    public ObservableCollection<SessionResultViewModel> Galleries => _gallery.Items;

    /// <summary>
    /// A null item collection counts as zero instead of throwing.
    /// </summary>
    public int GalleryCount => Galleries?.Count ?? 0;

    public int ImportingCount => _gallery.ImportingCount;

    public int TotalCount => _gallery.TotalCount;

    public bool IsImporting => _gallery.IsImporting;

    public void PromotePendingImports() => _gallery.PromotePendingImports();

    public bool IsHiddenModeActive { get; private set; }

    public int SelectedCount => _selectedIds.Count;

    public bool HasSelection => _selectedIds.Count > 0;

    public bool IsSelected(int localId) => _selectedIds.Contains(localId);

    public string GalleryTitleText =>
        _settingsService.GetValue<string>("GalleryPageTitle") ?? "Gallery";

    public string ItemsText => _texts.Get("Items");

    public string GoBackButtonText =>
        _settingsService.GetValue<string>("GeneralGoBack") ?? "GO BACK";

    public bool DoneVisible => !_policy.IsKioskStationMode;

    public bool IsStationMode => _policy.IsKioskStationMode;

    public bool IsNewSessionFullScreenEnabled =>
        _settingsService.GetValue<bool>("GalleryNewSessionFullScreenEnabled");

    /// <summary>
    /// A missing session, missing media list or empty list gives null, and a null compared with 0
    /// is false. A last media with LocalId 0 is also false.
    /// </summary>
    public bool HasResolvedResultMedia(SessionResultViewModel item) =>
        item.Session?.ResultMedias?.LastOrDefault()?.LocalId > 0;

    public bool IsFreshArrival(SessionResultViewModel item)
    {
        // An unset UpdatedTime counts as not fresh. Otherwise the value is compared with UtcNow,
        // so an item updated 9 minutes ago is fresh and one updated 11 minutes ago is not.
        var newest = item.Session?.UpdatedTime ?? default;
        if (newest == default) return false;
        return DateTime.UtcNow - newest < TimeSpan.FromMinutes(10);
    }

    public bool TimeoutEnabled => !_policy.IsKioskStationMode;

    private ColorSettingEntry? LoadColorEntry(string key)
    {
        // Any read failure is treated like a missing entry, so every colour property falls back to
        // its hard-coded default.
        try { return _settingsService.GetValue<ColorSettingEntry>(key); }
        catch { return null; }
    }

    /// <summary>
    /// The colour properties re-read settings on every access; nothing is cached, so a changed
    /// setting shows up on the next render.
    /// </summary>
    public string BackgroundColor  => LoadColorEntry("UIColorsBackground")?.Color1 ?? "#3E1C96";
    public string BackgroundColor2 => LoadColorEntry("UIColorsBackground")?.Color2 ?? "#0C0A1D";

    public string PrimaryColor   => LoadColorEntry("UIColorsPrimary")?.Color1 ?? "#B692F6";
    public string SecondaryColor => LoadColorEntry("UIColorsSecondary")?.Color1 ?? "#F9A8D4";

    // Full CSS-ready gradient string for primary color (e.g. "linear-gradient(135deg, #B692F6, #F9A8D4)").
    public string PrimaryColorCss
    {
        get
        {
            // Example: a gradient entry with Color1 "#111111", Color2 null and a linear type
            // yields "linear-gradient(135deg, #111111, #F9A8D4)". A solid entry returns only
            // Color1.
            var e = LoadColorEntry("UIColorsPrimary");
            if (e == null) return "#B692F6";
            if (e.FillType == ColorFillType.Solid) return e.Color1 ?? "#B692F6";
            string c2 = e.Color2 ?? "#F9A8D4";
            return e.GradientType == ColorGradientType.Radial
                ? $"radial-gradient(circle, {e.Color1 ?? "#B692F6"}, {c2})"
                : $"linear-gradient(135deg, {e.Color1 ?? "#B692F6"}, {c2})";
        }
    }

    public string ButtonTextColor => LoadColorEntry("UIColorsButtonText")?.Color1 ?? "#FFFFFF";

    // Full CSS-ready gradient string for button background (e.g. "linear-gradient(135deg, #9E77ED, #6941C6)").
    public string ButtonBgCss
    {
        get
        {
            // Unlike PrimaryColorCss, GradientType is ignored here; any non-solid fill becomes a
            // 135-degree linear gradient.
            var e = LoadColorEntry("UIColorsButtonBG");
            if (e == null) return "#9E77ED";
            if (e.FillType == ColorFillType.Solid) return e.Color1 ?? "#9E77ED";
            return $"linear-gradient(135deg, {e.Color1 ?? "#9E77ED"}, {e.Color2 ?? "#6941C6"})";
        }
    }

    // -- Gallery-screen background media (image or video) --

    public bool IsBackgroundVideo { get; private set; }

    public bool HasBackgroundMedia => !string.IsNullOrEmpty(BackgroundMediaSrc);

    /// <summary>
    /// Converts a percentage setting to a 0–1 fraction: a missing value gives 20 / 100.0 = 0.2, and
    /// 75 gives 0.75. The value is not clamped.
    /// </summary>
    public double BgOpacity =>
        (_settingsService.GetValue<int?>("UIBackgroundOpacity") ?? 20) / 100.0;

    /// CSS background value for the page shell.
    public string BackgroundColorStyle => BuildBackgroundColorStyle();

    private string BuildBackgroundColorStyle()
    {
        var e = LoadColorEntry("UIColorsBackground");
        // With no entry, the default is a centred radial ellipse. A non-solid linear entry uses
        // CSS's default direction, with no angle.
        if (e == null) return "radial-gradient(ellipse at center, #3E1C96 0%, #0C0A1D 100%)";
        if (e.FillType == ColorFillType.Solid) return e.Color1 ?? "#3E1C96";
        return e.GradientType == ColorGradientType.Radial
            ? $"radial-gradient(circle, {e.Color1 ?? "#3E1C96"}, {e.Color2 ?? "#0C0A1D"})"
            : $"linear-gradient({e.Color1 ?? "#3E1C96"}, {e.Color2 ?? "#0C0A1D"})";
    }

    private void LoadBackgroundMedia()
    {
        // Src and IsVideo come from one resolution, so HasBackgroundMedia and IsBackgroundVideo
        // always describe the same media.
        var resolved = BoothBackgroundResolver.Resolve(
            _settingsService, _fileTypeMapper, _mediaServer, "GalleryScreenBackground");
        BackgroundMediaSrc = resolved.Src;
        IsBackgroundVideo  = resolved.IsVideo;
    }

    // -- Item media --

    public string GetThumbnailSrc(SessionResultViewModel item)
    {
        // A MediaLocalId of zero or less means the item has no stored media yet, so the empty
        // string is returned instead of a URL.
        if (item.MediaLocalId <= 0) return "";
        if (item.MediaType == MediaType.Video) return _mediaHelper.GetVideoCoverSrc(item.MediaLocalId);
        return _mediaHelper.GetMediaSrcFullSize(item.MediaLocalId);
    }

    public string GetThumbnailSmallSrc(SessionResultViewModel item)
    {
        if (item.MediaLocalId <= 0) return "";
        if (item.MediaType == MediaType.Video) return _mediaHelper.GetVideoCoverSrc(item.MediaLocalId);
        return _mediaHelper.GetMediaSrcSmall(item.MediaLocalId);
    }

    public string GetThumbnailFullSrc(SessionResultViewModel item)
    {
        // For an item without media this delegates to GetThumbnailSrc, which also returns the
        // empty string.
        if (item.MediaLocalId <= 0) return GetThumbnailSrc(item);
        if (IsVideo(item)) return _mediaHelper.GetVideoCoverSrcFullSize(item.MediaLocalId);
        return _mediaHelper.GetMediaSrcFullSize(item.MediaLocalId);
    }

    public string GetVideoStreamSrc(SessionResultViewModel item)
    {
        // Only items with stored media and a Video media type get a stream URL; everything else
        // gets the empty string.
        if (item.MediaLocalId <= 0 || !IsVideo(item)) return "";
        return _mediaHelper.GetVideoStreamUrl(item.MediaLocalId);
    }

    public bool IsVideo(SessionResultViewModel item) => item.MediaType == MediaType.Video;

    public bool IsLoading(SessionResultViewModel item) => item.IsLoadingVisible;

    public int GetResultCount(SessionResultViewModel item) =>
        item.Session?.ResultMedias?.Count ?? 0;

    /// <summary>
    /// Uses the same UtcNow comparison as IsFreshArrival.
    /// </summary>
    public string GetTimeAgo(SessionResultViewModel item)
    {
        var updated = item.Session?.UpdatedTime ?? default;
        if (updated == default) return "";
        // Example: 45 seconds gives "Just now". 90 minutes fails the minute test, and TotalHours
        // 1.5 truncates to "1h ago". 30 hours falls through to a month-and-day date in the current
        // culture.
        var age = DateTime.UtcNow - updated;
        if (age.TotalMinutes < 1) return "Just now";
        if (age.TotalMinutes < 60) return $"{(int)age.TotalMinutes} min ago";
        if (age.TotalHours < 24) return $"{(int)age.TotalHours}h ago";
        return updated.ToString("MMM dd");
    }

    // -- Navigation --

    public void GoBack()
    {
        _telemetry.Event("gallery_back");
        _telemetry.Log("gallery_back", ("gallery_count", GalleryCount), ("is_station_mode", _policy.IsKioskStationMode));
        // Passes false to Close, while TimedOut passes true, so the gallery can tell a user's back
        // action from an inactivity timeout.
        _gallery.Close(false);
    }

    public void TimedOut() => _gallery.Close(true);

    public async Task SessionSelected(int localId, int itemIndex = -1, bool isVideo = false)
    {
        _telemetry.Event("gallery_item_selected");
        _telemetry.Log("gallery_item_selected",
            ("gallery_count", GalleryCount), ("is_importing", IsImporting), ("importing_count", ImportingCount),
            ("item_index", itemIndex), ("is_video", isVideo));
        // Telemetry is logged before the gallery opens the session. itemIndex and isVideo serve
        // only as telemetry fields.
        await _gallery.OpenAsync(localId);
    }

    public void Initialize() => RefreshItems();

    public void RefreshItems()
    {
        // The gallery is refreshed before StateChanged fires, so listeners read the updated items
        // and counts.
        _gallery.Refresh();
        StateChanged?.Invoke();
    }

    // -- Hidden mode --

    public void ActivateHiddenMode()
    {
        // A repeated call does nothing and logs no duplicate telemetry. Clearing
        // ActiveGalleryAction next ensures hidden mode never runs alongside an action's selection.
        if (IsHiddenModeActive) return;
        _telemetry.Event("gallery_hidden_mode_activated");
        _telemetry.Log("gallery_hidden_mode_activated", ("gallery_count", GalleryCount));
        ActiveGalleryAction = null;
        IsHiddenModeActive = true;
        _selectedIds.Clear();
        StateChanged?.Invoke();
    }

    public void DeactivateHiddenMode()
    {
        // StateChanged is raised only when hidden mode actually ends, so calling this while idle
        // is free.
        if (!IsHiddenModeActive) return;
        IsHiddenModeActive = false;
        _selectedIds.Clear();
        StateChanged?.Invoke();
    }

    public void HideSession(int localId)
    {
        _telemetry.Event("gallery_session_hidden");
        _telemetry.Log("gallery_session_hidden", ("gallery_count", GalleryCount));
        // The id leaves the selection first so a hidden session is not left selected. This works
        // even when no selection mode is running.
        _selectedIds.Remove(localId);
        _gallery.Hide(new[] { localId });
        RefreshItems();
    }

    public void ToggleSelection(int localId)
    {
        // Ignored unless a selection mode is running. No StateChanged is raised here, so the
        // caller must re-render itself.
        if (!IsSelectionActive) return;
        if (!_selectedIds.Remove(localId))
            _selectedIds.Add(localId);
    }

    public void HideSelectedSessions()
    {
        if (_selectedIds.Count == 0) return;
        // The ids are copied before the set is cleared because Hide receives the collection.
        // Unlike HideSession, this only raises StateChanged and does not refresh the gallery.
        var ids = _selectedIds.ToList();
        _telemetry.Event("gallery_sessions_bulk_hidden");
        _telemetry.Log("gallery_sessions_bulk_hidden", ("selected_count", ids.Count), ("gallery_count", GalleryCount));
        _selectedIds.Clear();
        _gallery.Hide(ids);
        StateChanged?.Invoke();
    }

    // -- Event handlers --

    private void OnSessionCompleted(object? sender, EventArgs e) => RefreshItems();

    private void OnGalleryStatusChanged(object? sender, EventArgs e) => StateChanged?.Invoke();

    private void OnCurrentEventChanged(object? sender, EventLocalEntity e)
    {
        // Selection and gallery reset run on the main thread, followed there by RefreshItems.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            // Each of these two calls raises StateChanged only if its mode was active. Both run
            // before the reset so no selected id survives into the new event.
            DeactivateHiddenMode();
            CancelGalleryActionSelection();
            _gallery.Reset();
            RefreshItems();
        });
    }

    private void OnAnySettingChanged(object? sender, SettingValueChangedEventArgs e)
    {
        // Only these two keys change the background source. Every other setting still raises
        // StateChanged because texts and colours are read live.
        if (e.Key == "GalleryScreenBackground" || e.Key == "UIDefaultBackground")
        {
            LoadBackgroundMedia();
        }
        StateChanged?.Invoke();
    }

    // -- Gallery actions --

    /// <summary>
    /// Assemble + normalize the enabled gallery actions, ordered.
    /// Empty Id/disabled dropped; later registration wins per Id; order ascending.
    /// </summary>
    private static IReadOnlyList<GalleryActionInfo> BuildGalleryActions(IEnumerable<GalleryActionInfo>? registered)
    {
        // Example: registrations A(order 2), B(order 1, disabled) and A(order 0) leave A(order 0)
        // in the dictionary. B is then filtered out, giving [A(order 0)]. Id matching is
        // case-sensitive.
        var byId = new Dictionary<string, GalleryActionInfo>();
        foreach (var action in registered ?? Enumerable.Empty<GalleryActionInfo>())
        {
            if (string.IsNullOrEmpty(action.Id)) continue;
            if (byId.ContainsKey(action.Id))
                Trace.WriteLine($"[GalleryPage] duplicate gallery action '{action.Id}' — last registration wins");
            byId[action.Id] = action;
        }
        return byId.Values.Where(a => a.Enabled).OrderBy(a => a.Order).ToList();
    }

    // -- Bulk selection (shared by hidden mode and action mode; never stacked) --

    /// <summary>The action whose selection is running, or null (hidden mode / idle).</summary>
    public GalleryActionInfo? ActiveGalleryAction { get; private set; }

    /// <summary>True while any multiselect is running (hidden mode or an action's selection).</summary>
    public bool IsSelectionActive => IsHiddenModeActive || ActiveGalleryAction != null;

    // Exactly one bulk selection at a time: start an action's selection over any
    // other running one (action selections take precedence over hidden mode).
    public void StartGalleryActionSelection(GalleryActionInfo action)
    {
        // Restarting the action that is already active is a no-op, so its current selection is
        // kept.
        if (ActiveGalleryAction == action) return;
        _telemetry.Event("gallery_bulk_select_started");
        _telemetry.Log("gallery_bulk_select_started", ("action_id", action.Id), ("gallery_count", GalleryCount));
        IsHiddenModeActive = false; // layered state replaced — not stacked
        ActiveGalleryAction = action;
        // The selection is cleared so ids picked in hidden mode or for another action do not carry
        // over.
        _selectedIds.Clear();
        StateChanged?.Invoke();
    }

    public void CancelGalleryActionSelection()
    {
        // This leaves hidden mode alone, because only an action's selection is cancelled here.
        if (ActiveGalleryAction == null) return;
        ActiveGalleryAction = null;
        _selectedIds.Clear();
        StateChanged?.Invoke();
    }

    /// <summary>Actions currently available: enabled (already filtered at construction) and visible.</summary>
    public IReadOnlyList<GalleryActionInfo> AvailableGalleryActions =>
        _galleryActions.Where(action =>
        {
            // An action with no IsVisible callback counts as visible, and a callback that throws
            // hides the action. A new list is built on every access.
            try { return action.IsVisible?.Invoke() ?? true; }
            catch { return false; }
        }).ToList();

    /// <summary>True while an action's OnExecute runs.</summary>
    public bool IsGalleryActionRunning { get; private set; }

    /// <summary>The running action's optional status text ("Sent to 5 printers"); cleared by the next run.</summary>
    public string? GalleryActionMessage { get; private set; }

    public void ClearGalleryActionMessage() => GalleryActionMessage = null;

    /// <summary>
    /// Run the active action on the ordered selection (gallery order preserved),
    /// then clear selection.
    /// </summary>
    public async Task RunGalleryActionAsync()
    {
        var action = ActiveGalleryAction;
        // Does nothing when no action is active, when nothing is selected, or while a previous run
        // is still executing, so double taps cannot start two runs.
        if (action == null || IsGalleryActionRunning || _selectedIds.Count == 0) return;

        // OnExecute sees selection in gallery order; ids not in the gallery go last.
        var ids = Galleries.Select(item => item.LocalId).Where(_selectedIds.Contains).ToList();
        ids.AddRange(_selectedIds.Where(id => !ids.Contains(id)));

        _telemetry.Event("gallery_bulk_action");
        _telemetry.Log("gallery_bulk_action",
            ("action_id", action.Id), ("selected_count", ids.Count), ("gallery_count", GalleryCount));
        IsGalleryActionRunning = true;
        // Any message from the previous run is cleared before this run starts.
        GalleryActionMessage = null;
        try
        {
            GalleryActionMessage = action.OnExecute != null
                ? await action.OnExecute(ids)
                : null;
            // The selection is cleared only after a successful run. After a failure the ids remain
            // selected for a retry. ActiveGalleryAction stays set in both cases.
            _selectedIds.Clear();
        }
        catch (Exception ex)
        {
            // The exception is logged and not rethrown, so the caller's await completes normally
            // and GalleryActionMessage stays null.
            Trace.WriteLine($"[GalleryPage] gallery action '{action.Id}' threw {ex.GetType().Name}: {ex.Message}");
            _telemetry.Log("gallery_bulk_action_failed",
                ("action_id", action.Id), ("error", ex.GetType().Name), ("message", ex.Message));
        }
        finally
        {
            // Always resets the running flag, even after a failure, so the next run is not
            // blocked.
            IsGalleryActionRunning = false;
        }
    }

    public void Dispose()
    {
        // This may still raise StateChanged, because it runs before the subscriptions below are
        // removed.
        DeactivateHiddenMode();
        ActiveGalleryAction = null; // no ids outlive a navigation away / event switch
        _settingsService.AnyValueChanged -= OnAnySettingChanged;
        _gallery.SessionCompleted  -= OnSessionCompleted;
        _gallery.StatusChanged     -= OnGalleryStatusChanged;
        if (_eventManagementService != null)
        {
            _eventManagementService.CurrentEventChanged -= OnCurrentEventChanged;
        }
    }
}
