/*
 * Keeps the current event's video-print gallery in step with the local database by rebuilding an
 * ordered template list and reconciling the bound collection in place instead of replacing it. The
 * processing method reads the event's junction rows and ready video-print templates off the UI
 * thread and sets the total and pending counts there. It then applies moves, refreshes, inserts
 * and removals inside one UI-dispatcher call. Junction ids queued as force ids decide which
 * unchanged items get refreshed. The request method only queues an id and posts to a coalescer,
 * leaving the actual work to that coalescer.
 */
using GalriVio.Client.CommonLibrary.Services;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Enums;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.TemplateManagementLibrary.Models;
using GalriVio.Client.TemplateManagementLibrary.Models.Entities;
using GalriVio.Client.TemplateManagementLibrary.Models.ViewModels;
using GalriVio.Client.TemplateManagementLibrary.Repositories;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.TemplateManagementLibrary.Core.Enums;
using GalriVio.TemplateManagementLibrary.Core.Models.Dto;
using System.Collections.Concurrent;
using System.ComponentModel;



namespace GalriVio.Client.TemplateManagementLibrary.Services;

public partial class TemplateService : INotifyPropertyChanged, ITemplateLayerLookup
{
    private async Task ProcessUpdateCurrentVideoPrintTemplatesGalleryAsync(UpdateRequest request, CancellationToken token)
    {
        // Without a login or a current event the gallery is left exactly as it is.
        if (!_auth.IsLoggedIn) return;
        if (currentEventInfo is null) return;
        // Taken before the templates are read; an id queued after this stays for the next pass.
        var forceIds = updateCurrentVideoTemplateGalleryForceIds.Keys.Where(id => updateCurrentVideoTemplateGalleryForceIds.TryRemove(id, out _)).ToHashSet();
        var currentAppMode = _settingsService.GetValue<EventModeSetting>("EventMode");
        IsInternetRequiredTemplatesAllowed = !(currentAppMode == EventModeSetting.Offline);

        // Sorting by SortOrder here means the FirstOrDefault lookup in the UI loop picks each
        // template's lowest-SortOrder junction.
        var newJuncListOrderedOfCurrentEvent = TemplateEventJunctionRepository.GetListByEventLocalId((currentEventInfo?.LocalId ?? -1)).OrderBy(x => x.SortOrder).ToList();
        var newItemListOrderedOfCurrentEvent = TemplateRepository.GetByLocalIds(newJuncListOrderedOfCurrentEvent.Select(x => x.TemplateLocalId).ToList())
            .Where(x => x.TemplateType == TemplateType.VideoPrint && !x.NotReadyToUse).ToList();

        // Build a lookup of sortOrder values once instead of repeated First() + IndexOf() per item
        var sortJuncListOrderedLookup = newJuncListOrderedOfCurrentEvent
            .GroupBy(j => j.TemplateLocalId)
            .ToDictionary(g => g.Key, g => g.Min(x => x.SortOrder));
        // OrderBy is stable, so templates sharing a sort order keep their repository order, and
        // any template missing from the lookup goes last.
        var orderedNewTemplateList = newItemListOrderedOfCurrentEvent
            .OrderBy(t => sortJuncListOrderedLookup.TryGetValue(t.LocalId, out var ord) ? ord : int.MaxValue)
            .ToList();

        // Compute stats in background so no UI property changes happen after the dispatch below
        var videoPrintTypeTemplateIds = TemplateRepository.GetByLocalIds(
                newJuncListOrderedOfCurrentEvent.Select(x => x.TemplateLocalId).ToList())
            .Where(x => x.EffectiveTemplateType == TemplateType.VideoPrint)
            .Select(x => x.LocalId)
            .ToHashSet();
        // The total counts distinct templates by EffectiveTemplateType, while the gallery filters
        // by TemplateType and readiness. With 5 such templates and 3 shown, pending is 2. The
        // clamp keeps pending at 0 if the shown list is ever larger.
        VideoPrintTemplateTotalCount = newJuncListOrderedOfCurrentEvent
            .Where(j => videoPrintTypeTemplateIds.Contains(j.TemplateLocalId))
            .Select(j => j.TemplateLocalId)
            .Distinct()
            .Count();
        PendingVideoPrintTemplateCount = Math.Max(0, VideoPrintTemplateTotalCount - orderedNewTemplateList.Count);

        // The await keeps this pass from finishing until every collection change has run on the UI
        // thread.
        await _uiDispatcher.InvokeAsync(() =>
        {
            // This snapshot is only used to find an existing view model by template. Its position
            // is then read from the live collection, because earlier moves shift indices.
            var oldItems = VideoPrintTemplatesOfCurrentEvent.ToList();
            // Every slot below visibleIndex already holds the right item in the new order.
            int visibleIndex = 0;

            foreach (var newItem in orderedNewTemplateList)
            {
                var newJunc = newJuncListOrderedOfCurrentEvent.FirstOrDefault(x => x.TemplateLocalId == newItem.LocalId);
                if (newJunc is null) continue;
                // A negative ForceChangeId forces a refresh of every item, not just those whose
                // junction id was queued.
                var forceUpdate = forceIds.Contains(newJunc.LocalId) || request.ForceChangeId < 0;

                // The fast path runs only when the counts match and this slot already holds the
                // same template. The item stays put and is refreshed only when forced.
                if (VideoPrintTemplatesOfCurrentEvent.Count == orderedNewTemplateList.Count &&
                    VideoPrintTemplatesOfCurrentEvent[visibleIndex].Template.LocalId == newItem.LocalId)
                {
                    if (newJunc.LocalId != VideoPrintTemplatesOfCurrentEvent[visibleIndex].JunctionTemplateEvent.LocalId)
                        VideoPrintTemplatesOfCurrentEvent[visibleIndex].JunctionTemplateEvent = newJunc;

                    if (forceUpdate)
                    {
                        VideoPrintTemplatesOfCurrentEvent[visibleIndex].RefreshAfterTemplateUpdate(newItem);
                        VideoPrintTemplatesOfCurrentEvent[visibleIndex].Favorite = newItem.Favorite;
                        VideoPrintTemplatesOfCurrentEvent[visibleIndex].OrderId = visibleIndex;
                        VideoPrintTemplatesOfCurrentEvent[visibleIndex].Disabled = IsTemplateDisabled(newItem);
                        VideoPrintTemplatesOfCurrentEvent[visibleIndex].SetVisualPropertiesChanged();
                    }
                    visibleIndex++;
                }
                else
                {
                    // An item found elsewhere is moved into this slot and always refreshed, since
                    // its position or data changed.
                    var oldItem = oldItems.FirstOrDefault(x => x.Template.LocalId == newItem.LocalId);
                    if (oldItem is not null)
                    {
                        int oldIndex = VideoPrintTemplatesOfCurrentEvent.IndexOf(oldItem);
                        if (oldIndex >= 0) VideoPrintTemplatesOfCurrentEvent.Move(oldIndex, visibleIndex);
                        if (newJunc.LocalId != VideoPrintTemplatesOfCurrentEvent[visibleIndex].JunctionTemplateEvent.LocalId)
                            VideoPrintTemplatesOfCurrentEvent[visibleIndex].JunctionTemplateEvent = newJunc;
                        VideoPrintTemplatesOfCurrentEvent[visibleIndex].RefreshAfterTemplateUpdate(newItem);
                        VideoPrintTemplatesOfCurrentEvent[visibleIndex].Favorite = newItem.Favorite;
                        VideoPrintTemplatesOfCurrentEvent[visibleIndex].OrderId = visibleIndex;
                        VideoPrintTemplatesOfCurrentEvent[visibleIndex].Disabled = IsTemplateDisabled(newItem);
                        VideoPrintTemplatesOfCurrentEvent[visibleIndex].SetVisualPropertiesChanged();
                        visibleIndex++;
                    }
                    else
                    {
                        // Capture newJunc for the closure
                        var capturedJunc = newJunc;
                        var newVm = new TemplateCurrentEventViewModel(newItem, newJunc)
                        {
                            Disabled = IsTemplateDisabled(newItem),
                            AddedToCurrentEvent = VideoPrintTemplatesOfCurrentEvent.Any(x => x.LocalId == newItem.LocalId),
                            OrderId = visibleIndex
                        };
                        // The save runs on a thread-pool task that is not awaited, so UpdateDb
                        // returns at once and its failures are not seen by the caller.
                        newVm.UpdateDb = () => { Task.Run(() => TemplateEventJunctionRepository.Update(capturedJunc, false)); };
                        // Math.Min keeps the insert index within the collection's current count.
                        VideoPrintTemplatesOfCurrentEvent.Insert(Math.Min(visibleIndex, VideoPrintTemplatesOfCurrentEvent.Count), newVm);
                        visibleIndex++;
                    }
                }
            }

            // Items that were not matched end up after visibleIndex. For example, [A,B,C]
            // reconciled to [B,C] becomes [B,C,A] after two moves, and this loop drops A.
            while (VideoPrintTemplatesOfCurrentEvent.Count > visibleIndex)
                VideoPrintTemplatesOfCurrentEvent.RemoveAt(VideoPrintTemplatesOfCurrentEvent.Count - 1);

            // Notifies binders that the collection property itself changed, beyond the per-item
            // collection events.
            OnPropertyChanged(nameof(VideoPrintTemplatesOfCurrentEvent));
        });
    }

    /// <summary>
    /// Queues juncId into the GIF gallery's force-id set and posts a request carrying it to the GIF
    /// coalescer. TryAdd ignores an id that is already queued.
    /// </summary>
    public void RequestUpdateCurrentVideoGifTemplateGallery(int juncId = -1, [System.Runtime.CompilerServices.CallerMemberName] string _caller = "", [System.Runtime.CompilerServices.CallerLineNumber] int _line = 0)
    {
        updateCurrentVideoGifTemplateGalleryForceIds.TryAdd(juncId, 0);
        _updateCurrentVideoGifTemplateGalleryCoalescer.Post(new UpdateRequest(juncId));
    }
}
