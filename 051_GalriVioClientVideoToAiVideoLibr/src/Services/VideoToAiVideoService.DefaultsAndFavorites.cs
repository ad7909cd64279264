/*
 * Keeps two gallery collections of video-to-AI-video popup view models in step with the
 * repositories, and seeds default items into a newly started event. Both gallery refreshes first
 * read repository data: the current event's junctions, then the favorites or defaults list, with
 * deleted and not-ready entries dropped. They then apply changes inside a UI dispatcher callback,
 * returning early when each item's id, title, favorite flag, cover media and event membership
 * already match. Favorites are reconciled in place; defaults are rebuilt wholesale.
 * InitializeNewEventAsync records the target event under _seedLock, then
 * SeedDefaultsToNewEventAsync links every default not yet linked and requests a defaults refresh.
 */
#nullable disable
#pragma warning disable CS8618

using System.Collections.Concurrent;
using System.ComponentModel;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Services;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.LocalDatabaseLibrary.Repositories;
using GalriVio.Client.MediaTransformersBaseLibrary.Services;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.VideoProcessorLibrary.Services;
using GalriVio.Client.VideoToAiVideoLibrary.Models.Entities;
using GalriVio.Client.VideoToAiVideoLibrary.Models.ViewModels;
using GalriVio.Client.VideoToAiVideoLibrary.Repositories;
using GalriVio.VideoToAiVideoLibrary.Core.Models.Dto;

namespace GalriVio.Client.VideoToAiVideoLibrary.Services;

public partial class VideoToAiVideoService :  INotifyPropertyChanged
{
    private async Task ProcessUpdateFavoriteVideoToAiVideosGalleryAsync(UpdateRequest request, CancellationToken token)
    {
        // When no current event is set, -1 is passed as the event id.
        var eventJunctions = VideoToAiVideoEventJunctionRepository.GetListByEventLocalId(currentEventInfo?.LocalId ?? -1)
            .OrderBy(x => x.SortOrder)
            .ToList();

        // These entities are used only to set each favorite's AddedToCurrentEvent flag.
        var newVideoToAiVideosOfCurrentEvent = VideoToAiVideoRepository
            .GetByLocalIds(eventJunctions.Select(x => x.VideoToAiVideoLocalId).ToList())
            .Where(x => !x.Deleted && !x.NotReadyToUse)
            .ToList();

        // The target order puts the most recently favorited first, treats a missing FavoritedTime
        // as DateTime.MinValue so it sorts last, and breaks ties by higher LocalId. Example:
        // A(10:00, id 3), B(none, id 9) and C(10:00, id 5) give C, A, B.
        var newVideoToAiVideosList = VideoToAiVideoRepository.GetFavorites()
            .Where(x => !x.Deleted && !x.NotReadyToUse)
            .OrderByDescending(x => x.FavoritedTime ?? DateTime.MinValue)
            .ThenByDescending(x => x.LocalId)
            .ToList();

        try
        {
            await _uiDispatcher.InvokeAsync(() =>
            {
                // === FAST PATH ===
                if (FavoriteVideoToAiVideos.Count == newVideoToAiVideosList.Count &&
                    FavoriteVideoToAiVideos.Select(v => (v.LocalId, v.Title, v.Favorite, v.MediaLocalId, v.AddedToCurrentEvent))
                        .SequenceEqual(newVideoToAiVideosList.Select(e => (e.LocalId, e.Name, e.Favorite, e.CoverMediaLocalId, newVideoToAiVideosOfCurrentEvent.Any(x => x.LocalId == e.LocalId)))))
                {
                    // The force-id set is cleared even when nothing changed, so queued force
                    // requests do not carry into the next pass.
                    updateFavoritesVideoToAiVideoGalleryForceIds.Clear();
                    return;
                }

                // === CHANGE-INCREMENTAL ===
                var existingByLocalId = FavoriteVideoToAiVideos.ToList();
                // currentIndex is the slot the next target item must occupy; after the loop, every
                // item at or beyond it is left over and gets removed.
                var currentIndex = 0;

                foreach (var newEntityItem in newVideoToAiVideosList)
                {
                    // An item is force-refreshed when its id is queued in the force set, or for
                    // every item when request.ForceChangeId is negative.
                    bool forceUpdate = updateFavoritesVideoToAiVideoGalleryForceIds.ContainsKey(newEntityItem.LocalId) || request.ForceChangeId < 0;

                    // The equal-count guard keeps FavoriteVideoToAiVideos[currentIndex] in range;
                    // when the counts differ, every item goes through the lookup branch instead.
                    if (FavoriteVideoToAiVideos.Count == newVideoToAiVideosList.Count && FavoriteVideoToAiVideos[currentIndex].LocalId == newEntityItem.LocalId)
                    {
                        // Already at the right position
                        if (forceUpdate)
                        {
                            FavoriteVideoToAiVideos[currentIndex].Title = newEntityItem.Name;
                            FavoriteVideoToAiVideos[currentIndex].Favorite = newEntityItem.Favorite;
                            FavoriteVideoToAiVideos[currentIndex].MediaLocalId = newEntityItem.CoverMediaLocalId;
                            FavoriteVideoToAiVideos[currentIndex].AddedToCurrentEvent = newVideoToAiVideosOfCurrentEvent.Any(x => x.LocalId == newEntityItem.LocalId);
                            FavoriteVideoToAiVideos[currentIndex].SetVisualPropertiesChanged();
                        }

                        currentIndex++;
                    }
                    else
                    {
                        // existingByLocalId is a snapshot taken before any moves, so each view
                        // model is still found after earlier moves have shifted it.
                        var existing = existingByLocalId.FirstOrDefault(x => x.LocalId == newEntityItem.LocalId);

                        if (existing != null)
                        {
                            var exisingIndex = FavoriteVideoToAiVideos.IndexOf(existing);
                            if (exisingIndex >= 0)
                            {
                                // Example: the collection holds [A,B,C] and the target is [C,A]. C
                                // moves from index 2 to 0, giving [C,A,B]. A is found at index 1
                                // and stays there. The cleanup then removes B.
                                FavoriteVideoToAiVideos.Move(exisingIndex, currentIndex);
                            }

                            // In this branch the fields are refreshed unconditionally, whatever
                            // forceUpdate is.
                            FavoriteVideoToAiVideos[currentIndex].Title = newEntityItem.Name;
                            FavoriteVideoToAiVideos[currentIndex].Favorite = newEntityItem.Favorite;
                            FavoriteVideoToAiVideos[currentIndex].MediaLocalId = newEntityItem.CoverMediaLocalId;
                            FavoriteVideoToAiVideos[currentIndex].AddedToCurrentEvent = newVideoToAiVideosOfCurrentEvent.Any(x => x.LocalId == newEntityItem.LocalId);
                            FavoriteVideoToAiVideos[currentIndex].SetVisualPropertiesChanged();
                            currentIndex++;
                        }
                        else
                        {
                            // New — insert at correct sorted position
                            var newVideoToAiVideoPopupViewModel = new VideoToAiVideoPopupViewModel(newEntityItem);
                            newVideoToAiVideoPopupViewModel.AddedToCurrentEvent = newVideoToAiVideosOfCurrentEvent.Any(x => x.LocalId == newEntityItem.LocalId);
                            // Math.Min keeps the insert index within the collection's bounds.
                            FavoriteVideoToAiVideos.Insert(Math.Min(currentIndex, FavoriteVideoToAiVideos.Count), newVideoToAiVideoPopupViewModel);
                            currentIndex++;
                        }
                    }
                }

                // === CLEANUP removed items ===
                for (int i = FavoriteVideoToAiVideos.Count - 1; i >= currentIndex; i--)
                    FavoriteVideoToAiVideos.RemoveAt(i);

                // Clearing after the reconciliation means ids queued during this pass are consumed
                // by it.
                updateFavoritesVideoToAiVideoGalleryForceIds.Clear();
                // Raises a notification for the property itself, in addition to the item-level
                // edits made above.
                OnPropertyChanged(nameof(FavoriteVideoToAiVideos));
            });
        }
        catch { }
    }
    
    public void RequestUpdateDefaultVideoToAiVideosGalleryList()
    {
        // The refresh goes through the debouncer rather than running directly, with -1 as the
        // request value.
        _updateDefaultVideoToAiVideosDebouncer.Request(-1);
    }
    
    
    
    private async Task ProcessUpdateDefaultVideoToAiVideosGalleryAsync(UpdateRequest request, CancellationToken token)
    {
        var eventJunctions = VideoToAiVideoEventJunctionRepository.GetListByEventLocalId(currentEventInfo?.LocalId ?? -1)
            .OrderBy(x => x.SortOrder)
            .ToList();

        var newVideoToAiVideosOfCurrentEvent = VideoToAiVideoRepository
            .GetByLocalIds(eventJunctions.Select(x => x.VideoToAiVideoLocalId).ToList())
            .Where(x => !x.Deleted && !x.NotReadyToUse)
            .ToList();
        
        // Defaults are ordered by LocalId descending, with no favorite-time ordering.
        var newVideoToAiVideosList = VideoToAiVideoRepository
            .GetDefaultList()
            .Where(x => !x.Deleted && !x.NotReadyToUse)
            .OrderByDescending(x => x.LocalId)
            .ToList();
                
        // A set gives each default a direct membership lookup when its event flag is computed.
        var currentEventIds = newVideoToAiVideosOfCurrentEvent.Select(x => x.LocalId).ToHashSet();

        await _uiDispatcher.InvokeAsync(() =>
        {
            // FAST PATH
            if (DefaultVideoToAiVideos.Count == newVideoToAiVideosList.Count &&
                DefaultVideoToAiVideos.Select(v => (v.LocalId, v.Title, v.Favorite, v.MediaLocalId, v.AddedToCurrentEvent)).SequenceEqual(
                    newVideoToAiVideosList.Select(e => (e.LocalId, e.Name, e.Favorite, e.CoverMediaLocalId, currentEventIds.Contains(e.LocalId)))))
            {
                return;
            }

            // Any difference rebuilds the whole list with new view models, unlike the in-place
            // reconciliation used for favorites.
            DefaultVideoToAiVideos.Clear();
            foreach (var video in newVideoToAiVideosList)
            {
                DefaultVideoToAiVideos.Add(new VideoToAiVideoPopupViewModel(video)
                {
                    AddedToCurrentEvent = currentEventIds.Contains(video.LocalId)
                });
            }
            OnPropertyChanged(nameof(DefaultVideoToAiVideos));
        });
    }
    
    

    public async Task InitializeNewEventAsync(EntityDbInfo eventDbInfo)
    {
        // Task.Yield returns control to the caller before any work is done.
        await Task.Yield();

        if (eventDbInfo == null)
        {
            return;
        }
        
        await _seedLock.WaitAsync();
        try
        {
            // The seed target is changed under the lock so a seeding pass never reads a
            // half-updated pair. _seededLocalIds is cleared so defaults recorded for an earlier
            // event are linked to this one too.
            _seedEventLocalId = eventDbInfo.LocalId;
            _seedEventCloudId = eventDbInfo.CloudId;
            _seededLocalIds.Clear();
        }
        finally
        {
            _seedLock.Release();
        }
        
        // This call comes after the lock is released because the seeding method acquires _seedLock
        // itself.
        await SeedDefaultsToNewEventAsync();
    }
    
        private async Task SeedDefaultsToNewEventAsync()
        {
            // A zero event id means no event has been recorded yet.
            if (_seedEventLocalId == 0)
            {
                return;
            }

            await _seedLock.WaitAsync();
            try
            {
                // The id is read again under the lock and copied into a local, so the whole pass
                // uses one value.
                var eventLocalId = _seedEventLocalId;
                if (eventLocalId == 0)
                {
                    return;
                }

                var eventJunctions = VideoToAiVideoEventJunctionRepository.GetListByEventLocalId(eventLocalId);
                var linkedIds = eventJunctions.Select(x => x.VideoToAiVideoLocalId).ToHashSet();

                var eventDBInfo = new EntityDbInfo(eventLocalId, _seedEventCloudId);

                // Skips defaults that the event already links in the database, or that were
                // already seeded since the last initialization.
                var defaultsToSeed = VideoToAiVideoRepository.GetDefaultList()
                    .Where(x => x != null && !x.Deleted && !x.NotReadyToUse)
                    .ToList()
                    .Where(d => !linkedIds.Contains(d.LocalId) && !_seededLocalIds.Contains(d.LocalId))
                    .ToList();

                if (defaultsToSeed.Count > 0)
                {
                    foreach (var defaultVideoToAiVideo in defaultsToSeed)
                    {
                        // Each default is linked one at a time while the lock is held, and is
                        // recorded as seeded only after its call returns. If a call throws, the
                        // finally block releases the lock and the remaining defaults stay
                        // unseeded.
                        await AddVideoToAiVideoToEventAsync(defaultVideoToAiVideo, eventDBInfo, null, false);
                        _seededLocalIds.Add(defaultVideoToAiVideo.LocalId);
                    }
                }

                // The defaults refresh is requested even when nothing was seeded.
                RequestUpdateDefaultVideoToAiVideosGalleryList();
            }
            finally
            {
                _seedLock.Release();
            }
        }
}
