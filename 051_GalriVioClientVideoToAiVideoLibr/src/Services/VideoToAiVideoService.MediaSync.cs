using GalriVio.Client.ApiClientLibrary.Services;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.FileManagementLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Repositories;
using GalriVio.Client.VideoProcessorLibrary.Interfaces;
using GalriVio.Client.VideoProcessorLibrary.Models.Entities;
using GalriVio.Client.VideoProcessorLibrary.Services;
using GalriVio.Client.VideoToAiVideoLibrary.Models.Entities;
using GalriVio.Client.VideoToAiVideoLibrary.Repositories;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace GalriVio.Client.VideoToAiVideoLibrary.Services
{
    public partial class VideoToAiVideoService : INotifyPropertyChanged
    {
        // ─────────────────────────────────────────────────────────────────
        //  Migration: fix legacy entities stuck with 1:1 cover ratio
        // ─────────────────────────────────────────────────────────────────

        public void MigrateCoverAspectRatios()
        {
            try
            {
                var all = VideoToAiVideoRepository.GetAll()
                    .Where(x => x != null && !x.Deleted)
                    .ToList();

                int bad = 0, patched = 0, skipped = 0;

                foreach (var entity in all)
                {
                    double current = entity.CoverAspectRatio;
                    // Anything within 0.001 of 1.0 counts as a suspect square ratio, so a stored
                    // 0.9995 is re-checked like an exact 1.0. Zero or negative counts as unset.
                    if (current <= 0 || Math.Abs(current - 1.0) < 0.001)
                    {
                        bad++;
                        // Without a local cover record there is nothing to measure, so the stored
                        // value is left alone.
                        if (entity.CoverMediaLocalId <= 0) { skipped++; continue; }

                        double realRatio = 0;
                        if (entity.CoverMediaType == MediaType.Video)
                        {
                            var v = _videoProcessorLocalService.Repository.GetById(entity.CoverMediaLocalId);
                            if (v != null && v.Width > 0 && v.Height > 0)
                                realRatio = v.AspectRatio;
                        }
                        else
                        {
                            var i = _imageService.Repository.GetById(entity.CoverMediaLocalId);
                            if (i != null && i.Width > 0 && i.Height > 0)
                                realRatio = i.AspectRatio;
                        }

                        // A missing cover record, or one with zero width or height, leaves
                        // realRatio at 0. The entity is then skipped rather than given a zero
                        // ratio.
                        if (realRatio <= 0) { skipped++; continue; }

                        // A cover that really is square gives back about 1.0 and is not rewritten.
                        // Only a real difference is saved: a stored 1.0 with a cover reporting
                        // 0.5625 becomes 0.5625.
                        if (!(Math.Abs(realRatio - current) < 0.001))
                        {
                            entity.CoverAspectRatio = realRatio;
                            // pushToCloud sends the corrected ratio to the cloud copy as well as
                            // saving it locally.
                            VideoToAiVideoRepository.Update(entity, skipChangeTracking: false);
                            patched++;
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        // ─────────────────────────────────────────────────────────────────
        //  Helpers
        // ─────────────────────────────────────────────────────────────────

        private void ApplyCoverAspectRatio(VideoToAiVideoLocalEntity entity)
        {
            // If the media record is missing or has no dimensions, the existing ratio is kept
            // unchanged.
            if (entity == null || entity.CoverMediaLocalId <= 0) return;

            if (entity.CoverMediaType == MediaType.Video)
            {
                var v = _videoProcessorLocalService.Repository.GetById(entity.CoverMediaLocalId);
                if (v != null && v.Width > 0 && v.Height > 0)
                    entity.CoverAspectRatio = v.AspectRatio;
            }
            else
            {
                var i = _imageService.Repository.GetById(entity.CoverMediaLocalId);
                if (i != null && i.Width > 0 && i.Height > 0)
                    entity.CoverAspectRatio = i.AspectRatio;
            }
        }

        // ─────────────────────────────────────────────────────────────────
        //  Atomic swap — called when all downloads complete
        // ─────────────────────────────────────────────────────────────────

        private void AtomicSwap(int entityLocalId)
        {
            // The lock keeps two download completions for the same entity from applying the staged
            // version at the same time.
            lock (_lockObject)
            {
                var entity = VideoToAiVideoRepository.GetById(entityLocalId);
                if (entity == null) return;

                // Staging is cleared below, so a repeated call for an already swapped entity stops
                // here and does not apply anything twice.
                if (entity.StagingSettings is null || entity.StagingServerVersion is null)
                    return;

                // The staged parameters are copied first. The cover's cloud id is then resolved to
                // a local id, because the staged settings carry only the cloud id.
                entity.UpdateCurrentParameters(entity.StagingSettings);

                // If the staged cover has no cloud id, or the lookup fails, CoverMediaLocalId
                // keeps whatever it held before.
                if (!string.IsNullOrEmpty(entity?.StagingSettings?.CoverMediaCloudId))
                {
                    if (entity.StagingSettings.CoverMediaType == MediaType.Image)
                    {
                        var res = _imageService.Repository.GetByCloudId(entity.StagingSettings.CoverMediaCloudId);
                        if (res.Success && res.ResponseObject != null)
                            entity.CoverMediaLocalId = res.ResponseObject.LocalId;
                    }
                    else if (entity.StagingSettings.CoverMediaType == MediaType.Video)
                    {
                        var res = _videoProcessorLocalService.Repository.GetByCloudId(entity.StagingSettings.CoverMediaCloudId);
                        if (res.Success && res.ResponseObject != null)
                            entity.CoverMediaLocalId = res.ResponseObject.LocalId;
                    }
                }

                entity.ActiveServerVersion = entity.StagingServerVersion.GetValueOrDefault();
                entity.ActiveServerUpdatedAtUtc = entity.StagingServerUpdatedAtUtc.Value;
                // The local modified time follows the server's time for this version rather than
                // the local clock.
                entity.UpdatedTime = entity.ActiveServerUpdatedAtUtc;

                entity.StagingSettings = null;
                entity.StagingServerVersion = null;
                entity.StagingServerUpdatedAtUtc = null;

                // Defensive recompute from now-correct CoverMediaLocalId
                ApplyCoverAspectRatio(entity);

                entity.CurrentSyncStatus = SyncStatus.Synced;
                entity.NotReadyToUse = false;

                // Passing true here also pushes the entity to the cloud.
                VideoToAiVideoRepository.Update(entity, true);
                VideoToAiVideoRepository.MarkAsPulled(entity);
            }
        }

        private bool IsAttached(int entityLocalId, MediaType type, int mediaLocalId)
        {
            // One record per entity, media type and media id, so each download or upload gets only
            // one handler for a given entity.
            return mediaJunctionRecords.Exists(
                x => x.EntityLocalId == entityLocalId && x.MediaLocalId == mediaLocalId && x.Type == type
            );
        }

        // ─────────────────────────────────────────────────────────────────
        //  Download (pull) sync handlers
        // ─────────────────────────────────────────────────────────────────

        private void AttachVideoDownloadSyncHandler(VideoLocalEntity video, int entityLocalId)
        {
            if (VideoToAiVideoRepository.GetById(entityLocalId) == null) return;

            // The media is already on disk, so there is nothing to wait for and the check runs
            // now.
            if (!string.IsNullOrEmpty(video.LocalPath))
            {
                CheckMediasPulled(entityLocalId);
                return;
            }

            if (IsAttached(entityLocalId, MediaType.Video, video.LocalId)) return;

            // The handler must be declared before it is assigned so the lambda can unsubscribe
            // itself.
            EventHandler handler = null;
            handler = (sender, e) =>
            {
                // Completion events that arrive before LocalPath is set are ignored, and the
                // handler stays subscribed until the file is really present.
                if (sender is VideoLocalEntity updatedVideo && !string.IsNullOrEmpty(updatedVideo.LocalPath))
                {
                    updatedVideo.PullCompleted -= handler;
                    CheckMediasPulled(entityLocalId);
                }
            };

            // The record is added before subscribing, so a repeat attach for the same media
            // returns early.
            mediaJunctionRecords.Add(new MediaBindRecord(entityLocalId, MediaType.Video, video.LocalId));
            video.PullCompleted += handler;
        }

        private void AttachImageDownloadSyncHandler(ImageLocalEntity image, int entityLocalId)
        {
            if (VideoToAiVideoRepository.GetById(entityLocalId) == null) return;

            if (!string.IsNullOrEmpty(image.LocalPath))
            {
                CheckMediasPulled(entityLocalId);
                return;
            }

            if (IsAttached(entityLocalId, MediaType.Image, image.LocalId)) return;

            EventHandler handler = null;
            handler = (sender, e) =>
            {
                if (sender is ImageLocalEntity updatedImage && !string.IsNullOrEmpty(updatedImage.LocalPath))
                {
                    updatedImage.PullCompleted -= handler;
                    CheckMediasPulled(entityLocalId);
                }
            };

            mediaJunctionRecords.Add(new MediaBindRecord(entityLocalId, MediaType.Image, image.LocalId));
            image.PullCompleted += handler;
        }

        private void CheckMediasPulled(int entityLocalId)
        {
            var entity = VideoToAiVideoRepository.GetById(entityLocalId);
            if (entity == null) return;

            var entityStagingMedias = GetEntityStagingMedias(entity);
            // With no staged cover cloud id the list is empty, the flag stays true, and the staged
            // version is applied at once.
            bool allMediasExist = true;

            foreach (var pair in entityStagingMedias)
            {
                if (!string.IsNullOrEmpty(pair.CloudId))
                {
                    if (pair.MediaType == MediaType.Image)
                    {
                        var res = _imageService.Repository.GetByCloudId(pair.CloudId);
                        // A cover that is unknown locally or not yet downloaded holds the swap
                        // back. A later PullCompleted runs this check again.
                        if (!res.Success) { allMediasExist = false; }
                        else if (string.IsNullOrEmpty(res.ResponseObject.LocalPath)) { allMediasExist = false; }
                    }
                    else if (pair.MediaType == MediaType.Video)
                    {
                        var res = _videoProcessorLocalService.Repository.GetByCloudId(pair.CloudId);
                        if (!res.Success) { allMediasExist = false; }
                        else if (string.IsNullOrEmpty(res.ResponseObject.LocalPath)) { allMediasExist = false; }
                    }
                }
            }

            if (allMediasExist)
            {
                AtomicSwap(entity.LocalId);
                VideoToAiVideoRepository.MarkAsPulled(entity);
            }
        }

        /// <summary>
        /// Only the staged cover is collected. No other media gates the swap.
        /// </summary>
        private List<MediaInfoDtoModel> GetEntityStagingMedias(VideoToAiVideoLocalEntity entity)
        {
            var medias = new List<MediaInfoDtoModel>();

            if (!string.IsNullOrEmpty(entity?.StagingSettings?.CoverMediaCloudId))
            {
                medias.Add(new MediaInfoDtoModel
                {
                    CloudId = entity.StagingSettings.CoverMediaCloudId,
                    IsToggled = true,
                    MediaType = entity.StagingSettings.CoverMediaType,
                });
            }

            return medias;
        }

        // ─────────────────────────────────────────────────────────────────
        //  Push sync handlers (for offline-created entities being pushed)
        // ─────────────────────────────────────────────────────────────────

        private bool IsPushAttached(int entityLocalId, MediaType type, int mediaLocalId)
        {
            return mediaPushJunctionRecords.Exists(
                x => x.EntityLocalId == entityLocalId && x.MediaLocalId == mediaLocalId && x.Type == type
            );
        }

        private void SetMediaCloudId(int entityLocalId, ImageLocalEntity image)
        {
            var entity = VideoToAiVideoRepository.GetById(entityLocalId);
            if (entity == null) return;
            // The cloud id is written only if this media is still the entity's cover. Otherwise
            // the cover may have changed while the upload was running.
            if (entity.CoverMediaLocalId == image.LocalId)
            {
                entity.CoverMediaCloudId = image.CloudId;
                entity.CoverMediaType = MediaType.Image;
            }
            // false saves locally without pushing. The entity is saved even when no field changed.
            VideoToAiVideoRepository.Update(entity, false);
        }

        private void SetMediaCloudId(int entityLocalId, VideoLocalEntity video)
        {
            var entity = VideoToAiVideoRepository.GetById(entityLocalId);
            if (entity == null) return;
            if (entity.CoverMediaLocalId == video.LocalId)
            {
                entity.CoverMediaCloudId = video.CloudId;
                entity.CoverMediaType = MediaType.Video;
            }
            VideoToAiVideoRepository.Update(entity, false);
        }

#if false // repeats AttachVideoPushSyncHandler and AttachImagePushSyncHandler of VideoToAiVideoService.CoverPushAndStagingImport.cs, the copy built
        private void AttachVideoPushSyncHandler(VideoLocalEntity video, int entityLocalId)
        {
            if (VideoToAiVideoRepository.GetById(entityLocalId) == null) return;

            // The media already exists in the cloud, so its cloud id can be recorded without
            // waiting for an upload.
            if (video.IsCloudObjectExist)
            {
                SetMediaCloudId(entityLocalId, video);
                return;
            }

            if (IsPushAttached(entityLocalId, MediaType.Video, video.LocalId)) return;

            EventHandler handler = null;
            handler = (sender, e) =>
            {
                // The handler unsubscribes only once a completed sync comes with a LocalPath set.
                if (sender is VideoLocalEntity updatedVideo && !string.IsNullOrEmpty(updatedVideo.LocalPath))
                {
                    SetMediaCloudId(entityLocalId, updatedVideo);
                    video.SyncCompleted -= handler;
                }
            };

            mediaPushJunctionRecords.Add(new MediaBindRecord(entityLocalId, MediaType.Video, video.LocalId));
            video.SyncCompleted += handler;
        }

        private void AttachImagePushSyncHandler(ImageLocalEntity image, int entityLocalId)
        {
            if (VideoToAiVideoRepository.GetById(entityLocalId) == null) return;

            if (image.IsCloudObjectExist)
            {
                SetMediaCloudId(entityLocalId, image);
                return;
            }

            if (IsPushAttached(entityLocalId, MediaType.Image, image.LocalId)) return;

            EventHandler handler = null;
            handler = (sender, e) =>
            {
                if (sender is ImageLocalEntity updatedImage && !string.IsNullOrEmpty(updatedImage.LocalPath))
                {
                    SetMediaCloudId(entityLocalId, updatedImage);
                    image.SyncCompleted -= handler;
                }
            };

            mediaPushJunctionRecords.Add(new MediaBindRecord(entityLocalId, MediaType.Image, image.LocalId));
            image.SyncCompleted += handler;
        }
#endif
    }
}
