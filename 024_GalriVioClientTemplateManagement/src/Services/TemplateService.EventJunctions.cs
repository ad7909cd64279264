/*
 * Links templates to events through junction records and keeps each event's junctions numbered
 * densely from zero, then asks the photo, video-print or GIF galleries to refresh. Adding a
 * junction first renumbers the event's existing junctions and puts the new one at the end, and
 * moving one shifts the junctions after the target up by one before renumbering again. Favorites
 * and the credit-consuming flag change stored state and then trigger gallery refreshes. A
 * template's staged media is imported from the cloud one item at a time. A failed import promotes
 * the staged version to active, clears staging and marks the template not ready; downloads still
 * in progress get a one-shot completion handler, recorded in mediaPullJunctionRecords so each one
 * is attached only once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;
using GalriVio.Client.TemplateManagementLibrary.Models.Entities;
using GalriVio.Client.TemplateManagementLibrary.Repositories;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.VideoProcessorLibrary.Interfaces;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.LocalDatabaseLibrary.Repositories;
using GalriVio.TemplateManagementLibrary.Core.Enums;
using GalriVio.TemplateManagementLibrary.Core.Models.Dto;
using GalriVio.Client.UserDataLibrary.Repositories;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using GalriVio.Client.ImageProcessorLibrary.Models;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.VideoProcessorLibrary.Models;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Threading.Tasks;

namespace GalriVio.Client.TemplateManagementLibrary.Services;

public partial class TemplateService : INotifyPropertyChanged, ITemplateLayerLookup
{
    /// <summary>
    /// Returns a failure with a message when this template is already linked to the event.
    /// Otherwise the new junction goes last: existing orders 0, 2, 5 are renumbered to 0, 1, 2, the
    /// count 3 comes back, and the new row gets SortOrder 3.
    /// </summary>
    private RepositoryResponse<TemplateEventJunctionLocalEntity> AddTemplateToEvent(TemplateLocalEntity templateEntity, EntityDbInfo eventDBInfo, string? junctionCloudId = null)
    {
        if (TemplateEventJunctionRepository.GetByTemplateAndEventLocalId(templateEntity.LocalId, eventDBInfo.LocalId) != null)
        {
            return new RepositoryResponse<TemplateEventJunctionLocalEntity>(false) { Message = "Already exist!" };
        }

        var index = SortTemplatesOfEventAndGiveNewSortOrderId(eventDBInfo);

        var newItemLocal = new TemplateEventJunctionLocalEntity()
        {
            Name = string.Empty,
            TemplateLocalId = templateEntity.LocalId,
            TemplateCloudId = templateEntity.CloudId,
            EventLocalId = eventDBInfo.LocalId,
            EventCloudId = eventDBInfo.CloudId,
            GeneratedTime = DateTime.UtcNow,
            SortOrder = index,
            CurrentSyncStatus = SyncStatus.LocalOnly,
            UpdatedTime = DateTime.UtcNow
        };

        // A cloud id already held by a junction of a different event is dropped, so the new row
        // stays LocalOnly instead of claiming that cloud record. A cloud id held by a junction of
        // the same event is kept.
        if (!string.IsNullOrEmpty(junctionCloudId))
        {
            var existingEntity = TemplateEventJunctionRepository.GetByCloudId(junctionCloudId)?.ResponseObject;
            if (existingEntity != null && existingEntity.EventLocalId != eventDBInfo.LocalId)
            {
                junctionCloudId = null;
            }
        }

        // With a cloud id, the junction is treated as already present on the server.
        if (!string.IsNullOrEmpty(junctionCloudId))
        {
            newItemLocal.CurrentSyncStatus = SyncStatus.Synced;
            newItemLocal.CloudId = junctionCloudId;
        }

        var result = TemplateEventJunctionRepository.Insert(newItemLocal);
        // When the insert fails, the method returns a failure with no message and no gallery
        // refresh.
        if (!result.Success)
        {
            return new RepositoryResponse<TemplateEventJunctionLocalEntity>(false);
        }

        // Until the template exists in the cloud, there is no TemplateCloudId to store.
        // NewJunction_TemplateSyncCompleted saves the junction once the template's sync completes.
        if (!templateEntity.IsCloudObjectExist)
        {
            newItemLocal.TemplateSyncCompleted += NewJunction_TemplateSyncCompleted;
            newItemLocal.AttachTemplateSyncHandler(templateEntity);
        }
        else
        {
            newItemLocal.TemplateCloudId = templateEntity.CloudId;
            // The second argument is true only when a cloud id survived the checks above.
            TemplateEventJunctionRepository.Update(newItemLocal, !string.IsNullOrEmpty(junctionCloudId));
        }

        // Only these three types refresh galleries; any other type skips straight to the
        // default-template check.
        switch (templateEntity.TemplateType)
        {
            case TemplateType.Photo:
                RequestUpdateCurrentPhotoTemplateGallery(newItemLocal.LocalId, nameof(AddTemplateToEvent), 4582);
                RequestUpdateAllLocalPhotoTemplates(templateEntity.LocalId);
                break;
            case TemplateType.VideoPrint:
                RequestUpdateCurrentVideoPrintTemplateGallery(newItemLocal.LocalId, nameof(AddTemplateToEvent), 4586);
                RequestUpdateAllLocalVideoTemplates(templateEntity.LocalId);
                break;
            case TemplateType.GifVideo:
                RequestUpdateCurrentVideoGifTemplateGallery(newItemLocal.LocalId, nameof(AddTemplateToEvent), 4590);
                RequestUpdateAllLocalVideoGifTemplates(templateEntity.LocalId);
                break;
        }

        if (templateEntity.IsDefault)
        {
            RequestUpdateDefultTemplates();
        }

        return result;
    }

    /// <summary>
    /// Both ids are template local ids, not junction ids. The method falls back to the current
    /// event and returns silently when there is no event, when either junction is missing, or when
    /// both ids name the same junction. Example: A0 B1 C2 D3, moving D after A gives target 0, B
    /// becomes 2, C becomes 3 and D becomes 1.
    /// </summary>
    public void PlaceTemplateJunctionAfter(int templateLocalIdToMove, int afterTemplateLocalId, EntityDbInfo? eventDBInfo = null)
    {
        if (eventDBInfo == null)
        {
            eventDBInfo = this.currentEventInfo;
        }

        if (eventDBInfo == null)
        {
            return;
        }

        var entityToMove = TemplateEventJunctionRepository.GetByTemplateAndEventLocalId(templateLocalIdToMove, eventDBInfo.LocalId);
        var entityAfterTarget = TemplateEventJunctionRepository.GetByTemplateAndEventLocalId(afterTemplateLocalId, eventDBInfo.LocalId);

        if (entityToMove == null || entityAfterTarget == null || entityToMove.LocalId == entityAfterTarget.LocalId)
        {
            return;
        }

        int targetSortOrder = entityAfterTarget.SortOrder;
        var junctions = TemplateEventJunctionRepository.GetListByEventLocalId(eventDBInfo.LocalId);
        var junctionToUpdate = new List<TemplateEventJunctionLocalEntity>();

        foreach (var junction in junctions)
        {
            // The junction being moved is skipped so that its old slot is not shifted along with
            // the others.
            if (junction.LocalId != entityToMove.LocalId && junction.SortOrder > targetSortOrder)
            {
                junction.SortOrder += 1;
                junctionToUpdate.Add(junction);
            }
        }

        entityToMove.SortOrder = targetSortOrder + 1;

        if (junctionToUpdate.Count > 0)
        {
            TemplateEventJunctionRepository.UpdateMany(junctionToUpdate);
        }

        TemplateEventJunctionRepository.Update(entityToMove, false);

        // Closes the gap left at the moved junction's old position. For example, moving A after C
        // in A0 B1 C2 D3 gives B1 C2 A3 D4, which becomes B0 C1 A2 D3.
        SortTemplatesOfEventAndGiveNewSortOrderId(eventDBInfo);

        // Uses Photo when the template can no longer be found.
        var templateTargetedForGallery = TemplateRepository.GetById(templateLocalIdToMove)?.TemplateType ?? TemplateType.Photo;
        RefreshGalleriesForTemplate(templateTargetedForGallery, -1, templateLocalIdToMove);
    }

    /// <summary>
    /// Sorts the event's junctions by SortOrder and rewrites them as 0..n-1, saving only the rows
    /// whose value changed. OrderBy is stable, so equal values keep the repository's order. It
    /// returns n, the next free index, which is 0 for an empty event.
    /// </summary>
    private int SortTemplatesOfEventAndGiveNewSortOrderId(EntityDbInfo eventDBInfo)
    {
        var junctionListToReorder = TemplateEventJunctionRepository.GetListByEventLocalId(eventDBInfo.LocalId).OrderBy(x => x.SortOrder).ToList();
        List<TemplateEventJunctionLocalEntity> junctionToUpdate = new List<TemplateEventJunctionLocalEntity>();
        for (int i = 0; i < junctionListToReorder.Count; i++)
        {
            if (junctionListToReorder[i].SortOrder != i)
            {
                junctionListToReorder[i].SortOrder = i;
                junctionToUpdate.Add(junctionListToReorder[i]);
            }
        }
        TemplateEventJunctionRepository.UpdateMany(junctionToUpdate);
        return junctionListToReorder.Count;
    }

    private void NewJunction_TemplateSyncCompleted(object? sender, TemplateEventJunctionLocalEntity e)
    {
        _ = TemplateEventJunctionRepository.Update(e, false);
    }

    private int SortTemplatesOfCurrentEventAndGiveNewSortOrderId()
    {
        // The caller must make sure a current event is set; the null-forgiving operator hides a
        // null here.
        return SortTemplatesOfEventAndGiveNewSortOrderId(this.currentEventInfo!);
    }

    /// <summary>
    /// localId is a junction id, but the flag is stored on the template, so every event linked to
    /// that template sees the change. Assumes both the junction and its template exist.
    /// Unfavoriting keeps the old FavoritedTime.
    /// </summary>
    public void SetFavorite(int localId, bool value)
    {
        var junctionEntity = TemplateEventJunctionRepository.GetById(localId);
        var templateEntity = TemplateRepository.GetById(junctionEntity.TemplateLocalId);
        templateEntity.Favorite = value;
        if (value)
        {
            templateEntity.FavoritedTime = DateTime.UtcNow;
        }
        TemplateRepository.Update(templateEntity, false);

        switch (templateEntity.TemplateType)
        {
            case TemplateType.Photo:
                RequestUpdateCurrentPhotoTemplateGallery(localId, nameof(SetFavorite), 4684);
                break;
            case TemplateType.VideoPrint:
                RequestUpdateCurrentVideoPrintTemplateGallery(localId, nameof(SetFavorite), 4687);
                break;
            case TemplateType.GifVideo:
                RequestUpdateCurrentVideoGifTemplateGallery(localId, nameof(SetFavorite), 4690);
                break;
        }
    }

    /// <summary>
    /// -1 refreshes each of the three galleries as a whole, without pointing at one item.
    /// </summary>
    public void SetCreditRequiredTemplates(bool v)
    {
        IsCreditConsumingTemplatesAllowed = v;
        RequestUpdateCurrentPhotoTemplateGallery(-1, nameof(SetCreditRequiredTemplates), 4699);
        RequestUpdateCurrentVideoGifTemplateGallery(-1, nameof(SetCreditRequiredTemplates), 4700);
        RequestUpdateCurrentVideoPrintTemplateGallery(-1, nameof(SetCreditRequiredTemplates), 4701);
    }

    /// <summary>
    /// With no staged media, the swap runs at once. Otherwise media are imported one after another,
    /// and the first failure stops the loop, so any later items are never requested. Handlers
    /// already attached for earlier successes stay in place.
    /// </summary>
    internal async Task RunPullImageAsync(TemplateLocalEntity entity)
    {
        var medias = GetEntityStagingMedias(entity);

        if (medias.Count == 0)
        {
            AtomicSwap(entity.LocalId);
            return;
        }

        foreach (var media in medias)
        {
            var cloudId = media.CloudId;

            if (media.MediaType == MediaType.Image)
            {
                var result = await _imageService.ImportFromCloudByCloudIdAsync(cloudId, false, false);

                if (!result.Success || result.Image == null || result.Image.LocalId <= 0)
                {
                    // Failure path: the staged version becomes active, using 0 when there was
                    // none. Staging is then cleared and the template is flagged NotReadyToUse
                    // before being saved and marked synced.
                    entity.ActiveServerVersion = entity.StagingServerVersion ?? 0;
                    entity.ActiveServerUpdatedAtUtc = entity.StagingServerUpdatedAtUtc ?? DateTime.UtcNow;
                    entity.StagingSettings = null;
                    entity.StagingServerVersion = null;
                    entity.StagingServerUpdatedAtUtc = null;
                    entity.NotReadyToUse = true;
                    TemplateRepository.Update(entity, true);
                    TemplateRepository.MarkAsSynced(entity.LocalId, entity.CloudId);
                    return;
                }

                // The template is checked for completion either immediately or once this image
                // finishes downloading.
                AttachImageDownloadSyncHandler(result.Image, entity.LocalId);
            }
            else if (media.MediaType == MediaType.Video)
            {
                var result = await _videoService.ImportFromCloudByCloudIdAsync(cloudId, false);

                if (!result.Success || result.Video == null || result.Video.LocalId <= 0)
                {
                    // Same failure handling as the image branch above.
                    entity.ActiveServerVersion = entity.StagingServerVersion ?? 0;
                    entity.ActiveServerUpdatedAtUtc = entity.StagingServerUpdatedAtUtc ?? DateTime.UtcNow;
                    entity.StagingSettings = null;
                    entity.StagingServerVersion = null;
                    entity.StagingServerUpdatedAtUtc = null;
                    entity.NotReadyToUse = true;
                    TemplateRepository.Update(entity, true);
                    TemplateRepository.MarkAsSynced(entity.LocalId, entity.CloudId);
                    return;
                }

                AttachVideoDownloadSyncHandler(result.Video, entity.LocalId);
            }
        }
    }

    /// <summary>
    /// Collects the cloud ids from the staged settings: the cover and the loaded cover, which take
    /// the cover media type and default to Image, plus each layer's image and video. A layer can
    /// add two entries, and duplicates are not removed. A null entity or null settings give an
    /// empty list.
    /// </summary>
    private List<MediaInfoDtoModel> GetEntityStagingMedias(TemplateLocalEntity entity)
    {
        var medias = new List<MediaInfoDtoModel>();
        var coverType = entity?.StagingSettings?.CoverMediaType == MediaType.Video ? MediaType.Video : MediaType.Image;

        try { if (entity != null) { _ = entity.IsEditor; } } catch { }

        if (!string.IsNullOrEmpty(entity?.StagingSettings?.CoverImageCloudId))
        {
            medias.Add(new MediaInfoDtoModel { CloudId = entity.StagingSettings.CoverImageCloudId, IsToggled = true, MediaType = coverType });
        }

        if (!string.IsNullOrEmpty(entity?.StagingSettings?.LoadedCoverImageCloudId))
        {
            medias.Add(new MediaInfoDtoModel { CloudId = entity.StagingSettings.LoadedCoverImageCloudId, IsToggled = true, MediaType = coverType });
        }

        if (entity?.StagingSettings?.Layers != null)
        {
            foreach (var layer in entity.StagingSettings.Layers)
            {
                if (!string.IsNullOrEmpty(layer.ImageCloudId))
                {
                    medias.Add(new MediaInfoDtoModel { CloudId = layer.ImageCloudId, IsToggled = true, MediaType = MediaType.Image });
                }
                if (!string.IsNullOrEmpty(layer.VideoCloudId))
                {
                    medias.Add(new MediaInfoDtoModel { CloudId = layer.VideoCloudId, IsToggled = true, MediaType = MediaType.Video });
                }
            }
        }

        return medias;
    }

    /// <summary>
    /// A record matches only when the template, the media type and the media local id are all
    /// equal.
    /// </summary>
    private bool IsAttached(int whiteLabelLocalId, MediaType type, int mediaLocalId) => this.mediaPullJunctionRecords.Any(x => x.EntityLocalId == whiteLabelLocalId && x.MediaLocalId == mediaLocalId && x.Type == type);

    /// <summary>
    /// Does nothing when the template is gone. An image that already has a local path triggers the
    /// completion check right away. Otherwise one handler is attached per template and image pair.
    /// </summary>
    private void AttachImageDownloadSyncHandler(ImageLocalEntity image, int entityLocalId)
    {
        var templateEntity = TemplateRepository.GetById(entityLocalId);
        if (templateEntity == null) return;

        if (!string.IsNullOrEmpty(image.LocalPath))
        {
            CheckMediasPulled(entityLocalId);
            return;
        }

        if (IsAttached(entityLocalId, MediaType.Image, image.LocalId)) return;

        // The handler is declared before it is assigned so the lambda can unsubscribe itself.
        // Events that arrive without a LocalPath are ignored and leave it attached.
        EventHandler? handler = null;
        handler = (sender, e) =>
        {
            if (sender is ImageLocalEntity e2 && !string.IsNullOrEmpty(e2.LocalPath))
            {
                e2.PullCompleted -= handler;
                CheckMediasPulled(entityLocalId);
            }
        };

        // The record is added before subscribing, so a repeated call for the same pair returns at
        // the IsAttached check.
        mediaPullJunctionRecords.Add(new MediaBindRecord(entityLocalId, MediaType.Image, image.LocalId));
        image.PullCompleted += handler;
    }
}
