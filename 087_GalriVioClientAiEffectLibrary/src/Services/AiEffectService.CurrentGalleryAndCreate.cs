/*
 * Keeps the current event's effect gallery collection in step with the database and handles
 * creating, updating and deleting effect entities. Each write goes through the repositories and
 * then asks for a gallery refresh. RequestUpdateCurrentEffectGalleryList records a junction id in
 * updateCurrentEffectGalleryForceIds before posting a request.
 * ProcessUpdateCurrentEffectsGalleryAsync later reads those ids and clears them while it
 * reconciles AiEffectsOfCurrentEvent on the UI dispatcher. Reference and background images that
 * have no cloud id yet are tracked through their SyncCompleted events, and the resolved ids are
 * saved to the effect later.
 */
using GalriVio.Client.AiEffectLibrary.Models.Entities;
using GalriVio.Client.AiEffectLibrary.Models.ViewModels;
using GalriVio.Client.AiEffectLibrary.Repositories;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.CommonLibrary.Services;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Services;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace GalriVio.Client.AiEffectLibrary.Services
{
    public partial class AiEffectService : INotifyPropertyChanged
    {

        /// <summary>
        /// Reconciles AiEffectsOfCurrentEvent in place through moves, inserts and removals instead
        /// of replacing it, so existing view model instances are kept.
        /// </summary>
        private async Task ProcessUpdateCurrentEffectsGalleryAsync(UpdateRequest request, CancellationToken token)
        {
            // With no current event, the method returns before clearing
            // updateCurrentEffectGalleryForceIds, so recorded ids stay until a later pass.
            if (currentEventInfo == null)
                return;



            // Yields the effects in display order plus the event's junction rows; each effect's
            // junction is later found by matching EffectLocalId.
            var (orderedNewEffectList, newJuncListOrderedOfCurrentEvent) = GetCurrentEvetEffects();

            // Counts distinct effect ids among junctions, so several junctions for one effect
            // count once.
            ActiveEffectTotalCount = newJuncListOrderedOfCurrentEvent.Select(x => x.EffectLocalId).Distinct().Count();
            // Junction effects not yet loaded, clamped at zero. Example: 5 distinct ids with 3
            // loaded effects gives 2; 2 distinct ids with 3 loaded gives 0 instead of -1.
            PendingActiveEffectCount = Math.Max(0, ActiveEffectTotalCount - orderedNewEffectList.Count);


            try
            {



                // Every edit to the bound collection happens inside this dispatcher callback.
                await _uiDispatcher.InvokeAsync(() =>
                {
                    // Fast path: the counts match and, position by position, the effect id,
                    // junction id (-1 when none is found), favorite flag and cover image id all
                    // equal the view model's values, so nothing is touched.
                    if (AiEffectsOfCurrentEvent.Count == orderedNewEffectList.Count &&
                        AiEffectsOfCurrentEvent
                            .Select(v => (
                                EffectLocalId: v.AiEffect.LocalId,
                                JuncLocalId: v.EffectEventJunc.LocalId,
                                v.Favorite,
                                v.MediaLocalId))
                            .SequenceEqual(
                                orderedNewEffectList.Select(e =>
                                {
                                    var junc = newJuncListOrderedOfCurrentEvent.FirstOrDefault(x => x.EffectLocalId == e.LocalId);
                                    return (e.LocalId, junc?.LocalId ?? -1, e.Favorite, e.CoverImageLocalId);
                                }))
                    )
                    {
                        // Force ids that arrive while the list is unchanged are dropped here.
                        updateCurrentEffectGalleryForceIds.Clear();
                        return;
                    }                    


                    
                    // Snapshot used to find view models by effect id, since moves and inserts keep
                    // shifting positions in the live collection.
                    var viewModels = AiEffectsOfCurrentEvent.ToList();
                    // orderId is both the target index for the next item and the number of items
                    // placed so far; whatever sits at or beyond it after the loop is stale.
                    int orderId = 0;

                    foreach (var newItem in orderedNewEffectList)
                    {
                        var junc = newJuncListOrderedOfCurrentEvent.FirstOrDefault(x => x.EffectLocalId == newItem.LocalId);

                        // The view model's favorite and order are rewritten when its junction id
                        // was flagged by a refresh request, or when the request carries a negative
                        // ForceChangeId.
                        bool forceFavorite = updateCurrentEffectGalleryForceIds.ContainsKey(junc.LocalId) || request.ForceChangeId < 0;


                        // 1️⃣ Aynı pozisyonda aynı item varsa
                        if (AiEffectsOfCurrentEvent.Count == orderedNewEffectList.Count &&
                            AiEffectsOfCurrentEvent[orderId].AiEffect.LocalId == newItem.LocalId)
                        {
                            // This branch needs equal counts, so one insertion or removal anywhere
                            // sends every later item through the move path.
                            var vm = AiEffectsOfCurrentEvent[orderId];

                            // Compares by reference, so a reloaded entity with identical values
                            // still counts as changed and triggers a visual refresh.
                            bool changed = !ReferenceEquals(vm.AiEffect, newItem);

                            if (changed)
                            {
                                vm.AiEffect = newItem;
                            }

                            // The junction is swapped when its id differs, and that also counts as
                            // a change.
                            if (junc.LocalId != vm.EffectEventJunc.LocalId )
                            {
                                vm.EffectEventJunc = junc;
                                changed = true;

                            }

                            // Without forcing, the view model keeps its own Favorite and OrderId
                            // even if the entity's favorite changed.
                            if (forceFavorite)
                            {
                                vm.Favorite = newItem.Favorite;
                                vm.OrderId = orderId;

                            }

                            if (forceFavorite || changed)
                            {
                                // Visual properties are re-raised only when something changed or a
                                // refresh was forced.
                                vm.SetVisualPropertiesChanged();
                            }

                            orderId++;
                            continue;
                        }

                        // 2️⃣ Aynı item farklı pozisyonda varsa → MOVE
                        var existingViewModel = viewModels
                            .FirstOrDefault(x => x.AiEffect.LocalId == newItem.LocalId);

                        // The search uses the snapshot, but IndexOf runs on the live collection
                        // because earlier moves and inserts changed positions.
                        if (existingViewModel != null)
                        {
                            int oldIndex = AiEffectsOfCurrentEvent.IndexOf(existingViewModel);

                            if (oldIndex >= 0)
                            {
                                AiEffectsOfCurrentEvent.Move(oldIndex, orderId);
                            }

                            // Reads the view model back from its new slot after the move.
                            var vm = AiEffectsOfCurrentEvent[orderId];

                            if (!ReferenceEquals(vm.AiEffect, newItem))
                            {
                                vm.AiEffect = newItem;
                            }

                            if (junc.LocalId != vm.EffectEventJunc.LocalId)
                            {
                                vm.EffectEventJunc = junc;
                            }

                            // Unlike the in-place path, a moved item always takes the entity's
                            // favorite and its new order and always refreshes.
                            vm.Favorite = newItem.Favorite;
                            vm.OrderId = orderId;

                            vm.SetVisualPropertiesChanged();

                            orderId++;
                            continue;
                        }

                        // 3️⃣ Yeni item gerçekten yoksa → INSERT
                        var vmd = new AiEffectCurrentEventViewModel(newItem, junc!);
                        // True only when an item in the collection already has this LocalId.
                        vmd.AddedToCurrentEvent = AiEffectsOfCurrentEvent.Any(x => x.LocalId == newItem.LocalId);
                        vmd.OrderId = orderId;

                        // The callback saves the captured junction on a thread-pool task without
                        // waiting for it.
                        vmd.UpdateDb = () =>
                        {
                            Task.Run(() =>
                            {
                                AiEffectEventJunctionRepository.Update(junc);
                            });
                        };

                        // Clamping keeps the insert index within Count.
                        AiEffectsOfCurrentEvent.Insert(
                            Math.Min(orderId, AiEffectsOfCurrentEvent.Count),
                            vmd
                        );

                        orderId++;
                    }

                    // 4️⃣ Kalan eski itemları temizle
                    for (int i = AiEffectsOfCurrentEvent.Count - 1; i >= orderId; i--)
                    {
                        // Removes from the end downward so lower indexes stay valid. Example: 7
                        // items with orderId 5 removes index 6, then index 5.
                        AiEffectsOfCurrentEvent.RemoveAt(i);
                    }

                    // Force ids are cleared only after a full pass has applied them.
                    updateCurrentEffectGalleryForceIds.Clear();

                    // Notifies listeners of the collection property as a whole, in addition to the
                    // collection's own change events.
                    OnPropertyChanged(nameof(AiEffectsOfCurrentEvent));


                });

            }
            catch
            {

            }


        }


        /// <summary>
        /// The id is recorded before posting so it is present when the request is processed. The
        /// default -1 is stored too, and TryAdd leaves an existing entry unchanged.
        /// </summary>
        public void RequestUpdateCurrentEffectGalleryList(int juncLocalId = -1)
        {
            updateCurrentEffectGalleryForceIds.TryAdd(juncLocalId, 0);


            _updateCurrentEffectsGalleryCoalescer.Post(new UpdateRequest(juncLocalId));
        }


        /// <summary>
        /// An unknown id does nothing; otherwise deletion starts without being awaited, so callers
        /// return before it finishes.
        /// </summary>
        public void DeleteByEffectLocalId(int effectLocalId)
        {
            var entity = AiEffectRepository.GetById(effectLocalId);
            if (entity == null)
            {
                return;
            }

            _ = DeleteAsync(entity);
        }

        /// <summary>
        /// Sunucu tarafındaki katilagi kataloğundan geçmişte İndirilip kaldırılmış Ai Efektlerinin tekrar indirilmesini önlemek
        /// için katilagi id leride göz önüne alınmalı.
        /// </summary>
        /// <param name="e"></param>
        /// <param name="notAllowedIds"></param>
        /// <returns></returns>
        static bool IsNotAllowedCatalog(AiEffectLocalEntity e, HashSet<string> notAllowedIds)
        {
            // False for an empty set or an effect without CloudId; true only when the effect's
            // CloudId is in the set.
            return notAllowedIds.Count > 0
                   && !string.IsNullOrEmpty(e.CloudId)
                   && notAllowedIds.Contains(e.CloudId);
        }


        public async Task DeleteAsync(AiEffectLocalEntity entity)
        {
            if (entity == null)
                return;



            // Junctions that exist in the cloud get a delete request, and local-only ones are
            // deleted outright.
            var juncs = _aiEffectEventJunctionRepository.GetListByEffectLocalId(entity.LocalId);
            foreach (var junc in juncs)
            {
                if (junc.IsCloudObjectExist)
                    _aiEffectEventJunctionRepository.DeleteRequest(junc);
                else
                    _aiEffectEventJunctionRepository.Delete(junc);

            }


            // The effect row is removed directly only when it had no junctions and no cloud
            // object; otherwise it is marked for deletion and the cloud delete is awaited first.
            if (juncs.Count == 0 && !entity.IsCloudObjectExist)
            {
                AiEffectRepository.Delete(entity);
            }
            else
            {
                AiEffectRepository.DeleteRequest(entity);
                await DeleteCloudAsync(entity);
            }



            // Both galleries are refreshed after either deletion path, flagged with the effect's
            // LocalId.
            RequestUpdateCurrentEffectGalleryList(entity.LocalId);
            RequestUpdateMyEffectsEffectsGalleryList(entity.LocalId);



        }

        public void SetCurrentEvent(EntityDbInfo? eventDBInfo)
        {

            // Set before the refresh requests so they run against the new event.
            currentEventInfo = eventDBInfo;

            // Seed ids survive only when switching to the seed event itself. A null event compares
            // as 0. Example: seed 12 with new event 12 keeps them, while 15 or null clears them.
            if (_seedEventLocalId != 0 && _seedEventLocalId != (eventDBInfo?.LocalId ?? 0))
            {
                _seedEventLocalId = 0;
                _seedEventCloudId = null;
            }

            RequestUpdateCurrentEffectGalleryList();
            RequestUpdateMyEffectsEffectsGalleryList();
            RequestGetEventEffects(eventDBInfo);



        }

        public async Task<RepositoryResponse<AiEffectLocalEntity>> GenerateNewAiEffectAsync(AiEffectCreateEditViewModel newModel, EntityDbInfo? eventDBInfo = null, bool isDefault = false)
        {
            // Falls back to the current event; with neither available, nothing is persisted and a
            // failed response is returned.
            if (eventDBInfo == null)
            {
                if (currentEventInfo == null)
                {
                    return new RepositoryResponse<AiEffectLocalEntity>(false);
                }
                eventDBInfo = currentEventInfo;
            }

            if (newModel == null)
                return new RepositoryResponse<AiEffectLocalEntity>(false);

            // Runs on the target event before the new entity is inserted.
            SortEffectsOfCurrentEventAndGiveNewSortOrderId(eventDBInfo.LocalId);

            var newEntityData = new AiEffectLocalEntity(newModel);
            newEntityData.IsDefault = isDefault;

            // The ratio is resolved before the insert so the first saved row already carries it.
            ApplyCoverAspectRatio(newEntityData);

            var repReosponse = AiEffectRepository.Insert(newEntityData);

            System.Diagnostics.Trace.WriteLine(
                $"[AIEFFBG] GenerateNew persisted entity: localId={repReosponse.ResponseObject?.LocalId} " +
                $"bgType={newEntityData.BackgroundType} " +
                $"bgImageCloudId={(string.IsNullOrEmpty(newEntityData.CustomBackgroundImageCloudId) ? "<boş>" : newEntityData.CustomBackgroundImageCloudId)} " +
                $"bgImageLocalId={newEntityData.CustomBackgroundImageLocalId} " +
                $"bgPromptLen={newEntityData.CustomBackgroundPrompt?.Length ?? 0}");

            // A failed insert returns the repository response unchanged, with no junction and no
            // refresh.
            if (!repReosponse.Success)
            {
                _logger.LogError("Failed to create new FaceSwapGallery: {ErrorMessage}", repReosponse.Message);


                return repReosponse;
            }

            // Links the new effect to the event. On failure the just-inserted effect is deleted so
            // it does not stay without an event, an error dialog is shown, and a failed response
            // with a message is returned.
            var juncResp = this.AddEffectToEvent(newEntityData, eventDBInfo);

            if (!juncResp.Success)
            {
                _logger.LogError("Failed to add FaceSwapGallery to event: {ErrorMessage}", juncResp.Message);
                AiEffectRepository.Delete(newEntityData);

                await _userDialogNotifier.ShowDialogMessageAsync(
                    UserDialogNotifierType.Error,
                    "An error occurred while creating the gallery. Please try again later.",
                    "Failed to create gallery",
                    "OK");
                return new RepositoryResponse<AiEffectLocalEntity>(false)
                {
                    Message = "Failed to add gallery to event."
                };


            }
            // Flags the refresh with the new effect's LocalId.
            RequestUpdateCurrentEffectGalleryList(repReosponse.ResponseObject.LocalId);



            return repReosponse;
        }

        /// <summary>
        /// Bkz. <see cref="AiEffectLocalEntity.CoverAspectRatio"/> notu. Kapak görseli varsa efektin en-boy oranını ondan alır.
        /// </summary>
        private void ApplyCoverAspectRatio(AiEffectLocalEntity entity)
        {
            // Effects without a cover image keep their current ratio.
            if (entity == null || entity.CoverImageLocalId <= 0)
                return;

            var image = _imageProcessorLocalService.Repository.GetById(entity.CoverImageLocalId);
            // Both dimensions must be positive, otherwise the ratio is left unchanged.
            if (image != null && image.Width > 0 && image.Height > 0)
                entity.CoverAspectRatio = image.AspectRatio;
        }

        public void UpdateFavoriteOnly(AiEffectLocalEntity entity)
        {
            // Only setting a favorite stamps the time; unfavoriting keeps the previous timestamp.
            if (entity.Favorite)
                entity.FavoritedTime = DateTime.UtcNow;

            // Captured before the update so it can be compared afterwards.
            SyncStatus currentSyncStatus = entity.CurrentSyncStatus;

            AiEffectRepository.Update(entity);

            // For effects not owned by the current user, a sync status changed by the update is
            // put back and saved again with the extra true argument.
            if (!entity.IsOwnedByUser(CurrentUserId))
            {
                if (entity.CurrentSyncStatus != currentSyncStatus)
                {
                    entity.CurrentSyncStatus = currentSyncStatus;
                    AiEffectRepository.Update(entity, true);
                }

            }

        }

        public void UpdateAiEffect(AiEffectLocalEntity entity)
        {
            if (entity == null)
                return;

            // Recomputed on every update in case the cover image changed.
            ApplyCoverAspectRatio(entity);

            AiEffectRepository.Update(entity);

            System.Diagnostics.Trace.WriteLine(
                $"[AIEFFBG] UpdateAiEffect persisted entity: localId={entity.LocalId} bgType={entity.BackgroundType} " +
                $"bgImageCloudId={(string.IsNullOrEmpty(entity.CustomBackgroundImageCloudId) ? "<boş>" : entity.CustomBackgroundImageCloudId)} " +
                $"bgImageLocalId={entity.CustomBackgroundImageLocalId} " +
                $"bgPromptLen={entity.CustomBackgroundPrompt?.Length ?? 0}");

            // Both galleries are refreshed; the current-event gallery gets no specific id.
            RequestUpdateCurrentEffectGalleryList();

            RequestUpdateMyEffectsEffectsGalleryList(entity.LocalId);

        }

        /// <summary>
        /// İsteğe bağlı sıralı görsel referansları oluşturulurken cloud id'lerini henüz almamış olanlar
        /// (kamera/ışık) ile yapılan efekt, DB'ye cloud id'siz kaydedilir — kapak görüntüsü gibi buna da
        /// sync tamamlandığında geçerli çağırmak gerek.
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="orderedRefImageLocalIds"></param>
        public void AttachPendingImageCloudIdSync(AiEffectLocalEntity entity, List<int> orderedRefImageLocalIds)
        {
            // Nothing to wait for with no entity or an empty list.
            if (entity == null || orderedRefImageLocalIds == null || orderedRefImageLocalIds.Count == 0)
                return;

            int pending = 0;
            // Subscribes once for each image still missing a CloudId. Images that already have
            // one, or are not found, are skipped.
            foreach (var imageLocalId in orderedRefImageLocalIds)
            {
                var imageRef = _imageProcessorLocalService.Repository.GetById(imageLocalId);
                if (imageRef == null || !string.IsNullOrEmpty(imageRef.CloudId))
                    continue;

                pending++;
                // Declared as null first so the lambda can refer to itself and unsubscribe.
                EventHandler? handler = null;
                handler = (_, _) =>
                {
                    imageRef.SyncCompleted -= handler;
                    // Each handler fires once. Example: with 3 images and 2 pending, the first
                    // completion finds one id still missing and saves nothing, and the second
                    // saves all three.
                    TryApplyResolvedRefImageCloudIds(entity, orderedRefImageLocalIds);
                };
                imageRef.SyncCompleted += handler;
            }
        }

        /// <summary>
        /// Yeni eklenen sıralı görsel/görseller senkronize oldu mu kontrol eder, senkronuzsa senkronize olanların cloud ıd leri veteri tabanına kaydeder.
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="orderedRefImageLocalIds"></param>
        private void TryApplyResolvedRefImageCloudIds(AiEffectLocalEntity entity, List<int> orderedRefImageLocalIds)
        {
            // Ids are collected in the same order as orderedRefImageLocalIds.
            var resolved = new List<string>();
            foreach (var imageLocalId in orderedRefImageLocalIds)
            {
                var cloudId = _imageProcessorLocalService.Repository.GetById(imageLocalId)?.CloudId;
                // Any image without a cloud id aborts the whole save, so a partial list is never
                // written.
                if (string.IsNullOrEmpty(cloudId))
                    return;
                resolved.Add(cloudId);
            }

            // Replaces the stored list as a whole, then saves and refreshes both galleries.
            entity.MultipleImagePromptCloudIds = resolved;
            AiEffectRepository.Update(entity);

            RequestUpdateCurrentEffectGalleryList();
            RequestUpdateMyEffectsEffectsGalleryList(entity.LocalId);
        }

        /// <summary>
        /// <paramref name="entity"/> için kullanıcının pool'dan seçtiği/üretilen özel bir
        /// <c>BackgroundType.Image</c> arka plan resmi varsa, veritabanındaki yerel girdisi henüz cloud
        /// id'siz kaydedildiyse ve aktarım bittiğinde cloud id'si doldurulacaksa bunu bekleyip
        /// <see cref="AiEffectLocalEntity.CustomBackgroundImageCloudId"/> + 
        /// <see cref="AiEffectLocalEntity.CustomBackgroundImageLocalId"/> değerlerini düzeltip tekrar
        /// kaydeder (<see cref="AttachPendingImageCloudIdSync"/>'in arka plan resmi için yaptığının aynısı).
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="backgroundImageLocalId"></param>
        public void AttachPendingBackgroundImageCloudIdSync(AiEffectLocalEntity entity, int backgroundImageLocalId)
        {
            // Returns early when there is no entity or no valid image id.
            if (entity == null || backgroundImageLocalId <= 0)
                return;

            var imageRef = _imageProcessorLocalService.Repository.GetById(backgroundImageLocalId);
            // Already synced or unknown images need no handler.
            if (imageRef == null || !string.IsNullOrEmpty(imageRef.CloudId))
                return;

            EventHandler? handler = null;
            handler = (_, _) =>
            {
                // Unsubscribes before checking, so a sync that completes without a CloudId leaves
                // the entity unchanged and is not retried.
                imageRef.SyncCompleted -= handler;
                if (string.IsNullOrEmpty(imageRef.CloudId))
                    return;

                // Both ids are written together before the entity is saved.
                entity.CustomBackgroundImageCloudId = imageRef.CloudId;
                entity.CustomBackgroundImageLocalId = imageRef.LocalId;
                System.Diagnostics.Trace.WriteLine(
                    $"[AIEFFBG] deferred background apply DONE: effect localId={entity.LocalId} → bgCloudId={imageRef.CloudId}");
                AiEffectRepository.Update(entity);
            };
            imageRef.SyncCompleted += handler;
        }


    }
}
