/*
 * Exposes the shared TemplateService's video/GIF template collections to the video/GIF templates
 * tab and forwards duplicate, delete, remove and reorder actions to that service. It follows the
 * same pattern as the photo view model: the constructor watches the current-event video/GIF
 * collection, all local video/GIF templates and the default video templates. Each change updates
 * the video/GIF lists and raises Templates, PendingCount and TotalCount. Changes to individual
 * current-event items are announced as a Templates change. Dispose must run to remove these
 * handlers from the service's collections.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.TemplateManagementLibrary.Services;
using GalriVio.Client.TemplateManagementLibrary.Models.ViewModels;
using GalriVio.Client.TemplateManagementLibrary.Models.Entities;
using CommunityToolkit.Mvvm.ComponentModel;

namespace GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.ViewModels;

/// <summary>
/// ViewModel for the Video/GIF Templates tab in the Template Library.
/// Reads from the shared TemplateService collections populated by the server sync.
/// </summary>
public class TemplatesVideoGifViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// Null when the parameterless constructor is used; every member here checks for that before
    /// using the service.
    /// </summary>
    private readonly GalriVio.Client.TemplateManagementLibrary.Services.TemplateService? _templateService;
    private readonly IAppTelemetry? _telemetry;
    /// <summary>
    /// Stops collection changes raised during RefreshFromService from starting a nested refresh.
    /// </summary>
    private bool _isRefreshing;
    /// <summary>
    /// Makes a second DuplicateTemplateAsync call return immediately while a clone is still
    /// running.
    /// </summary>
    private bool _isDuplicating;

    /// <summary>
    /// Without a service, Templates returns a new empty collection on each read and both counts are
    /// zero.
    /// </summary>
    public TemplatesVideoGifViewModel() { }

    /// <summary>
    /// Constructor with MVP dependencies.
    /// </summary>
    public TemplatesVideoGifViewModel(
        GalriVio.Client.TemplateManagementLibrary.Services.TemplateService templateService,
        IAppTelemetry telemetry)
    {
        _templateService = templateService;
        _telemetry = telemetry;

        if (_templateService != null)
        {
            // All three collections share one handler, so a change to defaults or to the full
            // local list also refreshes the current-event view.
            _templateService.VideoCaptureGifTemplatesOfCurrentEvent.CollectionChanged += OnServiceCollectionChanged;
            _templateService.AllLocalVideoGifTemplates.CollectionChanged += OnServiceCollectionChanged;
            _templateService.DefaultVideoTemplates.CollectionChanged += OnServiceCollectionChanged;

            foreach (var item in _templateService.VideoCaptureGifTemplatesOfCurrentEvent)
            {
                // Existing items are hooked here because CollectionChanged only reports items
                // added after this point.
                item.PropertyChanged += OnItemPropertyChanged;
            }
        }
    }

    private void OnServiceCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Per-item handlers are kept only for current-event items; a Reset notification has null
        // item lists and adjusts none.
        if (sender == _templateService?.VideoCaptureGifTemplatesOfCurrentEvent)
        {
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

        // A nested call caused by the refresh below still updates item handlers above but stops
        // here.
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
            // Reset in finally so a throwing refresh does not block every later update.
            _isRefreshing = false;
        }
    }

    /// <summary>
    /// Refresh all video GIF template collections from the service.
    /// </summary>
    private void RefreshFromService()
    {
        // The null-forgiving operator holds because LoadTemplates checks for null and the change
        // handler is only attached when a service exists.
        _templateService!.RequestUpdateAllLocalVideoGifTemplates();
        _templateService.RequestUpdateCurrentVideoGifTemplateGallery();
    }

    private void OnItemPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        OnPropertyChanged(nameof(Templates));
    }

    /// <summary>
    /// The active video/GIF templates for the current event (from the shared collection).
    /// </summary>
    public ObservableCollection<TemplateCurrentEventViewModel> Templates =>
        _templateService?.VideoCaptureGifTemplatesOfCurrentEvent ?? new ObservableCollection<TemplateCurrentEventViewModel>();

    public int PendingCount => _templateService?.PendingVideoGifTemplateCount ?? 0;
    public int TotalCount => _templateService?.VideoGifTemplateTotalCount ?? 0;

    /// <summary>
    /// Load video/GIF templates from the service.
    /// </summary>
    public void LoadTemplates()
    {
        // Updates the video/GIF lists, requests current-event effects, own templates and default
        // templates, then announces Templates once more.
        if (_templateService == null) return;

        RefreshFromService();
        _templateService.RequestGetCurrentEventEffects();
        _templateService.RequestGetOwnTemplates();
        _templateService.RequestUpdateDefultTemplates();
        OnPropertyChanged(nameof(Templates));
    }

    public async Task DuplicateTemplateAsync(TemplateCurrentEventViewModel template)
    {
        if (_templateService == null || _isDuplicating) return;
        _isDuplicating = true;
        try
        {
            // Only the id crosses into the background task, and the source entity is reloaded
            // there from the repository.
            var sourceLocalId = template.Template.LocalId;
            var sw = Stopwatch.StartNew();

            GalriVio.Client.LocalDatabaseLibrary.Models.RepositoryResponse<TemplateLocalEntity> result;
            try
            {
                // Offload the DB-heavy clone work to a background thread to keep the UI responsive.
                result = await Task.Run(() =>
                {
                    var source = _templateService.TemplateRepository.GetById(sourceLocalId);
                    // A missing source yields a null result that is treated as a failure, so no
                    // telemetry is sent.
                    if (source == null) return null!;

                    return _templateService.CloneTemplate(source);
                });
            }
            catch (Exception ex)
            {
                // A failed lookup or clone is logged to the console and handled as a null result;
                // no exception reaches the caller.
                Console.WriteLine($"[TemplatesVideoGifViewModel] DuplicateTemplateAsync failed: {ex.Message}");
                result = null!;
            }

            // Logs only successful clones that returned an entity; duration_ms spans lookup and
            // clone together.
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
            // Only a template linked to the current event is removed from it before being deleted.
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
        // Example with four templates: (1, 3) proceeds, while (2, 2), (0, 4) and (-1, 0) are
        // ignored.
        if (fromIndex < 0 || fromIndex >= Templates.Count ||
            toIndex < 0 || toIndex >= Templates.Count || fromIndex == toIndex)
            return;

        var template = Templates[fromIndex];

        if (_templateService != null)
        {
            // The service performs the reordering from the target index; no PropertyChanged is
            // raised here.
            _templateService.PutOrderToOtherEffectOrder(
                template.Template.TemplateType, template.LocalId, toIndex, true);
        }
    }

    public void Dispose()
    {
        if (_templateService != null)
        {
            // Removes the constructor's handlers. Items added later were hooked in
            // OnServiceCollectionChanged and are unhooked by the loop below, because they are
            // still in the collection.
            _templateService.VideoCaptureGifTemplatesOfCurrentEvent.CollectionChanged -= OnServiceCollectionChanged;
            _templateService.AllLocalVideoGifTemplates.CollectionChanged -= OnServiceCollectionChanged;
            _templateService.DefaultVideoTemplates.CollectionChanged -= OnServiceCollectionChanged;

            foreach (var item in _templateService.VideoCaptureGifTemplatesOfCurrentEvent)
            {
                item.PropertyChanged -= OnItemPropertyChanged;
            }
        }
    }
}
