/*
 * Links VideoToAiVideo records to events through junction records, keeps each event's junction
 * SortOrder values numbered from zero without gaps, and mirrors additions and removals into
 * UI-bound collections through the dispatcher. Adding goes through the private
 * AddVideoToAiVideoToEventAsync overloads, which reject duplicate links, choose a first or last
 * position, insert the junction, and then either copy the video's cloud id or wait for the video's
 * sync. Removal sends a delete request for junctions that exist in the cloud, deletes local-only
 * ones outright, and renumbers the current event. Sync-completed handlers fill in cloud ids once
 * uploads finish, and the result methods forward to ResultService.
 */
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.VideoProcessorLibrary.Interfaces;
using GalriVio.Client.VideoProcessorLibrary.Models.Entities;
using GalriVio.Client.VideoToAiVideoLibrary.Models.Entities;
using GalriVio.Client.VideoToAiVideoLibrary.Models.ViewModels;
using GalriVio.Client.VideoToAiVideoLibrary.Repositories;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using GalriVio.VideoToAiVideoLibrary.Core.Models.Api;
using GalriVio.VideoToAiVideoLibrary.Core.Models.Dto;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Entities = GalriVio.Client.VideoToAiVideoLibrary.Models.Entities;


namespace GalriVio.Client.VideoToAiVideoLibrary.Services
{
    public partial class VideoToAiVideoService : System.ComponentModel.INotifyPropertyChanged
    {
        #region Link Events with VideoToAiVideos

        /// <summary>
        /// Attaches a sync completed event handler to the associated cover media's entity
        /// </summary>
        /// <param name="entity">The VideoToAiVideo local entity to update when the sync completes</param>
        /// <param name="coverMediaLocalId">The cover media's entity object id</param>
        /// <param name="coverMediaType">The type of cover media</param>
        public void AttachPendingCoverMediaCloudIdSync(VideoToAiVideoLocalEntity entity, int coverMediaLocalId, MediaType coverMediaType)
        {
            // Without an entity or a positive local id there is nothing to link.
            if (entity == null || coverMediaLocalId <= 0)
            { return; }

            // Every cover type other than Video is looked up in the image repository.
            if (coverMediaType == MediaType.Video)
            {
                var video = _videoProcessorLocalService.Repository.GetById(coverMediaLocalId);
                // Media that already has a CloudId gets no handler, and this method leaves the
                // entity's CoverMediaCloudId untouched in that case.
                if (video == null || !string.IsNullOrEmpty(video.CloudId))
                { return; }

                // The handler starts as null so the lambda can refer to itself and unsubscribe. It
                // detaches on its first call, so the entity is updated only once and the video
                // stops holding a reference to it.
                EventHandler handler = null;
                handler = (s, e) =>
                {
                    video.SyncCompleted -= handler;
                    entity.CoverMediaCloudId = video.CloudId;
                    // The cover's CloudId is read when the event fires, after the sync has
                    // assigned it, and the entity is then saved.
                    VideoToAiVideoRepository.Update(entity, true);
                };
                video.SyncCompleted += handler;
            }
            else
            {
                // Same pattern as the video branch, driven by the image's SyncCompleted event.
                var image = _imageService.Repository.GetById(coverMediaLocalId);
                if (image == null || !string.IsNullOrEmpty(image.CloudId))
                { return; }

                // The handler detaches itself on its first call, as in the video branch.
                EventHandler handler = null;
                handler = (s, e) =>
                {
                    image.SyncCompleted -= handler;
                    entity.CoverMediaCloudId = image.CloudId;
                    VideoToAiVideoRepository.Update(entity, true);
                };
                image.SyncCompleted += handler;
            }
        }
        #endregion

        #region Update VideoToAiVideoGalleryViewModel on events
        /// <summary>
        /// Loads the entity and queues junction creation on a thread-pool task with insertFirst
        /// true, so the video goes to the top of the current event. For default entries it also
        /// flags the matching gallery view model on the UI thread.
        /// </summary>
        public void AddVideoToAiVideoToCurrentEventByVideoToAiVideoId(int videoToAiVideoLocalId)
        {
            var videoToAiVideoLocalEntity = VideoToAiVideoRepository.GetById(videoToAiVideoLocalId);
            if (videoToAiVideoLocalEntity == null)
            { return; }

            // This is fire-and-forget, so the result and any exception are discarded.
            // currentEventInfo is read when the task runs, not when this method is called.
            _ = Task.Run(() => AddVideoToAiVideoToEventAsync(videoToAiVideoLocalEntity, currentEventInfo, null, true));

            // The UI flag is set without waiting for the background insert to finish.
            if (videoToAiVideoLocalEntity.IsDefault)
            {
                // Copying the id into a local lets the dispatcher lambda capture only an int.
                int localIdForFlag = videoToAiVideoLocalEntity.LocalId;
                _ = _uiDispatcher.InvokeAsync(() =>
                {
                    var vm = DefaultVideoToAiVideos?.Where(x => x.LocalId == localIdForFlag).FirstOrDefault();
                    if (vm != null)
                    {
                        vm.AddedToCurrentEvent = true;
                        OnPropertyChanged(nameof(DefaultVideoToAiVideos));
                    }
                });
            }
        }
        /// <summary>
        /// Handles a junction that came from the API. If the referenced video exists locally, it is
        /// linked at the end of the event with the junction's cloud id. If not, a RemoteOnly,
        /// NotReadyToUse placeholder holding only the video's cloud id is inserted, no junction is
        /// created, and the method returns false.
        /// </summary>
        private async Task<bool> AddVideoToAiVideoToEventAsync(VideoToAiVideoEventJunctionDto juncFromApi, EntityDbInfo eventDbInfo)
        {
            var localReturnedVideoToAiVideo = VideoToAiVideoRepository.GetByCloudId(juncFromApi.VideoToAiVideoCloudId);
            if (localReturnedVideoToAiVideo.Success)
            {
                var returnedVideoToAiVideo = localReturnedVideoToAiVideo.ResponseObject;
                return (await AddVideoToAiVideoToEventAsync(
                    returnedVideoToAiVideo, eventDbInfo, juncFromApi.CloudId, false)).Success;
            }

            // add VideoToAiVideoNotReadyToUse
            var videoNotReadyToUse = new VideoToAiVideoLocalEntity
            {
                CloudId = juncFromApi.VideoToAiVideoCloudId,
                NotReadyToUse = true,
                CurrentSyncStatus = SyncStatus.RemoteOnly
            };

            VideoToAiVideoRepository.Insert(videoNotReadyToUse);

            return false;
        }
        /// <summary>
        /// Core add method. It returns a failed response with "Already exist!" when the video and
        /// event are already linked, and a failed response when the insert fails. Otherwise it
        /// returns the insert response.
        /// </summary>
        private async Task<RepositoryResponse<VideoToAiVideoEventJunctionLocalEntity>> AddVideoToAiVideoToEventAsync(
            VideoToAiVideoLocalEntity videoToAiVideoLocalEntity,
            EntityDbInfo eventDBInfo, string junctionCloudId = null, bool insertFirst = false)
        {
            if (VideoToAiVideoEventJunctionRepository.GetByVideoToAiVideoAndEventLocalId(videoToAiVideoLocalEntity.LocalId, eventDBInfo.LocalId) != null)
            {
                return new RepositoryResponse<VideoToAiVideoEventJunctionLocalEntity>(false) { Message = "Already exist!" };
            }

            // Sorting result
            int newLocalIndex;
            // Example: existing orders 0,1,2 with insertFirst become 1,2,3 and the new junction
            // takes 0. Without insertFirst, orders 0,2,5 become 0,1,2 and the new junction takes
            // 3.
            if (insertFirst)
            {
                ShiftVideoToAiVideosForNewFirst(eventDBInfo.LocalId);
                newLocalIndex = 0;
            }
            else
            {
                newLocalIndex = SortVideoToAiVideosOfCurrentEventAndGiveNewSortOrderId(eventDBInfo.LocalId);
            }

            // Create VideoToAiVideoEventJunction and insert it to the lists
            var newJunctionEntity = new VideoToAiVideoEventJunctionLocalEntity
            {
                Name = string.Empty,
                VideoToAiVideoLocalId = videoToAiVideoLocalEntity.LocalId,
                VideoToAiVideoCloudId = videoToAiVideoLocalEntity.CloudId,
                EventLocalId = eventDBInfo.LocalId,
                EventCloudId = eventDBInfo.CloudId,
                GeneratedTime = DateTime.UtcNow,
                SortOrder = newLocalIndex,
                CurrentSyncStatus = SyncStatus.LocalOnly,
                UpdatedTime = DateTime.UtcNow
            };

            // A junction cloud id means this record mirrors a junction that already exists in the
            // cloud, so it starts as Synced instead of LocalOnly.
            if (!string.IsNullOrEmpty(junctionCloudId))
            {
                newJunctionEntity.CurrentSyncStatus = SyncStatus.Synced;
                newJunctionEntity.CloudId = junctionCloudId;
            }

            // The gallery refresh below uses newJunctionEntity.LocalId after this insert.
            var localInsertResp = VideoToAiVideoEventJunctionRepository.Insert(newJunctionEntity);
            if (!localInsertResp.Success)
            {
                _logger.LogError("Failed to create junction for VideoToAiVideo: {ErrorMessage}", localInsertResp.Message);
                return new RepositoryResponse<VideoToAiVideoEventJunctionLocalEntity>(false);
            }

            #region Synchronizing Section
            // if VideoToAiVideo cloud object is not exist
            if (!videoToAiVideoLocalEntity.IsCloudObjectExist)
            {
                // The video has no cloud object yet, so the junction's video cloud id may still be
                // empty. AttachVideoToAiVideoSyncHandler ties the junction to the video, and when
                // the junction raises VideoToAiVideoSyncCompleted the handler below saves it.
                newJunctionEntity.VideoToAiVideoSyncCompleted += NewJunction_VideoToAiVideoSyncCompleted;
                newJunctionEntity.AttachVideoToAiVideoSyncHandler(videoToAiVideoLocalEntity);
            }
            else
            {
                // The update flag is true only for junctions that came from the cloud.
                newJunctionEntity.VideoToAiVideoCloudId = videoToAiVideoLocalEntity.CloudId;
                VideoToAiVideoEventJunctionRepository.Update(newJunctionEntity, !string.IsNullOrEmpty(junctionCloudId));
            }
            #endregion


            // Both gallery lists are asked to refresh: one with the new junction's local id, the
            // other with the video's local id.
            RequestUpdateCurrentVideoToAiVideoGalleryList(newJunctionEntity.LocalId);
            RequestUpdateAllLocalVideoToAiVideosGalleryList(videoToAiVideoLocalEntity.LocalId);

            return localInsertResp;
        }
        /// <summary>
        /// Saves the junction passed as event data once its video has synced.
        /// </summary>
        private void NewJunction_VideoToAiVideoSyncCompleted(object sender, VideoToAiVideoEventJunctionLocalEntity e)
        {
            VideoToAiVideoEventJunctionRepository.Update(e, false);
        }
        /// <summary>
        /// Renumbers the event's junctions to 0..n-1 in their current SortOrder order and writes
        /// only those that changed. It returns n, which is the next free index, and an empty event
        /// returns 0. OrderBy is stable, so junctions with equal SortOrder keep their repository
        /// order.
        /// </summary>
        private int SortVideoToAiVideosOfCurrentEventAndGiveNewSortOrderId(int eventLocalId)
        {
            var sortedJunctions = VideoToAiVideoEventJunctionRepository.GetListByEventLocalId(eventLocalId)
                .OrderBy(x => x.SortOrder)
                .ToList();

            var entitiesToUpdate = new List<VideoToAiVideoEventJunctionLocalEntity>();
            for (int i = 0; i < sortedJunctions.Count; i++)
            {
                if (sortedJunctions[i].SortOrder != i)
                {
                    sortedJunctions[i].SortOrder = i;
                    entitiesToUpdate.Add(sortedJunctions[i]);
                }
            }

            VideoToAiVideoEventJunctionRepository.UpdateMany(entitiesToUpdate);

            return sortedJunctions.Count;
        }
        /// <summary>
        /// Renumbers the event's junctions to 1..n, leaving index 0 free for a new first entry.
        /// Unlike the renumbering above, it skips UpdateMany when nothing changed.
        /// </summary>
        private void ShiftVideoToAiVideosForNewFirst(int eventLocalId)
        {
            var sortedJunctions = VideoToAiVideoEventJunctionRepository.GetListByEventLocalId(eventLocalId)
                .OrderBy(x => x.SortOrder)
                .ToList();

            var entitiesToUpdate = new List<VideoToAiVideoEventJunctionLocalEntity>();
            for (int i = 0; i < sortedJunctions.Count; i++)
            {
                int newIndex = i + 1;
                if (sortedJunctions[i].SortOrder != newIndex)
                {
                    sortedJunctions[i].SortOrder = newIndex;
                    entitiesToUpdate.Add(sortedJunctions[i]);
                }
            }

            if (entitiesToUpdate.Count > 0)
            {
                VideoToAiVideoEventJunctionRepository.UpdateMany(entitiesToUpdate);
            }
        }

        /// <summary>
        /// Raised from dispatcher callbacks so bindings see changes to the collection properties.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name when no name is passed. The
        /// callers here pass names explicitly.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Removes a video, given by cloud id, from the event given by local id, and clears the
        /// default view model's flag. The actual deletion goes through
        /// DeleteFromCurrentEventByJuncId.
        /// </summary>
        private void DeleteFromEventByVideoToAiVideoCloudId(string videoToAiVideoCloudId, int eventLocalId)
        {
            var recVideoToAiVideo = VideoToAiVideoRepository.GetByCloudId(videoToAiVideoCloudId);
            // This tests ResponseObject rather than Success, so any response without an entity
            // ends the call.
            if (recVideoToAiVideo.ResponseObject == null)
            { return; }

            // A null result means the video is not linked to this event, so there is nothing to
            // remove.
            var videoToAiVideoOfCurrentEvent = VideoToAiVideoEventJunctionRepository.GetByVideoToAiVideoAndEventLocalId(recVideoToAiVideo.ResponseObject.LocalId, eventLocalId);
            if(videoToAiVideoOfCurrentEvent == null)
            { return; }

            DeleteFromCurrentEventByJuncId(videoToAiVideoOfCurrentEvent.LocalId);

            if (recVideoToAiVideo.ResponseObject.IsDefault)
            {
                var localIdForFlag = recVideoToAiVideo.ResponseObject.LocalId;
                _ = _uiDispatcher.InvokeAsync(() =>
                {
                    var vm = DefaultVideoToAiVideos?.Where(x => x.LocalId == localIdForFlag).FirstOrDefault();
                    if (vm != null)
                    {
                        vm.AddedToCurrentEvent = false;
                        OnPropertyChanged(nameof(DefaultVideoToAiVideos));
                    }
                });
            }
        }

        /// <summary>
        /// Same flow as the cloud-id variant, but keyed by local id and scoped to the current
        /// event.
        /// </summary>
        public void DeleteFromCurrentEventByVideoToAiVideoId(int videoToAiVideoLocalId)
        {
            var videoToAiVideoLocalEntity = VideoToAiVideoRepository.GetById(videoToAiVideoLocalId);
            if (videoToAiVideoLocalEntity == null)
            { return; }

            // With no current event the lookup uses event id 0.
            var videoToAiVideoOfCurrentEvent = VideoToAiVideoEventJunctionRepository.GetByVideoToAiVideoAndEventLocalId(videoToAiVideoLocalEntity.LocalId,
                currentEventInfo?.LocalId ?? 0);
            if (videoToAiVideoOfCurrentEvent == null)
            { return; }

            DeleteFromCurrentEventByJuncId(videoToAiVideoOfCurrentEvent.LocalId);

            if (videoToAiVideoLocalEntity.IsDefault)
            {
                var localIdForFlag = videoToAiVideoLocalEntity.LocalId;
                _ = _uiDispatcher.InvokeAsync(() =>
                {
                    var vm = DefaultVideoToAiVideos?.Where(x => x.LocalId == localIdForFlag).FirstOrDefault();
                    if (vm != null)
                    {
                        vm.AddedToCurrentEvent = false;
                        OnPropertyChanged(nameof(DefaultVideoToAiVideos));
                    }
                });
            }
        }
        /// <summary>
        /// Deletes one junction by its local id, removes it from the UI list, closes the gap in the
        /// sort order, and refreshes both galleries.
        /// </summary>
        public void DeleteFromCurrentEventByJuncId(int juncLocalId)
        {
            var videoToAiVideoOfCurrentEvent = VideoToAiVideoEventJunctionRepository.GetById(juncLocalId);
            if (videoToAiVideoOfCurrentEvent == null) return;

            // delete in database
            if (videoToAiVideoOfCurrentEvent.IsCloudObjectExist)
            {
                VideoToAiVideoEventJunctionRepository.DeleteRequest(videoToAiVideoOfCurrentEvent);
            }
            else
            {
                VideoToAiVideoEventJunctionRepository.Delete(videoToAiVideoOfCurrentEvent);
            }

            var juncLocalIdForRemove = videoToAiVideoOfCurrentEvent.LocalId;
            // VideoToAiVideosOfCurrentEvent is filtered by the junction's LocalId, so its items
            // carry junction ids, not video ids.
            _ = _uiDispatcher.InvokeAsync(() =>
            {
                var itemsToRemove = VideoToAiVideosOfCurrentEvent
                    .Where(x => x.LocalId == juncLocalIdForRemove)
                    .ToList();
                foreach (var item in itemsToRemove)
                {
                    VideoToAiVideosOfCurrentEvent.Remove(item);
                }
                OnPropertyChanged(nameof(VideoToAiVideosOfCurrentEvent));
            });

            // Renumbering closes the gap. For example, deleting order 1 from 0,1,2 leaves 0,2,
            // which becomes 0,1.
            SortVideoToAiVideosOfCurrentEventAndGiveNewSortOrderId(currentEventInfo?.LocalId ?? 0);

            RequestUpdateCurrentVideoToAiVideoGalleryList(juncLocalId);
            // -1 is passed as the id for the all-videos gallery refresh.
            RequestUpdateAllLocalVideoToAiVideosGalleryList(-1);
        }
        #endregion

        /// <summary>
        /// The result methods below delegate to ResultService without adding logic.
        /// </summary>
        public VideoToAiVideoGenerateResultLocalEntity GenerateResult(int captureResultLocalId)
        {
            return ResultService.GenerateResult(captureResultLocalId);
        }
        public void SetRequest(VideoToAiVideoGenerateResultLocalEntity result, VideoToAiVideoGenerateRunRequest request)
        {
            ResultService.SetRequest(result, request);
        }
        public void SetInputVideo(VideoToAiVideoGenerateResultLocalEntity result, VideoLocalEntity video)
        {
            // The input video is passed to ResultService.SetInputImage.
            ResultService.SetInputImage(result, video);
        }
        public void SetInputCloudId(VideoToAiVideoGenerateResultLocalEntity result, string cloudId)
        {
            ResultService.SetInputCloudId(result, cloudId);
        }
        public void RunResult(VideoToAiVideoGenerateResultLocalEntity result, Action<VideoToAiVideoGenerateResultLocalEntity> processCompletedAction)
        {
            ResultService.RunResult(result, processCompletedAction);
        }
        /// <summary>
        /// Sums the consumed credits for the given result ids, as computed by ResultService.
        /// </summary>
        public float GetTotalConsumedCreditsByIds(List<int> resultIds)
        {
            return ResultService.GetTotalConsumedCreditsByIds(resultIds);
        }

        #region Helper Methods
        /// <summary>
        /// Waits for the staging media downloads to finish before saving the entity, so the update
        /// sees any changes they make.
        /// </summary>
        internal async Task RunPullMediaAsync(VideoToAiVideoLocalEntity entity)
        {
            await TryDownloadStagingMedias(entity);
            VideoToAiVideoRepository.Update(entity, false);
        }
        #endregion
    }
}
