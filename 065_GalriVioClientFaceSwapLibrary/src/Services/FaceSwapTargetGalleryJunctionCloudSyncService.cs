/*
 * Syncs the junction rows that link face-swap targets to galleries. Events from the gallery
 * repository keep these rows current: when a gallery reaches the cloud, its cloud id is filled
 * into junctions that lack it, and when a gallery is permanently deleted, its junctions are
 * removed locally. ResolveCloudIds fills in the cloud ids of both sides. Create, update and delete
 * each post the junction DTO to their own endpoint. On failure the status is reset and the local
 * id is requeued; on success the ids the server returns overwrite the local ones.
 */
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.FaceSwapLibrary.Models.Entities;
using GalriVio.Client.UserDataLibrary.Repositories;
using GalriVio.Client.UserDataLibrary.Services;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.FaceSwapLibrary.Core.Models.Api;
using Microsoft.Extensions.Logging;
using System.Diagnostics;

namespace GalriVio.Client.FaceSwapLibrary.Services;

public class FaceSwapTargetGalleryJunctionCloudSyncService : BaseJunctionCloudSyncService<FaceSwapTargetGalleryJunctionLocalEntity>
{
    private readonly FaceSwapGalleryService _galleryService;
    private readonly FaceSwapTargetService _targetService;

    protected override CloudSyncableRepository<FaceSwapTargetGalleryJunctionLocalEntity> JunctionRepository =>
        _targetService.TargetGalleryJunctionRepository;

    protected override int JobLoopDelayMs => 20;

    public FaceSwapTargetGalleryJunctionCloudSyncService(
        FaceSwapGalleryService galleryService,
        FaceSwapTargetService targetService,
        IApiClientService apiClientService,
        IAuthReadOnly authService,
        ILogger<FaceSwapTargetGalleryJunctionCloudSyncService> logger)
        : base(logger, apiClientService, authService)
    {
        _galleryService = galleryService;
        _targetService = targetService;

        _galleryService.GalleryRepository.EntityUpdated += OnGalleryUpdated;
        _galleryService.GalleryRepository.EntityLocalIdPermanantlyDeleted += OnGalleryPermanentlyDeleted;

        InitializeJunctionSync();
    }

    private void OnGalleryPermanentlyDeleted(object? sender, FaceSwapGalleryLocalEntity e)
    {
        // Every local junction that points at the removed gallery is deleted. The trace line is
        // written only when at least one is found.
        var orphans = _targetService.TargetGalleryJunctionRepository.GetListByGalleryLocalId(e.LocalId);
        if (orphans.Count > 0)
        {
            Trace.WriteLine($"[FSWIPE] TargetGalleryJuncSync.OnGalleryPermanentlyDeleted: galleryLocalId={e.LocalId} cloudId={e.CloudId ?? "<null>"} -> {orphans.Count} target-gallery junction YEREL silindi");
        }
        foreach (var j in orphans)
            JunctionRepository.Delete(j);
    }

    private void OnGalleryUpdated(object? sender, FaceSwapGalleryLocalEntity e)
    {
        // Deleted galleries and galleries not yet in the cloud are skipped. Only junctions still
        // missing a gallery cloud id are given this gallery's cloud id and saved with change
        // tracking on.
        if (e.Deleted || !e.IsCloudObjectExist) return;
        var serverJunction = _targetService.TargetGalleryJunctionRepository.GetListByGalleryLocalId(e.LocalId);
        foreach (var json in serverJunction)
        {
            if (!json.IsGalleryCloudIdExist)
            {
                json.GalleryCloudId = e.CloudId;
                JunctionRepository.Update(json, false);
            }
        }
    }

    /// <summary>
    /// The gallery side is resolved first. If it does not come back Resolved, the target side is
    /// never tried and false is returned. Each side passes in whether its id exists, a lookup of
    /// its local entity and a setter for its cloud id.
    /// </summary>
    protected override bool ResolveCloudIds(FaceSwapTargetGalleryJunctionLocalEntity junction)
    {
        if (ResolveSide(junction, junction.IsGalleryCloudIdExist,
            () => _galleryService.GalleryRepository.GetById(junction.GalleryLocalId),
            (j, cloudId) => j.GalleryCloudId = cloudId) != JunctionSideResult.Resolved)
            return false;

        if (ResolveSide(junction, junction.IsTargetCloudIdExist,
            () => _targetService.TargetRepository.GetById(junction.TargetLocalId),
            (j, cloudId) => j.TargetCloudId = cloudId) != JunctionSideResult.Resolved)
            return false;

        return true;
    }

    protected override async Task CreateCloudAsync(FaceSwapTargetGalleryJunctionLocalEntity junction)
    {
        if (junction is null) return;
        // If either cloud id is missing, the junction is marked LocalDeleted and returns without
        // being requeued.
        if (!junction.IsTargetCloudIdExist) { junction.CurrentSyncStatus = SyncStatus.LocalDeleted; return; }
        if (!junction.IsGalleryCloudIdExist) { junction.CurrentSyncStatus = SyncStatus.LocalDeleted; return; }

        var request = new TargetGalleryConnectionRequest { TargetGallery = junction.GetDtoModel() };
        var response = await ApiClientService.SendPostRequest<TargetGalleryConnectionRequest, TargetGalleryConnectionResponse>(
            "faceswap/connecttargetgallery", request);

        if (!response.Success)
        {
            // ConnectionAlreadyExists also clears the target cloud id. Every failure marks the
            // junction LocalDeleted and requeues it.
            if (response.ResultCode == GalriVio.FaceSwapLibrary.Core.Enums.FaceSwapResultCode.ConnectionAlreadyExists)
                junction.TargetCloudId = null;
            junction.CurrentSyncStatus = SyncStatus.LocalDeleted;
            MainQueue.Enqueue(junction.LocalId);
            return;
        }

        // The server's cloud ids replace the local ones before MarkAsSynced is given the new
        // CloudId.
        junction.CloudId = response.TargetGallery.CloudId;
        junction.TargetCloudId = response.TargetGallery.TargetCloudId;
        junction.GalleryCloudId = response.TargetGallery.GalleryCloudId;
        JunctionRepository.MarkAsSynced(junction, junction.CloudId!);
    }

    protected override async Task UpdateCloudAsync(FaceSwapTargetGalleryJunctionLocalEntity junction)
    {
        if (junction is null) return;

        // UpdatedTime is sent along with the DTO only on update.
        var request = new TargetGalleryConnectionRequest
        {
            TargetGallery = junction.GetDtoModel(),
            UpdatedTime = junction.UpdatedTime
        };

        var response = await ApiClientService.SendPostRequest<TargetGalleryConnectionRequest, TargetGalleryConnectionResponse>(
            "faceswap/updatetargetgallery", request);

        // ActionNotValidYouAreNotOwner goes on to the success path. Any other failure resets the
        // status to LocalChanged and requeues.
        if (!response.Success && response.ResultCode != GalriVio.FaceSwapLibrary.Core.Enums.FaceSwapResultCode.ActionNotValidYouAreNotOwner)
        {
            junction.CurrentSyncStatus = SyncStatus.LocalChanged;
            MainQueue.Enqueue(junction.LocalId);
            return;
        }

        // Every server field is copied back. The row is saved with change tracking on, then marked
        // synced.
        junction.CloudId = response.TargetGallery.CloudId;
        junction.TargetCloudId = response.TargetGallery.TargetCloudId;
        junction.GalleryCloudId = response.TargetGallery.GalleryCloudId;
        junction.SortOrder = response.TargetGallery.SortOrder;
        junction.DisabledFaceIndexes = response.TargetGallery.DisabledFaceIndexes;
        junction.Name = response.TargetGallery.Name;
        JunctionRepository.Update(junction, skipChangeTracking: false);
        JunctionRepository.MarkAsSynced(junction, junction.CloudId!);
    }

    protected override async Task DeleteCloudAsync(FaceSwapTargetGalleryJunctionLocalEntity junction)
    {
        if (junction is null) return;

        var request = new TargetGalleryConnectionRequest { TargetGallery = junction.GetDtoModel() };
        var response = await ApiClientService.SendPostRequest<TargetGalleryConnectionRequest, TargetGalleryConnectionResponse>(
            "faceswap/disconnecttargetgallery", request);

        // A failed disconnect leaves the junction LocalDeleted and requeues it for another
        // attempt.
        if (!response.Success)
        {
            junction.CurrentSyncStatus = SyncStatus.LocalDeleted;
            MainQueue.Enqueue(junction.LocalId);
            return;
        }

        // Once the server has disconnected the junction, its cloud id is cleared and its status
        // set to CloudDeleted before the local row is deleted. A failed local delete requeues it.
        junction.CloudId = null;
        junction.CurrentSyncStatus = SyncStatus.CloudDeleted;
        var deleteResult = JunctionRepository.Delete(junction);
        if (!deleteResult.Success)
            MainQueue.Enqueue(junction.LocalId);
    }
}
