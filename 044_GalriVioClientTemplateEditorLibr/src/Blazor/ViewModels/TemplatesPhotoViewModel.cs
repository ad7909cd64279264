/*
 * Exposes the shared TemplateService's photo template collections to the photo templates tab and
 * turns user actions into service calls. The constructor subscribes to three service collections
 * and to every item already in the current-event photo collection. Any collection change asks the
 * service to update the photo lists again, then raises change notifications for Templates,
 * PendingCount and TotalCount. Item property changes are passed on as a Templates change so bound
 * views re-render. Dispose removes the same handlers; until it runs, the service's collections
 * keep this view model referenced through their event delegates.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.TemplateManagementLibrary.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.TemplateManagementLibrary.Models.ViewModels;
using GalriVio.Client.TemplateManagementLibrary.Models.Entities;
using CommunityToolkit.Mvvm.ComponentModel;

namespace GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.ViewModels;

/// <summary>
/// ViewModel for the Photo Templates tab in the Template Library.
/// Reads from the shared TemplateService collections populated by the server sync.
/// </summary>
public class TemplatesPhotoViewModel : ObservableObject, IDisposable
{
    private static void Log(string message)
    {
    }

    /// <summary>
    /// These stay null when the parameterless constructor is used; members that check for that do
    /// nothing or return empty or zero values.
    /// </summary>
    private readonly GalriVio.Client.TemplateManagementLibrary.Services.TemplateService? _templateService;
    private readonly BlazorMediaHelperService? _mediaHelper;
    private readonly IAppTelemetry? _telemetry;
    /// <summary>
    /// Set while OnServiceCollectionChanged is refreshing, so collection changes raised by the
    /// refresh requests themselves do not start a nested refresh.
    /// </summary>
    private bool _isRefreshing;
    /// <summary>
    /// Set for the whole of DuplicateTemplateAsync, including the await, so a second click during a
    /// clone is ignored.
    /// </summary>
    private bool _isDuplicating;

    /// <summary>
    /// Photo capture templates of the current event.
    /// </summary>
    public ObservableCollection<GalriVio.Client.TemplateManagementLibrary.Models.ViewModels.TemplateCurrentEventViewModel> PhotoCaptureTemplatesOfCurrentEvent
        => _templateService?.PhotoCaptureTemplatesOfCurrentEvent
           ?? new ObservableCollection<GalriVio.Client.TemplateManagementLibrary.Models.ViewModels.TemplateCurrentEventViewModel>();

    /// <summary>
    /// Video print templates of the current event.
    /// </summary>
    public ObservableCollection<GalriVio.Client.TemplateManagementLibrary.Models.ViewModels.TemplateCurrentEventViewModel> VideoPrintTemplatesOfCurrentEvent
        => _templateService.VideoPrintTemplatesOfCurrentEvent;

    /// <summary>
    /// Video GIF templates of the current event.
    /// </summary>
    public ObservableCollection<GalriVio.Client.TemplateManagementLibrary.Models.ViewModels.TemplateCurrentEventViewModel> VideoCaptureGifTemplatesOfCurrentEvent
        => _templateService.VideoCaptureGifTemplatesOfCurrentEvent;

    /// <summary>
    /// Default/builtin photo templates from the server.
    /// </summary>
    public ObservableCollection<GalriVio.Client.TemplateManagementLibrary.Models.ViewModels.TemplatePopupViewModel> DefaultPhotoTemplates
        => _templateService.DefaultPhotoTemplates;

    /// <summary>
    /// Default/builtin video templates from the server.
    /// </summary>
    public ObservableCollection<GalriVio.Client.TemplateManagementLibrary.Models.ViewModels.TemplatePopupViewModel> DefaultVideoTemplates
        => _templateService.DefaultVideoTemplates;

    /// <summary>
    /// All photo templates across all events.
    /// </summary>
    public ObservableCollection<GalriVio.Client.TemplateManagementLibrary.Models.ViewModels.TemplatePopupViewModel> AllLocalPhotoTemplates
        => _templateService.AllLocalPhotoTemplates;

    /// <summary>
    /// All video templates across all events.
    /// </summary>
    public ObservableCollection<GalriVio.Client.TemplateManagementLibrary.Models.ViewModels.TemplatePopupViewModel> AllLocalVideoTemplates
        => _templateService.AllLocalVideoTemplates;

    /// <summary>
    /// All video GIF templates across all events.
    /// </summary>
    public ObservableCollection<GalriVio.Client.TemplateManagementLibrary.Models.ViewModels.TemplatePopupViewModel> AllLocalVideoGifTemplates
        => _templateService.AllLocalVideoGifTemplates;

    /// <summary>
    /// The active templates for the current event (convenience accessor).
    /// </summary>
    public ObservableCollection<TemplateCurrentEventViewModel> Templates => PhotoCaptureTemplatesOfCurrentEvent;

    /// <summary>
    /// Count of photo templates pending upload.
    /// </summary>
    public int PendingCount => _templateService?.PendingPhotoTemplateCount ?? 0;

    /// <summary>
    /// Total photo template count across all events.
    /// </summary>
    public int TotalCount => _templateService?.PhotoTemplateTotalCount ?? 0;

    /// <summary>
    /// Leaves every dependency null and subscribes to nothing; Templates then returns a new empty
    /// collection on each read.
    /// </summary>
    public TemplatesPhotoViewModel() { }

    /// <summary>
    /// Constructor with MVP dependencies.
    /// </summary>
    /// <param name="templateService">The MVP template service (shared singleton).</param>
    /// <param name="mediaHelper">Media helper for thumbnail/file path resolution.</param>
    /// <param name="telemetry">Optional telemetry for analytics.</param>
    public TemplatesPhotoViewModel(
        GalriVio.Client.TemplateManagementLibrary.Services.TemplateService templateService,
        BlazorMediaHelperService mediaHelper,
        IAppTelemetry telemetry)
    {
        _templateService = templateService;
        _mediaHelper = mediaHelper;
        _telemetry = telemetry;

        // Subscribe to service collection changes for reactive updates
        if (_templateService != null)
        {
            // Changes to any of these three collections, not only the current-event one, trigger a
            // refresh in OnServiceCollectionChanged.
            _templateService.PhotoCaptureTemplatesOfCurrentEvent.CollectionChanged += OnServiceCollectionChanged;
            _templateService.AllLocalPhotoTemplates.CollectionChanged += OnServiceCollectionChanged;
            _templateService.DefaultPhotoTemplates.CollectionChanged += OnServiceCollectionChanged;

            // Subscribe to individual item property changes
            foreach (var item in _templateService.PhotoCaptureTemplatesOfCurrentEvent)
            {
                // Items already present are never reported by a later CollectionChanged event, so
                // they are hooked here; items added later are hooked in
                // OnServiceCollectionChanged.
                item.PropertyChanged += OnItemPropertyChanged;
            }
        }
    }

    private void OnServiceCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Only current-event items carry per-item handlers, so the other two collections skip
        // straight to the refresh. A Reset notification carries null NewItems and OldItems, so
        // neither loop runs for it.
        if (sender == _templateService?.PhotoCaptureTemplatesOfCurrentEvent)
        {
            // Re-subscribe to individual item property changes
            if (e.NewItems != null)
            {
                foreach (TemplateCurrentEventViewModel item in e.NewItems)
                    item.PropertyChanged += OnItemPropertyChanged;
            }
            if (e.OldItems != null)
            {
                foreach (TemplateCurrentEventViewModel item in e.OldItems)
                    item.PropertyChanged -= OnItemPropertyChanged;
            }
        }

        // If the service changes one of the watched collections synchronously during
        // RefreshFromService, the nested call still adjusts item handlers above but returns here
        // instead of refreshing again.
        if (_isRefreshing) return;
        _isRefreshing = true;
        try
        {
            RefreshFromService();
            OnPropertyChanged(nameof(Templates));
            OnPropertyChanged(nameof(PendingCount));
            OnPropertyChanged(nameof(TotalCount));
        }
        finally
        {
            // Cleared in finally so an exception from the refresh does not leave later collection
            // changes ignored.
            _isRefreshing = false;
        }
    }

    /// <summary>
    /// Fires for any property of any current-event item, so every such change re-announces the
    /// whole Templates collection.
    /// </summary>
    private void OnItemPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Forward child item changes (like Favorite toggle) to the ViewModel property
        OnPropertyChanged(nameof(Templates));
    }

    /// <summary>
    /// Updates the local photo lists first, then asks the service to fetch current-event effects,
    /// own templates and default templates; any resulting changes to the watched collections come
    /// back through OnServiceCollectionChanged.
    /// </summary>
    public void LoadTemplates()
    {
        if (_templateService == null)
        {
            Log("LoadTemplates: _templateService is NULL");
            return;
        }

        Log($"LoadTemplates: start. CurrentEventPhotoCount={_templateService.PhotoCaptureTemplatesOfCurrentEvent.Count}, AllLocalPhotoCount={_templateService.AllLocalPhotoTemplates.Count}, DefaultPhotoCount={_templateService.DefaultPhotoTemplates.Count}");
        RefreshFromService();
        _templateService.RequestGetCurrentEventEffects();
        _templateService.RequestGetOwnTemplates();
        _templateService.RequestUpdateDefultTemplates();
    }

    /// <summary>
    /// Refresh all photo template collections from the service.
    /// </summary>
    private void RefreshFromService()
    {
        // The null-forgiving operator relies on both callers: LoadTemplates returns early without
        // a service, and OnServiceCollectionChanged is only subscribed when one exists.
        _templateService!.RequestUpdateAllLocalPhotoTemplates();
        _templateService.RequestUpdateCurrentPhotoTemplateGallery();
    }

    public void AddToCurrentEvent(TemplatePopupViewModel template)
    {
        if (_templateService == null) return;

        // A template already in the current event is ignored, so the service is never asked to add
        // it twice.
        if (template.AddedToCurrentEvent)
            return;

        _templateService.AddTemplateToCurrentEvent(template.LocalId);
    }

    public void RemoveFromCurrentEvent(TemplatePopupViewModel template)
    {
        _templateService!.DeleteFromCurrentEventByTemplateId(template.LocalId);
    }

    public void ToggleActive(TemplatePopupViewModel template)
    {
        // The branch is chosen from the template's current AddedToCurrentEvent flag; Templates is
        // announced afterwards either way.
        if (template.AddedToCurrentEvent)
            RemoveFromCurrentEvent(template);
        else
            AddToCurrentEvent(template);

        OnPropertyChanged(nameof(Templates));
    }

    public void ToggleFavorite(TemplatePopupViewModel template)
    {
        if (_templateService != null)
        {
            // The local flag is flipped first and the new value is then written through
            // SetFavorite; without a service nothing changes, but Templates is still announced.
            template.Favorite = !template.Favorite;
            _templateService.SetFavorite(template.LocalId, template.Favorite);
        }
        OnPropertyChanged(nameof(Templates));
    }

    public async Task DuplicateTemplateAsync(TemplateCurrentEventViewModel template)
    {
        // A call made while another duplicate is still running returns at once without cloning
        // anything.
        if (_templateService == null || _isDuplicating) return;
        _isDuplicating = true;
        try
        {
            // Only the id is captured for the background work; the entity is fetched again from
            // the repository inside Task.Run.
            var sourceLocalId = template.Template.LocalId;
            var sw = Stopwatch.StartNew();

            GalriVio.Client.LocalDatabaseLibrary.Models.RepositoryResponse<TemplateLocalEntity> result;
            try
            {
                // Offload the DB-heavy clone work to a background thread to keep the UI responsive.
                result = await Task.Run(() =>
                {
                    var source = _templateService.TemplateRepository.GetById(sourceLocalId);
                    // A missing source gives a null result, which the check below treats like a
                    // failure, so nothing is logged to telemetry.
                    if (source == null) return null!;

                    return _templateService.CloneTemplate(source);
                });
            }
            catch (Exception ex)
            {
                // Exceptions from the lookup or the clone are written to the console and handled
                // as a failed result instead of reaching the caller.
                Console.WriteLine($"[TemplatesPhotoViewModel] DuplicateTemplateAsync failed: {ex.Message}");
                result = null!;
            }

            // Telemetry is sent only for a successful clone that returned an entity; duration_ms
            // covers both lookup and clone, and active_template_count is read after the clone
            // finishes.
            if (result?.Success == true && result.ResponseObject != null)
            {
                _telemetry?.Log("template_duplicated", new (string, object)[]
                {
                    ("template_type", result.ResponseObject.TemplateType.ToString()),
                    ("is_pristine", template.IsPristine),
                    ("active_template_count", Templates.Count),
                    ("duration_ms", sw.ElapsedMilliseconds)
                });
            }
        }
        finally
        {
            _isDuplicating = false;
        }
    }

    public async Task DeleteTemplateAsync(TemplateCurrentEventViewModel template)
    {
        if (_templateService != null)
        {
            // A template linked to the event is first removed from it and then deleted; an
            // unlinked one is only deleted.
            if (template.JunctionTemplateEvent != null)
            {
                _templateService.DeleteFromCurrentEventByTemplateId(template.Template.LocalId);
            }

            await _templateService.DeleteTemplateAsync(template.Template.LocalId);
        }

        OnPropertyChanged(nameof(Templates));
    }

    public void RemoveTemplateFromEvent(TemplateCurrentEventViewModel template)
    {
        if (_templateService != null && template.JunctionTemplateEvent != null)
        {
            _templateService.DeleteFromCurrentEventByTemplateId(template.Template.LocalId);
        }

        OnPropertyChanged(nameof(Templates));
    }

    public void MoveTemplate(int fromIndex, int toIndex)
    {
        // Example with three templates: MoveTemplate(0, 2) proceeds, while (0, 3), (-1, 1) and (1,
        // 1) return without any change.
        if (fromIndex < 0 || fromIndex >= Templates.Count ||
            toIndex < 0 || toIndex >= Templates.Count || fromIndex == toIndex)
            return;

        var template = Templates[fromIndex];

        if (_templateService != null)
        {
            // The target index is handed to the service, which does the reordering; unlike the
            // delete and remove methods, this one raises no PropertyChanged itself.
            _templateService.PutOrderToOtherEffectOrder(
                template.Template.TemplateType, template.LocalId, toIndex, true);
        }
    }

    public void Dispose()
    {
        if (_templateService != null)
        {
            // Mirrors the constructor. Items added later were hooked in OnServiceCollectionChanged
            // and are still in the collection, so the loop below unhooks them too; removed items
            // were already unhooked there.
            _templateService.PhotoCaptureTemplatesOfCurrentEvent.CollectionChanged -= OnServiceCollectionChanged;
            _templateService.AllLocalPhotoTemplates.CollectionChanged -= OnServiceCollectionChanged;
            _templateService.DefaultPhotoTemplates.CollectionChanged -= OnServiceCollectionChanged;

            foreach (var item in _templateService.PhotoCaptureTemplatesOfCurrentEvent)
            {
                item.PropertyChanged -= OnItemPropertyChanged;
            }
        }
    }
}
