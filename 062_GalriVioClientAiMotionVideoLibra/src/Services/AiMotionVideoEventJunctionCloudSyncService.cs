/*
 * Keeps the local links between AI motion videos and events in step with the cloud, building on a
 * shared junction sync base class. The constructor subscribes to update and permanent-delete
 * notifications from both the video repository and the event repository. Local junction rows
 * therefore follow their parents: they are queued for deletion when a parent goes away, and they
 * pick up a parent's cloud id once it appears. Before sending, ResolveCloudIds must find cloud ids
 * for both sides. Create, update and delete each post the junction DTO to their own endpoint, and
 * ApplyResponseToJunction copies the returned ids and sort order back.
 */
using GalriVio.AiMotionVideoLibrary.Core.Enums;
using GalriVio.AiMotionVideoLibrary.Core.Models.Api;
using GalriVio.AiMotionVideoLibrary.Core.Models.Dto;
using GalriVio.Client.AiMotionVideoLibrary.Models.Entities;
using GalriVio.Client.AiMotionVideoLibrary.Repositories;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Repositories;
using GalriVio.Client.UserDataLibrary.Services;
using Microsoft.Extensions.Logging;

namespace GalriVio.Client.AiMotionVideoLibrary.Services;

public class AiMotionVideoEventJunctionCloudSyncService : BaseStandardJunctionCloudSyncService<AiMotionVideoEventJunctionLocalEntity, AiMotionVideoEventJunctionDto>
{
    private readonly AiMotionVideoService _aiMotionVideoService;
    private readonly EventManagementService _eventManagementService;
    /// <summary>
    /// The junction repository is owned by AiMotionVideoService rather than injected. The base
    /// class sees it through JunctionRepository as the general type, while the handlers below use
    /// this concrete type for lookups by parent local id.
    /// </summary>
    private AiMotionVideoEventJunctionRepository ConcreteJunctionRepository => _aiMotionVideoService.AiMotionVideoEventJunctionRepository;

    protected override CloudSyncableRepository<AiMotionVideoEventJunctionLocalEntity> JunctionRepository => ConcreteJunctionRepository;

    public AiMotionVideoEventJunctionCloudSyncService(
        AiMotionVideoService aiMotionVideoService,
        EventManagementService eventManagementService,
        IApiClientService apiClientService,
        IAuthReadOnly auth,
        ILogger<AiMotionVideoEventJunctionCloudSyncService> logger)
        : base(logger, apiClientService, auth)
    {
        _aiMotionVideoService = aiMotionVideoService;
        _eventManagementService = eventManagementService;

        // These handlers let changes to either parent flow into junction rows for as long as the
        // parent repositories raise them.
        _aiMotionVideoService.AiMotionVideoRepository.EntityUpdated += OnAiMotionVideoUpdated;
        _aiMotionVideoService.AiMotionVideoRepository.EntityLocalIdPermanantlyDeleted += OnAiMotionVideoPermanentlyDeleted;
        _eventManagementService.Repository.EntityUpdated += OnEventUpdated;
        _eventManagementService.Repository.EntityLocalIdPermanantlyDeleted += OnEventPermanentlyDeleted;

        // This runs after both fields are assigned, because JunctionRepository reads
        // _aiMotionVideoService.
        InitializeJunctionSync();
    }

    protected override bool ResolveCloudIds(AiMotionVideoEventJunctionLocalEntity junction)
    {
        // The video side is resolved first, and any result other than Resolved returns false at
        // once without trying the event side. Each call passes whether the cloud id is already
        // known, a lookup of the local parent, and a setter that writes the found cloud id into
        // the junction.
        if (ResolveSide(junction,
            junction.IsAiMotionVideoCloudIdExist,
            () => _aiMotionVideoService.AiMotionVideoRepository.GetById(junction.AiMotionVideoLocalId),
            (j, cloudId) => j.AiMotionVideoCloudId = cloudId)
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

    protected override Task OnRelatedEntityMissingAsync(AiMotionVideoEventJunctionLocalEntity junction)
    {
        // The server reported the video as not found. If the video still exists locally, its cloud
        // id is treated as stale and invalidated so the video can be created again. The junction
        // then drops its video cloud id and returns to LocalOnly, so it is resolved and sent again
        // later. If the local video is gone too, the junction is queued for deletion instead.
        var clip = _aiMotionVideoService.AiMotionVideoRepository.GetById(junction.AiMotionVideoLocalId);
        if (clip is not null)
        {
            _aiMotionVideoService.InvalidatePhantomCloudIdForRecreate(junction.AiMotionVideoLocalId);
            junction.AiMotionVideoCloudId = null;
            junction.CurrentSyncStatus = SyncStatus.LocalOnly;
            JunctionRepository.Update(junction, true);
            return Task.CompletedTask;
        }
        JunctionRepository.DeleteRequest(junction);
        return Task.CompletedTask;
    }

    protected override async Task<JunctionCrudResult<AiMotionVideoEventJunctionDto>> SendCreateRequestAsync(AiMotionVideoEventJunctionLocalEntity junction)
    {
        // Create, update and delete all wrap the same DTO and differ only in endpoint.
        // RelatedEntityMissing is true only for the AiMotionVideoNotFound result code, so a
        // missing event on the server does not trigger OnRelatedEntityMissingAsync.
        var req = new AiMotionVideoConnectEventRequest { Junc = junction.GetDtoModel() };
        var response = await ApiClientService.SendPostRequest<AiMotionVideoConnectEventRequest, AiMotionVideoConnectEventResponse>("aimotionvideo/connectmotionevent", req);
        return new JunctionCrudResult<AiMotionVideoEventJunctionDto>
        {
            Success = response.Success,
            Dto = response.Junc,
            StatusCode = response.StatusCode,
            RelatedEntityMissing = response.ResultCode == AiMotionVideoResultCode.AiMotionVideoNotFound
        };
    }

    protected override async Task<JunctionCrudResult<AiMotionVideoEventJunctionDto>> SendUpdateRequestAsync(AiMotionVideoEventJunctionLocalEntity junction)
    {
        var req = new AiMotionVideoConnectEventRequest { Junc = junction.GetDtoModel() };
        var response = await ApiClientService.SendPostRequest<AiMotionVideoConnectEventRequest, AiMotionVideoConnectEventResponse>("aimotionvideo/updatemotioneventjunc", req);
        return new JunctionCrudResult<AiMotionVideoEventJunctionDto>
        {
            Success = response.Success,
            Dto = response.Junc,
            StatusCode = response.StatusCode,
            RelatedEntityMissing = response.ResultCode == AiMotionVideoResultCode.AiMotionVideoNotFound
        };
    }

    protected override async Task<JunctionCrudResult<AiMotionVideoEventJunctionDto>> SendDeleteRequestAsync(AiMotionVideoEventJunctionLocalEntity junction)
    {
        var req = new AiMotionVideoConnectEventRequest { Junc = junction.GetDtoModel() };
        var response = await ApiClientService.SendPostRequest<AiMotionVideoConnectEventRequest, AiMotionVideoConnectEventResponse>("aimotionvideo/disconnectmotionevent", req);
        return new JunctionCrudResult<AiMotionVideoEventJunctionDto>
        {
            Success = response.Success,
            Dto = response.Junc,
            StatusCode = response.StatusCode,
            RelatedEntityMissing = response.ResultCode == AiMotionVideoResultCode.AiMotionVideoNotFound
        };
    }

    protected override void ApplyResponseToJunction(AiMotionVideoEventJunctionLocalEntity junction, AiMotionVideoEventJunctionDto dto)
    {
        // Server values replace the local cloud ids and sort order of the junction.
        junction.CloudId = dto.CloudId;
        junction.EventCloudId = dto.EventCloudId;
        junction.AiMotionVideoCloudId = dto.AiMotionVideoCloudId;
        junction.SortOrder = dto.SortOrder;
    }

    private void OnAiMotionVideoPermanentlyDeleted(object? sender, AiMotionVideoLocalEntity e)
    {
        // Every junction that references the permanently deleted video is queued for deletion.
        foreach (var junction in ConcreteJunctionRepository.GetListByAiMotionVideoLocalId(e.LocalId))
        {
            JunctionRepository.DeleteRequest(junction);
        }
    }

    private void OnAiMotionVideoUpdated(object? sender, AiMotionVideoLocalEntity e)
    {
        foreach (var junction in ConcreteJunctionRepository.GetListByAiMotionVideoLocalId(e.LocalId))
        {
            // A video marked Deleted also removes its junctions. Otherwise the video's cloud id is
            // copied only when the junction lacks one, so an id already set is never overwritten.
            // For example, a junction created offline gets the id once the video's first upload
            // succeeds.
            if (e.Deleted)
            {
                JunctionRepository.DeleteRequest(junction);
            }
            else if (e.IsCloudObjectExist && !junction.IsAiMotionVideoCloudIdExist)
            {
                junction.AiMotionVideoCloudId = e.CloudId;
                JunctionRepository.Update(junction, false);
            }
        }
    }

    private void OnEventPermanentlyDeleted(object? sender, SettingsLibrary.Models.Entities.EventLocalEntity e)
    {
        // Every junction that references the permanently deleted event is queued for deletion.
        foreach (var junction in ConcreteJunctionRepository.GetListByEventLocalId(e.LocalId))
        {
            JunctionRepository.DeleteRequest(junction);
        }
    }

    private void OnEventUpdated(object? sender, SettingsLibrary.Models.Entities.EventLocalEntity e)
    {
        foreach (var junction in ConcreteJunctionRepository.GetListByEventLocalId(e.LocalId))
        {
            // Mirrors the video handler for the event side: a deleted event removes its junctions,
            // and a newly available event cloud id fills only junctions without one.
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
