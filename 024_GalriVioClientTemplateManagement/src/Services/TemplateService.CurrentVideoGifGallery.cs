/*
 * Keeps the current event's video GIF template gallery in step with the local database, and offers
 * switches for gallery processing and a way to request a photo gallery update. The rebuild drains
 * queued force ids from a concurrent dictionary, loads the event's junctions and templates, orders
 * the ready GifVideo templates and sets the total and pending counts. Then, on the UI dispatcher,
 * it walks that ordered list with a moving insert position, reusing, moving or creating view
 * models, and trims the leftover tail. Force ids queued through the dictionary are read by the
 * next rebuild pass.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.Interfaces;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Enums;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.TemplateManagementLibrary.Models.ViewModels;
using GalriVio.Client.TemplateManagementLibrary.Repositories;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.TemplateManagementLibrary.Core.Enums;
using SkiaSharp;

namespace GalriVio.Client.TemplateManagementLibrary.Services;

public partial class TemplateService : INotifyPropertyChanged, ITemplateLayerLookup
{
    #region private Fucntion
    /// <summary>
    /// Rebuilds the current event's ready GifVideo templates in junction sort order. It
    /// updates the total and pending counts, then reconciles the gallery collection in place on the
    /// UI thread.
    /// </summary>
    private async Task ProcessUpdateCurrentVideoGifTemplatesGalleryAsync(
        UpdateRequest request,
        CancellationToken token)
    {
        if (!_auth.IsLoggedIn)
        {
            // If logged out while processing, exit silently without crashing
            return;
        }

        // Both early returns happen before the force ids are drained, so queued ids survive until
        // a pass with a logged-in user and a current event.
        if (currentEventInfo == null)
        {
            return;
        }

        // Taken before the templates are read; an id queued after this stays for the next pass.
        var forceIds = updateCurrentVideoGifTemplateGalleryForceIds.Keys.Where(id => updateCurrentVideoGifTemplateGalleryForceIds.TryRemove(id, out _)).ToHashSet();

        var eventMode = _settingsService.GetValue<EventModeSetting>(
            "EventMode");
        // Every event mode except Offline allows templates that need internet.
        IsInternetRequiredTemplatesAllowed = eventMode != EventModeSetting.Offline;

        // --- Data Fetching & Sorting (Background) ---
        var newJuncListOrderedOfCurrentEvent =
            TemplateEventJunctionRepository.GetListByEventLocalId(
                    currentEventInfo?.LocalId ?? -1)
                .OrderBy(x => x.SortOrder)
                .ToList();

        // The property pattern also drops null entries, and only templates whose TemplateType is
        // GifVideo and that are ready to use are kept.
        var newTemplateList =
            TemplateRepository.GetByLocalIds(
                    newJuncListOrderedOfCurrentEvent
                        .Select(x => x.TemplateLocalId).ToList())
                .Where(x => x is
                {
                    TemplateType: TemplateType.GifVideo,
                    NotReadyToUse: false
                })
                .ToList();

        // A template linked by several junctions takes its smallest sort order; for example, sort
        // orders 5 and 2 for one template give 2.
        var sortJuncListOrderedLookup = newJuncListOrderedOfCurrentEvent
            .GroupBy(j => j.TemplateLocalId)
            .ToDictionary(
                g => g.Key,
                g => g.Min(x => x.SortOrder));

        // Templates with no junction sort order go last with int.MaxValue, and because OrderBy is
        // stable, ties keep the repository's order.
        var orderedNewTemplateList = newTemplateList
            .OrderBy(t => sortJuncListOrderedLookup.TryGetValue(t.LocalId, out var sortVal)
                ? sortVal
                : int.MaxValue)
            .ToList();

        // Pre-compute total counts from full event (avoids per-template query)
        var videoGifTypeTemplateIds = TemplateRepository
            .GetByLocalIds(
                newJuncListOrderedOfCurrentEvent
                    .Select(x => x.TemplateLocalId).ToList())
            .Where(x => x.EffectiveTemplateType == TemplateType.GifVideo)
            .Select(x => x.LocalId)
            .ToHashSet();

        // The total counts distinct template ids by EffectiveTemplateType and includes templates
        // not yet ready, unlike the displayed list.
        VideoGifTemplateTotalCount = newJuncListOrderedOfCurrentEvent
            .Where(j => videoGifTypeTemplateIds.Contains(j.TemplateLocalId))
            .Select(j => j.TemplateLocalId)
            .Distinct()
            .Count();

        // For example, a total of 5 with 3 ready templates gives 2 pending; the value is clamped
        // at zero if the ready count is larger.
        PendingVideoGifTemplateCount =
            Math.Max(0,
                VideoGifTemplateTotalCount - orderedNewTemplateList.Count);

        // --- UI Thread Reconciliation ---
        await _uiDispatcher.InvokeAsync(() =>
        {
            // This snapshot is taken before any Move or Insert, so the fallback lookup searches
            // the items as they were when the pass began.
            var existingItems =
                VideoCaptureGifTemplatesOfCurrentEvent.ToList();
            // Each slot before insertIndex already holds the right view model; the next ordered
            // template belongs at this index.
            var insertIndex = 0;

            foreach (var newItem in orderedNewTemplateList)
            {
                // The junction list is sorted, so this is the template's junction with the lowest
                // sort order; its LocalId is the id matched against force ids.
                var capturedJunc =
                    newJuncListOrderedOfCurrentEvent.FirstOrDefault(x =>
                        x.TemplateLocalId == newItem.LocalId);

                // Skipping does not advance insertIndex, so the slot stays free for the next
                // template.
                if (capturedJunc == null)
                {
                    continue;
                }

                // Force ids are junction ids, while a negative ForceChangeId in the request forces
                // a refresh of every item.
                var forceImageChange =
                    forceIds
                        .Contains(capturedJunc.LocalId)
                    || request.ForceChangeId < 0;

                // Fast Path: Direct Match at current expected insert position
                if (VideoCaptureGifTemplatesOfCurrentEvent.Count == orderedNewTemplateList.Count
                    && VideoCaptureGifTemplatesOfCurrentEvent[insertIndex].Template.LocalId == newItem.LocalId)
                {
                    // On the fast path the existing view model is left untouched unless a refresh
                    // is forced.
                    if (forceImageChange)
                    {
                        VideoCaptureGifTemplatesOfCurrentEvent[insertIndex]
                            .RefreshAfterTemplateUpdate(newItem);
                        VideoCaptureGifTemplatesOfCurrentEvent[insertIndex]
                            .Favorite = newItem.Favorite;
                        VideoCaptureGifTemplatesOfCurrentEvent[insertIndex]
                            .OrderId = insertIndex;
                        VideoCaptureGifTemplatesOfCurrentEvent[insertIndex]
                            .Disabled = IsTemplateDisabled(newItem);
                        VideoCaptureGifTemplatesOfCurrentEvent[insertIndex]
                            .SetVisualPropertiesChanged();
                    }

                    insertIndex++;
                    continue;
                }

                // Fallback Path: O(N) reconciliation with existing UI state
                var existingVm =
                    existingItems
                        .FirstOrDefault(x => x.Template.LocalId == newItem.LocalId);

                // Unlike the fast path, a view model that was found but sits out of place is
                // always refreshed after it is moved.
                if (existingVm != null)
                {
                    var oldIndex =
                        VideoCaptureGifTemplatesOfCurrentEvent.IndexOf(existingVm);

                    // Move is done only when the item is still in the collection.
                    if (oldIndex >= 0)
                    {
                        VideoCaptureGifTemplatesOfCurrentEvent
                            .Move(oldIndex, insertIndex);
                    }

                    VideoCaptureGifTemplatesOfCurrentEvent[insertIndex]
                        .RefreshAfterTemplateUpdate(newItem);
                    VideoCaptureGifTemplatesOfCurrentEvent[insertIndex]
                        .Favorite = newItem.Favorite;
                    VideoCaptureGifTemplatesOfCurrentEvent[insertIndex]
                        .OrderId = insertIndex;
                    VideoCaptureGifTemplatesOfCurrentEvent[insertIndex]
                        .Disabled = IsTemplateDisabled(newItem);
                    VideoCaptureGifTemplatesOfCurrentEvent[insertIndex]
                        .SetVisualPropertiesChanged();

                    insertIndex++;
                    continue;
                }

                // New Insertion Path: Item not present anywhere in the observable collection
                var newVm = new TemplateCurrentEventViewModel(newItem, capturedJunc)
                {
                    Disabled = IsTemplateDisabled(newItem),
                    AddedToCurrentEvent = VideoCaptureGifTemplatesOfCurrentEvent.Any(
                        x => x.LocalId == newItem.LocalId),
                    OrderId = insertIndex,
                    UpdateDb = () =>
                    {
                        // The junction is saved on a thread-pool task that is not awaited, so the
                        // UI callback returns at once.
                        Task.Run(() =>
                            TemplateEventJunctionRepository.Update(capturedJunc, false));
                    }
                };

                // Math.Min keeps the index within range; when insertIndex has passed the end, the
                // item is added at the end.
                VideoCaptureGifTemplatesOfCurrentEvent.Insert(
                    Math.Min(insertIndex,
                        VideoCaptureGifTemplatesOfCurrentEvent.Count),
                    newVm);
                insertIndex++;
            }

            // Cleanup: Trim remaining elements not present in the updated event list
            while (VideoCaptureGifTemplatesOfCurrentEvent.Count > insertIndex)
            {
                // Items past insertIndex belong to templates that are no longer ready or no longer
                // in the event, so they are removed from the end.
                VideoCaptureGifTemplatesOfCurrentEvent
                    .RemoveAt(VideoCaptureGifTemplatesOfCurrentEvent.Count - 1);
            }

            // Raises a change for the collection property itself, in addition to the collection's
            // own item events.
            OnPropertyChanged(nameof(VideoCaptureGifTemplatesOfCurrentEvent));
        });
    }
    #endregion
    #region Public Methodes

    /// <summary>
    /// Activates or deactivates active template-gallery processing in all debounce gates.
    /// </summary>
    /// <param name="active"><c>true</c> to activate processing; <c>false</c> to deactivate.</param>
    public void SetGalleriesActive(bool active)
    {
        // All five gallery debouncers are switched together, so no gallery is left active alone.
        if (active)
        {
            _allLocalPhotoTemplatesDebouncer.Activate();
            _allLocalVideoTemplatesDebouncer.Activate();
            _allLocalVideoGifTemplatesDebouncer.Activate();
            _editorPhotoTemplatesDebouncer.Activate();
            _editorVideoGifTemplatesDebouncer.Activate();
        }
        else
        {
            _allLocalPhotoTemplatesDebouncer.Deactivate();
            _allLocalVideoTemplatesDebouncer.Deactivate();
            _allLocalVideoGifTemplatesDebouncer.Deactivate();
            _editorPhotoTemplatesDebouncer.Deactivate();
            _editorVideoGifTemplatesDebouncer.Deactivate();
        }
    }

    /// <summary>
    /// Requests a force update of all local photo templates for the specified event junction.
    /// </summary>
    /// <param name="juncId">Force change identifier to recalculate gallery state.</param>
    public void RequestUpdateAllLocalPhotoTemplates(int juncId = -1)
    {
        // The dictionary is used as a set: TryAdd ignores a duplicate id, and adding it before
        // Request makes it visible to the debounced pass.
        updateAllLocalPhotoTemplatesForceIds.TryAdd(juncId, (byte)0);
        // The same id is passed on as the debounced request's payload.
        _allLocalPhotoTemplatesDebouncer.Request(juncId);
    }
    #endregion
}
