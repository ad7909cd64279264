/*
 * Keeps the current event's gallery of AI video effects in step with the local database and
 * handles the create, delete and cover-cleanup paths that change it.
 * RequestUpdateCurrentVideoToAiVideoGalleryList records a junction id in the shared force set and
 * posts an UpdateRequest. ProcessUpdateCurrentVideoToAiVideosGalleryAsync reads the event's
 * junctions and entities and reconciles the bound collection on the UI dispatcher, then clears
 * that set. SetCurrentEvent and GenerateNewVideoToAiVideoAsync both end by requesting such a
 * refresh, and the remote-deletion handlers detach covers whose cloud media is gone.
 */
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Services;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Repositories;
using GalriVio.Client.VideoToAiVideoLibrary.Models.Entities;
using GalriVio.Client.VideoToAiVideoLibrary.Models.ViewModels;
using GalriVio.Client.VideoToAiVideoLibrary.Repositories;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using System.ComponentModel;

namespace GalriVio.Client.VideoToAiVideoLibrary.Services
{
    public partial class VideoToAiVideoService : INotifyPropertyChanged
    {
        /// <summary>
        /// Builds the wanted ordered list from the database, then edits
        /// VideoToAiVideosOfCurrentEvent in place with updates, moves, inserts and trailing
        /// removals. This keeps existing view models and raises small change notifications rather
        /// than replacing the whole collection.
        /// </summary>
        private async Task ProcessUpdateCurrentVideoToAiVideosGalleryAsync(UpdateRequest request, CancellationToken token)
        {
            if (currentEventInfo == null)
                return;

            // All of the event's junctions, deleted ones included, ordered by SortOrder; this
            // order decides the gallery order.
            var newJuncListOrderedOfCurrentEvent = VideoToAiVideoEventJunctionRepository
                .GetListByEventLocalId(currentEventInfo?.LocalId ?? -1)
                .OrderBy(x => x.SortOrder)
                .ToList();

            // Only live junctions count, and an id can appear more than once here, which is why
            // the total below uses Distinct.
            var localIds = newJuncListOrderedOfCurrentEvent
                .Where(x => !x.Deleted)
                .Select(x => x.VideoToAiVideoLocalId)
                .ToList();

            var allEvents = VideoToAiVideoRepository.GetByLocalIds(localIds);

            // Entities flagged Deleted or NotReadyToUse are dropped here but still count toward
            // the total, so they show up as pending.
            var validLookup = allEvents
                .Where(x => !x.Deleted && !x.NotReadyToUse)
                .ToList();

            // ToDictionary throws if two junctions share a VideoToAiVideoLocalId, so the method
            // expects at most one junction per video in the event, deleted ones included.
            var sortJuncListOrderedLookup = newJuncListOrderedOfCurrentEvent
                .ToDictionary(j => j.VideoToAiVideoLocalId, j => j.SortOrder);

            // Entities with no junction sort last through int.MaxValue, and because OrderBy is
            // stable, ties keep their repository order.
            var orderedNewVideoToAiVideoList = validLookup
                .OrderBy(t => sortJuncListOrderedLookup.TryGetValue(t.LocalId, out var order) ? order : int.MaxValue)
                .ToList();

            TotalActiveVideoCount = localIds.Distinct().Count();
            // Example: 5 distinct live junction ids with 3 valid entities gives a total of 5 and a
            // pending count of 2; Math.Max keeps it from going negative.
            PendingActiveVideoCount = Math.Max(0, TotalActiveVideoCount - orderedNewVideoToAiVideoList.Count);

            try
            {
                // Every collection change happens inside this callback, so the observable
                // collection is only touched on the dispatcher's thread.
                await _uiDispatcher.InvokeAsync(() =>
                {
                    // 3. Early Exit: Instantly drop old force-change triggers to prevent carryover.
                    if (VideoToAiVideosOfCurrentEvent.Count == orderedNewVideoToAiVideoList.Count &&
                        VideoToAiVideosOfCurrentEvent.Select(v => (v.VideoToAiVideo.LocalId, v.EffectEventJunc.LocalId, v.Favorite)).SequenceEqual(
                            orderedNewVideoToAiVideoList.Select(e => {
                                // Matching compares the video id, the junction id (-1 when there
                                // is none) and Favorite, so a change in any of them forces the
                                // full pass below.
                                var junc = newJuncListOrderedOfCurrentEvent.FirstOrDefault(x => x.VideoToAiVideoLocalId == e.LocalId);
                                return (e.LocalId, junc?.LocalId ?? -1, e.Favorite);
                            })
                        ))
                    {
                        updateCurrentVideoToAiVideoGalleryForceIds.Clear();
                        return;
                    }

                    // Take a snapshot of the current list so we don't break loops while mutating
                    var tempCurrentVideoToAiVideoList = VideoToAiVideosOfCurrentEvent.ToList();

                    // Write cursor: positions before it already hold the new list in its final
                    // order.
                    int currentVideoToAiVideoListIndex = 0;

                    // Pass 1: Update, Insert, and Move (Leaves old items at the end)
                    foreach (var newItem in orderedNewVideoToAiVideoList)
                    {
                        var junc = newJuncListOrderedOfCurrentEvent.FirstOrDefault(x => x.VideoToAiVideoLocalId == newItem.LocalId);

                        // A negative ForceChangeId, as sent by SetCurrentEvent, forces a refresh
                        // of every item. Otherwise only junctions whose ids are in the shared
                        // force set get their visuals refreshed.
                        bool shouldUpdateForceChange = updateCurrentVideoToAiVideoGalleryForceIds.ContainsKey(junc.LocalId) || request.ForceChangeId < 0;

                        // 5. Scenario A: In-place update
                        if (VideoToAiVideosOfCurrentEvent.Count == orderedNewVideoToAiVideoList.Count && VideoToAiVideosOfCurrentEvent[currentVideoToAiVideoListIndex].VideoToAiVideo.LocalId == newItem.LocalId)
                        {
                            // The junction object is swapped only when its id differs, so an
                            // unchanged item keeps its current reference.
                            if (junc.LocalId != VideoToAiVideosOfCurrentEvent[currentVideoToAiVideoListIndex].EffectEventJunc.LocalId)
                            {
                                VideoToAiVideosOfCurrentEvent[currentVideoToAiVideoListIndex].EffectEventJunc = junc;
                            }

                            // In-place items refresh Favorite, OrderId and visuals only when
                            // forced; moved items below are always refreshed.
                            if (shouldUpdateForceChange)
                            {
                                VideoToAiVideosOfCurrentEvent[currentVideoToAiVideoListIndex].Favorite = newItem.Favorite;
                                VideoToAiVideosOfCurrentEvent[currentVideoToAiVideoListIndex].OrderId = currentVideoToAiVideoListIndex;
                                VideoToAiVideosOfCurrentEvent[currentVideoToAiVideoListIndex].SetVisualPropertiesChanged();
                            }

                            currentVideoToAiVideoListIndex++;
                            continue;
                        }

                        // 6. Scenario B: Out-of-place
                        var existingItem = tempCurrentVideoToAiVideoList.FirstOrDefault(x => x.VideoToAiVideo.LocalId == newItem.LocalId);

                        // The lookup uses the snapshot rather than the live list, so it does not
                        // depend on the positions that earlier moves have changed.
                        if (existingItem != null)
                        {
                            int oldIndex = VideoToAiVideosOfCurrentEvent.IndexOf(existingItem);

                            if (oldIndex >= 0)
                            {
                                // Single reorder notification instead of Remove + Insert.
                                VideoToAiVideosOfCurrentEvent.Move(oldIndex, currentVideoToAiVideoListIndex);
                            }

                            if (junc.LocalId != VideoToAiVideosOfCurrentEvent[currentVideoToAiVideoListIndex].EffectEventJunc.LocalId)
                            {
                                VideoToAiVideosOfCurrentEvent[currentVideoToAiVideoListIndex].EffectEventJunc = junc;
                            }

                            VideoToAiVideosOfCurrentEvent[currentVideoToAiVideoListIndex].Favorite = newItem.Favorite;
                            VideoToAiVideosOfCurrentEvent[currentVideoToAiVideoListIndex].OrderId = currentVideoToAiVideoListIndex;
                            VideoToAiVideosOfCurrentEvent[currentVideoToAiVideoListIndex].SetVisualPropertiesChanged();
                            currentVideoToAiVideoListIndex++;
                        }
                        else
                        {
                            // A new view model is created only for an entity that has none in the
                            // snapshot; its OrderId is the cursor position it is inserted at.
                            var vm = new VideoToAiVideoCurrentEventViewModel(newItem, junc)
                            {
                                AddedToCurrentEvent = VideoToAiVideosOfCurrentEvent.Any(x => x.LocalId == newItem.LocalId),
                                OrderId = currentVideoToAiVideoListIndex
                            };

                            // The closure captures this pass's junction and writes it back on the
                            // thread pool without awaiting, so the caller is not blocked by the
                            // database.
                            vm.UpdateDb = () =>
                            {
                                // Update the event junction
                                _ = Task.Run(() => VideoToAiVideoEventJunctionRepository.Update(junc, false));
                            };

                            // The cursor can never exceed Count here, but the clamp guards Insert
                            // against an out-of-range index.
                            int safeInsertIndex = Math.Min(currentVideoToAiVideoListIndex, VideoToAiVideosOfCurrentEvent.Count);
                            VideoToAiVideosOfCurrentEvent.Insert(safeInsertIndex, vm);
                            currentVideoToAiVideoListIndex++;
                        }
                    }

                    // Pass 2: Clean up (Removes the old items left resting at the end)
                    for (int i = VideoToAiVideosOfCurrentEvent.Count - 1; i >= currentVideoToAiVideoListIndex; i--)
                    {
                        // Whatever is left past the cursor had no match in the new list, so it is
                        // removed from the end backwards to keep indexes valid.
                        VideoToAiVideosOfCurrentEvent.RemoveAt(i);
                    }

                    // Remove duplicate entries
                    var seenLocalIds = new HashSet<int>();
                    // The first occurrence of each video id is kept; i advances only when nothing
                    // was removed, because RemoveAt shifts the next item into slot i.
                    for (int i = 0; i < VideoToAiVideosOfCurrentEvent.Count;)
                    {
                        var currentVmLocalId = VideoToAiVideosOfCurrentEvent[i].VideoToAiVideo.LocalId;
                        if (!seenLocalIds.Add(currentVmLocalId))
                        {
                            VideoToAiVideosOfCurrentEvent.RemoveAt(i);
                        }
                        else
                        {
                            i++;
                        }
                    }

                    // 7. Cleanup Stale Triggers precisely at the end of processing.
                    updateCurrentVideoToAiVideoGalleryForceIds.Clear();
                    // Raised for the collection property as a whole, alongside the per-item
                    // notifications above.
                    OnPropertyChanged(nameof(VideoToAiVideosOfCurrentEvent));
                });
            }
            catch { /* ignore cancelled or disposed dispatcher */ }
        }

        /// <summary>
        /// The default -1 marks a full refresh. TryAdd ignores an id that is already recorded, and
        /// the set stays filled until a processing pass clears it, so several requests posted
        /// before one pass all count as forced.
        /// </summary>
        public void RequestUpdateCurrentVideoToAiVideoGalleryList(int juncLocalId = -1)
        {
            updateCurrentVideoToAiVideoGalleryForceIds.TryAdd(juncLocalId, 0);

            _updateCurrentVideoToAiVideosGalleryCoalescer.Post(new UpdateRequest(juncLocalId));
        }

        /// <summary>
        /// Returns silently when no entity has that id; the delete itself is started without
        /// awaiting it.
        /// </summary>
        public void DeleteByVideoToAiVideoLocalId(int videoToAiVideoLocalId)
        {
            VideoToAiVideoLocalEntity videoToAiVideo = _videoToAiVideoRepository.GetById(videoToAiVideoLocalId);

            if (videoToAiVideo == null)
            {
                return;
            }

            DeleteAsync(videoToAiVideo);
        }

        public void OnImageRemoteDeleted(string imageCloudId)
        {
            // A null or empty cloud id matches nothing, so the repository is not queried.
            if (string.IsNullOrEmpty(imageCloudId))
                return;

            // Find VideoToAiVideos whose cover was this now-deleted cloud image.
            var videoToAiVideos = _videoToAiVideoRepository.GetByCoverMediaCloudId(imageCloudId)
                .Where(x => x.CoverMediaType == MediaType.Image)
                .ToList();

            if (videoToAiVideos.Count == 0)
                return;

            foreach (var videoToAiVideo in videoToAiVideos)
            {
                // An empty cloud id and a local id of -1 together mark the entity as having no
                // cover.
                videoToAiVideo.CoverMediaCloudId = string.Empty;
                videoToAiVideo.CoverMediaLocalId = -1;
                _videoToAiVideoRepository.Update(videoToAiVideo, false);
            }
        }

        public void OnVideoRemoteDeleted(string videoCloudId)
        {
            if (string.IsNullOrEmpty(videoCloudId))
                return;

            // Find VideoToAiVideos whose cover was this now-deleted cloud video.
            var videoToAiVideos = _videoToAiVideoRepository.GetByCoverMediaCloudId(videoCloudId)
                .Where(x => x.CoverMediaType == MediaType.Video)
                .ToList();

            if (videoToAiVideos.Count == 0)
                return;

            foreach (var videoToAiVideo in videoToAiVideos)
            {
                videoToAiVideo.CoverMediaCloudId = string.Empty;
                videoToAiVideo.CoverMediaLocalId = -1;
                _videoToAiVideoRepository.Update(videoToAiVideo, false);
            }
        }

        public void SetCurrentEvent(EntityDbInfo? eventDBInfo)
        {
            currentEventInfo = eventDBInfo;

            // A seed id of 0 means no seed; an existing seed is cleared when the new event, or no
            // event, has a different LocalId.
            if (_seedEventLocalId != 0 && _seedEventLocalId != (eventDBInfo?.LocalId ?? 0))
            {
                _seedEventLocalId = 0;
                _seedEventCloudId = null;
            }

            // The -1 ids force a full rebuild of both galleries after the switch, and the event's
            // AI videos are then requested for the new event.
            RequestUpdateCurrentVideoToAiVideoGalleryList(-1);
            RequestUpdateAllLocalVideoToAiVideosGalleryList(-1);
            RequestGetEventAiVideos(eventDBInfo);
        }

        public async Task<RepositoryResponse<VideoToAiVideoLocalEntity>> GenerateNewVideoToAiVideoAsync(
            VideoToAiVideoCreateEditViewModel newModel,
            EntityDbInfo? eventDBInfo = null, bool isDefault = false)
        {
            // An explicit event wins; otherwise the current event is used, and the call fails
            // without one.
            if (eventDBInfo == null)
            {
                if (currentEventInfo == null)
                {
                    return new RepositoryResponse<VideoToAiVideoLocalEntity>(false);
                }
                eventDBInfo = currentEventInfo;
            }

            if (newModel == null)
            {
                return new RepositoryResponse<VideoToAiVideoLocalEntity>(false);

            }

            // Runs before the insert so the event's sort orders are settled before the new entity
            // is linked to it.
            SortVideoToAiVideosOfCurrentEventAndGiveNewSortOrderId(eventDBInfo.LocalId);

            VideoToAiVideoLocalEntity newEntity = new VideoToAiVideoLocalEntity(newModel);

            newEntity.IsDefault = isDefault;

            ApplyCoverAspectRatio(newEntity);

            // The entity row is inserted first, and the event link is added only after the insert
            // succeeds.
            RepositoryResponse<VideoToAiVideoLocalEntity> resultInsert = VideoToAiVideoRepository.Insert(newEntity);

            if (!resultInsert.Success)
            {
                _logger.LogError("Failed to create new VideoToAiVideo: {ErrorMessage}", resultInsert.Message);
                return resultInsert;
            }

            var resultAddVideoToAiVideoToEvent = await AddVideoToAiVideoToEventAsync(newEntity, eventDBInfo, null, true);

            if (!resultAddVideoToAiVideoToEvent.Success)
            {
                _logger.LogError("Failed to add VideoToAiVideo to event: {ErrorMessage}", resultAddVideoToAiVideoToEvent.Message);
                // Deleting the just-inserted row rolls back the insert, so a failed link leaves no
                // entity without a junction.
                VideoToAiVideoRepository.Delete(newEntity);
                await _userDialogNotifier.ShowDialogMessageAsync(
                    UserDialogNotifierType.Warning,
                    "An error occurred while creating the video effect. Please try again later.",
                    "Failed to create video effect",
                    "OK");

                return new RepositoryResponse<VideoToAiVideoLocalEntity>(false)
                {
                    Message = "Failed to add video effect to event."
                };
            }

            // The refresh is posted with the new entity's LocalId, and then CheckCoverMediaPushed
            // runs on the stored entity.
            RequestUpdateCurrentVideoToAiVideoGalleryList(resultInsert.ResponseObject.LocalId);

            CheckCoverMediaPushed(resultInsert.ResponseObject);

            return resultInsert;
        }
    }
}
