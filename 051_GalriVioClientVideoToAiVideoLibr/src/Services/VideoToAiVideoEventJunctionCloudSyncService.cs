using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Repositories;
using GalriVio.Client.UserDataLibrary.Services;
using GalriVio.Client.VideoToAiVideoLibrary.Models.Entities;
using GalriVio.Client.VideoToAiVideoLibrary.Repositories;
using GalriVio.VideoToAiVideoLibrary.Core;
using GalriVio.VideoToAiVideoLibrary.Core.Enums;
using GalriVio.VideoToAiVideoLibrary.Core.Models.Api;
using GalriVio.VideoToAiVideoLibrary.Core.Models.Dto;
using Microsoft.Extensions.Logging;

namespace GalriVio.Client.VideoToAiVideoLibrary.Services;

/// <summary>
/// Sends the links between effects and events to the cloud (connect, update, disconnect).
/// </summary>
public class VideoToAiVideoEventJunctionCloudSyncService : BaseStandardJunctionCloudSyncService<VideoToAiVideoEventJunctionLocalEntity, VideoToAiVideoEventJunctionDto>
{
    private readonly VideoToAiVideoService _videoToAiVideoService;
    private readonly EventManagementService _eventManagementService;

    /// <summary>
    /// Reached through the effect service, so both work on the same store.
    /// </summary>
    private VideoToAiVideoEventJunctionRepository ConcreteJunctionRepository => _videoToAiVideoService.VideoToAiVideoEventJunctionRepository;

    protected override CloudSyncableRepository<VideoToAiVideoEventJunctionLocalEntity> JunctionRepository => ConcreteJunctionRepository;

    public VideoToAiVideoEventJunctionCloudSyncService(
        VideoToAiVideoService videoToAiVideoService,
        EventManagementService eventManagementService,
        IApiClientService apiClientService,
        IAuthReadOnly auth,
        ILogger<VideoToAiVideoEventJunctionCloudSyncService> logger)
        : base(logger, apiClientService, auth)
    {
        _videoToAiVideoService = videoToAiVideoService;
        _eventManagementService = eventManagementService;

        // Links are dropped when an effect or event is deleted, and get the missing cloud id once
        // it has been uploaded.
        _videoToAiVideoService.VideoToAiVideoRepository.EntityUpdated += OnVideoToAiVideoUpdated;
        _videoToAiVideoService.VideoToAiVideoRepository.EntityLocalIdPermanantlyDeleted += OnVideoToAiVideoPermanentlyDeleted;
        _eventManagementService.Repository.EntityUpdated += OnEventUpdated;
        _eventManagementService.Repository.EntityLocalIdPermanantlyDeleted += OnEventPermanentlyDeleted;

        // Called after the fields are set, because JunctionRepository reads _videoToAiVideoService.
        InitializeJunctionSync();
    }

    /// <summary>
    /// Both cloud ids must be in place before any request; the effect side is tried first.
    /// </summary>
    protected override bool ResolveCloudIds(VideoToAiVideoEventJunctionLocalEntity junction)
    {
        if (ResolveSide(junction,
            junction.IsVideoToAiVideoCloudIdExist,
            () => _videoToAiVideoService.VideoToAiVideoRepository.GetById(junction.VideoToAiVideoLocalId),
            (j, cloudId) => j.VideoToAiVideoCloudId = cloudId)
            != JunctionSideResult.Resolved)
            return false;

        if (ResolveSide(junction,
            junction.IsEventCloudIdExist,
            () => _eventManagementService.GetById(junction.EventLocalId),
            (j, cloudId) => j.EventCloudId = cloudId)
            != JunctionSideResult.Resolved)
            return false;

        return true;
    }

    /// <summary>
    /// The server does not know the effect. If it still exists locally, its cloud id is treated as
    /// phantom and cleared so that it is created again, and the link waits for it; otherwise the
    /// link is deleted.
    /// </summary>
    protected override Task OnRelatedEntityMissingAsync(VideoToAiVideoEventJunctionLocalEntity junction)
    {
        var effect = _videoToAiVideoService.VideoToAiVideoRepository.GetById(junction.VideoToAiVideoLocalId);
        if (effect is not null)
        {
            _videoToAiVideoService.InvalidatePhantomCloudIdForRecreate(junction.VideoToAiVideoLocalId);
            junction.VideoToAiVideoCloudId = null;
            junction.CurrentSyncStatus = SyncStatus.LocalOnly;
            JunctionRepository.Update(junction, true);
            return Task.CompletedTask;
        }
        JunctionRepository.DeleteRequest(junction);
        return Task.CompletedTask;
    }

    protected override Task<JunctionCrudResult<VideoToAiVideoEventJunctionDto>> SendCreateRequestAsync(VideoToAiVideoEventJunctionLocalEntity junction)
        => SendAsync(VideoToAiVideoEndPoints.VideoToAiVideoConnectEvent, junction);

    protected override Task<JunctionCrudResult<VideoToAiVideoEventJunctionDto>> SendUpdateRequestAsync(VideoToAiVideoEventJunctionLocalEntity junction)
        => SendAsync(VideoToAiVideoEndPoints.VideoToAiVideoUpdateEventJunc, junction);

    protected override Task<JunctionCrudResult<VideoToAiVideoEventJunctionDto>> SendDeleteRequestAsync(VideoToAiVideoEventJunctionLocalEntity junction)
        => SendAsync(VideoToAiVideoEndPoints.VideoToAiVideoDisconnectEvent, junction);

    private async Task<JunctionCrudResult<VideoToAiVideoEventJunctionDto>> SendAsync(string endPoint, VideoToAiVideoEventJunctionLocalEntity junction)
    {
        var req = new VideoToAiVideoConnectEventRequest { Junc = junction.GetDtoModel() };
        var response = await ApiClientService.SendPostRequest<VideoToAiVideoConnectEventRequest, VideoToAiVideoConnectEventResponse>(endPoint, req);
        return new JunctionCrudResult<VideoToAiVideoEventJunctionDto>
        {
            Success = response.Success,
            Dto = response.Junc,
            StatusCode = response.StatusCode,
            RelatedEntityMissing = response.ResultCode == VideoToAiVideoResultCode.VideoToAiVideoNotFound
        };
    }

    /// <summary>
    /// The server copy wins for the cloud ids and the sort order.
    /// </summary>
    protected override void ApplyResponseToJunction(VideoToAiVideoEventJunctionLocalEntity junction, VideoToAiVideoEventJunctionDto dto)
    {
        junction.CloudId = dto.CloudId;
        junction.EventCloudId = dto.EventCloudId;
        junction.VideoToAiVideoCloudId = dto.VideoToAiVideoCloudId;
        junction.SortOrder = dto.SortOrder;
    }

    private void OnVideoToAiVideoPermanentlyDeleted(object? sender, VideoToAiVideoLocalEntity e)
    {
        foreach (var junction in ConcreteJunctionRepository.GetListByVideoToAiVideoLocalId(e.LocalId))
        {
            JunctionRepository.DeleteRequest(junction);
        }
    }

    private void OnVideoToAiVideoUpdated(object? sender, VideoToAiVideoLocalEntity e)
    {
        foreach (var junction in ConcreteJunctionRepository.GetListByVideoToAiVideoLocalId(e.LocalId))
        {
            // A deleted effect removes its links; an uploaded one fills in a link lacking its id.
            if (e.Deleted)
            {
                JunctionRepository.DeleteRequest(junction);
            }
            else if (e.IsCloudObjectExist && !junction.IsVideoToAiVideoCloudIdExist)
            {
                junction.VideoToAiVideoCloudId = e.CloudId;
                JunctionRepository.Update(junction, false);
            }
        }
    }

    private void OnEventPermanentlyDeleted(object? sender, SettingsLibrary.Models.Entities.EventLocalEntity e)
    {
        foreach (var junction in ConcreteJunctionRepository.GetListByEventLocalId(e.LocalId))
        {
            JunctionRepository.DeleteRequest(junction);
        }
    }

    private void OnEventUpdated(object? sender, SettingsLibrary.Models.Entities.EventLocalEntity e)
    {
        foreach (var junction in ConcreteJunctionRepository.GetListByEventLocalId(e.LocalId))
        {
            if (e.Deleted)
            {
                JunctionRepository.DeleteRequest(junction);
            }
            else if (e.IsCloudObjectExist && !junction.IsEventCloudIdExist)
            {
                junction.EventCloudId = e.CloudId;
                JunctionRepository.Update(junction, false);
            }
        }
    }
}
