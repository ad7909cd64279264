/*
 * Connects face-swap galleries to a version-controlled cloud sync base class. The overrides supply
 * the repository, the result codes for conflict, not-found, unauthorized and deleted, and the
 * three POST calls that create, update and fetch a gallery. Each response is copied into the
 * base's result type, and a successful create copies the server's name and cover id onto the local
 * entity. Server deletions are announced before the base handling runs, while local deletion and
 * media pulls go through the gallery service. A throttled periodic check asks the gallery and
 * target services to refresh their lists.
 */
using GalriVio.BaseClassLibrary.Core.Responses;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.FaceSwapLibrary.Models.Entities;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.UserDataLibrary.Helpers;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Services;
using GalriVio.FaceSwapLibrary.Core.Enums;
using GalriVio.FaceSwapLibrary.Core.Models.Api;
using GalriVio.FaceSwapLibrary.Core.Models.Dto;
using Microsoft.Extensions.Logging;

namespace GalriVio.Client.FaceSwapLibrary.Services;

/// <summary>
/// Syncs face-swap galleries with the server using version-controlled create, update and get requests.
/// </summary>
public class FaceSwapGalleryCloudSyncService : BaseVersionControlCloudSyncService<FaceSwapGalleryLocalEntity, FaceSwapGalleryDtoModel, FaceSwapResultCode>
{
    private readonly FaceSwapGalleryService _galleryService;
    private readonly FaceSwapTargetService _targetService;
    private readonly EventSyncPolicy _syncPolicy;
    private readonly GalriVio.Client.UserDataLibrary.Interfaces.IDeletedAssetAnnouncer? _deletedAnnouncer;

    /// <summary>
    /// The base class reads and writes entities through the gallery service's own repository rather
    /// than a separate one.
    /// </summary>
    protected override GalriVio.Client.UserDataLibrary.Repositories.CloudSyncableRepository<FaceSwapGalleryLocalEntity> EntityRepository => _galleryService.GalleryRepository;

    protected override FaceSwapResultCode ConflictResultCode => FaceSwapResultCode.Conflict;
    protected override FaceSwapResultCode NotFoundResultCode => FaceSwapResultCode.GalleryNotFound;
    protected override FaceSwapResultCode UnauthorizedResultCode => FaceSwapResultCode.Unauthorized;
    /// <summary>
    /// The base declares this nullable, and this service supplies a Deleted code separate from
    /// GalleryNotFound.
    /// </summary>
    protected override FaceSwapResultCode? DeletedResultCode => FaceSwapResultCode.Deleted;

    public FaceSwapGalleryCloudSyncService(
        FaceSwapGalleryService galleryService,
        FaceSwapTargetService targetService,
        EventSyncPolicy syncPolicy,
        IApiClientService apiClientService,
        IAuthReadOnly auth,
        ILogger<FaceSwapGalleryCloudSyncService> logger,
        GalriVio.Client.UserDataLibrary.Interfaces.IDeletedAssetAnnouncer? announcer = null)
        : base(logger, apiClientService, auth)
    {
        _galleryService = galleryService;
        _targetService = targetService;
        _syncPolicy = syncPolicy;
        _deletedAnnouncer = announcer;
        // Called only after every field is assigned, so any override it reaches finds the services
        // and policy already set.
        InitializeEntitySync();
    }

    protected override async Task OnServerDeleted(FaceSwapGalleryLocalEntity entity)
    {
        // True only when a gallery with the same LocalId is among the current event's galleries,
        // and it is computed before the base handling runs.
        var isCurrent = _galleryService.GalleriesOfCurrentEvent.Any(vm => vm.LocalId == entity.LocalId);
        // The announcer is optional, so with none injected the announcement is skipped but base
        // deletion still runs.
        _deletedAnnouncer?.AnnounceServerDeleted("FaceSwapGallery", entity.Title, isCurrent);
        await base.OnServerDeleted(entity);
    }

    protected override async Task<CloudCreateResult<FaceSwapGalleryDtoModel>> SendCreateRequestAsync(FaceSwapGalleryLocalEntity entity)
    {
        var response = await ApiClientService.SendPostRequest<CreateNewGalleryRequest, CreateNewGalleryResponse>(
            "faceswap/creategallery",
            new CreateNewGalleryRequest { GalleryDto = entity.GetDtoModel() },
            60);
        return new CloudCreateResult<FaceSwapGalleryDtoModel>
        {
            Success = response.Success,
            StatusCode = response.StatusCode,
            ResultCodeName = response.ResultCode.ToString(),
            Message = response.Message,
            DtoModel = response.Gallery
        };
    }

    protected override void OnCreateSuccess(FaceSwapGalleryLocalEntity entity, FaceSwapGalleryDtoModel serverDto)
    {
        // Only the name and cover image id are taken from the server copy, and all other local
        // fields stay as they were.
        entity.Name = serverDto.Name;
        entity.CoverImageCloudId = serverDto.CoverImageCloudId;
    }

    protected override async Task<CloudUpdateResult<FaceSwapGalleryDtoModel, FaceSwapResultCode>> SendUpdateRequestAsync(FaceSwapGalleryLocalEntity entity)
    {
        var galleryDto = entity.GetDtoModel();

        var response = await ApiClientService.SendPostRequest<UpdateGalleryRequest, UpdateGalleryResponse>(
            "faceswap/updategallery",
            new UpdateGalleryRequest
            {
                FaceSwapGalleryUpdatedInfo = galleryDto,
                ExpectedServerVersion = entity.ActiveServerVersion,
                Changes = SyncChangeSetBuilder.AllKnownFields(galleryDto, entity.ActiveServerVersion)
            },
            60);

        return new CloudUpdateResult<FaceSwapGalleryDtoModel, FaceSwapResultCode>
        {
            Success = response.Success,
            StatusCode = response.StatusCode,
            ResultCode = response.ResultCode,
            Message = response.Message,
            ServerVersion = response.ServerVersion,
            ServerUpdatedAtUtc = response.ServerUpdatedAtUtc,
            DtoModel = response.FaceSwapGalleryUpdatedInfo,
            ConflictCount = response.Conflicts?.Count ?? 0
        };
    }

    protected override async Task<CloudGetResult<FaceSwapGalleryDtoModel, FaceSwapResultCode>> SendGetRequestAsync(FaceSwapGalleryLocalEntity entity)
    {
        // The fetch identifies the gallery by CloudId and sends the locally held version with it.
        var response = await ApiClientService.SendPostRequest<GetFaceSwapGalleryRequest, GetFaceSwapGalleryResponse>("faceswap/getgallery", new GetFaceSwapGalleryRequest
        {
            CurrentServerVersion = entity.ActiveServerVersion,
            CloudId = entity.CloudId
        }, 60);

        return new CloudGetResult<FaceSwapGalleryDtoModel, FaceSwapResultCode>
        {
            Success = response.Success,
            StatusCode = response.StatusCode,
            ResultCode = response.ResultCode,
            Message = response.Message,
            DtoModel = response.FaceSwapGallery
        };
    }

    protected override async Task DeleteEntityAsync(FaceSwapGalleryLocalEntity entity)
    {
        await _galleryService.DeleteGallery(entity, "DeleteEntityAsync");
    }

    protected override Task PullEntityMediaAsync(FaceSwapGalleryLocalEntity entity)
        => _galleryService.AtomicGallerySwapAsync(entity);

    /// <summary>
    /// MinValue makes the first check always pass the throttle.
    /// </summary>
    private DateTime _lastListReconcileUtc = DateTime.MinValue;
    private static readonly TimeSpan ListReconcileInterval = TimeSpan.FromMinutes(1);

    /// <summary>List reconcile at most once per <see cref="ListReconcileInterval"/>.</summary>
    protected override Task CheckForEventUpdatesAsync()
    {
        // For example, a call 40 seconds after the last reconcile is under one minute and returns
        // at once, while a call 65 seconds after it goes ahead.
        if (DateTime.UtcNow - _lastListReconcileUtc < ListReconcileInterval)
            return Task.CompletedTask;
        // The stamp is set before the requests are issued, so the interval counts from the attempt
        // rather than from its completion.
        _lastListReconcileUtc = DateTime.UtcNow;

        // The gallery and target services are asked to reload their own galleries and targets each
        // time the throttle passes, and these requests are not awaited here.
        _galleryService.RequestGetOwnGalleries();
        _targetService.RequestGetOwnTargets();

        // Current-event galleries and target junctions are requested only when the sync policy
        // allows a FaceSwap reconcile now.
        if (_syncPolicy.ShouldReconcileNow("FaceSwap"))
        {
            _galleryService.RequestGetCurrentEventGalleries();
            _targetService.RequestGetOwnTargetGalleryJuncs();
        }
        return Task.CompletedTask;
    }
}
