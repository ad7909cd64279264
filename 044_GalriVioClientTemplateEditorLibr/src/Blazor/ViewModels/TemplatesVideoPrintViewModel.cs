/*
 * Exposes the current event's video-print templates from a shared TemplateService and wraps
 * duplicate, delete and remove-from-event actions for a Blazor page. The constructor subscribes to
 * three service collections and turns their changes into notifications for Templates, PendingCount
 * and TotalCount. Dispose removes the same handlers, so an instance built with a service should be
 * disposed to stop receiving events. Deletion can run directly or through the modal flow:
 * OpenDeleteModal stores the target, ConfirmDelete acts on it, and CloseDeleteModal clears it.
 * Without a service, actions only raise notifications.
 */
using System.Collections.ObjectModel;
using GalriVio.Client.TemplateManagementLibrary.Models.ViewModels;
using GalriVio.Client.TemplateManagementLibrary.Services;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.TemplateManagementLibrary.Core.Enums;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.ViewModels;

public class TemplatesVideoPrintViewModel : ObservableObject, IDisposable
{
    private readonly TemplateService? _templateService;

    private bool _showDeleteModal;
    private TemplateCurrentEventViewModel? _templateToDelete;

    // Prevent duplicate taps on the Duplicate button from queuing two
    // background tasks racing on the same DB connection/transaction.
    private bool _isDuplicating;

    /// <summary>
    /// With no service, the counts are 0 and Templates is empty.
    /// </summary>
    public TemplatesVideoPrintViewModel()
    {
    }

    public TemplatesVideoPrintViewModel(TemplateService? templateService)
    {
        _templateService = templateService;

        if (_templateService != null)
        {
            _templateService.VideoPrintTemplatesOfCurrentEvent.CollectionChanged += OnServiceCollectionChanged;
            _templateService.AllLocalVideoTemplates.CollectionChanged += OnServiceCollectionChanged;
            _templateService.DefaultVideoTemplates.CollectionChanged += OnServiceCollectionChanged;
        }
    }

    /// <summary>
    /// A change in any of the three collections refreshes all three properties. This includes the
    /// local and default video collections, which Templates does not read, because the counts come
    /// from service state.
    /// </summary>
    private void OnServiceCollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        OnPropertyChanged(nameof(Templates));
        OnPropertyChanged(nameof(PendingCount));
        OnPropertyChanged(nameof(TotalCount));
    }

    /// <summary>
    /// Without a service, each read returns a new empty collection, so items added to it are not
    /// kept.
    /// </summary>
    public ObservableCollection<TemplateCurrentEventViewModel> Templates => 
        _templateService?.VideoPrintTemplatesOfCurrentEvent ?? new ObservableCollection<TemplateCurrentEventViewModel>();

    public int PendingCount => _templateService?.PendingVideoPrintTemplateCount ?? 0;
    public int TotalCount => _templateService?.VideoPrintTemplateTotalCount ?? 0;

    public bool ShowDeleteModal
    {
        get => _showDeleteModal;
        set => SetProperty(ref _showDeleteModal, value);
    }

    public TemplateCurrentEventViewModel? TemplateToDelete
    {
        get => _templateToDelete;
        set => SetProperty(ref _templateToDelete, value);
    }

    /// <summary>
    /// Starts the service's three loads and then raises Templates. Data that arrives later still
    /// reaches bindings through the collection-change handlers.
    /// </summary>
    public void LoadTemplates()
    {
        if (_templateService == null) return;

        _templateService.RequestGetCurrentEventEffects();
        _templateService.RequestGetOwnTemplates();
        _templateService.RequestUpdateDefultTemplates();
        OnPropertyChanged(nameof(Templates));
    }

    public async Task DuplicateTemplateAsync(TemplateCurrentEventViewModel template)
    {
        if (_templateService == null) return;
        // The check and the set both happen before the first await, on the calling thread, so a
        // second call during a running clone returns at once. The finally block resets the flag so
        // a failed clone does not block later duplicates.
        if (_isDuplicating) return;
        _isDuplicating = true;
        try
        {
        // Only the id is captured. The entity is re-read inside the background task, so the clone
        // uses stored data, and nothing is cloned if the template was deleted in the meantime.
        var sourceLocalId = template.Template.LocalId;
        await Task.Run(() =>
        {
            var source = _templateService.TemplateRepository.GetById(sourceLocalId);
            if (source != null)
            {
                _templateService.CloneTemplate(source);
            }
        });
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
            // The link to the current event is removed first, and only when one exists. The
            // template itself is deleted afterwards.
            if (template.JunctionTemplateEvent != null)
            {
                _templateService.DeleteFromCurrentEventByTemplateId(template.Template.LocalId);
            }
            await _templateService.DeleteTemplateAsync(template.Template.LocalId);
        }
        OnPropertyChanged(nameof(Templates));
    }

    /// <summary>
    /// This only unlinks the template from the event. The template stays in local storage.
    /// </summary>
    public void RemoveTemplateFromEvent(TemplateCurrentEventViewModel template)
    {
        if (_templateService != null && template.JunctionTemplateEvent != null)
        {
            _templateService.DeleteFromCurrentEventByTemplateId(template.Template.LocalId);
        }
        OnPropertyChanged(nameof(Templates));
    }

    public void OpenDeleteModal(TemplateCurrentEventViewModel template)
    {
        TemplateToDelete = template;
        ShowDeleteModal = true;
    }

    public void CloseDeleteModal()
    {
        ShowDeleteModal = false;
        TemplateToDelete = null;
    }

    /// <summary>
    /// Runs the same unlink-then-delete steps as DeleteTemplateAsync for the stored target.
    /// CloseDeleteModal runs even when no target was set.
    /// </summary>
    public async void ConfirmDelete()
    {
        if (TemplateToDelete != null)
        {
            if (_templateService != null)
            {
                if (TemplateToDelete.JunctionTemplateEvent != null)
                {
                    _templateService.DeleteFromCurrentEventByTemplateId(TemplateToDelete.Template.LocalId);
                }
                await _templateService.DeleteTemplateAsync(TemplateToDelete.Template.LocalId);
            }
            OnPropertyChanged(nameof(Templates));
        }
        CloseDeleteModal();
    }

    public void Dispose()
    {
        if (_templateService != null)
        {
            _templateService.VideoPrintTemplatesOfCurrentEvent.CollectionChanged -= OnServiceCollectionChanged;
            _templateService.AllLocalVideoTemplates.CollectionChanged -= OnServiceCollectionChanged;
            _templateService.DefaultVideoTemplates.CollectionChanged -= OnServiceCollectionChanged;
        }
    }
}
