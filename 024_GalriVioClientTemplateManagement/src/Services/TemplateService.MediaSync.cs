/*
 * Keeps a template's media references in step with the cloud in both directions. On pull, a
 * template with staged server settings waits until every staged image and video that has a CloudId
 * is present locally with a file path. Video downloads still in progress get a one-shot
 * PullCompleted handler. Once all media are local, AtomicSwap makes the staged settings active,
 * maps cloud ids to local ids and refreshes the template lists. On push, images without a CloudId
 * get a one-shot SyncCompleted handler that writes the new CloudId back, and
 * ResolvePendingMediaCloudIds holds a template back while any referenced media is still uploading
 * or unavailable.
 */
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.FileManagementLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;
using GalriVio.Client.TemplateManagementLibrary.Models.Blazor;
using GalriVio.Client.TemplateManagementLibrary.Models.Entities;
using GalriVio.Client.TemplateManagementLibrary.Repositories;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Repositories;
using GalriVio.Client.VideoProcessorLibrary.Interfaces;
using GalriVio.Client.VideoProcessorLibrary.Models.Entities;
using GalriVio.TemplateManagementLibrary.Core.Models.Dto;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text.Json;

namespace GalriVio.Client.TemplateManagementLibrary.Services
{
    public partial class TemplateService : INotifyPropertyChanged, ITemplateLayerLookup
    {
        /// <summary>
        /// Does nothing if the template is gone. If the video already has a LocalPath, the
        /// completeness check runs at once instead of binding a handler. Otherwise it subscribes
        /// and records the template/video pair in the pull list, unless that pair is already bound.
        /// </summary>
        private void AttachVideoDownloadSyncHandler(VideoLocalEntity video, int entityLocalId)
        {
            if (TemplateRepository.GetById(entityLocalId) == null)
                return;

            if (!string.IsNullOrEmpty(video.LocalPath))
            {
                CheckMediasPulled(entityLocalId);
                return;
            }

            if (IsAttached(entityLocalId, MediaType.Video, video.LocalId))
                return;

            // The handler is declared as null first so the lambda can refer to itself and
            // unsubscribe on the first event whose sender has a non-empty LocalPath. Events
            // without a path leave it subscribed.
            EventHandler? handler = null;
            handler = (sender, e) =>
            {
                if (sender is VideoLocalEntity localVideo && !string.IsNullOrEmpty(localVideo.LocalPath))
                {
                    localVideo.PullCompleted -= handler;
                    CheckMediasPulled(entityLocalId);
                }
            };
            mediaPullJunctionRecords.Add(new MediaBindRecord(entityLocalId, MediaType.Video, video.LocalId));
            video.PullCompleted += handler;
        }

        /// <summary>
        /// Staged media without a CloudId are skipped and never block the swap. A media counts as
        /// pulled only if its repository finds it by CloudId and its LocalPath is non-empty.
        /// Example: two staged images, one found with a path and one found with an empty path,
        /// leave allMediasPulled false and nothing is swapped. A later pull completion calls this
        /// again.
        /// </summary>
        private void CheckMediasPulled(int entityLocalId)
        {
            var template = TemplateRepository.GetById(entityLocalId);
            if (template == null) return;

            var stagedMedias = GetEntityStagingMedias(template);
            var allMediasPulled = true;

            foreach (var media in stagedMedias)
            {
                if (!string.IsNullOrEmpty(media.CloudId))
                {
                    if (media.MediaType == MediaType.Image)
                    {
                        var imgResponse = _imageService.Repository.GetByCloudId(media.CloudId);
                        if (!imgResponse.Success)
                            allMediasPulled = false;
                        else if (string.IsNullOrEmpty(imgResponse.ResponseObject.LocalPath))
                            allMediasPulled = false;
                    }
                    else if (media.MediaType == MediaType.Video)
                    {
                        var vidResponse = _videoService.Repository.GetByCloudId(media.CloudId);
                        if (vidResponse.Success)
                        {
                            if (string.IsNullOrEmpty(vidResponse.ResponseObject?.LocalPath))
                                allMediasPulled = false;
                        }
                        else
                            allMediasPulled = false;
                    }
                }
            }

            // Only when every checked medium is local does the staged version replace the active
            // one.
            if (allMediasPulled)
            {
                AtomicSwap(template.LocalId);
                TemplateRepository.MarkAsPulled(template);
            }
        }

        /// <summary>
        /// The template is re-read inside the lock. The method returns early when staged settings
        /// or a staged version are missing. Because a finished swap clears both, a repeated call
        /// does nothing, and the list refreshes at the end run only after a real swap.
        /// </summary>
        private void AtomicSwap(int entityLocalId)
        {
            lock (_lockObject)
            {
                var entity = TemplateRepository.GetById(entityLocalId);
                if (entity?.StagingSettings == null || !entity.StagingServerVersion.HasValue)
                    return;

                entity.UpdateCurrentParameters(entity.StagingSettings);
                // CoverMediaType decides which repository both cover cloud ids are looked up in. A
                // cloud id that is not found leaves the current local id unchanged.
                var isVideoCover = entity?.StagingSettings?.CoverMediaType == MediaType.Video;
                if (!string.IsNullOrEmpty(entity?.StagingSettings?.CoverImageCloudId))
                {
                    // DUPE-REPO: CoverMediaType==Video ise sadece video arama; tersi (Image ise image arama)
                    if (isVideoCover)
                    {
                        var videoResponse = _videoService.Repository.GetByCloudId(entity.StagingSettings.CoverImageCloudId);
                        if (videoResponse?.ResponseObject != null)
                            entity.CoverImageLocalId = videoResponse.ResponseObject.LocalId;
                    }
                    else
                    {
                        var imageResponse = _imageService.Repository.GetByCloudId(entity.StagingSettings.CoverImageCloudId);
                        if (imageResponse?.ResponseObject != null)
                            entity.CoverImageLocalId = imageResponse.ResponseObject.LocalId;
                    }
                }

                if (!string.IsNullOrEmpty(entity?.StagingSettings?.LoadedCoverImageCloudId))
                {
                    if (isVideoCover)
                    {
                        var videoLoadedResponse = _videoService.Repository.GetByCloudId(entity.StagingSettings.LoadedCoverImageCloudId);
                        if (videoLoadedResponse?.ResponseObject != null)
                            entity.LoadedCoverImageLocalId = videoLoadedResponse.ResponseObject.LocalId;
                    }
                    else
                    {
                        var loadedResponse = _imageService.Repository.GetByCloudId(entity.StagingSettings.LoadedCoverImageCloudId);
                        if (loadedResponse?.ResponseObject != null)
                            entity.LoadedCoverImageLocalId = loadedResponse.ResponseObject.LocalId;
                    }
                }

                if (entity?.StagingSettings?.Layers != null)
                {
                    // Each staging layer's position is used to index entity.Layers, so the two
                    // lists are expected to line up by index.
                    for (int i = 0; i < entity.StagingSettings.Layers.Count; i++)
                    {
                        if (!string.IsNullOrEmpty(entity.StagingSettings.Layers[i].ImageCloudId))
                        {
                            var imgResponse = _imageService.Repository.GetByCloudId(entity.StagingSettings.Layers[i].ImageCloudId);
                            if (imgResponse?.ResponseObject != null)
                                entity.Layers[i].ImageLocalId = imgResponse.ResponseObject.LocalId;
                        }
                        if (!string.IsNullOrEmpty(entity.StagingSettings.Layers[i].VideoCloudId))
                        {
                            var vidResponse = _videoService.Repository.GetByCloudId(entity.StagingSettings.Layers[i].VideoCloudId);
                            if (vidResponse?.ResponseObject != null)
                                entity.Layers[i].VideoLocalId = vidResponse.ResponseObject.LocalId;
                        }
                    }
                }

                // The aspect ratio is only derived when the stored value is zero or negative.
                if (entity.AspectRatio <= 0)
                    ApplyTemplateAspectRatio(entity);
                // Promotes the staged version and timestamp to active, then clears all staging
                // fields. Clearing StagingSettings is what makes a repeated call return early. The
                // template is marked synced and usable.
                entity.ActiveServerVersion = entity.StagingServerVersion.Value;
                entity.ActiveServerUpdatedAtUtc = entity.StagingServerUpdatedAtUtc.Value;
                entity.UpdatedTime = entity.ActiveServerUpdatedAtUtc;
                entity.StagingSettings = null;
                entity.StagingServerVersion = null;
                entity.StagingServerUpdatedAtUtc = null;
                entity.CurrentSyncStatus = SyncStatus.Synced;
                entity.NotReadyToUse = false;

                // Saved with skipChangeTracking set to true, unlike SetMediaCloudId, which passes
                // false.
                TemplateRepository.Update(entity, skipChangeTracking: true);
                TemplateRepository.MarkAsPulled(entity);
            }

            // Refresh requests for the photo, video-gif and video lists and the editors are issued
            // after the lock is released.
            RequestUpdateCurrentPhotoTemplateGallery(-1, nameof(AtomicSwap));
            RequestUpdateCurrentVideoGifTemplateGallery(-1, nameof(AtomicSwap));
            RequestUpdateCurrentVideoPrintTemplateGallery(-1, nameof(AtomicSwap));
            RequestUpdateAllLocalPhotoTemplates();
            RequestUpdateAllLocalVideoGifTemplates();
            RequestUpdateAllLocalVideoTemplates();
            RequestUpdateEditorPhotoTemplates();
            RequestUpdateEditorVideoGifTemplates();
        }

        /// <summary>
        /// A push binding matches only when the template id, media local id and media type are all
        /// equal.
        /// </summary>
        private bool IsPushAttached(int whiteLabelLocalId, MediaType type, int mediaLocalId)
        {
            return mediaPushJunctionRecords.Any(x => x.EntityLocalId == whiteLabelLocalId && x.MediaLocalId == mediaLocalId && x.Type == type);
        }

        /// <summary>
        /// If the image already exists in the cloud, its CloudId is written into the template at
        /// once. Otherwise a one-shot handler waits for a SyncCompleted event from an image with
        /// IsCloudObjectExist true, and the pair is recorded so a second call returns at the
        /// IsPushAttached check.
        /// </summary>
        public void AttachImagePushSyncHandler(ImageLocalEntity image, int entityLocalId)
        {
            if (TemplateRepository.GetById(entityLocalId) == null) return;

            if (image.IsCloudObjectExist)
            {
                SetMediaCloudId(entityLocalId, image);
                return;
            }

            if (IsPushAttached(entityLocalId, MediaType.Image, image.LocalId)) return;

            EventHandler? handler = null;
            handler = (sender, e) =>
            {
                if (sender is ImageLocalEntity localImage && localImage.IsCloudObjectExist)
                {
                    image.SyncCompleted -= handler;
                    SetMediaCloudId(entityLocalId, localImage);
                }
            };
            mediaPushJunctionRecords.Add(new MediaBindRecord(entityLocalId, MediaType.Image, image.LocalId));
            image.SyncCompleted += handler;
        }

        /// <summary>
        /// Cover ids are only updated for a non-video cover, because for a video cover the cover
        /// local ids are video ids, not image ids. Every layer whose ImageLocalId matches receives
        /// the CloudId. The template is then saved and the current photo gallery refresh is
        /// requested.
        /// </summary>
        private void SetMediaCloudId(int entityLocalId, ImageLocalEntity image)
        {
            var template = TemplateRepository.GetById(entityLocalId);

            if (template == null) return;

            if (template.CoverMediaType != MediaType.Video)
            {
                if (template.CoverImageLocalId == image.LocalId)
                    template.CoverImageCloudId = image.CloudId;

                if (template.LoadedCoverImageLocalId == image.LocalId)
                    template.LoadedCoverImageCloudId = image.CloudId;
            }

            foreach (var layer in template.Layers)
            {
                if (layer.ImageLocalId == image.LocalId)
                    layer.ImageCloudId = image.CloudId;
            }

            TemplateRepository.Update(template, skipChangeTracking: false);
            RequestUpdateCurrentPhotoTemplateGallery(-1, nameof(SetMediaCloudId));
        }

        /// <summary>
        /// Kapak/katman gorselinde henuz CloudId yoksa, CloudId dolana kadar push handler'i baglar.
        /// </summary>
        public void CheckImagesPushed(TemplateLocalEntity template)
        {
            // A cover or layer image id that no longer resolves in the image repository is reset
            // to -1, dropping the reference. This change is made on the passed template object
            // only; this method does not save it.
            if (template.CoverMediaType != MediaType.Video && template.CoverImageLocalId > 0 && string.IsNullOrEmpty(template.CoverImageCloudId))
            {
                var coverEntity = _imageService.Repository.GetById(template.CoverImageLocalId);
                if (coverEntity == null)
                {
                    template.CoverImageLocalId = -1;
                }
                else
                {
                    AttachImagePushSyncHandler(coverEntity, template.LocalId);
                }
            }

            foreach (var layer in template.Layers)
            {
                if (layer.ImageLocalId > 0 && string.IsNullOrEmpty(layer.ImageCloudId))
                {
                    var layerImage = _imageService.Repository.GetById(layer.ImageLocalId);
                    if (layerImage == null)
                    {
                        layer.ImageLocalId = -1;
                    }
                    else
                    {
                        AttachImagePushSyncHandler(layerImage, template.LocalId);
                    }
                }
            }
        }


        /// <summary>
        /// Sablonun cloud'a itilmesinden once bagli medyalarin CloudId'lerini cozer. Henuz yuklenmemis
        /// medya varsa false doner; sablon o halde gonderilmez, tamamlaninca push
        /// sirasi yine bu noktaya gelir.
        /// </summary>
        internal bool ResolvePendingMediaCloudIds(TemplateLocalEntity template)
        {
            // A null template has nothing to wait for, so it is reported as ready.
            if (template == null)
                return true;

            var changed = false;
            List<string>? waiting = null;

            // Null Layers are treated as empty and null layers are skipped. Each reference with a
            // positive local id and no CloudId is checked.
            foreach (var layer in template.Layers ?? [])
            {
                if (layer == null)
                    continue;

                if (layer.ImageLocalId > 0 && string.IsNullOrEmpty(layer.ImageCloudId))
                {
                    // A Ready medium copies its CloudId into the layer and marks the template
                    // changed. Uploading or Unavailable adds an entry to the waiting list.
                    var state = GetPendingMediaState(_imageService.Repository.GetById(layer.ImageLocalId), out var cloudId);
                    if (state == PendingMediaState.Ready)
                    {
                        layer.ImageCloudId = cloudId;
                        changed = true;
                    }
                    else
                        Wait($"katman '{layer.Name}' gorsel={layer.ImageLocalId}", state);
                }
                if (layer.VideoLocalId > 0 && string.IsNullOrEmpty(layer.VideoCloudId))
                {
                    var state = GetPendingMediaState(_videoService.Repository.GetById(layer.VideoLocalId), out var cloudId);
                    if (state == PendingMediaState.Ready)
                    {
                        layer.VideoCloudId = cloudId;
                        changed = true;
                    }
                    else
                        Wait($"katman '{layer.Name}' video={layer.VideoLocalId}", state);
                }
            }

            // Both cover ids go through GetMedia, which picks the video or image repository by
            // CoverMediaType.
            var videoCover = template.CoverMediaType == MediaType.Video;
            if (template.CoverImageLocalId > 0 && string.IsNullOrEmpty(template.CoverImageCloudId))
            {
                var state = GetPendingMediaState(GetMedia(template.CoverImageLocalId, videoCover), out var cloudId);
                if (state == PendingMediaState.Ready)
                {
                    template.CoverImageCloudId = cloudId;
                    changed = true;
                }
                else
                    Wait($"kapak={template.CoverImageLocalId}", state);
            }
            if (template.LoadedCoverImageLocalId > 0 && string.IsNullOrEmpty(template.LoadedCoverImageCloudId))
            {
                var state = GetPendingMediaState(GetMedia(template.LoadedCoverImageLocalId, videoCover), out var cloudId);
                if (state == PendingMediaState.Ready)
                {
                    template.LoadedCoverImageCloudId = cloudId;
                    changed = true;
                }
                else
                    Wait($"yuklenen kapak={template.LoadedCoverImageLocalId}", state);
            }

            // Resolved ids change the content, so the hash is recomputed before saving. This
            // happens even when other media are still waiting, so partial progress is kept.
            if (changed)
            {
                template.ContentHash = template.ComputeContentHash();
                TemplateRepository.Update(template, skipChangeTracking: true);
            }

            // Waiting messages are throttled to one per template per minute. Example: blocked at
            // t=0s logs, at t=30s stays silent, at t=65s logs again. The method returns false in
            // every case here.
            if (waiting != null)
            {
                var now = DateTime.UtcNow;
                if (!_pendingMediaLogAt.TryGetValue(template.LocalId, out var at) || now - at > TimeSpan.FromMinutes(1))
                {
                    _pendingMediaLogAt[template.LocalId] = now;
                    Trace.WriteLine($"[TPLWAIT] sablon={template.LocalId} '{template.Name}' gonderilmiyor, medya yukleniyor: {string.Join(", ", waiting)}");
                }
                return false;
            }

            // The ready message is written only if a waiting entry existed. Removing the entry
            // lets the next wait for this template log immediately.
            if (_pendingMediaLogAt.TryRemove(template.LocalId, out _))
                Trace.WriteLine($"[TPLWAIT] sablon={template.LocalId} '{template.Name}' medya hazir, gonderiliyor");
            return true;

            // Creates the list on first use, so a non-null waiting list means at least one medium
            // blocked. Entries look like "what:Uploading".
            void Wait(string what, PendingMediaState state)
            {
                (waiting ??= []).Add($"{what}:{state}");
            }

            CloudSyncableObject? GetMedia(int localId, bool video)
                => video ? _videoService.Repository.GetById(localId) : _imageService.Repository.GetById(localId);
        }

        /// <summary>
        /// A missing medium or one whose sync failed is Unavailable. A medium still syncing is
        /// Uploading. Only Ready sets cloudId. Either non-Ready state makes the caller return
        /// false, so a failed upload keeps the template held back.
        /// </summary>
        private static PendingMediaState GetPendingMediaState(CloudSyncableObject? media, out string? cloudId)
        {
            cloudId = null;
            if (media == null)
                return PendingMediaState.Unavailable;

            if (media.IsCloudObjectExist)
            {
                cloudId = media.CloudId;
                return PendingMediaState.Ready;
            }

            return media.CurrentSyncStatus == SyncStatus.SyncFailed
                ? PendingMediaState.Unavailable
                : PendingMediaState.Uploading;
        }
    }
}
