/*
 * Handles the link between galleries and events, and the step that promotes a gallery's staged
 * settings to its active ones. A cloud junction either attaches a gallery that already exists
 * locally to the event, or inserts a placeholder record for it. CheckGalleryMediasPulled waits
 * until the staged cover image has a local file, then calls AtomicGallerySwap. That method
 * rewrites the active fields under _lockObject and raises the refresh requests and
 * GalleryBecameReady after the lock is released. ClearService empties the coalescers, the gallery
 * lists and both media sync sets in the background, once no coalescer is still processing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using GalriVio.Client.CommonLibrary.Helpers;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Services;
using GalriVio.Client.FaceSwapLibrary.Models.Entities;
using GalriVio.Client.FaceSwapLibrary.Models.ViewModels;
using GalriVio.Client.FaceSwapLibrary.Repositories;
using GalriVio.Client.ImageProcessorLibrary.Enums;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.LocalDatabaseLibrary.Repositories;
using GalriVio.Client.ApiClientLibrary;
using GalriVio.Client.FileManagementLibrary.Models.Entities;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.Entities;
using GalriVio.Client.UserDataLibrary.Interfaces;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Repositories;
using GalriVio.Client.UserDataLibrary.Services;
using GalriVio.FaceSwapLibrary.Core.Models.Dto;
using GalriVio.UserDataLibrary.Core.Models.Dto;

namespace GalriVio.Client.FaceSwapLibrary.Services;

public partial class FaceSwapGalleryService : JunctionBoundServiceBase<FaceSwapGalleryLocalEntity, FaceSwapGalleryEventJunctionLocalEntity>, INotifyPropertyChanged
{
    /// <summary>
    /// Returns true only when the gallery is already known locally by cloud id and AddToParentAsync
    /// succeeds. Otherwise it inserts a placeholder that carries only the cloud id, is marked
    /// RemoteOnly and not ready to use, and returns false without linking it to the event.
    /// </summary>
    private async Task<bool> AddGalleryFromCloudAsync(FaceSwapGalleryEventJunctionDto juncFromApi, EntityDbInfo eventDbInfo)
    {
        dtLastActivity = DateTime.UtcNow;

        var galleryRes = _galleryRepository.GetByCloudId(juncFromApi.GalleryCloudId);
        if (galleryRes.Success)
        {
            var gallery = galleryRes.ResponseObject;
            return (await AddToParentAsync(gallery, eventDbInfo)).Success;
        }
        else
        {
            var galleryEntity = new FaceSwapGalleryLocalEntity();
            galleryEntity.CloudId = juncFromApi.GalleryCloudId;
            galleryEntity.NotReadyToUse = true;
            galleryEntity.CurrentSyncStatus = SyncStatus.RemoteOnly;
            _galleryRepository.Insert(galleryEntity);
            return false;
        }
    }

    public record GalleryOrderChangeRequest(
        int EventLocalId,
        FaceSwapGalleryLocalEntity Source,
        FaceSwapGalleryLocalEntity Target)
    { }

    public record UpdateRequest(int ForceChangeId) { }

    public partial record GetRequest(EntityDbInfo DbInfo) { }

    /// <summary>
    /// Readiness is all-or-nothing: any image media whose cloud id has no local record or no
    /// LocalPath blocks the swap. Media without a cloud id, and media that are not images, are
    /// ignored. An empty media list leaves readyToSwap true.
    /// </summary>
    private void CheckGalleryMediasPulled(int entityLocalId)
    {
        var entity = _galleryRepository.GetById(entityLocalId);
        if (entity == null) return;
        var mediaList = GetGalleryEntityStagingMedias(entity);
        var readyToSwap = true;
        foreach (var media in mediaList)
        {
            if(!string.IsNullOrEmpty(media.CloudId) && media.MediaType == MediaType.Image)
            {
                var imageRes = _imageService.Repository.GetByCloudId(media.CloudId);
                if(!imageRes.Success || string.IsNullOrEmpty(imageRes.ResponseObject.LocalPath))
                {
                    readyToSwap = false;
                }
            }
        }
        if (readyToSwap)
        {
            AtomicGallerySwap(entity.LocalId);
            // Runs whenever readiness holds, even if AtomicGallerySwap returned early for lack of
            // staging data, because the swap reports no result.
            _galleryRepository.MarkAsPulled(entity);
        }
    }
    /// <summary>
    /// Swap staging to active alanlarını atomik hale getirir.
    /// </summary>
    private void AtomicGallerySwap(int entityLocalId)
    {
        // The entity is read again inside the lock, so the staging fields are read and cleared as
        // one step and two concurrent callers cannot both promote the same staging data.
        lock (_lockObject)
        {
            var entity = _galleryRepository.GetById(entityLocalId);
            if (entity == null) return;
            // StagingServerUpdatedAtUtc is not checked here, so it must be non-null whenever
            // StagingServerVersion is, or the .Value call below throws.
            if (entity.StagingSettings == null || entity.StagingServerVersion == null) return;

            entity.UpdateCurrentParameters(entity.StagingSettings);
            if (!string.IsNullOrEmpty(entity?.StagingSettings?.CoverImageCloudId))
            {
                // ResponseObject is taken without checking Success; a missing image shows up as
                // null and leaves the cover unchanged.
                var coverImageEntity = _imageService.Repository.GetByCloudId(entity.StagingSettings.CoverImageCloudId).ResponseObject;
                if (coverImageEntity != null)
                {
                    entity.CoverImageLocalId = coverImageEntity.LocalId;
                    // A cover that has not been measured yet, for example 0x0, keeps the gallery's
                    // previous aspect ratio.
                    if (coverImageEntity.Width > 0 && coverImageEntity.Height > 0)
                    {
                        entity.AspectRatio = coverImageEntity.AspectRatio;
                    }
                }
            }
            entity.ActiveServerVersion = entity.StagingServerVersion.Value;
            entity.ActiveServerUpdatedAtUtc = entity.StagingServerUpdatedAtUtc.Value;
            entity.UpdatedTime = entity.ActiveServerUpdatedAtUtc;
            // Clearing the staging fields makes a repeated call stop at the staging check above,
            // so promoting the same staging data twice is a no-op.
            entity.StagingSettings = null;
            entity.StagingServerVersion = null;
            entity.StagingServerUpdatedAtUtc = null;
            entity.CurrentSyncStatus = SyncStatus.Synced;
            entity.NotReadyToUse = false;
            _galleryRepository.Update(entity, true);
            _galleryRepository.MarkAsPulled(entity);
            RequestUpdateCurrentGalleryPopup();
        }
        // These notifications run outside the lock, so their handlers never execute while
        // _lockObject is held.
        RequestUpdateAllGalleries(entityLocalId);
        RequestUpdateCurrentGalleryList(entityLocalId);
        RequestUpdateFavoriteGalleries(entityLocalId);
        GalleryBecameReady?.Invoke(this, entityLocalId);
    }

    /// <summary>
    /// Only the staged cover image is returned, toggled and typed as Image; without a staged cover
    /// id the list is empty.
    /// </summary>
    private List<MediaInfoDtoModel> GetGalleryEntityStagingMedias(FaceSwapGalleryLocalEntity entity)
    {
        var medias = new List<MediaInfoDtoModel>();
        if (!string.IsNullOrEmpty(entity?.StagingSettings?.CoverImageCloudId))
        {
            medias.Add(new MediaInfoDtoModel
            {
                CloudId = entity.StagingSettings.CoverImageCloudId,
                IsToggled = true,
                MediaType = MediaType.Image
            });
        }
        return medias;
    }

    /// <summary>
    /// Links each gallery of the source event to the target event in SortOrder, so the target gets
    /// the same relative order. Junctions whose gallery no longer exists are skipped, and the
    /// results of AddToParentAsync are not checked.
    /// </summary>
    public async Task CopyEventJuncs(EntityDbInfo from,EntityDbInfo to)
    {
        var list = _junctionRepository.GetListByEventLocalId(from.LocalId).OrderBy(x => x.SortOrder);
        foreach (var junc in list)
        {
            var currentGallery = _galleryRepository.GetById(junc.GalleryLocalId);
            if(currentGallery != null)
                await AddToParentAsync(currentGallery, to);
        }
    }
    /// <summary>
    /// Deletes the event's junctions one at a time; nothing is awaited, so all the work is
    /// synchronous despite the Task signature.
    /// </summary>
    public async Task DeleteEventJuncs(EntityDbInfo entityDbInfo)
    {
        var list = _junctionRepository.GetListByEventLocalId(entityDbInfo.LocalId).OrderBy(x => x.SortOrder);
        foreach (var junc in list)
        {
            _junctionRepository.Delete(junc);
        }
    }

    public async Task InitializeNewEventAsync(EntityDbInfo eventDbInfo)
    {
        // Makes the rest of the method run after control returns to the caller.
        await Task.Yield();

        // ✅ Don't run if sync wasn't completed
        if (!_ownGalleriesSyncCompleted)
            return;

        var defaultGallery = _galleryRepository.GetDefault();
        if (defaultGallery != null)
            await AddToParentAsync(defaultGallery, eventDbInfo);
    }
    /// <summary>
    /// Unlinks every non-default gallery from the current event and then links the default gallery.
    /// With no current parent the lookup uses event id 0.
    /// </summary>
    public async Task ForceToLoadDefaultGalleryToCurrentEvent()
    {
        int currentId = CurrentParent?.LocalId ?? 0;
        var defaultGallery = _galleryRepository.GetDefault();
        var juncs = _junctionRepository.GetListByEventLocalId(currentId);
        var galleryList = _galleryRepository.GetByLocalIds(juncs.Select(x => x.GalleryLocalId).ToList()).ToList();
        var gallerieIds = galleryList.Where(x => !x.IsDefault).ToList();

        int count = gallerieIds.Count;
        foreach (var gallery in gallerieIds)
        {
            await DeleteGalleryFromCurrentEventByIdAsync(gallery.LocalId);
        }
        // The default gallery is read again after the deletions, so the add uses its current
        // state.
        defaultGallery = _galleryRepository.GetDefault();
        if (defaultGallery != null)
            await AddGalleryToCurrentEventByIdAsync(defaultGallery.LocalId);
    }
    /// <summary>
    /// Idempotent: a missing gallery, or one already seeded, causes no write.
    /// </summary>
    public void MarkDefaultGallerySeeded(int galleryLocalId)
    {
        var gallery = _galleryRepository.GetById(galleryLocalId);
        if (gallery == null || gallery.DefaultsSeeded) return;
        gallery.DefaultsSeeded = true;
        _galleryRepository.Update(gallery, true);
    }
    public void GetEventJuncs(EntityDbInfo entityDbInfo)
    {
        // The request is only queued on the coalescer, and the method returns before any galleries
        // are loaded.
        _getEventGalleriesCoalescer.Post(new GetRequest(entityDbInfo));
    }
    public void SetTargetGalleryJunctionRepository(FaceSwapTargetGalleryJunctionRepository repo)
    {
        _targetGalleryJunctionRepository = repo;
    }

    public void ClearService()
    {
        // Fire-and-forget loop: it clears pending work, and while any coalescer is still
        // processing it waits about 200 ms and tries again. Once all are idle it clears the four
        // gallery collections and both media sync sets, then exits.
        _ = Task.Run(async () =>
        {
            while (true)
            {
                try
                {
                    foreach (var coalescer in _allCoalescers)
                    {
                        // Pending items are cleared on every pass, because new requests can be
                        // posted while the loop waits.
                        coalescer.ClearPending();
                    }
                    if (!_allCoalescers.Exists(x => x.IsProcessing))
                    {
                        await _popupUpdater.ClearAsync(GalleriesOfCurrentEventPopUp);
                        await _allUpdater.ClearAsync(GalleriesAll);
                        await _currentEventUpdater.ClearAsync(GalleriesOfCurrentEvent);
                        await _favoriteUpdater.ClearAsync(FavoriteGalleries);
                        _pushMediaSync.Clear();
                        _pullMediaSync.Clear();
                        break;
                    }
                    await Task.Yield();
                    await Task.Delay(200);
                }
                catch
                {
                    // Any exception restarts the pass instead of ending the background task.
                    continue;
                }
            }
        });
    }

}
