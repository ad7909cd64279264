/*
 * Keeps the favorites and defaults galleries in step with the local repositories, seeds default AI
 * motion videos into a newly current event, and applies drag-and-drop reorders of the event
 * gallery. The public entry points and the entity-updated handler mostly post requests to a
 * coalescer or debouncer. The Process...Async handlers then re-read the repositories and apply the
 * results to the bound collections on the UI dispatcher. Seeding state (_seedEventLocalId,
 * _seedEventCloudId, _seededLocalIds) is shared by InitializeNewEventAsync,
 * SeedDefaultsToNewEventAsync and the entity-updated handler under _seedLock. Seeding does nothing
 * until InitializeNewEventAsync has set a nonzero event id.
 */
using GalriVio.Client.ApiClientLibrary.Services;
using GalriVio.Client.AiMotionVideoLibrary.Models.Entities;
using CommunityToolkit.Mvvm.Messaging;
using GalriVio.Client.UserDataLibrary.Services;
using GalriVio.Client.AiMotionVideoLibrary.Repositories;
using GalriVio.Client.AiMotionVideoLibrary.Models.ViewModels;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Repositories;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.CommonLibrary.Services;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.Json;
using GalriVio.AiMotionVideoLibrary.Core.Models.Dto;
using GalriVio.Client.CommonLibrary.Interfaces;
using System.IO.Compression;

namespace GalriVio.Client.AiMotionVideoLibrary.Services;

public partial class AiMotionVideoService : System.ComponentModel.INotifyPropertyChanged
{
    /// <summary>
    /// Only posts the move to the order-change coalescer.
    /// ProcessOrderChangeAiMotionVideosGalleryAsync performs it later, treating the id as a
    /// junction LocalId and toOrder as a zero-based position.
    /// </summary>
    public void PutOrderToOtherAiMotionVideoOrder(int fromLocalId, int toOrder, bool force) =>
        _aiMotionVideosOfEventOrderChangeCoalescer.Post(new OrderChangeRequest(fromLocalId, toOrder));

    /// <summary>
    /// Coalesced recompute of FavoriteAiMotionVideos. Re-reads current state at
    /// apply time; preserves forceChange awareness via
    /// updateFavoritesAiMotionVideoGalleryForceIds.
    /// </summary>
    private async Task ProcessUpdateFavoriteAiMotionsGalleryAsync(UpdateRequest request, System.Threading.CancellationToken token)
    {
        // Uses -1 as the event id when there is no current event.
        var eventJunctionEntities = AiMotionVideoEventJunctionRepository
            .GetListByEventLocalId(currentEventInfo?.LocalId ?? -1)
            .OrderBy(x => x.SortOrder)
            .ToList();

        // The cast exposes GetByLocalIds on the SQLite base repository. This list is used only to
        // set AddedToCurrentEvent on each favorite.
        var newAiMotionVideosOfCurrentEvent = ((GalriVio.Client.LocalDatabaseLibrary.Repositories.BaseRepositorySQLite<GalriVio.Client.AiMotionVideoLibrary.Models.Entities.AiMotionVideoLocalEntity>)AiMotionVideoRepository)
            .GetByLocalIds(eventJunctionEntities.Select(x => x.AiMotionVideoLocalId).ToList())
            .Where(x => !x.Deleted && !x.NotReadyToUse)
            .ToList();

        // Newest favorites come first, and items with no FavoritedTime sort last through
        // DateTime.MinValue. Equal times are ordered by higher LocalId.
        var newAiMotionVideosList = AiMotionVideoRepository
            .GetFavorites()
            .Where(x => !x.Deleted && !x.NotReadyToUse)
            .OrderByDescending(x => x.FavoritedTime ?? DateTime.MinValue)
            .ThenByDescending(x => x.LocalId)
            .ToList();

        try
        {
            await _uiDispatcher.InvokeAsync(() =>
            {
                // The snapshot lets lookups find existing view models while Move and Insert shift
                // indices in the live collection.
                var tempCurList = FavoriteAiMotionVideos.ToList();

                // counter is the next position to fill. When the loop ends, every position at or
                // past it holds a stale item.
                int counter = 0;
                foreach (var newAiMotionVideoEntityItem in newAiMotionVideosList)
                {
                    // A negative ForceChangeId refreshes every item. Otherwise only ids recorded
                    // in updateFavoritesAiMotionVideoGalleryForceIds are refreshed on the in-place
                    // path.
                    var forceChange = updateFavoritesAiMotionVideoGalleryForceIds.ContainsKey(newAiMotionVideoEntityItem.LocalId) || request.ForceChangeId < 0;

                    // This fast path applies only when the counts match and the item already sits
                    // at this position. Matching items are left alone unless a refresh is forced.
                    if (FavoriteAiMotionVideos.Count == newAiMotionVideosList.Count && FavoriteAiMotionVideos[counter].LocalId == newAiMotionVideoEntityItem.LocalId)
                    {
                        if (forceChange)
                        {
                            FavoriteAiMotionVideos[counter].Title = newAiMotionVideoEntityItem.Name;
                            FavoriteAiMotionVideos[counter].Favorite = newAiMotionVideoEntityItem.Favorite;
                            FavoriteAiMotionVideos[counter].MediaLocalId = newAiMotionVideoEntityItem.CoverMediaLocalId;
                            FavoriteAiMotionVideos[counter].AddedToCurrentEvent = newAiMotionVideosOfCurrentEvent.Any(x => x.LocalId == newAiMotionVideoEntityItem.LocalId);
                            FavoriteAiMotionVideos[counter].SetVisualPropertiesChanged();
                        }
                        counter++;
                        continue;
                    }

                    // When the counts differ, even an item already in place goes through this
                    // lookup, which moves it and always refreshes its properties.
                    var currentAiMotionVideo = tempCurList.FirstOrDefault(x => x.LocalId == newAiMotionVideoEntityItem.LocalId);

                    if (currentAiMotionVideo is not null)
                    {
                        var ind = FavoriteAiMotionVideos.IndexOf(currentAiMotionVideo);
                        if (ind >= 0)
                            FavoriteAiMotionVideos.Move(ind, counter);

                        FavoriteAiMotionVideos[counter].Title = newAiMotionVideoEntityItem.Name;
                        FavoriteAiMotionVideos[counter].Favorite = newAiMotionVideoEntityItem.Favorite;
                        FavoriteAiMotionVideos[counter].MediaLocalId = newAiMotionVideoEntityItem.CoverMediaLocalId;
                        FavoriteAiMotionVideos[counter].AddedToCurrentEvent = newAiMotionVideosOfCurrentEvent.Any(x => x.LocalId == newAiMotionVideoEntityItem.LocalId);
                        FavoriteAiMotionVideos[counter].SetVisualPropertiesChanged();
                        counter++;
                    }
                    else
                    {
                        var vm = new GalriVio.Client.AiMotionVideoLibrary.Models.ViewModels.AiMotionVideoPopupViewModel(newAiMotionVideoEntityItem);
                        vm.AddedToCurrentEvent = newAiMotionVideosOfCurrentEvent.Any(x => x.LocalId == newAiMotionVideoEntityItem.LocalId);
                        // Math.Min keeps the insert index within range of the live collection.
                        FavoriteAiMotionVideos.Insert(Math.Min(counter, FavoriteAiMotionVideos.Count), vm);
                        counter++;
                    }
                }

                // Trims leftovers. For example, with old [7,5,3] and new [5,3], 5 moves to index 0
                // giving [5,7,3], then 3 moves to index 1 giving [5,3,7], and counter is 2, so
                // index 2 (7) is removed.
                for (var i = FavoriteAiMotionVideos.Count - 1; i >= counter; i--)
                {
                    FavoriteAiMotionVideos.RemoveAt(i);
                }

                // The force ids are cleared only after the pass completes, so later unforced
                // passes skip refreshing unchanged in-place items.
                updateFavoritesAiMotionVideoGalleryForceIds.Clear();
                OnPropertyChanged(nameof(FavoriteAiMotionVideos));
            });
        }
        catch { }
    }

    /// <summary>
    /// Notifies UI to update AiMotionVideo galleries
    /// </summary>
    public void RequestUpdateDefaultAiMotionsGalleryList()
    {
        // Passes -1 as the request id.
        _updateDefaultAiMotionVideosDebouncer.Request(-1);
    }

    /// <summary>
    /// Coalesced recompute of DefaultAiMotionVideos. Snapshots the current
    /// event-junction list, the default AiMotionVideo list, and the
    /// currently-linked id set at apply time.
    /// </summary>
    private async Task ProcessUpdateDefaultAiMotionsGalleryAsync(UpdateRequest request, System.Threading.CancellationToken token)
    {
        var eventJunctionEntities = AiMotionVideoEventJunctionRepository
            .GetListByEventLocalId(currentEventInfo?.LocalId ?? -1)
            .OrderBy(x => x.SortOrder)
            .ToList();

        var newAiMotionVideosOfCurrentEvent = ((GalriVio.Client.LocalDatabaseLibrary.Repositories.BaseRepositorySQLite<GalriVio.Client.AiMotionVideoLibrary.Models.Entities.AiMotionVideoLocalEntity>)AiMotionVideoRepository)
            .GetByLocalIds(eventJunctionEntities.Select(x => x.AiMotionVideoLocalId).ToList())
            .Where(x => !x.Deleted && !x.NotReadyToUse)
            .ToList();

        // Defaults are listed newest LocalId first.
        var newAiMotionVideosList = AiMotionVideoRepository
            .GetDefaultList()
            .Where(x => !x.Deleted && !x.NotReadyToUse)
            .OrderByDescending(x => x.LocalId)
            .ToList();

        // A hash set makes each AddedToCurrentEvent check a constant-time lookup.
        var currentEventIds = newAiMotionVideosOfCurrentEvent.Select(x => x.LocalId).ToHashSet();

        await _uiDispatcher.InvokeAsync(() =>
        {
            // The list is rebuilt from scratch rather than diffed, so every pass replaces all
            // default view models.
            DefaultAiMotionVideos.Clear();

            foreach (var e in newAiMotionVideosList)
            {
                DefaultAiMotionVideos.Add(new AiMotionVideoPopupViewModel(e)
                {
                    AddedToCurrentEvent = currentEventIds.Contains(e.LocalId)
                });
            }

            OnPropertyChanged(nameof(DefaultAiMotionVideos));
        });
    }

    /// <summary>
    /// Seed defaults into a newly-current event.
    /// </summary>
    public async System.Threading.Tasks.Task InitializeNewEventAsync(GalriVio.Client.UserDataLibrary.Models.EntityDbInfo? eventDbInfo)
    {
        // Yielding makes the method return to its caller before any lock or repository work.
        await System.Threading.Tasks.Task.Yield();
        if (eventDbInfo is null) return;

        // _seedLock covers the sync field writes. The reset of _seededLocalIds
        // must be inside the lock because SeedDefaultsToNewEventAsync mutates
        // the same hash set under _seedLock.
        await _seedLock.WaitAsync();
        try
        {
            // Switches the seed target to the new event. Clearing _seededLocalIds keeps defaults
            // seeded to a previous event from being skipped here.
            _seedEventLocalId = eventDbInfo.LocalId;
            _seedEventCloudId = eventDbInfo.CloudId;
            _seededLocalIds.Clear();
        }
        finally
        {
            _seedLock.Release();
        }

        await SeedDefaultsToNewEventAsync();
    }

    private async System.Threading.Tasks.Task SeedDefaultsToNewEventAsync()
    {
        // This unlocked check is a cheap exit when no event has been initialized yet.
        if (_seedEventLocalId == 0) return;
        // _seedLock covers the whole read-state -> mutate-_seededLocalIds
        // critical section so InitializeNewEventAsync cannot reset the state
        // mid-enumeration.
        await _seedLock.WaitAsync();
        try
        {
            // Re-check inside the lock.
            var eventLocalId = _seedEventLocalId;
            if (eventLocalId == 0) return;

            var existingLinks = AiMotionVideoEventJunctionRepository.GetListByEventLocalId(eventLocalId);
            var linkedIds = existingLinks.Select(x => x.AiMotionVideoLocalId).ToHashSet();
            // The event info is rebuilt from the ids captured under the lock, so later calls to
            // InitializeNewEventAsync cannot change the target mid-loop.
            EntityDbInfo eventDBInfo = new(eventLocalId, _seedEventCloudId);

            var defaults = AiMotionVideoRepository
                .GetDefaultList()
                .Where(x => x is not null && !x.Deleted && !x.NotReadyToUse)
                // linkedIds covers already-attached AiMotionVideos. _seededLocalIds
                // covers defaults already seeded to this event during this session.
                .Where(d => !linkedIds.Contains(d.LocalId) && !_seededLocalIds.Contains(d.LocalId))
                .ToList();

            if (defaults.Count > 0)
            {
                foreach (var item in defaults)
                {
                    // Adds run one at a time while the lock is held. An id is recorded only after
                    // its add returns, so one that throws is retried on the next seed.
                    await AddAiMotionVideoToEventAsync(item, eventDBInfo, null, false);
                    _seededLocalIds.Add(item.LocalId);
                }
            }

            // Refreshes the defaults gallery so AddedToCurrentEvent reflects the links just added.
            RequestUpdateDefaultAiMotionsGalleryList();
        }
        finally
        {
            _seedLock.Release();
        }
    }

    /// <summary>
    /// Coalesced reorder of the event's AiMotionVideo gallery. Moves the item
    /// and persists the changed sort orders in one bulk update (used by the
    /// drag-and-drop gallery reorder).
    /// </summary>
    private async Task ProcessOrderChangeAiMotionVideosGalleryAsync(OrderChangeRequest request, System.Threading.CancellationToken token)
    {
        // This call runs before the junction list is read, so the positions below come from the
        // orders it leaves behind.
        SortAiMotionVideosOfCurrentEventAndGiveNewSortOrderId(currentEventInfo?.LocalId ?? 0);

        var eventItemOrder = new ObservableCollection<AiMotionVideoEventJunctionLocalEntity>(
            AiMotionVideoEventJunctionRepository
                .GetListByEventLocalId(currentEventInfo?.LocalId ?? 0)
                .OrderBy(x => x.SortOrder)
        );

        // Finds the position by junction LocalId. It is -1 when the id is not linked to the
        // current event.
        var currentPos = eventItemOrder.Select(x => x.LocalId).ToList().IndexOf(request.FromId);

        // When the item is already at the target, nothing is persisted and only a gallery refresh
        // is requested.
        if (currentPos == request.ToOrder)
        {
            RequestUpdateCurrentAiMotionVideoGalleryList(-1);
            return;
        }

        if (currentPos < 0 || request.ToOrder < 0) return;

        var list = new List<AiMotionVideoEventJunctionLocalEntity>();

        // For example, with [A0,B1,C2], moving C from 2 to 0 gives [C,A,B]. All three positions
        // now differ from their stored SortOrder, so all three are rewritten.
        eventItemOrder.Move(currentPos, request.ToOrder);

        for (int i = 0; i < eventItemOrder.Count; i++)
        {
            if (eventItemOrder[i].SortOrder != i)
            {
                eventItemOrder[i].SortOrder = i;
                // The new order is written onto a freshly read entity, and only the entities that
                // are found are collected for the bulk update.
                var ent = ((GalriVio.Client.LocalDatabaseLibrary.Repositories.BaseRepositorySQLite<AiMotionVideoEventJunctionLocalEntity>)AiMotionVideoEventJunctionRepository).GetById(eventItemOrder[i].LocalId);
                if (ent is not null)
                {
                    ent.SortOrder = i;
                    list.Add(ent);
                }
            }
        }

        // A single bulk call persists the changed rows, and the list may be empty.
        AiMotionVideoEventJunctionRepository.UpdateMany(list);

        RequestUpdateCurrentAiMotionVideoGalleryList(-1);
    }

    /// <summary>
    /// Any entity update requests all four gallery refreshes, which the debouncers and coalescers
    /// merge.
    /// </summary>
    private void _aiAiMotionVideoRepository_EntityUpdated(object? sender, AiMotionVideoLocalEntity e)
    {
        RequestUpdateAllLocalAiMotionVideosGalleryList(e.LocalId);
        RequestUpdateCurrentAiMotionVideoGalleryList(-1);
        RequestUpdateFavoritesAiMotionVideosGalleryList(e.LocalId);
        RequestUpdateDefaultAiMotionsGalleryList();

        // Re-seed when a default template becomes available or changes
        if (e is not null && e.IsDefault && _seedEventLocalId != 0)
        {
            // Offload the async seeder to avoid async void
            _ = System.Threading.Tasks.Task.Run(() => SeedDefaultsToNewEventAsync());
        }
    }
}
