/*
 * Keeps video-to-AI-video effects in step with the server in the background by giving the base
 * version-controlled sync service its repository, its result codes and the create, update and get
 * requests for this entity type. The base class drives the cycle, and this class only builds each
 * request from the local entity's DTO, sends it through the API client and copies the response
 * into the base's result types. Deletion and media pulls go to VideoToAiVideoService, and
 * server-side deletions are first reported to an optional announcer. A throttled reconcile step
 * asks the service to refresh its own, editor and current-event lists.
 */
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.UserDataLibrary.Helpers;
using GalriVio.Client.UserDataLibrary.Interfaces;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Repositories;
using GalriVio.Client.UserDataLibrary.Services;
using GalriVio.Client.VideoToAiVideoLibrary.Models.Entities;
using GalriVio.VideoToAiVideoLibrary.Core;
using GalriVio.VideoToAiVideoLibrary.Core.Enums;
using GalriVio.VideoToAiVideoLibrary.Core.Models.Api;
using GalriVio.VideoToAiVideoLibrary.Core.Models.Dto;
using Microsoft.Extensions.Logging;

namespace GalriVio.Client.VideoToAiVideoLibrary.Services;

/// <summary>Background cloud sync of the video-to-AI-video effects (client side).</summary>
public class VideoToAiVideoCloudSyncService : BaseVersionControlCloudSyncService<VideoToAiVideoLocalEntity, VideoToAiVideoDtoModel, VideoToAiVideoResultCode>
{
    private readonly VideoToAiVideoService _videoToAiVideoService;
    /// <summary>
    /// Queried with the key "VideoToAiVideo" on every throttled pass to decide whether the current
    /// event's list is refreshed as well.
    /// </summary>
    private readonly EventSyncPolicy _syncPolicy;
    /// <summary>
    /// Optional; when null, server deletions go straight to the base handling with no announcement.
    /// </summary>
    private readonly IDeletedAssetAnnouncer? _deletedAnnouncer;
    /// <summary>
    /// Shared by all instances: one minute between list refreshes.
    /// </summary>
    private static readonly TimeSpan ListReconcileInterval = TimeSpan.FromMinutes(1);

    /// <summary>
    /// DateTime.MinValue means no list refresh has happened yet.
    /// </summary>
    private DateTime _lastListReconcileUtc = DateTime.MinValue;

    protected override CloudSyncableRepository<VideoToAiVideoLocalEntity> EntityRepository
        => _videoToAiVideoService.VideoToAiVideoRepository;

    protected override VideoToAiVideoResultCode ConflictResultCode => VideoToAiVideoResultCode.Conflict;
    protected override VideoToAiVideoResultCode NotFoundResultCode => VideoToAiVideoResultCode.VideoToAiVideoNotFound;
    protected override VideoToAiVideoResultCode UnauthorizedResultCode => VideoToAiVideoResultCode.NotAuthorized;
    protected override VideoToAiVideoResultCode? DeletedResultCode => VideoToAiVideoResultCode.Deleted;

    public VideoToAiVideoCloudSyncService(
        VideoToAiVideoService videoToAiVideoService,
        EventSyncPolicy syncPolicy,
        IApiClientService apiClientService,
        IAuthReadOnly auth,
        ILogger<VideoToAiVideoCloudSyncService> logger,
        IDeletedAssetAnnouncer? announcer = null)
        : base(logger, apiClientService, auth)
    {
        _videoToAiVideoService = videoToAiVideoService;
        _syncPolicy = syncPolicy;
        _deletedAnnouncer = announcer;
        // Runs last, after the fields that EntityRepository and the overrides read are assigned.
        InitializeEntitySync();
    }

    /// <summary>
    /// The announcement carries only the asset kind and whether the item was in the current event;
    /// the name argument is always null here.
    /// </summary>
    protected override async Task OnServerDeleted(VideoToAiVideoLocalEntity entity)
    {
        // Taken before the base handling runs, from the current event list as it stood.
        var wasInCurrentEvent = _videoToAiVideoService.VideoToAiVideosOfCurrentEvent
            .Any(vm => vm.VideoToAiVideo?.CloudId == entity.CloudId);

        _deletedAnnouncer?.AnnounceServerDeleted("VideoToAiVideo", null, wasInCurrentEvent);

        await base.OnServerDeleted(entity);
    }

    /// <summary>
    /// Sends the full DTO to the create endpoint; the result code is passed on as its name string,
    /// while update and get pass the typed code.
    /// </summary>
    protected override async Task<CloudCreateResult<VideoToAiVideoDtoModel>> SendCreateRequestAsync(VideoToAiVideoLocalEntity entity)
    {
        var request = new CreateNewVideoToAiVideoRequest
        {
            VideoToAiVideoDtoModel = entity.GetDtoModel()
        };

        var response = await ApiClientService.SendPostRequest<CreateNewVideoToAiVideoRequest, CreateNewVideoToAiVideoResponse>(VideoToAiVideoEndPoints.VideoToAiVideoCreateNew, request);

        return new CloudCreateResult<VideoToAiVideoDtoModel>
        {
            Success = response.Success,
            StatusCode = response.StatusCode,
            ResultCodeName = response.ResultCode.ToString(),
            Message = response.Message,
            DtoModel = response.VideoToAiVideo
        };
    }

    protected override async Task<CloudUpdateResult<VideoToAiVideoDtoModel, VideoToAiVideoResultCode>> SendUpdateRequestAsync(VideoToAiVideoLocalEntity entity)
    {
        // The DTO is built once, so the request body and the change set describe the same values.
        var dto = entity.GetDtoModel();
        // ExpectedServerVersion is the server version the local copy is based on; the change set
        // is built from every known field of the DTO against that same version.
        var request = new UpdateVideoToAiVideoRequest
        {
            VideoToAiVideoDtoModel = dto,
            ExpectedServerVersion = entity.ActiveServerVersion,
            Changes = SyncChangeSetBuilder.AllKnownFields(dto, entity.ActiveServerVersion)
        };

        var response = await ApiClientService.SendPostRequest<UpdateVideoToAiVideoRequest, UpdateVideoToAiVideoResponse>(VideoToAiVideoEndPoints.VideoToAiVideoUpdate, request);

        // A missing conflict list counts as zero conflicts, so ConflictCount is never null.
        return new CloudUpdateResult<VideoToAiVideoDtoModel, VideoToAiVideoResultCode>
        {
            Success = response.Success,
            StatusCode = response.StatusCode,
            ResultCode = response.ResultCode,
            Message = response.Message,
            ServerVersion = response.ServerVersion,
            ServerUpdatedAtUtc = response.ServerUpdatedAtUtc,
            DtoModel = response.VideoToAiVideo,
            ConflictCount = response.Conflicts?.Count ?? 0
        };
    }

    protected override async Task<CloudGetResult<VideoToAiVideoDtoModel, VideoToAiVideoResultCode>> SendGetRequestAsync(VideoToAiVideoLocalEntity entity)
    {
        // Sends the known server version along with the cloud id; the returned model is read from
        // the response's AiVideo property.
        var request = new GetVideoToAiVideoRequest
        {
            CloudId = entity.CloudId,
            CurrentServerVersion = entity.ActiveServerVersion
        };

        var response = await ApiClientService.SendPostRequest<GetVideoToAiVideoRequest, GetVideoToAiVideoResponse>(VideoToAiVideoEndPoints.GetVideoToAiVideo, request);

        return new CloudGetResult<VideoToAiVideoDtoModel, VideoToAiVideoResultCode>
        {
            Success = response.Success,
            StatusCode = response.StatusCode,
            ResultCode = response.ResultCode,
            Message = response.Message,
            DtoModel = response.AiVideo
        };
    }

    /// <summary>
    /// Deletion and media download are handed to VideoToAiVideoService, which also supplies the
    /// repository the base class works on.
    /// </summary>
    protected override Task DeleteEntityAsync(VideoToAiVideoLocalEntity entity) =>
        _videoToAiVideoService.DeleteAsync(entity);

    protected override Task PullEntityMediaAsync(VideoToAiVideoLocalEntity entity) =>
        _videoToAiVideoService.RunPullMediaAsync(entity);

    /// <summary>
    /// Refreshes the own and editor lists at most once per ListReconcileInterval; the current
    /// event's list only when the sync policy allows it.
    /// </summary>
    protected override Task CheckForEventUpdatesAsync()
    {
        // Example: a refresh at 12:00:00 and a call 30 seconds later gives 30 s < 1 min, so
        // nothing happens; a call exactly one minute later proceeds because the comparison is
        // strict. From MinValue the first call always proceeds.
        if (DateTime.UtcNow - _lastListReconcileUtc < ListReconcileInterval) return Task.CompletedTask;
        // The timestamp moves forward before the requests, so it also advances when the policy
        // skips the current-event list.
        _lastListReconcileUtc = DateTime.UtcNow;
        // None of these requests is awaited here; the method returns a completed task at once.
        _videoToAiVideoService.RequestGetOwnAiVideos();
        _videoToAiVideoService.RequestGetEditorAiVideos();
        if (_syncPolicy.ShouldReconcileNow("VideoToAiVideo"))
            _videoToAiVideoService.RequestGetCurrentEventAiVideos();
        return Task.CompletedTask;
    }
}
