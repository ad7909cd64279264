/*
 * Pulls AI videos made by editors from the server into the local repository, and removes local
 * rows that share a cloud id or a default id. ProcessGetEditorAiVideosGalleryAsync sends the
 * server the cloud ids and active versions the client already holds. It then deletes, stages or
 * inserts each returned item and refreshes both gallery lists once at the end. Each dedupe method
 * reads the repository, groups rows, keeps one per group and deletes the rest only after every
 * group is decided. Event requests are not fetched here; they are posted to a shared coalescer.
 */
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Services;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.VideoToAiVideoLibrary.Models.Entities;
using GalriVio.Client.VideoToAiVideoLibrary.Repositories;
using GalriVio.UserDataLibrary.Core.Models;
using GalriVio.VideoToAiVideoLibrary.Core.Models.Api;
using System.ComponentModel;
using GalriVio.VideoToAiVideoLibrary.Core.Models.Dto;

namespace GalriVio.Client.VideoToAiVideoLibrary.Services
{
    public partial class VideoToAiVideoService : INotifyPropertyChanged
    {
        #region Methods

        private async Task ProcessGetEditorAiVideosGalleryAsync(UpdateRequest r, CancellationToken token)
        {
            // With no signed-in user id nothing is requested; the ownership check further down
            // needs this id.
            if (string.IsNullOrEmpty(_auth.UserId))
            {
                return;
            }

            // Default rows that are not deleted and exist in the cloud are sent together with the
            // editor rows, so both kinds count as already known.
            List<VideoToAiVideoLocalEntity> aiVideosToSync = [.. VideoToAiVideoRepository
                .GetDefaultList()
                .Where(x => x != null && !x.Deleted && x.IsCloudObjectExist)];

            // Editor rows come first in the Concat, so when a cloud id appears in both lists,
            // First keeps the editor row's ActiveServerVersion; each cloud id is sent only once.
            var apiClientRequestModel = new GetEditorVideoToAiVideoRequest
            {
                ExceptIds = [.. GetEditorAiVideos()
                    .Concat(aiVideosToSync)
                    .GroupBy(x => x.CloudId)
                    .Select(g => g.First())
                    .Select(x => new EntityVersionCheckModel
                    {
                        CloudId = x.CloudId,
                        VersionNumber = x.ActiveServerVersion
                    })],
            };

            var aiVideosResponse = await _apiClientService
                .SendPostRequest<GetEditorVideoToAiVideoRequest, GetOwnVideoToAiVideoResponse>("videotoaivideo/geteditoraivideos", apiClientRequestModel, 60);

            // Request failed
            if (!aiVideosResponse.Success)
            {
                // On failure no local row is touched and the galleries are not refreshed.
                return;
            }

            // Process default AiVideos first
            List<VideoToAiVideoDtoModel> defaultAiVideos = [.. aiVideosResponse.AiVideos.OrderByDescending(x => x != null && x.IsDefault)];

            foreach (var aiVideo in defaultAiVideos)
            {
                var addResponse = VideoToAiVideoRepository.GetByCloudId(aiVideo.CloudId);

                // Editor AiVideo exists in the local database
                if (addResponse.Success)
                {
                    var foundAiVideo = addResponse.ResponseObject;

                    // A deletion on either side removes the local row and skips any staging.
                    if (foundAiVideo.Deleted || aiVideo.IsDeleted)
                    {
                        await DeleteAsync(foundAiVideo);
                        continue;
                    }
                    else if (!aiVideo.IsPublic && !aiVideo.IsDefault)
                    {
                        // Items that are neither public nor default are not kept locally.
                        await DeleteAsync(foundAiVideo);
                        continue;
                    }

                    // If this version is already staged, the item is left alone, so repeated pulls
                    // do not restage it.
                    if (foundAiVideo.StagingServerVersion is long tmp && tmp == aiVideo.VersionNumber)
                    {
                        continue;
                    }

                    // Restaged when the active version differs, for example active 4 and incoming
                    // 5, or when the current user owns it, even at the same version.
                    if (foundAiVideo.ActiveServerVersion != aiVideo.VersionNumber ||
                        foundAiVideo.IsOwnedByUser(_auth.UserId))
                    {
                        foundAiVideo.CloudId = aiVideo.CloudId;
                        foundAiVideo.OwnerUserId = aiVideo.UserId;
                        foundAiVideo.IsEditor = aiVideo.IsEditor;
                        // The row is flagged not ready because only the staging fields, not the
                        // active ones, hold the new version.
                        foundAiVideo.NotReadyToUse = true;
                        foundAiVideo.UpdateStagingParameters(aiVideo, aiVideo.VersionNumber, aiVideo.UpdatedAtUtc);

                        VideoToAiVideoRepository.Update(foundAiVideo, true);
                    }
                }
                else
                {
                    // Editor AiVideo does not exist in local DB

                    var newAiVideo = new VideoToAiVideoLocalEntity();
                    // A new row gets only staged parameters and the flag, the same as an updated
                    // existing row.
                    newAiVideo.UpdateStagingParameters(aiVideo, aiVideo.VersionNumber, aiVideo.UpdatedAtUtc);
                    newAiVideo.CloudId = aiVideo.CloudId;
                    newAiVideo.OwnerUserId = aiVideo.UserId;
                    newAiVideo.IsEditor = aiVideo.IsEditor;
                    newAiVideo.NotReadyToUse = true;

                    VideoToAiVideoRepository.Upsert(newAiVideo);
                }
            }

            // Runs once after the loop, so the lists reflect all inserts, updates and deletes
            // together.
            RequestUpdateAllLocalVideoToAiVideosGalleryList(-1);
            RequestUpdateDefaultVideoToAiVideosGalleryList();
        }

        /// <summary>
        /// Public, non-default editor rows that exist in the cloud; these feed the ExceptIds list
        /// above.
        /// </summary>
        private List<VideoToAiVideoLocalEntity> GetEditorAiVideos()
        {
            return [.. VideoToAiVideoRepository
                .GetAll().Where(x => x.IsCloudObjectExist && !x.IsDefault && x.IsPublic && x.IsEditor)];
        }
        #endregion

        public void GetEventJuncs(Client.UserDataLibrary.Models.EntityDbInfo entityDbInfo)
        {
            // Only forwards to RequestGetEventAiVideos.
            RequestGetEventAiVideos(entityDbInfo);
        }

        private void ClearDuplicatedCloudIds()
        {
            // Find AiVideos with the same cloud id and keep only the one with the highest server version
            // Because of a mistake in the past, this was neccassary

            var localAiVideos = VideoToAiVideoRepository.GetAll();

            List<VideoToAiVideoLocalEntity> aiVideosToDelete = [];

            // Rows with a blank cloud id never count as duplicates.
            var syncableAiVideos = localAiVideos.Where(x => !string.IsNullOrWhiteSpace(x.CloudId));

            var grouped = syncableAiVideos.GroupBy(x => x.CloudId);

            foreach (var group in grouped)
            {
                var syncableGroup = group.ToList();

                if (syncableGroup.Count <= 1)
                {
                    continue;
                }

                // OrderByDescending is stable, so for versions 2, 5, 5 the first row with version
                // 5, in GetAll order, is kept.
                var keep = syncableGroup.OrderByDescending(x => x.ActiveServerVersion).First();

                // Every other row in the group is matched by LocalId for deletion.
                aiVideosToDelete.AddRange(syncableGroup.Where(x => x.LocalId != keep.LocalId));
            }

            foreach (var item in aiVideosToDelete)
            {
                // Deletion waits until all groups are built, so the repository is not changed
                // while grouping.
                VideoToAiVideoRepository.Delete(item);
            }
        }

        private void ClearDuplicatedDefaultIds()
        {
            // Find AiVideos with the same DefaultId and keep only the one that has a Cloud ID, or else the one with the lowest local id
            //Because of a mistake in the past, this was neccassary

            var defaultAiVideos = VideoToAiVideoRepository.GetDefaultList().Where(x => x != null && !string.IsNullOrWhiteSpace(x.DefaultId));

            List<VideoToAiVideoLocalEntity> duplicates = [];

            var grouped = defaultAiVideos.GroupBy(x => x.DefaultId);

            foreach (var group in grouped)
            {
                var syncableGroup = group.ToList();

                if (syncableGroup.Count <= 1)
                {
                    continue;
                }

                // A row existing in the cloud wins; otherwise the lowest LocalId wins. Rows 3 (not
                // in cloud) and 7 (in cloud) keep 7, while rows 3 and 7, both not in cloud, keep
                // 3.
                var keep = syncableGroup.OrderByDescending(x => x.IsCloudObjectExist).ThenBy(x => x.LocalId).First();

                duplicates.AddRange(syncableGroup.Where(x => x.LocalId != keep.LocalId));
            }

            foreach (var item in duplicates)
            {
                VideoToAiVideoRepository.Delete(item);
            }
        }

        public void RequestGetCurrentEventAiVideos()
        {
            // Nothing is posted without a current event that has a cloud id.
            if (currentEventInfo == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(currentEventInfo.CloudId))
            {
                return;
            }
            _getEventAiVideosCoalescer.Post(new GetRequest(currentEventInfo));
        }

        public void RequestGetEventAiVideos(UserDataLibrary.Models.EntityDbInfo eventDb)
        {
            // Unlike RequestGetCurrentEventAiVideos, this does no null or cloud id check before
            // posting.
            _getEventAiVideosCoalescer.Post(new GetRequest(eventDb));
        }

    }
}
