/*
 * Keeps the links between galleries and the current event, and the on-screen gallery lists, in
 * step with the local repositories. Removing a gallery from the event deletes its junction, drops
 * the matching entries on the UI dispatcher and queues refreshes. A reorder is posted to a
 * coalescer; ProcessGalleryOrderAsync moves the item in GalleriesOfCurrentEvent on the UI thread,
 * then UpdateGalleryOrderOfEvent writes each list position back as that junction's SortOrder. The
 * Request methods only post to coalescers or debouncers, and ProcessAllGalleriesListAsync rebuilds
 * GalleriesAll in place so existing view models keep their identity.
 */
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.CommonLibrary.Services;
using GalriVio.Client.FaceSwapLibrary.Extensions;
using GalriVio.Client.FaceSwapLibrary.Models.Entities;
using GalriVio.Client.FaceSwapLibrary.Models.ViewModels;
using GalriVio.Client.FaceSwapLibrary.Repositories;
using GalriVio.Client.ImageProcessorLibrary.Interfaces;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.UserDataLibrary.Interfaces;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Repositories;
using GalriVio.Client.UserDataLibrary.Services;
using GalriVio.FaceSwapLibrary.Core.Models.Dto;
using System.ComponentModel;


namespace GalriVio.Client.FaceSwapLibrary.Services;

public partial class FaceSwapGalleryService : JunctionBoundServiceBase<FaceSwapGalleryLocalEntity, FaceSwapGalleryEventJunctionLocalEntity>, INotifyPropertyChanged
{
    /// <summary>
    /// Returns quietly if the junction delete fails. The removal is queued on the dispatcher
    /// without awaiting, so the property notification and refresh requests below may run before the
    /// entries are gone.
    /// </summary>
    public void DeleteFromCurrentEventByJuncId(int juncLocalId)
    {
        var juncResults = JunctionHelper.Delete(juncLocalId);
        if (!juncResults.Success)
            return;

        var junc = juncResults.ResponseObject;
        _uiDispatcher.InvokeAsync(() =>
        {
            // ToList takes a snapshot first, because removing from the collection while
            // enumerating it would throw; every entry with that gallery id is removed, duplicates
            // included.
            foreach (var g in GalleriesOfCurrentEvent.Where(x => x.LocalId == junc.GalleryLocalId).ToList())
                GalleriesOfCurrentEvent.Remove(g);
        });

        OnPropertyChanged(nameof(GalleriesOfCurrentEvent));
        RequestUpdateCurrentGalleryPopup();
        RequestUpdateCurrentGalleryList(juncLocalId);
    }

    public void PutGalleryOrderToOtherGalleryOrder(int fromLocalId, FaceSwapGalleryCurrentViewModel targetObj)
    {
        var eventEntity = _galleryRepository.GetById(fromLocalId);
        PutGalleryOrderToOtherGalleryOrder(eventEntity, targetObj.GalleryEntity);
    }

    public void PutGalleryOrderToOtherGalleryOrder(FaceSwapGalleryLocalEntity source, FaceSwapGalleryLocalEntity target)
    {
        _isReordering = true;
        // The request captures the parent id at posting time, 0 when no event is current;
        // _isReordering stays true until ProcessGalleryOrderAsync finishes.
        _galleryOrderChangeCoalescer.Post(new GalleryOrderChangeRequest(CurrentParent?.LocalId ?? 0, source, target));
    }

    private async Task ProcessGalleryOrderAsync(GalleryOrderChangeRequest r, CancellationToken ct)
    {
        try
        {
            // Null or identical source and target make the request a no-op, and the finally block
            // still clears _isReordering.
            if (r.Source == null || r.Target == null)
                return;
            if (r.Source.LocalId == r.Target.LocalId)
                return;

            await _uiDispatcher.InvokeAsync(() =>
            {
                // Indexes are looked up on the UI thread, against the list as it is at that
                // moment, so a gallery removed in the meantime just cancels the move.
                var localIds = GalleriesOfCurrentEvent.Select(x => x.LocalId).ToList();
                var fromIndex = localIds.IndexOf(r.Source.LocalId);
                var toIndex = localIds.IndexOf(r.Target.LocalId);

                if (fromIndex < 0 || toIndex < 0)
                    return;

                // Places the source just before the target when it moves forward. For [A,B,C,D],
                // dropping A on C gives from 0 and to 2, which becomes 1, so Move yields
                // [B,A,C,D]. Dropping A on B leaves to at 1, which swaps them. Dropping D on B
                // moves backward, Move(3,1), which gives [A,D,B,C].
                if (fromIndex < toIndex && toIndex != fromIndex + 1)
                    toIndex = toIndex - 1;

                GalleriesOfCurrentEvent.Move(fromIndex, toIndex);
                GalleriesOfCurrentEventChanged?.Invoke(this, EventArgs.Empty);
            });

            // Persisting runs only after the UI move has been awaited, so it reads the new order.
            await UpdateGalleryOrderOfEvent();
        }
        finally
        {
            _isReordering = false;
        }
    }

    private async Task UpdateGalleryOrderOfEvent()
    {
        if (CurrentParent == null)
            return;

        var currentOrderIds = new List<int>();
        // The ids are copied on the dispatcher because the collection belongs to the UI thread;
        // the loop below then runs on the calling thread.
        await _uiDispatcher.InvokeAsync(() => { currentOrderIds = GalleriesOfCurrentEvent.Select(x => x.LocalId).ToList(); });

        var junctionsToUpdate = new List<FaceSwapGalleryEventJunctionLocalEntity>();
        for (var i = 0; i < currentOrderIds.Count; i++)
        {
            // A gallery with no junction is skipped but still uses up its index, so later rows
            // keep their list position as SortOrder, for example 0, 1, 3.
            var junction = _junctionRepository.GetByGalleryAndEventLocalId(currentOrderIds[i], CurrentParent?.LocalId ?? 0);
            if (junction == null)
                continue;

            // Only rows whose SortOrder actually changes are collected, and they are written in a
            // single UpdateMany call.
            if (junction.SortOrder != i)
            {
                junction.SortOrder = i;
                junctionsToUpdate.Add(junction);
            }
        }

        if (junctionsToUpdate.Count > 0)
            _junctionRepository.UpdateMany(junctionsToUpdate);

        RequestUpdateCurrentGalleryPopup();
    }

    private int SortGalleriesOfEventAndGiveNewSortOrderId(int eventLocalId)
    {
        return JunctionHelper.ReorderAndGetNextSortOrder(eventLocalId);
    }

    public void RequestUpdateAllGalleries(int forceLocalId = -1)
    {
        // Ids, including -1, pile up across debounced calls so that each requested gallery is
        // refreshed in the next pass; the processor clears them afterwards.
        _updateAllGalleriesForceIds.Add(forceLocalId);
        _updateAllGalleriesDebouncer.Request(forceLocalId);
    }

    public void RequestUpdateCurrentGalleryList(int forceLocalId = -1)
        => _updateCurrentEventGalleriesCoalescer.Post(new UpdateRequest(forceLocalId));

    public void RequestUpdateCurrentGalleryPopup()
        => _updateCurrentEventGalleriesPopupCoalescer.Post(new UpdateRequest(-1));

    public void RequestUpdateFavoriteGalleries(int localId)
        => _updateFavoriteGalleriesDebouncer.Request(localId);

    public void RequestGetOwnGalleries()
        => _getOwnGalleriesCoalescer.Post(new UpdateRequest(-1));

    public void RequestGetCurrentEventGalleries()
    {
        // Cloud fetching needs an event that has a CloudId; events that exist only locally are
        // skipped.
        if (CurrentParent == null || string.IsNullOrEmpty(CurrentParent.CloudId))
            return;

        _getEventGalleriesCoalescer.Post(new GetRequest(CurrentParent));
    }

    private async Task ProcessAllGalleriesListAsync(UpdateRequest request, CancellationToken token)
    {
        // Without a signed-in user id nothing is loaded or changed.
        if (string.IsNullOrEmpty(_auth.UserId))
            return;

        // With no current event the id -1 is queried; the junctions are sorted by SortOrder.
        var currentEventGalleryJunctions = _junctionRepository
            .GetListByEventLocalId(CurrentParent?.LocalId ?? -1)
            .OrderBy(x => x.SortOrder).ToList();
        var newEffectsOfCurrentEvent = _galleryRepository.GetByLocalIds(currentEventGalleryJunctions.Select(x => x.GalleryLocalId).ToList()).ToList();
        var allGalleries = _galleryRepository.GetAll();
        // Keeps only usable galleries owned by the user, newest local id first; this order is the
        // one GalleriesAll must end up in.
        var newGalleryList = allGalleries
            .Where(x => x.CurrentSyncStatus != SyncStatus.LocalDeleted)
            .Where(x => !x.Deleted)
            .Where(x => !x.NotReadyToUse)
            .Where(x => x.IsOwnedByUser(_auth.UserId))
            .OrderByDescending(x => x.LocalId)
            .ToList();

        try
        {
            await _uiDispatcher.InvokeAsync(() =>
            {
                var currentList = GalleriesAll.ToList();
                int incCount = 0;
                foreach (var newEntity in newGalleryList)
                {
                    // A negative ForceChangeId refreshes every entry; otherwise only ids gathered
                    // by RequestUpdateAllGalleries get their properties rewritten.
                    bool changePropertyView = _updateAllGalleriesForceIds.Contains(newEntity.LocalId) || request.ForceChangeId < 0;

                    // Fast path: the counts match and the entry already sits at this position, so
                    // only forced entries are updated in place and nothing moves.
                    if (GalleriesAll.Count == newGalleryList.Count // nur wenn die Anzahl stimmt
                        && GalleriesAll[incCount].LocalId == newEntity.LocalId)
                    {
                        // Neue Eigenschaften in die bestehende Element übernehmen:
                        // !!Achtung: nur Properties ändern die eine UI-Layout Änderung benötigen!!!
                        if (changePropertyView)
                        {
                            GalleriesAll[incCount].Title = newEntity.Name;
                            GalleriesAll[incCount].Favorite = newEntity.Favorite;
                            GalleriesAll[incCount].MediaLocalId = newEntity.CoverImageLocalId;
                            GalleriesAll[incCount].AddedToCurrentEvent = newEffectsOfCurrentEvent.Any(x => x.LocalId == newEntity.LocalId);
                            GalleriesAll[incCount].SetVisualPropertiesChanged();
                        }

                        incCount++;
                        continue;
                    }

                    // da sind wohl einzelne dazugekommen. Hier einfach alles rein kopieren damit alle reihenfolgen aktualisiert werden.
                    // da nur Referenzen gespeichert werden sollte es keine performance einbußen geben.

                    var oldNameEl = currentList.FirstOrDefault(x => x.LocalId == newEntity.LocalId);
                    // An entry that already exists is moved to the current position rather than
                    // recreated, and its displayed properties are always refreshed.
                    if (oldNameEl != null)
                    {
                        // Element bereits vorhanden: An den richtigen Index verschieben
                        int oldIndex = GalleriesAll.IndexOf(oldNameEl);

                        if (oldIndex >= 0)
                            GalleriesAll.Move(oldIndex, incCount);

                        GalleriesAll[incCount].Title = newEntity.Name;
                        GalleriesAll[incCount].Favorite = newEntity.Favorite;
                        GalleriesAll[incCount].MediaLocalId = newEntity.CoverImageLocalId;
                        GalleriesAll[incCount].AddedToCurrentEvent = newEffectsOfCurrentEvent.Any(x => x.LocalId == newEntity.LocalId);
                        GalleriesAll[incCount].SetVisualPropertiesChanged();
                        incCount++;
                    }
                    else
                    {
                        var newModel = new FaceSwapGalleryPopupViewModel(newEntity);
                        newModel.AddedToCurrentEvent = newEffectsOfCurrentEvent.Any(x => x.LocalId == newEntity.LocalId);
                        // Math.Min keeps the insert index within bounds while the collection is
                        // still shorter than the new list.
                        GalleriesAll.Insert(Math.Min(incCount, GalleriesAll.Count), newModel);
                        incCount++;
                    }
                }

                // Überflüssige Elemente am Ende entfernen
                for (int i = GalleriesAll.Count - 1; i >= incCount; i--)
                    GalleriesAll.RemoveAt(i);

                // Cleared only after the whole pass, so forced ids apply to every matching entry
                // in this run.
                _updateAllGalleriesForceIds.Clear();
                OnPropertyChanged("GalleriesAll");
            });
        }
        catch
        {
        }
    }
}
