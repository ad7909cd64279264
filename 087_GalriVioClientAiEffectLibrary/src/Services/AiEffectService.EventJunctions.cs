/*
 * Keeps the local links between AI effects and events, called junctions here, in step with the UI.
 * It adds, deduplicates, reorders and removes them, then refreshes the gallery lists and the
 * default-effect view models. Adding runs through AddEffectToEvent under _junctionAddLock, which
 * rejects an existing effect/event pair, picks a SortOrder, inserts the row and either waits for
 * the effect to sync or copies its cloud id. Removal deletes or requests deletion, takes matching
 * items off AiEffectsOfCurrentEvent (through the UI dispatcher when one exists) and renumbers the
 * SortOrder values. One-shot handlers on image sync and pull events copy cover-image cloud ids and
 * re-check result images.
 */
using GalriVio.AiEffectLibrary.Core.Enums;
using GalriVio.AiEffectLibrary.Core.Models.Dto;
using GalriVio.Client.AiEffectLibrary.Models.Entities;
using GalriVio.Client.AiEffectLibrary.Models.ViewModels;
using GalriVio.Client.AiEffectLibrary.Repositories;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.Constants;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Services;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace GalriVio.Client.AiEffectLibrary.Services
{
    public partial class AiEffectService : INotifyPropertyChanged
    {
        /// <summary>
        /// Does nothing when the entity is null, the id is not positive, the image is missing, or
        /// the image already has a CloudId. Otherwise it waits for the image's sync and then stamps
        /// the cover fields on the entity.
        /// </summary>
        public void AttachPendingCoverImageCloudIdSync(
            AiEffectLocalEntity entity,
            int coverImageLocalId)
        {
            if (entity == null || coverImageLocalId <= 0)
                return;

            var image = _imageProcessorLocalService.Repository.GetById(coverImageLocalId);
            if (image == null || !string.IsNullOrEmpty(image.CloudId))
                return;
            var imageRef = image;

            // The handler is declared first and assigned afterwards so the lambda can refer to
            // itself and unsubscribe, which makes it run at most once.
            EventHandler handler = null;
            handler = (_, _) =>
            {
                // The handler unsubscribes before the CloudId check. If the sync completes with no
                // cloud id, the entity is left unchanged and this handler never runs again.
                imageRef.SyncCompleted -= handler;
                if (string.IsNullOrEmpty(imageRef.CloudId)) return;

                entity.CoverImageCloudId = imageRef.CloudId;
                entity.CoverImageLocalId = imageRef.LocalId;
                entity.SelectedCoverImageOptionType = EffectCoverImageOptionType.CustomImage;
                // The aspect ratio is copied only when both dimensions are positive. Otherwise the
                // entity keeps its existing CoverAspectRatio.
                if (imageRef.Width > 0 && imageRef.Height > 0)
                    entity.CoverAspectRatio = imageRef.AspectRatio;
                AiEffectRepository.Update(entity);
                RequestUpdateCurrentEffectGalleryList(-1);
                RequestUpdateMyEffectsEffectsGalleryList(entity.LocalId);
            };
            imageRef.SyncCompleted += handler;
        }
        /// <summary>
        /// The junction is added on a thread-pool task that is not awaited, with insertFirst true,
        /// so the effect goes to SortOrder 0. The default view model is flagged straight away,
        /// before the insert finishes and whatever its outcome, even when the pair already exists.
        /// </summary>
        public void AddEffectToCurrentEventByEffectId(int effectLocalId)
        {
            var aiEffect = AiEffectRepository.GetById(effectLocalId);

            if (aiEffect == null || currentEventInfo == null)
                return;
            _ = Task.Run(() => AddEffectToEvent(aiEffect, currentEventInfo, null, true));

            if (aiEffect.IsDefault)
            {
                var vm = DefaultAiEffects.Where(x => x.LocalId == aiEffect.LocalId).FirstOrDefault();
                if (vm != null)
                {
                    vm.AddedToCurrentEvent = true;
                    OnPropertyChanged(nameof(DefaultAiEffects));
                }
            }
        }
        /// <summary>
        /// Handles a junction that came from the API. If the effect is known locally by its cloud
        /// id, it is linked using the junction's CloudId, which makes the junction RemoteOnly. If
        /// not, a placeholder effect marked NotReadyToUse and RemoteOnly is inserted, no junction
        /// is created and false is returned.
        /// </summary>
        private async Task<bool> AddEffectToEventAsync(AiEffectEventJunctionDto juncFromApi, EntityDbInfo eventDbInfo, string junctionCloudId = null)
        {
            var effectExistRes = AiEffectRepository.GetByCloudId(juncFromApi.EffectCloudId);

            if (effectExistRes.Success)
            {
                var effect = effectExistRes.ResponseObject;

                var isAdded = AddEffectToEvent(effect, eventDbInfo, juncFromApi.CloudId);
                return isAdded.Success;
            }

            var notExistEntity = new AiEffectLocalEntity();
            notExistEntity.CloudId = juncFromApi.EffectCloudId;
            notExistEntity.NotReadyToUse = true;
            notExistEntity.CurrentSyncStatus = UserDataLibrary.Models.SyncStatus.RemoteOnly;
            AiEffectRepository.Insert(notExistEntity);

            return false;
        }
        private RepositoryResponse<AiEffectEventJunctionLocalEntity> AddEffectToEvent(AiEffectLocalEntity aiEffectLocalEntity, EntityDbInfo eventDBInfo, string junctionCloudId = null, bool insertFirst = false)
        {
            // The same lock is taken by DedupeEventJunctions, so the existence check and the
            // insert cannot interleave with another add or with a dedupe pass.
            lock (_junctionAddLock)
            {
                var alreadyExists = AiEffectEventJunctionRepository
                    .GetByEffectAndEventLocalId(aiEffectLocalEntity.LocalId, eventDBInfo.LocalId);

                // An existing effect/event pair yields a failed response with a message and no
                // insert, so each pair stays unique.
                if (alreadyExists != null)
                {
                    return new RepositoryResponse<AiEffectEventJunctionLocalEntity>(false)
                    {
                        Message = "Already exist!"
                    };
                }

                // Example: existing orders 0,1,3. With insertFirst they become 1,2,3 and the new
                // junction gets 0. Without it they are compacted to 0,1,2 and the new junction
                // gets 3, the count.
                int newSortOrder;
                if (insertFirst)
                {
                    ShiftEffectsForNewFirst(eventDBInfo.LocalId);
                    newSortOrder = 0;
                }
                else
                {
                    var currentEventEffectCount = SortEffectsOfCurrentEventAndGiveNewSortOrderId(eventDBInfo.LocalId);
                    newSortOrder = currentEventEffectCount;
                }

                var effectJunctions = new AiEffectEventJunctionLocalEntity
                {
                    Name = string.Empty,
                    EffectLocalId = aiEffectLocalEntity.LocalId,
                    EffectCloudId = aiEffectLocalEntity.CloudId,
                    EventLocalId = eventDBInfo.LocalId,
                    EventCloudId = eventDBInfo.CloudId,
                    GeneratedTime = DateTime.UtcNow,
                    SortOrder = newSortOrder,
                    CurrentSyncStatus = UserDataLibrary.Models.SyncStatus.LocalOnly,
                    UpdatedTime = DateTime.UtcNow
                };

                // A junction that already has a server id starts as RemoteOnly instead of
                // LocalOnly.
                if (!string.IsNullOrEmpty(junctionCloudId))
                {
                    effectJunctions.CurrentSyncStatus = UserDataLibrary.Models.SyncStatus.RemoteOnly;
                    effectJunctions.CloudId = junctionCloudId;
                }

                var junctionResponse = AiEffectEventJunctionRepository.Insert(effectJunctions);

                if (!junctionResponse.Success)
                {
                    _logger.LogError("Failed to create junction for FaceSwapGallery: {ErrorMessage}",
                        junctionResponse.Message);
                    return new RepositoryResponse<AiEffectEventJunctionLocalEntity>(false);
                }

                // When the effect has no cloud object yet, the junction subscribes to the effect's
                // sync and NewJunction_EffectSyncCompleted later saves it. Otherwise the cloud id
                // is copied again and saved, passing whether a junction cloud id was supplied.
                if (!aiEffectLocalEntity.IsCloudObjectExist)
                {
                    effectJunctions.EffectSyncCompleted += NewJunction_EffectSyncCompleted;
                    effectJunctions.AttachEffectSyncHandler(aiEffectLocalEntity);
                }
                else
                {
                    effectJunctions.EffectCloudId = aiEffectLocalEntity.CloudId;
                    AiEffectEventJunctionRepository.Update(effectJunctions, !string.IsNullOrEmpty(junctionCloudId));
                }

                RequestUpdateCurrentEffectGalleryList(effectJunctions.LocalId);
                RequestUpdateMyEffectsEffectsGalleryList(aiEffectLocalEntity.LocalId);
                // Returns the insert's response, not the result of the later update.
                return junctionResponse;
            }
        }
        /// <summary>
        /// Persists the junction carried in the event arguments once its effect has synced.
        /// </summary>
        private void NewJunction_EffectSyncCompleted(object sender, AiEffectEventJunctionLocalEntity e)
        {
            AiEffectEventJunctionRepository.Update(e);
        }
        /// <summary>
        /// Keeps one non-deleted junction per effect within the event. Because cloud-backed rows
        /// sort first and then by LocalId, the survivor is the oldest cloud-backed one. Example:
        /// effect 5 has a local-only row 10 and a cloud row 12, so 12 is kept and 10 is deleted
        /// outright.
        /// </summary>
        private void DedupeEventJunctions(int eventLocalId)
        {

            lock (_junctionAddLock)
            {
                var all = AiEffectEventJunctionRepository
            .GetListByEventLocalId(eventLocalId)
            .Where(x => x != null && !x.Deleted)
            .ToList();

                var keep = new HashSet<int>();

                var ordered = all
                    .OrderBy(x => !x.IsCloudObjectExist ? 1 : 0)
                    .ThenBy(x => x.LocalId);

                foreach (var j in ordered)
                {
                    if (keep.Add(j.EffectLocalId))
                        continue;

                    // Extra cloud-backed duplicates get a DeleteRequest, which goes through the
                    // repository's deletion request rather than removing the row directly.
                    // Local-only duplicates are removed outright.
                    if (j.IsCloudObjectExist)
                        AiEffectEventJunctionRepository.DeleteRequest(j);
                    else
                        AiEffectEventJunctionRepository.Delete(j);
                }
            }

        }
        /// <summary>
        /// Renumbers SortOrder to 0..n-1 in the current order; ties keep repository order because
        /// OrderBy is stable. Only rows whose value changed are sent to UpdateMany, and the count
        /// returned is the next free slot.
        /// </summary>
        private int SortEffectsOfCurrentEventAndGiveNewSortOrderId(int eventLocalId)
        {
            var all = AiEffectEventJunctionRepository
                .GetListByEventLocalId(eventLocalId)
                .OrderBy(x => x.SortOrder)
                .ToList();

            var toUpdate = new List<AiEffectEventJunctionLocalEntity>();
            for (var i = 0; i < all.Count; i++)
            {
                if (all[i].SortOrder != i)
                {
                    all[i].SortOrder = i;
                    toUpdate.Add(all[i]);
                }
            }

            AiEffectEventJunctionRepository.UpdateMany(toUpdate);
            return all.Count;
        }

        /// <summary>
        /// Renumbers the existing rows to 1..n so that slot 0 is free for a new first entry.
        /// Example: 0,2,5 becomes 1,2,3.
        /// </summary>
        private void ShiftEffectsForNewFirst(int eventLocalId)
        {
            var all = AiEffectEventJunctionRepository
                .GetListByEventLocalId(eventLocalId)
                .OrderBy(x => x.SortOrder)
                .ToList();

            var toUpdate = new List<AiEffectEventJunctionLocalEntity>();
            for (var i = 0; i < all.Count; i++)
            {
                var target = i + 1;
                if (all[i].SortOrder != target)
                {
                    all[i].SortOrder = target;
                    toUpdate.Add(all[i]);
                }
            }

            if (toUpdate.Count > 0)
                AiEffectEventJunctionRepository.UpdateMany(toUpdate);
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// With a dispatcher the event is queued and not awaited, so callers carry on before any
        /// handler runs.
        /// </summary>
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
        {
            if (_uiDispatcher != null)
            {
                _ = _uiDispatcher.InvokeAsync(() =>
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)));
            }
            else
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Looks the effect up by its cloud id and returns silently when either the effect or its
        /// junction for this event is missing.
        /// </summary>
        private void DeleteFromEventByEffectId(string effectCloudId, int eventLocalId)
        {
            var effectRes = AiEffectRepository.GetByCloudId(effectCloudId);

            var effect = effectRes.ResponseObject;

            if (effect == null)
                return;

            var effectJunc = AiEffectEventJunctionRepository.GetByEffectAndEventLocalId(effect.LocalId, eventLocalId);

            if (effectJunc == null)
                return;

            DeleteFromCurrentEventByJuncId(effectJunc.LocalId);

            // Resets the default-effect flag here. The removal queued by
            // DeleteFromCurrentEventByJuncId may reset it again for items it finds in the list.
            if (effect.IsDefault)
            {
                var vm = DefaultAiEffects.Where(x => x.LocalId == effect.LocalId).FirstOrDefault();
                if (vm != null)
                {
                    vm.AddedToCurrentEvent = false;
                    OnPropertyChanged(nameof(DefaultAiEffects));
                }
            }
        }
        public void DeleteFromCurrentEventByEffectId(int effectLocalId)
        {
            var aiEffectLocalEntity = AiEffectRepository.GetById(effectLocalId);

            if (aiEffectLocalEntity == null)
                return;

            // With no current event the lookup uses event id 0.
            var juncs = AiEffectEventJunctionRepository.GetByEffectAndEventLocalId(aiEffectLocalEntity.LocalId, currentEventInfo?.LocalId ?? 0);

            if (juncs == null)
                return;

            DeleteFromCurrentEventByJuncId(juncs.LocalId);

            if (aiEffectLocalEntity.IsDefault)
            {
                var vm = DefaultAiEffects.Where(x => x.LocalId == aiEffectLocalEntity.LocalId).FirstOrDefault();
                if (vm != null)
                {
                    vm.AddedToCurrentEvent = false;
                    OnPropertyChanged(nameof(DefaultAiEffects));
                }
            }
        }
        public void DeleteFromCurrentEventByJuncId(int juncLocalId)
        {
            var juncToDelete = AiEffectEventJunctionRepository.GetById(juncLocalId);

            if (juncToDelete == null)
                return;

            // A junction that exists in the cloud gets a DeleteRequest through the repository. A
            // local-only junction is removed outright.
            if (juncToDelete.IsCloudObjectExist)
            {
                AiEffectEventJunctionRepository.DeleteRequest(juncToDelete);
            }
            else
            {
                AiEffectEventJunctionRepository.Delete(juncToDelete);
            }

            // The effect id is copied out of the junction before the removal is queued on the UI
            // dispatcher, or run directly when there is none. Items are matched by the effect's LocalId.
            var removingEffectId = juncToDelete.EffectLocalId;
            Action removeItems = () =>
            {
                // ToList takes a snapshot, so Remove does not modify the collection while it is
                // being enumerated.
                foreach (var item in AiEffectsOfCurrentEvent
                    .Where(x => x.LocalId == removingEffectId)
                    .ToList())
                {
                    AiEffectsOfCurrentEvent.Remove(item);
                    if (item.AiEffect.IsDefault)
                    {
                        var vm = DefaultAiEffects.Where(x => x.LocalId == item.AiEffect.LocalId).FirstOrDefault();
                        if (vm != null)
                        {
                            vm.AddedToCurrentEvent = false;
                            OnPropertyChanged(nameof(DefaultAiEffects));
                        }
                    }
                }
            };
            if (_uiDispatcher != null)
                _ = _uiDispatcher.InvokeAsync(() => removeItems());
            else
                removeItems();
            // Raised right after the removal is queued, so with a dispatcher this notification can
            // come before the items are actually gone.
            OnPropertyChanged(nameof(AiEffectsOfCurrentEvent));

            // Renumbers the current event's junctions, not necessarily the event the deleted
            // junction belonged to.
            SortEffectsOfCurrentEventAndGiveNewSortOrderId(currentEventInfo?.LocalId ?? 0);

            RequestUpdateCurrentEffectGalleryList(juncLocalId);
            RequestUpdateMyEffectsEffectsGalleryList(-1);
        }
        /// <summary>
        /// Awaits the cloud import and then attaches a one-shot PullCompleted handler. That handler
        /// re-checks the result images and then unsubscribes.
        /// </summary>
        internal async Task ImportAiEffectResultImagesFromCloud(AiEffectGenerateResultLocalEntity entity)
        {
            var res = await _imageService.ImportFromCloudByCloudIdAsync(entity.ResultMediaCloudId, true);

            var imageEntity = res.Image;

            EventHandler eventHandler = null;
            eventHandler = (sender, e) =>
            {
                ImageSyncCompleted(entity);
                imageEntity.PullCompleted -= eventHandler;
            };
            imageEntity.PullCompleted += eventHandler;
        }



        private void ImageSyncCompleted(AiEffectGenerateResultLocalEntity entity)
        {
            CheckAiEffectResultImagesExist(entity);
        }

        /// <summary>
        /// When an image is permanently deleted, the AI effect result whose result cloud id matches
        /// it is marked as unable to load its images from the server, and that status is saved.
        /// </summary>
        private void _imageProcessorLocalService_EntityLocalIdPermanantlyDeleted(object sender, ImageLocalEntity e)
        {
            var effectResult = AiEffectResultRepository.GetByResultCloudId( e.CloudId);
            if (effectResult != null)
            {
                effectResult.ProcessStatus = SettingsLibrary.Enums.ProcessLocalResultStatus.CannotLoadAllEffectImagesFromServer;
                effectResult.ResultCode = AiEffectResultCode.EffectImagesNotFoundAnymoreInServer;
                AiEffectResultRepository.Update(effectResult);
            }
        }
    }
}
