/*
 * Saves templates into an event's local store, works out their cover images and layer images, and
 * then asks the galleries to refresh. SaveTemplate takes one of four paths. It inserts a new
 * template and links it to the event, or updates an owned template in place, or clones a shared
 * template on a user edit and moves the clone into the original's junction slot, or leaves a
 * shared template unsaved and only fills in a missing cover. Each path that stores a template
 * calls CheckCoverImage, which may write the template again, and then calls
 * RefreshGalleriesForTemplate. ResolveLayerImage looks up a layer image by local id first and then
 * by cloud id. Through _layerImageImportTried it starts a background cloud import for a missing
 * cloud id only while no earlier attempt for that id is pending or has succeeded, and it writes
 * any found local id back into the stored template.
 */
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.TemplateManagementLibrary.Models.Blazor;
using GalriVio.Client.TemplateManagementLibrary.Models.Entities;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.TemplateManagementLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace GalriVio.Client.TemplateManagementLibrary.Services
{
    public partial class TemplateService
    {
        /// <summary>
        /// Returns a failed response without touching storage when neither eventDBInfo nor
        /// currentEventInfo is set, or when templateData is null. A LocalId above zero marks an
        /// existing row; zero or less means the template is new and gets inserted.
        /// eagerJunctionLocalId lets a caller name the original junction directly instead of
        /// searching the event's junctions.
        /// </summary>
        public RepositoryResponse<TemplateLocalEntity> SaveTemplate(TemplateLocalEntity templateData, EntityDbInfo eventDBInfo = null, bool noRender = false, bool isUserEdit = false, int eagerJunctionLocalId = 0)
        {
            if (eventDBInfo == null) {
                if (currentEventInfo == null) {
                    return new RepositoryResponse<TemplateLocalEntity>(false);
                }
                eventDBInfo = currentEventInfo;
            }

            if (templateData == null) {
                return new RepositoryResponse<TemplateLocalEntity>(false);
            }

            // The aspect ratio is applied to templateData before any branch runs, including the
            // shared path that stores nothing.
            ApplyTemplateAspectRatio(templateData);

            if (templateData.LocalId > 0) {
                // Editör, sihirbaz ve varsayılan şablonlar yerinde değiştirilmez;
                // kullanıcı düzenlemesinde kopyası oluşturulup etkinliğe bağlanır.
                bool isSharedTemplate = templateData.IsEditor || (templateData.IsEventWizardGenerated || templateData.IsDefault) && !templateData.UserModifiedAt.HasValue;

                // isSharedTemplate was computed from the value before this stamp. Because && binds
                // tighter than ||, an editor template is always shared, while a wizard or default
                // template is shared only until a first user edit sets UserModifiedAt. Example:
                // IsDefault true with UserModifiedAt null counts as shared, so this edit takes the
                // clone path; a default template that already has a stamp is updated in place.
                if (isUserEdit) {
                    templateData.UserModifiedAt = DateTime.UtcNow;
                    if (isSharedTemplate) {
                        // The clone is inserted as a new row, and the original template row is not
                        // written in this branch.
                        var clone = CloneForCopyOnWrite(templateData);
                        var cloneInsert = TemplateRepository.Insert(clone);
                        if (!cloneInsert.Success) {
                            return new RepositoryResponse<TemplateLocalEntity>(false) { Message = "CoW clone insert failed" };
                        }

                        var cloneEntity = cloneInsert.ResponseObject;
                        // If linking the clone to the event fails, the clone row that was just
                        // inserted is deleted, so it does not remain without an event link.
                        var cloneJunction = AddTemplateToEvent(cloneEntity, eventDBInfo, null);
                        if (cloneJunction == null || !cloneJunction.Success) {
                            TemplateRepository.Delete(cloneEntity);
                            return new RepositoryResponse<TemplateLocalEntity>(false) { Message = "CoW clone junction insert failed" };
                        }

                        // -1 marks a clone junction without a readable id. It never matches a real
                        // junction id in the check below, and it skips the sort-order copy.
                        int cloneJunctionId = cloneJunction.ResponseObject?.LocalId ?? -1;
                        // With eagerJunctionLocalId the junction is fetched by id, and the check
                        // below confirms it belongs to this template and event. Otherwise the
                        // first junction of the event that points at the original template is
                        // used.
                        var originalJunction = eagerJunctionLocalId > 0
                            ? TemplateEventJunctionRepository.GetById(eagerJunctionLocalId)
                            : TemplateEventJunctionRepository.GetListByEventLocalId(eventDBInfo.LocalId).FirstOrDefault(j => j.TemplateLocalId == templateData.LocalId);

                        // Kopya, orijinalin etkinlikteki yerini alır.
                        if (originalJunction != null
                            && originalJunction.TemplateLocalId == templateData.LocalId
                            && originalJunction.EventLocalId == eventDBInfo.LocalId
                            && originalJunction.LocalId != cloneJunctionId) {
                            // The original's sort order is saved before the junction is removed,
                            // so the clone takes the same position. For example, an original at
                            // SortOrder 3 leaves the clone at 3 before the event is re-sorted. A
                            // junction that already exists in the cloud is removed through
                            // DeleteRequest; a local-only one is removed with Delete.
                            int sortOrder = originalJunction.SortOrder;
                            if (originalJunction.IsCloudObjectExist) {
                                TemplateEventJunctionRepository.DeleteRequest(originalJunction);
                            } else {
                                TemplateEventJunctionRepository.Delete(originalJunction);
                            }

                            if (cloneJunctionId > 0) {
                                var clonedJunction = TemplateEventJunctionRepository.GetById(cloneJunctionId);
                                if (clonedJunction != null) {
                                    clonedJunction.SortOrder = sortOrder;
                                    TemplateEventJunctionRepository.Update(clonedJunction, false);
                                }
                            }

                            SortTemplatesOfEventAndGiveNewSortOrderId(eventDBInfo);
                        }

                        // Cover, image push and gallery refresh all run on the clone. The clone is
                        // returned, not templateData, so callers get the clone's new LocalId from
                        // the response.
                        CheckCoverImage(ref cloneEntity, noRender);
                        CheckImagesPushed(cloneEntity);
                        RefreshGalleriesForTemplate(cloneEntity.TemplateType, cloneJunctionId, cloneEntity.LocalId);
                        return new RepositoryResponse<TemplateLocalEntity>(true) { ResponseObject = cloneEntity };
                    }
                }

                // Reached only with isUserEdit false, because user edits of shared templates have
                // already returned from the clone branch above.
                if (!isUserEdit && isSharedTemplate) {
                    // Paylaşılan şablon kaydedilmez; yalnızca eksik kapak tamamlanır.
                    if (!noRender && templateData.CoverImageLocalId <= 0 && !templateData.IsEditor) {
                        // Editor templates never get a cover here. The stored row is reloaded so
                        // that a cover added in the meantime is not rendered again.
                        // CheckCoverImage saves that reloaded row, and only its two cover ids are
                        // copied back onto the caller's object.
                        var fresh = TemplateRepository.GetById(templateData.LocalId);
                        if (fresh != null && fresh.CoverImageLocalId <= 0) {
                            CheckCoverImage(ref fresh, noRender);
                            templateData.CoverImageLocalId = fresh.CoverImageLocalId;
                            templateData.CoverImageCloudId = fresh.CoverImageCloudId;
                            var junction = _templateEventJunctionRepository.GetListByEventLocalId(eventDBInfo.LocalId).FirstOrDefault(j => j.TemplateLocalId == fresh.LocalId);
                            RefreshGalleriesForTemplate(fresh.TemplateType, junction?.LocalId ?? -1, fresh.LocalId);
                        }
                    }
                    return new RepositoryResponse<TemplateLocalEntity>(true) { ResponseObject = templateData };
                }

                // Shared templates never reach this point; both remaining cases are owned
                // templates, either edited by the user or saved by code. The cover is checked
                // before the update so the stored row carries any new cover ids, and
                // CheckCoverImage may already have saved the row once.
                CheckCoverImage(ref templateData, noRender);
                TemplateRepository.Update(templateData, false);
                CheckImagesPushed(templateData);
                // The junction for the refresh is looked up in currentEventInfo. With no current
                // event the lookup uses -1, and the refresh gets -1 when nothing matches.
                var currentJunction = _templateEventJunctionRepository.GetListByEventLocalId(currentEventInfo?.LocalId ?? -1).FirstOrDefault(j => j.TemplateLocalId == templateData.LocalId);
                RefreshGalleriesForTemplate(templateData.TemplateType, currentJunction?.LocalId ?? -1, templateData.LocalId);
                return new RepositoryResponse<TemplateLocalEntity>(true) { ResponseObject = templateData };
            }

            // Only the listed fields are carried into the new entity. Others, such as IsEditor,
            // IsDefault, SelectedCoverImageOptionType and CoverRenderFingerprint, keep the
            // defaults of a fresh TemplateLocalEntity, and Layers is the same list object as on
            // templateData.
            var newTemplate = new TemplateLocalEntity {
                BackgroundColor = templateData.BackgroundColor,
                CoverImageCloudId = templateData.CoverImageCloudId,
                CoverImageLocalId = templateData.CoverImageLocalId,
                LoadedCoverImageLocalId = templateData.LoadedCoverImageLocalId,
                LoadedCoverImageCloudId = templateData.LoadedCoverImageCloudId,
                CoverMediaType = templateData.CoverMediaType,
                OverrideSessionPriceActive = templateData.OverrideSessionPriceActive,
                OverrideSessionPrice = templateData.OverrideSessionPrice,
                OverridePrintPriceActive = templateData.OverridePrintPriceActive,
                OverridePrintPrice = templateData.OverridePrintPrice,
                Layers = templateData.Layers,
                TemplateType = templateData.TemplateType,
                OutputSize = templateData.OutputSize,
                Name = templateData.Name,
                Use2InchCut = templateData.Use2InchCut,
                CombineTwoUpToFourBySix = templateData.CombineTwoUpToFourBySix,
                PrintTwoAtOnce = templateData.PrintTwoAtOnce,
                SeparateAiEffectPerLayer = templateData.SeparateAiEffectPerLayer,
                IsEventWizardGenerated = templateData.IsEventWizardGenerated,
                WizardSignature = templateData.WizardSignature,
                UserModifiedAt = templateData.UserModifiedAt
            };

            // A failed insert is returned unchanged, so the caller sees the repository's own
            // response.
            var insertResult = TemplateRepository.Insert(newTemplate);
            if (!insertResult.Success) {
                return insertResult;
            }

            // The stored entity replaces the local one. CheckCoverImage changes it only through
            // its properties and never replaces the reference, so the insertResult returned at the
            // end carries the new cover ids.
            newTemplate = insertResult.ResponseObject;
            CheckCoverImage(ref newTemplate, noRender);
            CheckImagesPushed(newTemplate);

            // If the event link fails, the template row is deleted and the error dialog is queued
            // on the UI dispatcher without being awaited, so the failure response returns at once.
            var junctionResult = AddTemplateToEvent(newTemplate, eventDBInfo, null);
            if (!junctionResult.Success) {
                TemplateRepository.Delete(newTemplate);
                _uiDispatcher.InvokeAsync(async () => {
                    await _userDialogNotifier.ShowDialogMessageAsync(UserDialogNotifierType.Error, "An error occurred while creating the gallery. Please try again later.", "Failed to create gallery", "OK", null, null, null);
                });
                return new RepositoryResponse<TemplateLocalEntity>(false) { Message = "Failed to add gallery to event." };
            }

            RefreshGalleriesForTemplate(newTemplate.TemplateType, junctionResult.ResponseObject.LocalId, insertResult.ResponseObject.LocalId);
            return insertResult;
        }

        /// <summary>
        /// Types outside Photo, VideoPrint and GifVideo refresh nothing. An id of -1 stands for no
        /// junction or template.
        /// </summary>
        private void RefreshGalleriesForTemplate(TemplateType type, int currentEventForceId, int allLocalForceId = -1)
        {
            // Each handled type sends two requests: the current-event gallery gets the junction
            // id, and the all-local list gets the template id.
            switch (type) {
                case TemplateType.Photo:
                    RequestUpdateCurrentPhotoTemplateGallery(currentEventForceId);
                    RequestUpdateAllLocalPhotoTemplates(allLocalForceId);
                    break;
                case TemplateType.VideoPrint:
                    RequestUpdateCurrentVideoPrintTemplateGallery(currentEventForceId);
                    RequestUpdateAllLocalVideoTemplates(allLocalForceId);
                    break;
                case TemplateType.GifVideo:
                    RequestUpdateCurrentVideoGifTemplateGallery(currentEventForceId);
                    RequestUpdateAllLocalVideoGifTemplates(allLocalForceId);
                    break;
            }
        }

        /// <summary>
        /// A video cover with a loaded id takes precedence and returns even when its lookup fails,
        /// so LatestRender and CustomImage are not tried. Each branch that changes cover ids also saves the
        /// template.
        /// </summary>
        private void CheckCoverImage(ref TemplateLocalEntity templateData, bool noRender = false, bool skipOnFontFallback = false, bool forceCreate = false)
        {
            // A video cover is looked up by LoadedCoverImageLocalId through the video service
            // rather than the image service.
            if (templateData.CoverMediaType == MediaType.Video && templateData.LoadedCoverImageLocalId > 0) {
                var videoCover = _videoService.GetByLocalId(templateData.LoadedCoverImageLocalId);
                if (videoCover.Success && videoCover.ResponseObject != null) {
                    templateData.CoverImageLocalId = videoCover.ResponseObject.LocalId;
                    templateData.CoverImageCloudId = videoCover.ResponseObject.CloudId;
                    // The render stamp is cleared so a later LatestRender check cannot skip drawing
                    // because of an old stamp.
                    templateData.CoverRenderFingerprint = null;
                    ApplyTemplateAspectRatio(templateData);
                    TemplateRepository.Update(templateData, false);
                }
                return;
            }

            // With noRender a LatestRender template leaves its cover untouched, because the else-if
            // only handles CustomImage.
            if (templateData.SelectedCoverImageOptionType == CoverImageOptionType.LatestRender && !noRender) {
                // The fingerprint is computed from the same render input that is later passed to
                // RenderPreviewToPng, so the skip check and the drawing use the same inputs.
                var renderInput = BuildPreviewRenderInput(templateData);
                string fingerprint = ComputeCoverFingerprint(renderInput);

                // Kapak girdisi değişmediyse ve dosya kullanılabilirse yeniden çizilmez.
                if (!forceCreate && fingerprint != null && templateData.CoverImageLocalId > 0 && templateData.CoverRenderFingerprint == CoverFingerprintStamp(fingerprint, templateData.CoverImageLocalId)) {
                    // A redraw is skipped only when forceCreate is off, the fingerprint is
                    // non-null, a cover id exists, and the stored stamp equals the one built from
                    // this fingerprint and that cover id. The cover record must also exist with a
                    // usable file; otherwise the cover is drawn again.
                    var existingCover = _imageService.Repository.GetById(templateData.CoverImageLocalId);
                    if (existingCover != null && IsCoverFileUsable(existingCover)) {
                        Trace.WriteLine($"[COVER] tpl={templateData.LocalId} kapak guncel, yeniden cizilmedi (cover={templateData.CoverImageLocalId})");
                        return;
                    }
                }

                var rendered = RenderPreviewToPng(templateData, renderInput);
                // A non-empty LastRenderFontFallbacks list marks a render that used fallback
                // fonts. With skipOnFontFallback such a render is thrown away and the existing
                // cover stays.
                bool usedFontFallback = _templateRender.LastRenderFontFallbacks.Count > 0;
                if (usedFontFallback && skipOnFontFallback) {
                    Trace.WriteLine($"[COVER] tpl={templateData.LocalId} font yedegi - kapak kaydedilmedi, eskisi kaldi");
                    return;
                }

                // If the import fails, the template keeps its old cover ids and is not saved.
                var importResult = _imageService.ImportImageFromData(rendered.Data, null);
                if (importResult.Success) {
                    templateData.CoverImageLocalId = importResult.Image.LocalId;
                    templateData.CoverImageCloudId = importResult.Image.CloudId;
                    // No stamp is kept for a fallback render or for a null fingerprint. The next
                    // LatestRender check then cannot match, and the cover is drawn again.
                    templateData.CoverRenderFingerprint = fingerprint != null && !usedFontFallback
                        ? CoverFingerprintStamp(fingerprint, importResult.Image.LocalId)
                        : null;
                    Trace.WriteLine($"[COVER] tpl={templateData.LocalId} kapak cizildi (cover={importResult.Image.LocalId}, ozet={(templateData.CoverRenderFingerprint != null ? "saklandi" : "saklanmadi")}{(usedFontFallback ? ", font yedegi" : "")})");
                    ApplyTemplateAspectRatio(templateData);
                    AttachImagePushSyncHandler(importResult.Image, templateData.LocalId);
                    TemplateRepository.Update(templateData, false);
                }
            } else if (templateData.SelectedCoverImageOptionType == CoverImageOptionType.CustomImage) {
                // The custom cover ids come from the image record found by
                // LoadedCoverImageLocalId. The render stamp is cleared because this cover was not
                // drawn from a fingerprint.
                var loadedCover = _imageService.GetByLocalId(templateData.LoadedCoverImageLocalId);
                if (loadedCover.Success) {
                    templateData.CoverImageLocalId = loadedCover.ResponseObject.LocalId;
                    templateData.CoverImageCloudId = loadedCover.ResponseObject.CloudId;
                    templateData.CoverRenderFingerprint = null;
                    ApplyTemplateAspectRatio(templateData);
                    AttachImagePushSyncHandler(loadedCover.ResponseObject as ImageLocalEntity, templateData.LocalId);
                    TemplateRepository.Update(templateData, false);
                }
            }
        }

        #region Template layer image lookup (ITemplateLayerLookup)

        /// <summary>
        /// Both color slots carry the same hex, so reading either slot gives that one color.
        /// </summary>
        private static ColorSettingEntry SolidColor(string hex)
            => new ColorSettingEntry {
                FillType = ColorFillType.Solid,
                Color1 = hex,
                Color2 = hex,
                GradientType = ColorGradientType.Linear
            };

        /// <summary>
        /// The lookup order is a local record with a file path, then a cloud-id record that has
        /// both a local id and a file path. Null is returned when neither is found, and a later
        /// call can succeed once the background import has finished.
        /// </summary>
        public ImageLocalEntity ResolveLayerImage(TemplateLocalEntity template, BlazorTemplateLayer layer)
        {
            if (layer == null) {
                return null;
            }

            if (layer.ImageLocalId > 0) {
                var localAsset = _imageService.Repository.GetById(layer.ImageLocalId);
                // A local record without a LocalPath does not count as found, and the cloud id is
                // tried next.
                if (localAsset != null && !string.IsNullOrEmpty(localAsset.LocalPath)) {
                    return localAsset;
                }
            }

            if (string.IsNullOrEmpty(layer.ImageCloudId)) {
                return null;
            }

            var cloudAsset = _imageService.Repository.GetByCloudId(layer.ImageCloudId)?.ResponseObject;
            if (cloudAsset == null || cloudAsset.LocalId <= 0 || string.IsNullOrEmpty(cloudAsset.LocalPath)) {
                // Bulunamazsa eksik asseti bir kez cloud'dan getirmeyi dene.
                if (_layerImageImportTried.TryAdd(layer.ImageCloudId, 0)) {
                    // The import is started without being awaited, so this call returns null right
                    // away. TryAdd lets only the first caller for a given cloud id start it.
                    _ = TryImportLayerImageAsync(layer.ImageCloudId);
                }
                return null;
            }

            // Cloud üzerinden bulunan görselin localId'si kayıtlı şablona ve layer'a işlenir;
            // sonraki çağrılar local-first çözer.
            PersistHealedLayerImageId(template, layer, cloudAsset.LocalId);
            // The in-memory layer is updated too, so the next call on this same layer object
            // resolves by local id.
            layer.ImageLocalId = cloudAsset.LocalId;
            return cloudAsset;
        }

        private async Task TryImportLayerImageAsync(string imageCloudId)
        {
            try {
                // A failed import removes the key so that a later ResolveLayerImage call can try
                // again. After a success the key stays, and no further import for that cloud id is
                // started.
                var result = await _imageService.ImportFromCloudByCloudIdAsync(imageCloudId);
                if (result == null || !result.Success) {
                    _layerImageImportTried.TryRemove(imageCloudId, out _);
                }
            } catch {
                // An exception is handled the same way as a failed result: the key is removed, and
                // nothing is rethrown from the discarded task.
                _layerImageImportTried.TryRemove(imageCloudId, out _);
            }
        }

        // Yalnızca DEBUG ve DEVICELOG derlemelerinde Trace'e yazar.
        [Conditional("DEBUG"), Conditional("DEVICELOG")]
        private static void HealLog(string message)
        {
            // Because of the Conditional attributes, calls to this method, including the
            // evaluation of their arguments, are dropped in builds that define neither symbol.
            Trace.WriteLine("[LayerImageHeal] " + message);
        }

        // Bulunan görselin localId'sini kayıtlı şablonun ilgili katmanlarına işler.
        private void PersistHealedLayerImageId(TemplateLocalEntity template, BlazorTemplateLayer layer, int imageLocalId)
        {
            try {
                // An unsaved template has no stored row to fix, so only the caller's in-memory
                // layer receives the id.
                if (template == null || template.LocalId <= 0) {
                    return;
                }

                // The stored row is reloaded and changed instead of the passed template, so other
                // edits on the caller's object are not written along with it.
                var fresh = TemplateRepository.GetById(template.LocalId);
                if (fresh?.Layers == null || fresh.Layers.Count == 0) {
                    return;
                }

                // layer.Id stabil eşleme; boşsa image referansı üzerinden (aynı görsel)
                // tüm katmanları onar.
                var targets = !string.IsNullOrEmpty(layer.Id)
                    ? fresh.Layers.Where(l => l.Id == layer.Id).ToList()
                    : fresh.Layers.Where(l => l.ImageCloudId == layer.ImageCloudId && l.ImageLocalId <= 0).ToList();

                // Layers that already hold this local id are skipped, and nothing is written when
                // no layer changed. For example, a repeated call for the same layer finds the id
                // already set and returns here.
                bool changed = false;
                foreach (var target in targets) {
                    if (target.ImageLocalId == imageLocalId) {
                        continue;
                    }
                    target.ImageLocalId = imageLocalId;
                    changed = true;
                }

                if (!changed) {
                    return;
                }

                // Değiştirilmiş durumdaki şablonun içerik özeti yenilenir.
                if (fresh.CurrentSyncStatus == GalriVio.Client.UserDataLibrary.Models.SyncStatus.LocalChanged) {
                    // The hash is refreshed only for LocalChanged templates; templates in any
                    // other sync status keep their stored ContentHash.
                    fresh.ContentHash = fresh.ComputeContentHash();
                }

                TemplateRepository.Update(fresh, true);
            } catch {
                // ignore: best effort - onarım başarısız olsa da kullanıcı akışını bozma.
            }
        }

        #endregion
    }
}
