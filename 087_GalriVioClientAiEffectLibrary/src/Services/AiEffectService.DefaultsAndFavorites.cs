/*
 * Keeps the default-effect and favorite-effect galleries in step with the repositories, seeds
 * default effects into a newly created event, and reorders the effects of the current event. The
 * Process* methods are debounced or coalesced workers: they read and filter entities on the
 * calling thread, then apply the changes to the bound collections through the UI dispatcher.
 * Seeding state (_seedEventLocalId, _seedEventCloudId, _seededEffectLocalIds) is shared between
 * InitializeNewEventAsync, SeedDefaultsToNewEventAsync and the repository update handler, and it
 * is guarded by _seedLock. When a default entity is updated, the gallery is refreshed and seeding
 * runs again, so defaults that become ready later are still added to the event.
 */
using GalriVio.Client.AiEffectLibrary.Models.Entities;
using GalriVio.Client.AiEffectLibrary.Models.ViewModels;
using GalriVio.Client.AiEffectLibrary.Repositories;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Services;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.MediaTransformersBaseLibrary.Services;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Repositories;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace GalriVio.Client.AiEffectLibrary.Services;

public partial class AiEffectService : INotifyPropertyChanged
{
    private async Task ProcessUpdateDefaultEffectsGalleryAsync(UpdateRequest request, CancellationToken token)
    {
        // The blocked-catalog set is read into a local once, so every filter in this pass uses the
        // same set.
        HashSet<string> notAllowedIds = _notAllowedCatalogCloudIds;
        List<AiEffectLocalEntity> defaults = AiEffectRepository.GetDefaultList()
            .Where(x => x is not null && !x.Deleted && !x.NotReadyToUse && !IsNotAllowedCatalog(x, notAllowedIds))
            .ToList();
        // Collapses defaults that share a DefaultId to one entity, preferring one not owned by the
        // current user and then the lowest LocalId. For example, with LocalId 5 owned by the user
        // and LocalId 9 not owned, both with DefaultId "x", 9 is kept because owned entries sort
        // as 1. Entities with no DefaultId all pass through unchanged.
        defaults = defaults
            .Where(x => string.IsNullOrEmpty(x.DefaultId))
            .Concat(defaults
                .Where(x => !string.IsNullOrEmpty(x.DefaultId))
                .GroupBy(x => x.DefaultId)
                .Select(g => g
                    .OrderBy(e => e.IsOwnedByUser(CurrentUserId) ? 1 : 0)
                    .ThenBy(e => e.LocalId)
                    .First()))
            .ToList();
        // Pending items are counted without the catalog filter and are added to the total, so the
        // shown count includes defaults that are not ready yet.
        int pendingCount = AiEffectRepository.GetDefaultList()
            .Count(x => x is not null && !x.Deleted && x.NotReadyToUse);
        PendingDefaultEffectCount = pendingCount;
        DefaultEffectTotalCount = defaults.Count + pendingCount;
        DefaultEffectsLoaded = true;
        var (effects, _) = GetCurrentEvetEffects();
        HashSet<int> currentEventIds = effects.Select(x => x.LocalId).ToHashSet();
        await _uiDispatcher.InvokeAsync(() =>
        {
            // Skips the rebuild when the (LocalId, event membership, cover image) tuples match
            // position by position. This avoids clearing and re-adding the collection on refreshes
            // where nothing changed.
            if (DefaultAiEffects.Count == defaults.Count &&
                DefaultAiEffects.Select(v => (v.LocalId, v.AddedToCurrentEvent, v.MediaLocalId)).SequenceEqual(
                    defaults.Select(e => (e.LocalId, currentEventIds.Contains(e.LocalId), e.CoverImageLocalId))))
            {
                return;
            }
            DefaultAiEffects.Clear();
            foreach (AiEffectLocalEntity entity in defaults)
            {
                DefaultAiEffects.Add(new AiEffectPopupViewModel(entity)
                {
                    AddedToCurrentEvent = currentEventIds.Contains(entity.LocalId)
                });
            }
        });
    }
    /// <summary>
    /// Task.Yield returns control to the caller before any locking or repository work runs.
    /// </summary>
    public async Task InitializeNewEventAsync(EntityDbInfo eventDbInfo)
    {
        await Task.Yield();
        if (eventDbInfo == null)
            return;
        // Seed state is replaced under the lock, and the set of already-seeded ids is cleared, so
        // a new event receives every eligible default again.
        await _seedLock.WaitAsync();
        try
        {
            _seedEventLocalId = eventDbInfo.LocalId;
            _seedEventCloudId = eventDbInfo.CloudId;
            _seededEffectLocalIds.Clear();
        }
        finally
        {
            _seedLock.Release();
        }
        await SeedDefaultsToNewEventAsync();
    }
    /// <summary>
    /// Can run concurrently from InitializeNewEventAsync and from the entity-updated handler. The
    /// lock serialises the runs.
    /// </summary>
    private async Task SeedDefaultsToNewEventAsync()
    {
        // Cheap early exit outside the lock. The value is read again under the lock because
        // another caller may change it in between.
        if (_seedEventLocalId == 0)
            return;
        await _seedLock.WaitAsync();
        try
        {
            int eventLocalId = _seedEventLocalId;
            if (eventLocalId == 0)
                return;
            List<AiEffectEventJunctionLocalEntity> junctions = AiEffectEventJunctionRepository.GetListByEventLocalId(eventLocalId);
            HashSet<int> linkedEffectIds = junctions
                .Select(x => x.EffectLocalId)
                .ToHashSet();
            EntityDbInfo eventInfo = new(eventLocalId, _seedEventCloudId, null);
            HashSet<string> notAllowedIds = _notAllowedCatalogCloudIds;
            // Excludes defaults already linked to the event through a junction and those seeded
            // earlier in this session, so repeated runs do not add an effect twice.
            List<AiEffectLocalEntity> newDefaults = AiEffectRepository.GetDefaultList()
                .Where(x => x is not null && !x.Deleted && !x.NotReadyToUse && !IsNotAllowedCatalog(x, notAllowedIds))
                .ToList()
                .Where(d => !linkedEffectIds.Contains(d.LocalId) && !_seededEffectLocalIds.Contains(d.LocalId))
                .ToList();
            if (newDefaults.Count > 0)
            {
                foreach (AiEffectLocalEntity defEntity in newDefaults)
                {
                    AddEffectToEvent(defEntity, eventInfo, null, false);
                    _seededEffectLocalIds.Add(defEntity.LocalId);
                }
            }
            // Requested even when nothing was added, so the gallery still reflects the current
            // default list.
            RequestUpdateDefaultEffectsGalleryList();
        }
        finally
        {
            _seedLock.Release();
        }
    }
    private async Task ProcessUpdateFavoriteEffectsGalleryAsync(UpdateRequest request, CancellationToken token)
    {
        // Uses -1 as the event id when there is no current event.
        List<AiEffectEventJunctionLocalEntity> newOrder = AiEffectEventJunctionRepository.GetListByEventLocalId(currentEventInfo?.LocalId ?? -1)
            .OrderBy(x => x.SortOrder)
            .ToList();
        List<AiEffectLocalEntity> newEffectsOfCurrentEvent = AiEffectRepository.GetByLocalIds(newOrder.Select(x => x.EffectLocalId).ToList()).ToList();
        // Favorites are ordered newest-favorited first. A missing FavoritedTime counts as
        // DateTime.MinValue and sorts last, and ties go to the higher LocalId.
        List<AiEffectLocalEntity> newEffectsList = AiEffectRepository.GetFavorites()
            .Where(x => !x.NotReadyToUse)
            .OrderByDescending(x => x.FavoritedTime ?? DateTime.MinValue)
            .ThenByDescending(x => x.LocalId)
            .ToList();
        await _uiDispatcher.InvokeAsync(() =>
        {
            // Snapshot taken before any move or insert, used to find view models that can be
            // reused.
            List<AiEffectPopupViewModel> existingViewModels = FavoriteAiEffects.ToList();
            int currentDynamicIndexPosition = 0;
            // Reconciles in place: currentDynamicIndexPosition marks how much of the collection
            // already matches the new order. For example, [A,B,C] with new order [C,A] becomes
            // [C,A,B] after C moves to 0, then A stays at 1, and the tail loop removes B.
            foreach (AiEffectLocalEntity newEffectEntityItem in newEffectsList)
            {
                // A refresh is forced when this id was explicitly requested, or when the request
                // id is negative.
                bool forceChange = updateFavoriteEffectGalleryForceIds.ContainsKey(newEffectEntityItem.LocalId) || request.ForceChangeId < 0;
                // Fast path, taken only while the collection length still equals the new list
                // length and the same id already sits at this position.
                if (FavoriteAiEffects.Count == newEffectsList.Count && FavoriteAiEffects[currentDynamicIndexPosition].LocalId == newEffectEntityItem.LocalId)
                {
                    AiEffectPopupViewModel itemViewModel = FavoriteAiEffects[currentDynamicIndexPosition];
                    bool changed = !ReferenceEquals(itemViewModel.AiEffect, newEffectEntityItem);
                    if (changed)
                    {
                        itemViewModel.AiEffect = newEffectEntityItem;
                    }
                    bool addedToCurrentEvent = newEffectsOfCurrentEvent.Any(x => x.LocalId == newEffectEntityItem.LocalId);
                    if (itemViewModel.AddedToCurrentEvent != addedToCurrentEvent)
                    {
                        itemViewModel.AddedToCurrentEvent = addedToCurrentEvent;
                        changed = true;
                    }
                    if (forceChange || changed)
                    {
                        itemViewModel.SetVisualPropertiesChanged();
                    }
                    currentDynamicIndexPosition++;
                    continue;
                }
                AiEffectPopupViewModel existingVm = existingViewModels.FirstOrDefault(x => x.LocalId == newEffectEntityItem.LocalId);
                if (existingVm != null)
                {
                    int currentPosInCollection = FavoriteAiEffects.IndexOf(existingVm);
                    if (currentPosInCollection >= 0)
                    {
                        // Moves the reused view model into the current slot instead of recreating
                        // it.
                        FavoriteAiEffects.Move(currentPosInCollection, currentDynamicIndexPosition);
                    }
                    AiEffectPopupViewModel itemViewModel = FavoriteAiEffects[currentDynamicIndexPosition];
                    if (!ReferenceEquals(itemViewModel.AiEffect, newEffectEntityItem))
                    {
                        itemViewModel.AiEffect = newEffectEntityItem;
                    }
                    itemViewModel.AddedToCurrentEvent = newEffectsOfCurrentEvent.Any(x => x.LocalId == newEffectEntityItem.LocalId);
                    itemViewModel.SetVisualPropertiesChanged();
                    currentDynamicIndexPosition++;
                    continue;
                }
                var newVm = new AiEffectPopupViewModel(newEffectEntityItem)
                {
                    AddedToCurrentEvent = newEffectsOfCurrentEvent.Any(x => x.LocalId == newEffectEntityItem.LocalId)
                };
                // Math.Min keeps the insert index within the collection's current bounds.
                FavoriteAiEffects.Insert(Math.Min(currentDynamicIndexPosition, FavoriteAiEffects.Count), newVm);
                currentDynamicIndexPosition++;
            }
            // Anything left past the reconciled prefix is no longer a favorite and is removed from
            // the end backwards.
            for (int idx = FavoriteAiEffects.Count - 1; idx >= currentDynamicIndexPosition; idx--)
            {
                FavoriteAiEffects.RemoveAt(idx);
            }
            // Force ids are cleared only after a reconcile has consumed them.
            updateFavoriteEffectGalleryForceIds.Clear();
        });
        OnPropertyChanged(nameof(FavoriteAiEffects));
    }
    public void RequestUpdateFavoriteEffectsGalleryList(int effectLocalId = -1)
    {
        // TryAdd ignores an id that is already pending. The default -1 is recorded too, and the
        // debouncer batches rapid calls.
        updateFavoriteEffectGalleryForceIds.TryAdd(effectLocalId, default);
        _updateFavoriteEffectsDebouncer.Request(effectLocalId);
    }
    private async Task ProcessOrderChangeEffectsGalleryAsync(OrderChangeRequest request, CancellationToken token)
    {
        // Sort orders are normalised before the move, so positions match the list indexes used
        // below.
        SortEffectsOfCurrentEventAndGiveNewSortOrderId(currentEventInfo?.LocalId ?? 0);
        ObservableCollection<AiEffectEventJunctionLocalEntity> newOrder = new(
            AiEffectEventJunctionRepository.GetListByEventLocalId(currentEventInfo?.LocalId ?? 0)
                .Where(x => !x.Deleted)
                .OrderBy(x => x.SortOrder));
        // Positions are found by junction LocalId, not by effect LocalId.
        int fromPos = newOrder.Select(x => x.LocalId).ToList().IndexOf(request.FromId);
        // Dropping an item onto its own position changes nothing, so only a gallery refresh is
        // requested.
        if (fromPos == request.ToOrder)
        {
            RequestUpdateCurrentEffectGalleryList(-1);
            return;
        }
        if (fromPos < 0 || request.ToOrder < 0)
        {
            return;
        }
        var updates = new List<AiEffectEventJunctionLocalEntity>();
        // After the move, sort orders are renumbered 0..n-1. For example, [A,B,C] moving C to 0
        // gives C=0, A=1, B=2. Every junction is written back, including those whose order did not
        // change.
        newOrder.Move(fromPos, request.ToOrder);
        for (int i = 0; i < newOrder.Count; i++)
        {
            if (newOrder[i].SortOrder != i)
            {
                newOrder[i].SortOrder = i;
            }
            updates.Add(newOrder[i]);
        }
        AiEffectEventJunctionRepository.UpdateMany(updates);
        SortEffectsOfCurrentEventAndGiveNewSortOrderId(currentEventInfo?.LocalId ?? 0);
        RequestUpdateCurrentEffectGalleryList(-1);
    }
    public void PutOrderToOtherEffectOrder(int fromLocalId, int toOrder, bool force)
    {
        // Requests are handed to a coalescer, which calls ProcessOrderChangeEffectsGalleryAsync.
        _effectsOfEventOrderChangeCoalescer.Post(new OrderChangeRequest(fromLocalId, toOrder));
    }
    private void _aiEffectRepository_EntityUpdated(object sender, AiEffectLocalEntity e)
    {
        RequestUpdateMyEffectsEffectsGalleryList(e.LocalId);
        RequestUpdateCurrentEffectGalleryList(-1);
        // Only default effects trigger reseeding. Running it on the thread pool keeps the lock
        // wait off the thread that raised the event.
        if (e?.IsDefault == true)
        {
            RequestUpdateDefaultEffectsGalleryList();
            if (_seedEventLocalId != 0)
            {
                _ = Task.Run(() => SeedDefaultsToNewEventAsync());
            }
        }
    }
}
