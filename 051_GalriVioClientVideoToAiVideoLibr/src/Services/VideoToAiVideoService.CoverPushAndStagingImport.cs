/*
 * Links an effect's cover media to its cloud copy, copies or deletes an event's effect junctions,
 * and pulls an effect's staged cloud media down to the device. CheckCoverMediaPushed finds the
 * local image or video behind a cover that has no cloud id yet and hangs a one-shot SyncCompleted
 * handler on it. When that handler fires, ApplyPushedCover writes the cloud id, marks the cover
 * Custom, saves the entity and asks the gallery lists to refresh. TryDownloadStagingMedias imports
 * each staged image or video by cloud id and attaches download handlers, or swaps at once when
 * there is nothing to import.
 */
using System.ComponentModel;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using GalriVio.Client.VideoProcessorLibrary.Models.Entities;
using GalriVio.Client.VideoToAiVideoLibrary.Models.Entities;
using GalriVio.VideoToAiVideoLibrary.Core.Models.Dto;

namespace GalriVio.Client.VideoToAiVideoLibrary.Services
{
    public partial class VideoToAiVideoService : INotifyPropertyChanged
    {
        /// <summary>
        /// Acts only when a cover is set locally (id above zero) but has no cloud id yet. If the
        /// cover's local media row is gone, the local id becomes -1 on this instance only; nothing
        /// here saves that change.
        /// </summary>
        public void CheckCoverMediaPushed(VideoToAiVideoLocalEntity entity)
        {
            if (entity.CoverMediaLocalId > 0 && string.IsNullOrEmpty(entity.CoverMediaCloudId))
            {
                if (entity.CoverMediaType == MediaType.Image)
                {
                    var image = _imageService.Repository.GetById(entity.CoverMediaLocalId);
                    if (image == null)
                    {
                        entity.CoverMediaLocalId = -1;
                    }
                    else
                    {
                        AttachImagePushSyncHandler(image, entity.LocalId);
                    }
                }
                else if (entity.CoverMediaType == MediaType.Video)
                {
                    var video = _videoProcessorLocalService.Repository.GetById(entity.CoverMediaLocalId);
                    if (video == null)
                    {
                        entity.CoverMediaLocalId = -1;
                    }
                    else
                    {
                        AttachVideoPushSyncHandler(video, entity.LocalId);
                    }
                }
            }
        }

        public async Task CopyEventJuncs(EntityDbInfo from, EntityDbInfo to)
        {
            // Walks the source event's junctions in ascending SortOrder and awaits each add before
            // starting the next, so the target gets them one at a time. Junctions whose effect no
            // longer exists are skipped.
            var enumerable = VideoToAiVideoEventJunctionRepository.GetListByEventLocalId(from.LocalId).OrderBy(x => x.SortOrder);
            foreach (var x in enumerable)
            {
                var effect = VideoToAiVideoRepository.GetById(x.VideoToAiVideoLocalId);
                if (effect != null == true)
                {
                     await AddVideoToAiVideoToEventAsync(effect, to);
                }
            }
        }

        public void DeleteEventJuncs(EntityDbInfo entityDbInfo)
        {
            var enumerable = VideoToAiVideoEventJunctionRepository.GetListByEventLocalId(entityDbInfo.LocalId).OrderBy(x => x.SortOrder);
            foreach (var x in enumerable)
            {
                VideoToAiVideoEventJunctionRepository.Delete(x);
            }
        }

        public record UpdateRequest(int ForceChangeId);
        public record GetRequest(EntityDbInfo DbInfo);
        public record OrderChangeRequest(int FromId, int ToOrder);
        /// <summary>
        /// An empty cloud id means the sync gave no usable result, so the cover is left unchanged.
        /// The calling handler has already detached itself, so this cover is not tried again.
        /// </summary>
        private void ApplyPushedCover(VideoToAiVideoLocalEntity entity, int coverMediaLocalId, MediaType coverMediaType, string cloudId)
        {
            if (string.IsNullOrEmpty(cloudId) == true)
            {
                return;
            }
            entity.CoverMediaCloudId = cloudId;
            entity.CoverMediaLocalId = coverMediaLocalId;
            entity.CoverMediaType = coverMediaType;
            entity.SelectedCoverMediaOptionType = CoverMediaOptionType.Custom;
            ApplyCoverAspectRatio(entity);

            VideoToAiVideoRepository.Update(entity, false);
            RequestUpdateCurrentVideoToAiVideoGalleryList();

            RequestUpdateAllLocalVideoToAiVideosGalleryList(entity.LocalId);
            RequestUpdateFavoritesVideoToAiVideosGalleryList(entity.LocalId);
        }

        private void AttachVideoPushSyncHandler(VideoLocalEntity video, int entityLocalId)
        {
            // The effect is read again by id, and this instance, not the caller's copy, is the one
            // the handler later edits and saves.
            var entity = VideoToAiVideoRepository.GetById(entityLocalId);
            if (entity == null)
            {
                return;
            }
            int coverMediaLocalId = video.LocalId;
            var coverMediaType = MediaType.Video;

            // The handler removes itself first, so it runs once per attach; it is declared before
            // it is assigned so the lambda can refer to itself. The local id and type are taken
            // now, but CloudId is read only when the event fires.
            EventHandler? handler = null;
            handler = (s, e) =>
            {
                video.SyncCompleted -= handler;
                ApplyPushedCover(entity, coverMediaLocalId, coverMediaType, video.CloudId);
            };
            video.SyncCompleted += handler;
        }

        private void AttachImagePushSyncHandler(ImageLocalEntity image, int entityLocalId)
        {
            var entity = VideoToAiVideoRepository.GetById(entityLocalId);
            if (entity == null)
            {
                return;
            }
            int coverMediaLocalId = image.LocalId;
            var coverMediaType = MediaType.Image;

            // Same one-shot pattern as the video handler, with the cover type fixed to Image.
            EventHandler? handler = null;
            handler = (s, e) =>
            {
                image.SyncCompleted -= handler;
                ApplyPushedCover(entity, coverMediaLocalId, coverMediaType, image.CloudId);
            };
            image.SyncCompleted += handler;
        }

        /// Sunucudan gelen kayit yerel eksikse once medyalari yaratir; entity kendi
        /// sonlanmasini medya sonlanmasiyla zincirler. $type metadata'ya bagimli degil.
        private async Task TryDownloadStagingMedias(VideoToAiVideoLocalEntity entity)
        {
            var medias = GetEntityStagingMedias(entity);
            if (medias.Count == 0)
            {
                // Gorsel yoksa dogrudan swap.
                AtomicSwap(entity.LocalId);
                return;
            }
            // True when either the entity or its staged settings are the default. For example,
            // IsDefault false with no StagingSettings gives null == true, which is false.
            var settingsFollowsCloud = entity.IsDefault
                                       || entity.StagingSettings?.IsDefault == true;
            foreach (var media in medias)
            {
                if (media.MediaType == MediaType.Image)
                {
                    var image = await _imageService
                        .ImportFromCloudByCloudIdAsync(media.CloudId, settingsFollowsCloud);
                    // The first failed import marks the entity SyncFailed, saves it and stops.
                    // Media later in the list are not imported, and handlers already attached for
                    // earlier media stay in place.
                    if (image.Success == false)
                    {
                        entity.CurrentSyncStatus = SyncStatus.SyncFailed;
                        VideoToAiVideoRepository.Update(entity, true);
                        return;
                    }

                    AttachImageDownloadSyncHandler(image.Image, entity.LocalId);
                }
                else if (media.MediaType == MediaType.Video)
                {
                    var video = await _videoProcessorLocalService
                        .ImportFromCloudByCloudIdAsync(media.CloudId, settingsFollowsCloud);
                    if (video.Success == false)
                    {
                        entity.CurrentSyncStatus = SyncStatus.SyncFailed;
                        VideoToAiVideoRepository.Update(entity, true);
                        return;
                    }

                    AttachVideoDownloadSyncHandler(video.Video, entity.LocalId);
                }
            }
        }
    }
}
