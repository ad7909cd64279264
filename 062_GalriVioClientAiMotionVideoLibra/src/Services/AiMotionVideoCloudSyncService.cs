/*
 * Keeps locally stored AI motion videos in step with the server by plugging endpoint calls and
 * result codes into a generic versioned cloud-sync base class. The create, update and get
 * overrides each build a request from the local entity, post it to an "aimotionvideo/..." endpoint
 * and copy the response into the base class's result types. The AiMotionVideoService supplies the
 * repository and performs local deletes and media pulls. Server-side deletions are announced
 * before the base handling runs. Event list refreshes are throttled to at most one per minute.
 */
using GalriVio.AiMotionVideoLibrary.Core.Enums;
using GalriVio.AiMotionVideoLibrary.Core.Models.Api;
using GalriVio.AiMotionVideoLibrary.Core.Models.Dto;
using GalriVio.BaseClassLibrary.Core.Responses;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.AiMotionVideoLibrary.Models.Entities;
using GalriVio.Client.AiMotionVideoLibrary.Repositories;
using GalriVio.Client.AiMotionVideoLibrary.Services;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.UserDataLibrary.Helpers;
using GalriVio.Client.UserDataLibrary.Interfaces;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Repositories;
using GalriVio.Client.UserDataLibrary.Services;
using Microsoft.Extensions.Logging;

namespace GalriVio.Client.AiMotionVideoLibrary.Services;

/// <summary>Background cloud-sync service for AI motion videos (client side).</summary>
public class AiMotionVideoCloudSyncService : BaseVersionControlCloudSyncService<AiMotionVideoLocalEntity, AiMotionVideoDtoModel, AiMotionVideoResultCode>
{
    private readonly AiMotionVideoService _aiMotionVideoService;
    private readonly EventSyncPolicy _syncPolicy;
    private readonly IDeletedAssetAnnouncer? _deletedAnnouncer;
    /// <summary>
    /// Minimum gap between list refreshes in CheckForEventUpdatesAsync.
    /// </summary>
    private static readonly TimeSpan ListReconcileInterval = TimeSpan.FromMinutes(1);
    /// <summary>
    /// Starts at MinValue so the first CheckForEventUpdatesAsync call always passes the throttle.
    /// </summary>
    private DateTime _lastListReconcileUtc = DateTime.MinValue;

    protected override CloudSyncableRepository<AiMotionVideoLocalEntity> EntityRepository
        => _aiMotionVideoService.AiMotionVideoRepository;

    /// <summary>
    /// These four codes let the base class map typed response codes to conflict, not-found,
    /// unauthorized and deleted handling.
    /// </summary>
    protected override AiMotionVideoResultCode ConflictResultCode => AiMotionVideoResultCode.Conflict;
    protected override AiMotionVideoResultCode NotFoundResultCode => AiMotionVideoResultCode.AiMotionVideoNotFound;
    protected override AiMotionVideoResultCode UnauthorizedResultCode => AiMotionVideoResultCode.Unauthorized;
    protected override AiMotionVideoResultCode? DeletedResultCode => AiMotionVideoResultCode.Deleted;

    public AiMotionVideoCloudSyncService(
        AiMotionVideoService aiMotionVideoService,
        EventSyncPolicy syncPolicy,
        IApiClientService apiClientService,
        IAuthReadOnly auth,
        ILogger<AiMotionVideoCloudSyncService> logger,
        IDeletedAssetAnnouncer? announcer = null)
        : base(logger, apiClientService, auth)
    {
        _aiMotionVideoService = aiMotionVideoService;
        _syncPolicy = syncPolicy;
        _deletedAnnouncer = announcer;
        // Runs after the fields are assigned, because overrides such as EntityRepository
        // dereference _aiMotionVideoService.
        InitializeEntitySync();
    }

    /// <inheritdoc />
    protected override async Task OnServerDeleted(AiMotionVideoLocalEntity entity)
    {
        // Matches on CloudId against the current event's view models before base handling runs, so
        // the flag reflects the list as it stands at that moment.
        var wasInCurrentEvent = _aiMotionVideoService.AiMotionVideosOfCurrentEvent
            .Any(vm => vm.AiMotionVideo?.CloudId == entity.CloudId);

        // Skipped when no announcer was injected; the second argument is always passed as null.
        _deletedAnnouncer?.AnnounceServerDeleted("AiMotion", null, wasInCurrentEvent);

        await base.OnServerDeleted(entity);
    }

    /* UPLOAD REQUESTS */

    /// <inheritdoc />
    protected override async Task<CloudCreateResult<AiMotionVideoDtoModel>> SendCreateRequestAsync(AiMotionVideoLocalEntity entity)
    {
        var request = new CreateNewAiMotionVideoRequest
        {
            AiMotionVideoDtoModel = entity.GetDtoModel()
        };

        // Create requests carry only the DTO, with no version or change set.
        var response = await ApiClientService.SendPostRequest<CreateNewAiMotionVideoRequest, CreateNewAiMotionVideoResponse>("aimotionvideo/createmotion", request);

        // Create results carry the result code as its name string, while update and get results
        // keep the enum value.
        return new CloudCreateResult<AiMotionVideoDtoModel>
        {
            Success = response.Success,
            StatusCode = response.StatusCode,
            ResultCodeName = response.ResultCode.ToString(),
            Message = response.Message,
            DtoModel = response.AiMotionVideo
        };
    }

    /// <inheritdoc />
    protected override async Task<CloudUpdateResult<AiMotionVideoDtoModel, AiMotionVideoResultCode>> SendUpdateRequestAsync(AiMotionVideoLocalEntity entity)
    {
        var dto = entity.GetDtoModel();
        // ExpectedServerVersion is the version this entity last saw, which lets the server detect
        // a concurrent edit and answer with the Conflict code.
        var request = new UpdateAiMotionVideoRequest
        {
            AiMotionVideoDtoModel = dto,
            ExpectedServerVersion = entity.ActiveServerVersion,
            Changes = SyncChangeSetBuilder.AllKnownFields(dto, entity.ActiveServerVersion)
        };

        var response = await ApiClientService.SendPostRequest<UpdateAiMotionVideoRequest, UpdateAiMotionVideoResponse>("aimotionvideo/updatemotion", request);

        return new CloudUpdateResult<AiMotionVideoDtoModel, AiMotionVideoResultCode>
        {
            Success = response.Success,
            StatusCode = response.StatusCode,
            ResultCode = response.ResultCode,
            Message = response.Message,
            ServerVersion = response.ServerVersion,
            ServerUpdatedAtUtc = response.ServerUpdatedAtUtc,
            DtoModel = response.AiMotionVideo,
            ConflictCount = response.Conflicts?.Count ?? 0
        };
    }

    /// <inheritdoc />
    protected override async Task<CloudGetResult<AiMotionVideoDtoModel, AiMotionVideoResultCode>> SendGetRequestAsync(AiMotionVideoLocalEntity entity)
    {
        var request = new GetAiMotionRequest
        {
            CloudId = entity.CloudId,
            CurrentServerVersion = entity.ActiveServerVersion
        };

        var response = await ApiClientService.SendPostRequest<GetAiMotionRequest, GetAiMotionResponse>("aimotionvideo/getmotion", request);

        return new CloudGetResult<AiMotionVideoDtoModel, AiMotionVideoResultCode>
        {
            Success = response.Success,
            StatusCode = response.StatusCode,
            ResultCode = response.ResultCode,
            Message = response.Message,
            DtoModel = response.Motion
        };
    }

    /* ABSTRACT METHOD OVERRIDES */

    /// <inheritdoc />
    protected override Task DeleteEntityAsync(AiMotionVideoLocalEntity entity) =>
        _aiMotionVideoService.DeleteAsync(entity);

    /// <inheritdoc />
    protected override Task PullEntityMediaAsync(AiMotionVideoLocalEntity entity) =>
        _aiMotionVideoService.RunPullMediaAsync(entity);

    /* EVENT SYNC EXTENSION */

    /// <inheritdoc />
    protected override Task CheckForEventUpdatesAsync()
    {
        // Example: last refresh at 12:00:00, call at 12:00:40 gives 40 s, under 60 s, so nothing
        // is requested; a call at 12:01:05 proceeds.
        if (DateTime.UtcNow - _lastListReconcileUtc < ListReconcileInterval) return Task.CompletedTask;
        // The timestamp is set before the requests are issued, so the next minute is skipped
        // whatever those requests do.
        _lastListReconcileUtc = DateTime.UtcNow;
        _aiMotionVideoService.RequestGetOwnMotions();
        _aiMotionVideoService.RequestGetEditorMotions();
        // Own and editor lists refresh on every pass of the throttle, but the current-event list
        // refreshes only when the policy allows it for the "AiMotion" key.
        if (_syncPolicy.ShouldReconcileNow("AiMotion"))
            _aiMotionVideoService.RequestGetCurrentEventMotions();
        // The request methods are called without awaiting anything here, so the task is already
        // complete when returned.
        return Task.CompletedTask;
    }
}
