/*
 * Keeps the order of videos in the current event and the gallery of all local videos in step with
 * the repositories. A reorder is posted as an OrderChangeRequest and later applied to the event's
 * junction rows, and only rows whose position changed are written back. Repository update events
 * fan out into refresh requests for several galleries. An all-local refresh records its id in
 * updateAllLocalVideoToAiVideoGalleryForceIds and asks a debouncer to run it. The refresh reads
 * the repositories off the UI thread, then edits AllLocalVideoToAiVideos on the dispatcher by
 * moving, updating, inserting and trimming items until the collection matches the new order.
 */
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.ComponentModel;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Services;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.VideoToAiVideoLibrary.Models.Entities;
using GalriVio.Client.VideoToAiVideoLibrary.Models.ViewModels;
using GalriVio.Client.VideoToAiVideoLibrary.Repositories;
using GalriVio.VideoToAiVideoLibrary.Core.Models.Dto;

namespace GalriVio.Client.VideoToAiVideoLibrary.Services;

public partial class VideoToAiVideoService : INotifyPropertyChanged
{
    private async Task ProcessOrderChangeVideoToAiVideosGalleryAsync(OrderChangeRequest request, CancellationToken token)
    {
        // Runs before the rows are read back, so the list below reflects whatever sort order
        // values that call writes.
        SortVideoToAiVideosOfCurrentEventAndGiveNewSortOrderId(currentEventInfo?.LocalId ?? 0);

        var currentVideoToAiVideos =
            new ObservableCollection<VideoToAiVideoEventJunctionLocalEntity>(
                VideoToAiVideoEventJunctionRepository.GetListByEventLocalId(currentEventInfo?.LocalId ?? 0)
                    .OrderBy(x => x.SortOrder));

        // This is the row's position in the list sorted by SortOrder, or -1 when FromId is not
        // linked to the current event.
        var startIndex = currentVideoToAiVideos.Select(x => x.LocalId).ToList().IndexOf(request.FromId);

        // A request that lands where the row already is writes nothing but still refreshes the
        // current gallery. When FromId is absent and ToOrder is -1, both values are -1, so that
        // case also ends here.
        if (startIndex == request.ToOrder)
        {
            RequestUpdateCurrentVideoToAiVideoGalleryList(-1);
            return;
        }

        if (startIndex < 0 || request.ToOrder < 0)
        {
            return;
        }

        List<VideoToAiVideoEventJunctionLocalEntity> videoToAiVideosToSave = new List<VideoToAiVideoEventJunctionLocalEntity>();

        // Move takes the item out and reinserts it. For example, moving index 4 to 1 shifts the
        // items at 1 to 3 down by one.
        currentVideoToAiVideos.Move(startIndex, request.ToOrder);

        // Only positions whose SortOrder differs from their index are saved. In the example above,
        // indices 1 to 4 change and index 0 does not.
        for (int i = 0; i < currentVideoToAiVideos.Count; i++)
        {
            if (currentVideoToAiVideos[i].SortOrder != i)
            {
                currentVideoToAiVideos[i].SortOrder = i;
                // The stored row is fetched again and given the same value, and only these fetched
                // rows are passed to UpdateMany.
                var localVideoPart = VideoToAiVideoEventJunctionRepository.GetById(currentVideoToAiVideos[i].LocalId);

                if (localVideoPart is not null)
                {
                    localVideoPart.SortOrder = i;
                    videoToAiVideosToSave.Add(localVideoPart);
                }
            }
        }

        VideoToAiVideoEventJunctionRepository.UpdateMany(videoToAiVideosToSave);
        RequestUpdateCurrentVideoToAiVideoGalleryList(-1);
    }
    public void PutOrderToOtherVideoToAiVideoOrder(int fromLocalId, int toOrder, bool force)
    {
        // Nothing is reordered here; the reorder itself takes an OrderChangeRequest in
        // ProcessOrderChangeVideoToAiVideosGalleryAsync.
        _videoToAiVideosOfEventOrderChangeCoalescer.Post(new OrderChangeRequest(fromLocalId, toOrder));
    }

    private void _videoToAiVideoRepository_EntityUpdated(object? sender, VideoToAiVideoLocalEntity? e)
    {
        // A null entity becomes -1, which the all-local refresh treats as a request to rewrite
        // every item.
        RequestUpdateAllLocalVideoToAiVideosGalleryList(e?.LocalId ?? -1);
        RequestUpdateCurrentVideoToAiVideoGalleryList(-1);
        RequestUpdateFavoritesVideoToAiVideosGalleryList(e?.LocalId ?? -1);
        RequestUpdateDefaultVideoToAiVideosGalleryList();

        if (e is not null && e.IsDefault && _seedEventLocalId != 0)
        {
            // Runs only for a default video while a seed event id is set, and it is not awaited,
            // so the handler returns at once.
            _ = Task.Run(() => SeedDefaultsToNewEventAsync());
        }
    }

    private async Task ProcessUpdateAllLocalVideoToAiVideosGalleryAsync(UpdateRequest request, CancellationToken token)
    {
        // With no current event, the id -1 is used for the lookup.
        List<VideoToAiVideoEventJunctionLocalEntity> currentVideoToAiVideos =
            VideoToAiVideoEventJunctionRepository.GetListByEventLocalId(currentEventInfo?.LocalId ?? -1)
                .OrderBy(x => x.SortOrder).ToList();

        // Default and not-ready videos are dropped here, so they never count as added to the
        // current event.
        List<VideoToAiVideoLocalEntity> newVideoToAiVideosOfCurrentEvent =
            VideoToAiVideoRepository
                .GetByLocalIds(currentVideoToAiVideos.Select(x => x.VideoToAiVideoLocalId).ToList())
                .Where(x => !x.IsDefault && !x.NotReadyToUse).ToList();

        // The target order puts the most recently updated video first, and ties go to the higher
        // LocalId.
        var newVideoToAiVideosList = VideoToAiVideoRepository
            .GetAll()
            .Where(x => !x.IsDefault && !x.NotReadyToUse)
            .OrderByDescending(x => x.UpdatedTime)
            .ThenByDescending(x => x.LocalId)
            .ToList();

        try
        {
            await _uiDispatcher.InvokeAsync(() =>
            {
                // When the count and every compared field already match, the collection is left
                // untouched and the pending force ids are discarded.
                if (AllLocalVideoToAiVideos.Count == newVideoToAiVideosList.Count &&
                    AllLocalVideoToAiVideos
                        .Select(v => (v.LocalId, v.Title, v.Favorite, v.MediaLocalId, v.AddedToCurrentEvent))
                        .SequenceEqual(newVideoToAiVideosList
                            .Select(e => (
                                e.LocalId,
                                e.Name,
                                e.Favorite,
                                CoverMediaLocalId: e.CoverMediaLocalId,
                                AddedToCurrentEvent: newVideoToAiVideosOfCurrentEvent.Any(x => x.LocalId == e.LocalId)
                            )))
                )
                {
                    updateAllLocalVideoToAiVideoGalleryForceIds.Clear();
                    return;
                }

                var existingVideoToAiVideos = AllLocalVideoToAiVideos.ToList();
                var currentPosition = 0;

                foreach (var newEntityItem in newVideoToAiVideosList)
                {
                    // An item gets its properties rewritten if its id was requested, or if this
                    // run's ForceChangeId is negative.
                    var forceChanged = updateAllLocalVideoToAiVideoGalleryForceIds.ContainsKey(newEntityItem.LocalId) || request.ForceChangeId < 0;

                    // This in-place check is used only when the counts match; otherwise every item
                    // goes through the move or insert path below.
                    if (AllLocalVideoToAiVideos.Count == newVideoToAiVideosList.Count &&
                        AllLocalVideoToAiVideos[currentPosition].LocalId == newEntityItem.LocalId)
                    {
                        if (forceChanged)
                        {
                            AllLocalVideoToAiVideos[currentPosition].Title = newEntityItem.Name;
                            AllLocalVideoToAiVideos[currentPosition].Favorite = newEntityItem.Favorite;
                            AllLocalVideoToAiVideos[currentPosition].MediaLocalId = newEntityItem.CoverMediaLocalId;
                            AllLocalVideoToAiVideos[currentPosition].AddedToCurrentEvent =
                                newVideoToAiVideosOfCurrentEvent.Any(x => x.LocalId == newEntityItem.LocalId);

                            AllLocalVideoToAiVideos[currentPosition].SetVisualPropertiesChanged();
                        }
                        currentPosition++;
                        continue;
                    }

                    // The lookup uses the snapshot taken before any moves, while IndexOf finds
                    // where that item sits in the live collection now.
                    var existingEntity =
                        existingVideoToAiVideos.FirstOrDefault(x => x.LocalId == newEntityItem.LocalId);

                    if (existingEntity is not null)
                    {
                        var index = AllLocalVideoToAiVideos.IndexOf(existingEntity);

                        if (index >= 0)
                        {
                            AllLocalVideoToAiVideos.Move(index, currentPosition);
                        }

                        AllLocalVideoToAiVideos[currentPosition].Title = newEntityItem.Name;
                        AllLocalVideoToAiVideos[currentPosition].Favorite = newEntityItem.Favorite;
                        AllLocalVideoToAiVideos[currentPosition].MediaLocalId = newEntityItem.CoverMediaLocalId;
                        AllLocalVideoToAiVideos[currentPosition].AddedToCurrentEvent =
                            newVideoToAiVideosOfCurrentEvent.Any(x => x.LocalId == newEntityItem.LocalId);

                        AllLocalVideoToAiVideos[currentPosition].SetVisualPropertiesChanged();
                        currentPosition++;
                    }
                    else
                    {
                        var videoToAiVideoViewModel =
                            new VideoToAiVideoPopupViewModel(newEntityItem);

                        videoToAiVideoViewModel.AddedToCurrentEvent =
                            newVideoToAiVideosOfCurrentEvent.Any(x => x.LocalId == newEntityItem.LocalId);

                        // Math.Min keeps the insert index within the collection's current bounds.
                        AllLocalVideoToAiVideos.Insert(Math.Min(currentPosition, AllLocalVideoToAiVideos.Count), videoToAiVideoViewModel);
                        currentPosition++;
                    }
                }

                // Items past currentPosition are no longer in the new list. Removing them from the
                // end keeps the remaining indices valid.
                for (var i = AllLocalVideoToAiVideos.Count - 1; i >= currentPosition; i--)
                {
                    AllLocalVideoToAiVideos.RemoveAt(i);
                }

                updateAllLocalVideoToAiVideoGalleryForceIds.Clear();
                OnPropertyChanged(nameof(AllLocalVideoToAiVideos));
            });
        }
        catch { }
    }
    public void RequestUpdateAllLocalVideoToAiVideosGalleryList(int videoToAiVideoLocalId = -1)
    {
        // The dictionary is used only for its keys, so TryAdd leaves a pending id in place when
        // the same id is requested again.
        updateAllLocalVideoToAiVideoGalleryForceIds.TryAdd(videoToAiVideoLocalId, byte.MinValue);
        _updateAllLocalVideoToAiVideosDebouncer.Request(videoToAiVideoLocalId);
    }
}
