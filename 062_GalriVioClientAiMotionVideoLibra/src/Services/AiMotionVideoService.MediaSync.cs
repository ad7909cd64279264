/*
 * Keeps AI motion video entities in step with their media during pull and push sync. Settings
 * pulled from the server wait in staging fields until every image and video they reference has a
 * local file. Download handlers registered on the media entities call CheckMediasPulled, which
 * then calls AtomicSwap to promote the staged settings, turn cloud ids into local ids and clear
 * staging. The junction record lists stop the same handler being registered twice for one entity
 * and media pair. On the push side, once a media item exists in the cloud, its cloud id is copied
 * onto the entity's cover fields.
 */
using System.ComponentModel;
using GalriVio.AiMotionVideoLibrary.Core.Models.Dto;
using GalriVio.Client.AiMotionVideoLibrary.Models.Entities;
using GalriVio.Client.AiMotionVideoLibrary.Models;
using GalriVio.Client.AiMotionVideoLibrary.Repositories;
using GalriVio.Client.ApiClientLibrary.Services;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.FileManagementLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.Models;
using GalriVio.Client.FileManagementLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.LocalDatabaseLibrary.Repositories;
using GalriVio.Client.MediaTransformersBaseLibrary.Services;
using GalriVio.Client.SettingsLibrary;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Repositories;
using GalriVio.Client.VideoProcessorLibrary.Interfaces;
using GalriVio.Client.VideoProcessorLibrary.Models.Entities;
using GalriVio.Client.VideoProcessorLibrary.Services;
using GalriVio.UserDataLibrary.Core.Models.Dto;

using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Client.AiMotionVideoLibrary.Services
{
    public partial class AiMotionVideoService : INotifyPropertyChanged
    {
        /// <summary>
        /// Promotes the staged server snapshot into the active fields while holding _lockObject. It
        /// does nothing unless the entity exists and has both StagingSettings and
        /// StagingServerVersion, so it acts once per staged version.
        /// </summary>
        private void AtomicSwap(int entityLocalId)
        {
            lock (_lockObject)
            {
                var entity = AiMotionVideoRepository.GetById(entityLocalId);

                if (entity == null) return;
                if (entity.StagingSettings == null) return;
                if (!entity.StagingServerVersion.HasValue) return;

                // Staged parameters are applied first, and only the local id columns are resolved
                // afterwards.
                entity.UpdateCurrentParameters(entity.StagingSettings);

                // Mirror the staged cloud ids onto the local id columns.
                if (!string.IsNullOrEmpty(entity.StagingSettings.InputVideoCloudId))
                {
                    // If no local video matches the cloud id, InputVideoLocalId keeps its previous
                    // value.
                    var r = _videoProcessorLocalService.Repository.GetByCloudId(entity.StagingSettings.InputVideoCloudId);
                    if (r.Success && r.ResponseObject != null)
                        entity.InputVideoLocalId = r.ResponseObject.LocalId;
                }

                // The middle list is rebuilt only when the staging data describes middle frames.
                // Non-image sources map to 0 so that positions stay aligned with the frames. For
                // example, image A, a non-image frame, then image B gives [idA, 0, idB].
                if (entity.StagingSettings.MiddleFrames != null
                    || entity.StagingSettings.MiddleImageCloudIds != null)
                {
                    entity.MiddleImageLocalIds = AiMotionFrameSources.Middle(entity.StagingSettings)
                        .Select(f => f.SourceType == AiMotionFrameSourceType.Image
                            ? ResolveImageLocalId(f.ImageCloudId)
                            : 0)
                        .ToList();
                }

                // A missing end source, or one that is not an image, sets EndImageLocalId to 0.
                if (entity.StagingSettings.EndFrame != null
                    || entity.StagingSettings.EndImageCloudId != null)
                {
                    var end = AiMotionFrameSources.End(entity.StagingSettings);
                    entity.EndImageLocalId = end != null && end.SourceType == AiMotionFrameSourceType.Image
                        ? ResolveImageLocalId(end.ImageCloudId)
                        : 0;
                }

                // Each reference cloud id maps one to one to a resolved local id, so list order
                // and length are kept.
                if (entity.StagingSettings.ReferenceImageCloudIds != null)
                {
                    entity.ReferenceImageLocalIds = entity.StagingSettings.ReferenceImageCloudIds
                        .Select(ResolveImageLocalId)
                        .ToList();
                }

                if (entity.StagingSettings.ReferenceVideoCloudIds != null)
                {
                    entity.ReferenceVideoLocalIds = entity.StagingSettings.ReferenceVideoCloudIds
                        .Select(ResolveVideoLocalId)
                        .ToList();
                }

                // CoverMediaType chooses which repository is searched. Any other type, or a cloud
                // id with no match, leaves CoverMediaLocalId unchanged.
                if (!string.IsNullOrEmpty(entity?.StagingSettings?.CoverMediaCloudId))
                {
                    if (entity.StagingSettings.CoverMediaType == MediaType.Image)
                    {
                        var r = _imageService.Repository.GetByCloudId(entity.StagingSettings.CoverMediaCloudId);
                        if (r.Success && r.ResponseObject != null)
                            entity.CoverMediaLocalId = r.ResponseObject.LocalId;
                    }
                    else if (entity.StagingSettings.CoverMediaType == MediaType.Video)
                    {
                        var r = _videoProcessorLocalService.Repository.GetByCloudId(entity.StagingSettings.CoverMediaCloudId);
                        if (r.Success && r.ResponseObject != null)
                            entity.CoverMediaLocalId = r.ResponseObject.LocalId;
                    }
                }

                // StagingServerUpdatedAtUtc must hold a value here, because .Value on an empty
                // nullable throws.
                entity.ActiveServerVersion = entity.StagingServerVersion.GetValueOrDefault();
                entity.ActiveServerUpdatedAtUtc = entity.StagingServerUpdatedAtUtc.Value;
                entity.UpdatedTime = entity.ActiveServerUpdatedAtUtc;

                // Clearing staging makes a later call return early at the StagingSettings check.
                entity.StagingSettings = default;
                entity.StagingServerVersion = default;
                entity.StagingServerUpdatedAtUtc = default;

                // Runs after CoverMediaLocalId has been resolved above.
                ApplyCoverAspectRatio(entity);

                entity.CurrentSyncStatus = SyncStatus.Synced;
                entity.NotReadyToUse = false;
                // Change tracking is skipped here, unlike in SetMediaCloudId, which passes false.
                AiMotionVideoRepository.Update(entity, skipChangeTracking: true);
                AiMotionVideoRepository.MarkAsPulled(entity);
            }
        }

        /// <summary>
        /// Linear search of the pull handler records, matching on entity id, media id and media
        /// type together.
        /// </summary>
        private bool IsAttached(int whiteLabelLocalId, MediaType type, int mediaLocalId)
        {
            return mediaJunctionRecords.Exists(x => x.EntityLocalId == whiteLabelLocalId
                && x.MediaLocalId == mediaLocalId && x.Type == type);
        }

        /// <summary>
        /// If the video already has a local file, the entity is rechecked at once. Otherwise a
        /// handler is attached to PullCompleted, at most once per entity and video pair.
        /// </summary>
        private void AttachVideoDownloadSyncHandler(VideoLocalEntity video, int entityLocalId)
        {
            if (AiMotionVideoRepository.GetById(entityLocalId) == null)
                return;

            if (!string.IsNullOrEmpty(video.LocalPath))
            {
                CheckMediasPulled(entityLocalId);
            }
            else
            {
                if (IsAttached(entityLocalId, MediaType.Video, video.LocalId))
                    return;

                // The handler is first set to null so that the lambda can refer to itself and
                // unsubscribe.
                EventHandler handler = null;
                handler = (sender, e) =>
                {
                    // Events that arrive while LocalPath is still empty leave the handler
                    // subscribed, so it waits for a later completion.
                    var sVideo = sender as VideoLocalEntity;
                    if (sVideo != null
                        && !string.IsNullOrEmpty(sVideo.LocalPath))
                    {
                        sVideo.PullCompleted -= handler;
                        CheckMediasPulled(entityLocalId);
                    }
                };
                // The record is added before subscribing, so a second call for the same pair
                // returns at the IsAttached check.
                mediaJunctionRecords.Add(new MediaBindRecord(entityLocalId, MediaType.Video, video.LocalId));
                video.PullCompleted += handler;
            }
        }

        /// <summary>
        /// Image counterpart of AttachVideoDownloadSyncHandler, with the same flow and its own
        /// handler.
        /// </summary>
        private void AttachImageDownloadSyncHandler(ImageLocalEntity image, int entityLocalId)
        {
            if (AiMotionVideoRepository.GetById(entityLocalId) == null)
                return;

            if (!string.IsNullOrEmpty(image.LocalPath))
            {
                CheckMediasPulled(entityLocalId);
            }
            else
            {
                if (IsAttached(entityLocalId, MediaType.Image, image.LocalId))
                    return;

                EventHandler handler = null;
                handler = (sender, e) =>
                {
                    var sVideo = sender as ImageLocalEntity;
                    if (sVideo != null
                        && !string.IsNullOrEmpty(sVideo.LocalPath))
                    {
                        sVideo.PullCompleted -= handler;
                        CheckMediasPulled(entityLocalId);
                    }
                };
                mediaJunctionRecords.Add(new MediaBindRecord(entityLocalId, MediaType.Image, image.LocalId));
                image.PullCompleted += handler;
            }
        }

        /// <summary>
        /// Promotes staging only when every staged media item with a cloud id is present locally
        /// with a non-empty LocalPath. If the media list is empty, allPulled stays true and the
        /// swap happens immediately.
        /// </summary>
        private void CheckMediasPulled(int entityLocalId)
        {
            var entity = AiMotionVideoRepository.GetById(entityLocalId);
            if (entity == null) return;

            var entityInfoAndMedias = GetEntityStagingMedias(entity);
            var allPulled = true;

            foreach (var info in entityInfoAndMedias)
            {
                // Entries without a cloud id count as pulled.
                if (string.IsNullOrEmpty(info.CloudId))
                    continue;

                if (info.MediaType == MediaType.Image)
                {
                    var imageModelResponse = _imageService.Repository.GetByCloudId(info.CloudId);
                    // A lookup that fails marks the set as not pulled. The loop goes on, but only
                    // the single flag is used.
                    if (!imageModelResponse.Success)
                    {
                        allPulled = false;
                        continue;
                    }

                    // When Success is true, ResponseObject is used without a null check.
                    if (string.IsNullOrEmpty(imageModelResponse.ResponseObject.LocalPath))
                    {
                        allPulled = false;
                        continue;
                    }
                }
                else if (info.MediaType == MediaType.Video)
                {
                    var videoModelResponse = _videoProcessorLocalService.Repository.GetByCloudId(info.CloudId);
                    if (!videoModelResponse.Success)
                    {
                        allPulled = false;
                        continue;
                    }

                    if (string.IsNullOrEmpty(videoModelResponse.ResponseObject.LocalPath))
                    {
                        allPulled = false;
                        continue;
                    }
                }
            }

            // Media types other than Image and Video are never checked, so they do not block the
            // swap.
            if (allPulled)
            {
                AtomicSwap(entity.LocalId);
                // AtomicSwap also calls MarkAsPulled itself. Here it receives the instance read at
                // the start of this method.
                AiMotionVideoRepository.MarkAsPulled(entity);
            }
        }

        /// <summary>
        /// Lists the staged media in this order: cover, input video, images, then reference videos.
        /// A null entity or null staging gives an empty list. Duplicate cloud ids are not removed,
        /// so such media are checked once for each entry.
        /// </summary>
        private List<MediaInfoDtoModel> GetEntityStagingMedias(AiMotionVideoLocalEntity entity)
        {
            var list = new List<MediaInfoDtoModel>();

            // Cover media (image or video).
            if (!string.IsNullOrEmpty(entity?.StagingSettings?.CoverMediaCloudId))
            {
                list.Add(new MediaInfoDtoModel
                {
                    CloudId = entity.StagingSettings.CoverMediaCloudId,
                    IsToggled = true,
                    MediaType = entity.StagingSettings.CoverMediaType,
                });
            }

            // Input video.
            if (!string.IsNullOrEmpty(entity?.StagingSettings?.InputVideoCloudId))
            {
                list.Add(new MediaInfoDtoModel
                {
                    CloudId = entity.StagingSettings.InputVideoCloudId,
                    IsToggled = true,
                    MediaType = MediaType.Video,
                });
            }

            // Every image cloud id (middle/end frames, references, input frames).
            foreach (var imageCloudId in EnumerateMotionInputImageCloudIds(entity?.StagingSettings))
            {
                // IsToggled is set to true for every entry.
                list.Add(new MediaInfoDtoModel
                {
                    CloudId = imageCloudId,
                    IsToggled = true,
                    MediaType = MediaType.Image,
                });
            }

            // Reference videos.
            if (entity?.StagingSettings?.ReferenceVideoCloudIds != null)
            {
                foreach (var v in entity.StagingSettings.ReferenceVideoCloudIds)
                {
                    // Empty reference video ids are skipped, matching how
                    // EnumerateMotionInputImageCloudIds handles images.
                    if (string.IsNullOrEmpty(v)) continue;
                    list.Add(new MediaInfoDtoModel
                    {
                        CloudId = v,
                        IsToggled = true,
                        MediaType = MediaType.Video,
                    });
                }
            }

            return list;
        }

        /// <summary>
        /// Lazy iterator that yields non-empty image cloud ids in this order: middle frames, end
        /// frame, reference images, then input frames. Frame sources that are not images are
        /// skipped.
        /// </summary>
        private static IEnumerable<string> EnumerateMotionInputImageCloudIds(AiMotionVideoDtoModel dto)
        {
            if (dto == null) yield break;

            foreach (var f in AiMotionFrameSources.Middle(dto))
            {
                if (f.SourceType == AiMotionFrameSourceType.Image && !string.IsNullOrEmpty(f.ImageCloudId))
                    yield return f.ImageCloudId;
            }

            var end = AiMotionFrameSources.End(dto);
            if (end != null && end.SourceType == AiMotionFrameSourceType.Image && !string.IsNullOrEmpty(end.ImageCloudId))
                yield return end.ImageCloudId;

            if (dto.ReferenceImageCloudIds != null)
            {
                foreach (var id in dto.ReferenceImageCloudIds)
                    if (!string.IsNullOrEmpty(id)) yield return id;
            }

            foreach (var f in AiMotionFrameSources.Input(dto))
            {
                if (f.SourceType == AiMotionFrameSourceType.Image && !string.IsNullOrEmpty(f.ImageCloudId))
                    yield return f.ImageCloudId;
            }
        }

        /// <summary>
        /// Uses a separate record list from the pull side, so one media item can have a download
        /// handler and a push handler at the same time.
        /// </summary>
        private bool IsPushAttached(int whiteLabelLocalId, MediaType type, int mediaLocalId)
        {
            return mediaPushJunctionRecords.Exists(x => x.EntityLocalId == whiteLabelLocalId
                  && x.MediaLocalId == mediaLocalId && x.Type == type);
        }

        /// <summary>
        /// Copies the image's cloud id only when that image is the entity's cover. Update runs
        /// whether or not anything changed, with change tracking enabled.
        /// </summary>
        private void SetMediaCloudId(int entityLocalId, ImageLocalEntity image)
        {
            var entity = AiMotionVideoRepository.GetById(entityLocalId);
            if (entity == null) return;

            if (entity.CoverMediaLocalId == image.LocalId)
            {
                entity.CoverMediaCloudId = image.CloudId;
                entity.CoverMediaType = MediaType.Image;
            }
            AiMotionVideoRepository.Update(entity, skipChangeTracking: false);
        }

        /// <summary>
        /// Video overload with the same rule. It also sets CoverMediaType to Video when the cover
        /// matches.
        /// </summary>
        private void SetMediaCloudId(int entityLocalId, VideoLocalEntity video)
        {
            var entity = AiMotionVideoRepository.GetById(entityLocalId);
            if (entity == null) return;

            if (entity.CoverMediaLocalId == video.LocalId)
            {
                entity.CoverMediaCloudId = video.CloudId;
                entity.CoverMediaType = MediaType.Video;
            }
            AiMotionVideoRepository.Update(entity, skipChangeTracking: false);
        }

        /// <summary>
        /// If the video already exists in the cloud, its cloud id is copied at once. Otherwise a
        /// one-time handler on SyncCompleted does it later.
        /// </summary>
        private void AttachVideoPushSyncHandler(VideoLocalEntity video, int entityLocalId)
        {
            if (AiMotionVideoRepository.GetById(entityLocalId) == null)
                return;

            if (video.IsCloudObjectExist)
            {
                SetMediaCloudId(entityLocalId, video);
            }
            else
            {
                if (IsPushAttached(entityLocalId, MediaType.Video, video.LocalId))
                    return;

                EventHandler handler = null;
                handler = (sender, e) =>
                {
                    // The handler acts only when the sender has a LocalPath. It then updates the
                    // entity and unsubscribes from the video that was captured.
                    var sVideo = sender as VideoLocalEntity;
                    if (sVideo != null
                        && !string.IsNullOrEmpty(sVideo.LocalPath))
                    {
                        SetMediaCloudId(entityLocalId, sVideo);
                        video.SyncCompleted -= handler;
                    }
                };
                // The push record is added before subscribing, so IsPushAttached blocks a second
                // handler for the same pair.
                mediaPushJunctionRecords.Add(new MediaBindRecord(entityLocalId, MediaType.Video, video.LocalId));
                video.SyncCompleted += handler;
            }
        }
    }
}
