/*
 * Pushes face-swap targets to the cloud through the base entity sync loop, which runs every 20 ms
 * and pauses while the target service reports that it is forming junctions. A target is created on
 * the server only once its image has a cloud id. Until then, and after most failed requests, its
 * local id goes back on the queue. Updates are never sent. Pulling the image and local deletion
 * are handed to the target service.
 */
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.FaceSwapLibrary.Models.Entities;
using GalriVio.Client.UserDataLibrary.Repositories;
using GalriVio.Client.UserDataLibrary.Services;
using GalriVio.FaceSwapLibrary.Core.Models.Api;
using Microsoft.Extensions.Logging;

namespace GalriVio.Client.FaceSwapLibrary.Services;

public class FaceSwapTargetCloudSyncService : BaseEntityCloudSyncService<FaceSwapTargetLocalEntity>
{
    private readonly FaceSwapTargetService _targetService;

    protected override CloudSyncableRepository<FaceSwapTargetLocalEntity> EntityRepository => _targetService.TargetRepository;

    protected override int JobLoopDelayMs => 20;

    protected override bool ShouldPauseJob() => _targetService.IsFormingJunctions;

    public FaceSwapTargetCloudSyncService(
        FaceSwapTargetService targetService,
        ILogger<FaceSwapTargetCloudSyncService> logger,
        IApiClientService apiClientService,
        IAuthReadOnly authService)
        : base(logger, apiClientService, authService)
    {
        _targetService = targetService;
        InitializeEntitySync();
    }

    protected override async Task CreateCloudAsync(FaceSwapTargetLocalEntity target)
    {
        // A missing image cloud id is first refreshed through the target service, and the entity
        // it returns replaces the local reference.
        if (string.IsNullOrEmpty(target.ImageCloudId))
            target = _targetService.CheckImageSyncStatus(target);

        // There is still no image cloud id, so the id is requeued and a later pass retries the
        // target.
        if (string.IsNullOrEmpty(target.ImageCloudId))
        {
            MainQueue.Enqueue(target.LocalId);
            return;
        }

        var request = new CreateNewFaceSwapTargetRequest { ImageCloudId = target.ImageCloudId };
        var response = await ApiClientService.SendPostRequest<CreateNewFaceSwapTargetRequest, CreateNewFaceSwapTargetResponse>(
            "faceswap/createtarget",
            request);

        if (!response.Success)
        {
            // NoFaceFound is final: the failure goes to the target service and the target is not
            // requeued. Any other failure is retried.
            if (response.ResultCode == GalriVio.FaceSwapLibrary.Core.Enums.FaceSwapResultCode.NoFaceFound)
            {
                _targetService.FaceSwapTargetGenerateFailed(target, response.ResultCode);
                return;
            }
            MainQueue.Enqueue(target.LocalId);
            return;
        }

        // Face details from the server are copied onto the entity before MarkAsSynced records the
        // returned cloud id.
        target.FaceDetails = response.FaceSwapTarget.FaceDetails;
        EntityRepository.MarkAsSynced(target, response.FaceSwapTarget.CloudId);
    }

    /// <summary>
    /// Target changes are never pushed; this completes at once.
    /// </summary>
    protected override Task UpdateCloudAsync(FaceSwapTargetLocalEntity target) => Task.CompletedTask;

    protected override async Task PullMediaAsync(FaceSwapTargetLocalEntity target)
    {
        await _targetService.RunPullTargetImageAsync(target);
    }

    protected override Task DeleteLocalAsync(FaceSwapTargetLocalEntity target)
    {
        _targetService.DeleteFaceSwapTarget(target, "DeleteLocalAsync");
        return Task.CompletedTask;
    }
}
