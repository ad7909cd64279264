/*
 * Part of AiEffectService that handles the local lifecycle of effect-generation result records,
 * and pulls the images named in an effect's staged settings before promoting those settings. A
 * result record is inserted by GenerateAiEffectResult, given a request and an input cloud id by
 * the setters, then flagged ready by RunAiEffectResult, which can also hook a completion callback.
 * For effects, RunPullImageAsync resolves each referenced image and either checks readiness at
 * once or hooks that image's PullCompleted event, recorded in mediaJunctionRecords so each
 * effect/image pair is hooked only once. CheckMediasPulled calls AtomicSwap only when every staged
 * image has a local path. AtomicSwap copies the staging settings into the active ones under
 * _lockObject and then asks the gallery lists to refresh.
 */
using System.ComponentModel;
using GalriVio.AiEffectLibrary.Core.Enums;
using GalriVio.AiEffectLibrary.Core.Models;
using GalriVio.AiEffectLibrary.Core.Models.Api;
using GalriVio.AiEffectLibrary.Core.Models.Dto;
using GalriVio.Client.AiEffectLibrary.Models.Entities;
using GalriVio.Client.AiEffectLibrary.Repositories;
using GalriVio.Client.ApiClientLibrary.Services;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.Helpers;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Repositories;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.SettingsLibrary.Enums;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Repositories;
using GalriVio.Client.UserDataLibrary.Services;
using GalriVio.UserDataLibrary.Core.Models.Api;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using static GalriVio.Client.AiEffectLibrary.Models.Entities.AiEffectLocalEntity;

namespace GalriVio.Client.AiEffectLibrary.Services
{
    public partial class AiEffectService : INotifyPropertyChanged
    {

        /// <summary>
        /// Closes a result record once its media is synced. A record already Completed is left
        /// alone. If the lookup by ResultMediaCloudId fails, the record is closed with
        /// InputFileNotFound. If the image exists but is not Synced, nothing changes, so the check
        /// can simply be repeated later.
        /// </summary>
        internal void CheckAiEffectResultImagesExist(AiEffectGenerateResultLocalEntity entity)
        {
            if (entity.ProcessStatus == ProcessLocalResultStatus.Completed)
                return;

            var isInExecutionMediasAvailable = true;

            var inputImage = _imageProcessorLocalService.Repository.GetByCloudId(entity.ResultMediaCloudId);
            if (!inputImage.Success)
            {
                entity.ProcessStatus = ProcessLocalResultStatus.Completed;
                entity.ResultCode = AiEffectResultCode.InputFileNotFound;
                // The failure path sets ProcessStatus itself before MarkAsCompleted, while the
                // success path below sets only ResultCode before the same call.
                AiEffectResultRepository.MarkAsCompleted(entity);
                return;
            }

            // Any status other than Synced keeps the record open for a later check.
            if (inputImage.ResponseObject.CurrentSyncStatus != SyncStatus.Synced)
                isInExecutionMediasAvailable = false;

            if (isInExecutionMediasAvailable)
            {
                entity.ResultCode = AiEffectResultCode.Success;
                AiEffectResultRepository.MarkAsCompleted(entity);
            }
        }

        /// <summary>
        /// The record is persisted as soon as it is created. Callers pass the returned instance to
        /// the setters and to RunAiEffectResult.
        /// </summary>
        public AiEffectGenerateResultLocalEntity GenerateAiEffectResult(int captureResultLocalId)
        {
            AiEffectGenerateResultLocalEntity result = new AiEffectGenerateResultLocalEntity(
                captureResultLocalId);
            _aiEffectResultRepository.Insert(result);
            return result;
        }

        /// <summary>
        /// A null record is ignored without error. Otherwise the request is stored on the entity
        /// and saved.
        /// </summary>
        public void SetAiEffectRequest(AiEffectGenerateResultLocalEntity effectResult, AiEffectGenerateRunRequest request)
        {
            if (effectResult == null)
                return;

            effectResult.SetRequest(request);
            _aiEffectResultRepository.Update(effectResult, false);
        }

        /// <summary>
        /// Only the image's CloudId is stored, not its local id. A null record or image is ignored.
        /// </summary>
        public void SetAiEffectInputImage(AiEffectGenerateResultLocalEntity effectResult, ImageLocalEntity image)
        {
            if (effectResult == null || image == null)
                return;

            effectResult.SetInputImage(image.CloudId);
            AiEffectResultRepository.Update(effectResult, false);
        }

        /// <summary>
        /// Same as the method above for callers that hold only a cloud id. The id itself is not
        /// checked here.
        /// </summary>
        public void SetAiEffectInputCloudId(AiEffectGenerateResultLocalEntity effectResult, string cloudId)
        {
            if (effectResult == null)
                return;

            effectResult.SetInputImage(cloudId);
            AiEffectResultRepository.Update(effectResult, false);
        }

        /// <summary>
        /// When InputImageCloudId is missing, the method returns without starting anything. Because
        /// the check goes through a null-conditional chain, a null effectResult or a null Request
        /// also ends here: IsNullOrEmpty(null) is true.
        /// </summary>
        public void RunAiEffectResult(AiEffectGenerateResultLocalEntity effectResult,
            Action<AiEffectGenerateResultLocalEntity>? processCompletedAction)
        {
            // Misafirin “Original” seçimi — sunucuyu hiç çalıştırma.
            if (effectResult?.UseOriginal == true)
            {
                System.Diagnostics.Trace.WriteLine(
                    $"[MTRUN] RunAiEffectResult SKIP: UseOriginal (misafir 'Original' secti) localId={effectResult.LocalId}");
                return;
            }

            if (string.IsNullOrEmpty(effectResult?.Request?.InputImageCloudId))
                return;

            // Each call adds a new handler, so calling twice with a callback makes it run twice
            // when ProcessCompleted fires.
            if (processCompletedAction != null)
                effectResult.ProcessCompleted += (sender, e) => { processCompletedAction?.Invoke(effectResult); };

            // The ready flag is saved straight away, so the repository holds the ready state.
            effectResult.SetAsReadyToStart();
            AiEffectResultRepository.Update(effectResult, false);
        }

        /// <summary>
        /// Counts credits of records that succeeded or are not yet Completed, so finished failures
        /// are excluded. Example: credits 2 (Success), 3 (completed, failed) and 1 (still running)
        /// give 3.
        /// </summary>
        public float GetTotalConsumedCreditsByIds(List<int> faceSwapResultIds)
        {
            var list = _aiEffectResultRepository.GetListByIds(faceSwapResultIds);
            return list.Where(f => f.ResultCode == AiEffectResultCode.Success || !f.Completed).Sum(f => f.CreditsConsumed);
        }

        /// <summary>
        /// Handles the cover, custom background and image prompt cloud ids from the active
        /// Settings. Each non-empty id is looked up through GetByCloudIdOrPushAsNew, and only
        /// successful lookups get a readiness hook.
        /// </summary>
        internal async Task RunPullImageAsync(AiEffectLocalEntity entity)
        {
            if (!string.IsNullOrEmpty(entity.Settings.CoverImageCloudId))
            {
                var coverImage = _imageService.Repository.GetByCloudIdOrPushAsNew(
                    entity.Settings.CoverImageCloudId);
                if (coverImage.Success)
                    AttachImageDownloadSyncHandler(coverImage.ResponseObject, entity.LocalId);
            }
            if (!string.IsNullOrEmpty(entity.Settings.CustomBackgroundImageCloudId))
            {
                var coverImage = _imageService.Repository.GetByCloudIdOrPushAsNew(
                    entity.Settings.CustomBackgroundImageCloudId);
                if (coverImage.Success)
                    AttachImageDownloadSyncHandler(coverImage.ResponseObject, entity.LocalId);
            }

            if (!string.IsNullOrEmpty(entity.Settings.ImagePromptCloudId))
            {
                var faceImage = _imageService.Repository.GetByCloudIdOrPushAsNew(
                    entity.Settings.ImagePromptCloudId);
                if (faceImage.Success)
                    AttachImageDownloadSyncHandler(faceImage.ResponseObject, entity.LocalId);
            }
        }
        /// <summary>
        /// True when mediaJunctionRecords already holds this effect id, media type and media local
        /// id. The first parameter receives the effect local id from
        /// AttachImageDownloadSyncHandler.
        /// </summary>
        private bool IsAttached(int whiteLabelLocalId, MediaType type, int mediaLocalId) => 
            mediaJunctionRecords.Exists(x => x.EntityLocalId == whiteLabelLocalId &&  x.MediaLocalId == mediaLocalId && x.Type == type);

        /// <summary>
        /// Returns if the effect no longer exists. An image that already has a LocalPath is checked
        /// at once. Otherwise a one-shot PullCompleted handler is hooked, once per effect/image
        /// pair.
        /// </summary>
        private void AttachImageDownloadSyncHandler(ImageLocalEntity image, int entityLocalId)
        {
            if (AiEffectRepository.GetById(entityLocalId) == null)
                return;

            if (!string.IsNullOrEmpty(image.LocalPath))
            {
                CheckMediasPulled(entityLocalId);
            }
            else
            {
                if (IsAttached(entityLocalId, MediaType.Image, image.LocalId))
                    return;

                // The handler variable is declared first so the lambda can refer to itself and
                // unsubscribe.
                EventHandler? handler = null;
                handler = (sender, e) =>
                {
                    // A pull event that leaves LocalPath empty keeps the handler subscribed for a
                    // later event.
                    if (sender is ImageLocalEntity img && !string.IsNullOrEmpty(img.LocalPath))
                    {
                        img.PullCompleted -= handler;
                        CheckMediasPulled(entityLocalId);
                    }
                };

                // The record is added before subscribing, and this file never removes it, so the
                // pair is not hooked again even after the handler detaches.
                mediaJunctionRecords.Add(
                    new MediaBindRecord(entityLocalId, MediaType.Image, image.LocalId));
                image.PullCompleted += handler;
            }
        }

        /// <summary>
        /// Every staged image must exist locally by cloud id and have a LocalPath. Any missing one
        /// blocks the swap, and a later PullCompleted runs this check again. With no staged images
        /// the list is empty and readyToUse stays true, so AtomicSwap runs and returns early itself
        /// if StagingSettings is null.
        /// </summary>
        internal void CheckMediasPulled(int entityLocalId)
        {
            var entity = AiEffectRepository.GetById(entityLocalId);
            if (entity == null)
                return;

            var rests = GetEntityStagingMedias(entity);
            bool readyToUse = true;
            foreach(var media in rests)
            {
                if (!string.IsNullOrEmpty(media.CloudId) && media.MediaType == MediaType.Image)
                {
                    var result = _imageService.Repository.GetByCloudId(media.CloudId);
                    if (!result.Success)
                    {
                        readyToUse = false;
                        // ResponseObject is not read after a failed lookup, so the loop moves on
                        // to the next media.
                        continue;
                    }

                    if (string.IsNullOrEmpty(result.ResponseObject.LocalPath))
                        readyToUse = false;
                }
            }

            if (readyToUse)
            {
                AtomicSwap(entity.LocalId);
                // This marks the copy fetched before the swap; AtomicSwap also marks its own
                // fetched copy.
                AiEffectRepository.MarkAsPulled(entity);
            }
        }

        /// <summary>
        /// StagingSettings and StagingServerVersion must both be set, and StagingServerUpdatedAtUtc
        /// is read with .Value, so it must be set too or InvalidOperationException is thrown. The
        /// image lookups read StagingSettings, which is why clearing the staging fields comes last.
        /// </summary>
        internal void AtomicSwap(int entityLocalId)
        {
            lock (_lockObject)
            {
                var entityInServer = AiEffectRepository.GetById(entityLocalId);
                if (entityInServer == null)
                    return;

                if (entityInServer.StagingSettings == null || entityInServer.StagingServerVersion == null)
                    return;

                // Active parameters take the staged settings first; the cover and background local
                // ids below are then resolved from the staged cloud ids.
                entityInServer.UpdateCurrentParameters(entityInServer.StagingSettings);

                if (!string.IsNullOrEmpty(entityInServer?.StagingSettings?.CoverImageCloudId))
                {
                    var image = _imageService.Repository.GetByCloudId(entityInServer.StagingSettings.CoverImageCloudId);
                    if (image?.ResponseObject != null)
                    {
                        var img = image.ResponseObject;
                        entityInServer.CoverImageLocalId = img.LocalId;
                        // Splash/galeri kartı CoverAspectRatio ile G/Y seçer. Ayarlardan gelen CoverAspectRatio
                        // resmin GERÇEK oranını temsil etmiyor (ör. ayar 9:16 gelip aslı 16:9 olabiliyor);
                        // bu da splashta zedeleniyordu. İnen görselin gerçek boyutundan ezerek düzelt.
                        if (img.Width > 0 && img.Height > 0)
                            entityInServer.CoverAspectRatio = img.AspectRatio;
                    }
                }

                if (!string.IsNullOrEmpty(entityInServer?.StagingSettings?.CustomBackgroundImageCloudId))
                {
                    var image = _imageService.Repository.GetByCloudId(
                        entityInServer.StagingSettings.CustomBackgroundImageCloudId);
                    if (image?.ResponseObject != null)
                        entityInServer.CustomBackgroundImageLocalId = image.ResponseObject.LocalId;
                }

                // GetValueOrDefault cannot yield a default here, since a null StagingServerVersion
                // already returned above.
                entityInServer.ActiveServerVersion = entityInServer.StagingServerVersion.GetValueOrDefault();
                entityInServer.ActiveServerUpdatedAtUtc = entityInServer.StagingServerUpdatedAtUtc.Value;
                entityInServer.UpdatedTime = entityInServer.ActiveServerUpdatedAtUtc;

                // With the staging fields cleared, a repeated call returns at the null check
                // above.
                entityInServer.StagingSettings = null;
                entityInServer.StagingServerVersion = null;
                entityInServer.StagingServerUpdatedAtUtc = null;
                entityInServer.CurrentSyncStatus = SyncStatus.Synced;
                entityInServer.NotReadyToUse = false;

                AiEffectRepository.Update(entityInServer, true);
                AiEffectRepository.MarkAsPulled(entityInServer);
                // The editor list refreshes only for editor effects. The public list refreshes
                // only when a user is signed in and the effect belongs to someone else.
                if (entityInServer.IsEditor)
                    RequestUpdateEditorEffectsEffectsGalleryList();

                if (!string.IsNullOrEmpty(_auth.UserId) && !entityInServer.IsOwnedByUser(_auth.UserId))
                    RequestUpdatePublicEffectsEffectsGalleryList();
            }

            // These two refreshes run outside the lock, and they also run when the swap returned
            // early.
            RequestUpdateMyEffectsEffectsGalleryList();
            RequestUpdateCurrentEffectGalleryList();
        }

        /// <summary>
        /// Lists the staged images in this order: cover, image prompt, custom background, then each
        /// non-empty id from MultipleImagePromptCloudIds. Each entry is typed Image and toggled on.
        /// A null entity or null StagingSettings gives an empty list.
        /// </summary>
        private List<MediaInfoDtoModel> GetEntityStagingMedias(AiEffectLocalEntity entity)
        {
            List<MediaInfoDtoModel> medias = [];

            if (!string.IsNullOrEmpty(entity?.StagingSettings?.CoverImageCloudId))
                medias.Add(new MediaInfoDtoModel
                {
                    CloudId = entity?.StagingSettings?.CoverImageCloudId, 
                    IsToggled = true, 
                    MediaType = MediaType.Image
                });

            if (!string.IsNullOrEmpty(entity?.StagingSettings?.ImagePromptCloudId))
                medias.Add(new MediaInfoDtoModel
                {
                    CloudId = entity?.StagingSettings?.ImagePromptCloudId,
                    IsToggled = true,
                    MediaType = MediaType.Image
                });
            
            if (!string.IsNullOrEmpty(entity?.StagingSettings?.CustomBackgroundImageCloudId))
                medias.Add(new MediaInfoDtoModel
                {
                    CloudId = entity?.StagingSettings?.CustomBackgroundImageCloudId,
                    IsToggled = true,
                    MediaType = MediaType.Image
                });

            if (entity?.StagingSettings?.MultipleImagePromptCloudIds != null)
            {
                foreach (var mediaInfo in entity?.StagingSettings?.MultipleImagePromptCloudIds)
                {
                    if (!string.IsNullOrEmpty(mediaInfo))
                        medias.Add(new MediaInfoDtoModel { CloudId = mediaInfo, IsToggled = true, MediaType = MediaType.Image });
                }
            }

            return medias;
        }
    
        /// <summary>
        /// Re-adds each effect linked to the source event onto the target event, in SortOrder
        /// order, through AddEffectToEvent.
        /// </summary>
        public void CopyEventJuncs(EntityDbInfo from, EntityDbInfo to)
        {
            var list = AiEffectEventJunctionRepository.GetListByEventLocalId(from.LocalId);
            var juncList = list.OrderBy(x => x.SortOrder);
            foreach (var juncs in juncList)
            {
                var effect = AiEffectRepository.GetById(juncs.EffectLocalId);
                AddEffectToEvent(effect, to);
            }
        }

        /// <summary>
        /// Removes each junction row linked to the event. The effect records themselves are not
        /// deleted here.
        /// </summary>
        public void DeleteEventJuncs(EntityDbInfo entityDbInfo)
        {
            var list = AiEffectEventJunctionRepository.GetListByEventLocalId(entityDbInfo.LocalId);
            var juncList = list.OrderBy(x => x.SortOrder);
            foreach (var juncs in juncList)
            {
                AiEffectEventJunctionRepository.Delete(juncs);
            }
        }

        public record UpdateRequest(int ForceChangeId);

        public partial record OrderChangeRequest(int FromId, int ToOrder);
    }
}
