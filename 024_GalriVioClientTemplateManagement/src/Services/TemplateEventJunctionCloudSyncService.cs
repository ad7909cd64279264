/*
 * Keeps template-to-event link records in step with the server. The base class drives the sync. It
 * calls back here to fill in both cloud ids, to send create, update and delete requests, to copy
 * server answers onto the local link, and to react when the server reports an unknown related
 * entity. Handlers attached in the constructor follow the template and event repositories,
 * queueing link deletions or copying a newly received cloud id into links still waiting for it.
 */
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models.Entities;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.TemplateManagementLibrary.Models.Entities;
using GalriVio.Client.TemplateManagementLibrary.Repositories;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Repositories;
using GalriVio.Client.UserDataLibrary.Services;
using GalriVio.TemplateManagementLibrary.Core.Enums;
using GalriVio.TemplateManagementLibrary.Core.Models.Api;
using GalriVio.TemplateManagementLibrary.Core.Models.Dto;
using Microsoft.Extensions.Logging;

namespace GalriVio.Client.TemplateManagementLibrary.Services;

/// <summary>
/// Client-to-API cloud synchronization service for TemplateEventJunction entities.
/// Transfers junction state to/from the server via the template/connecttemplateevent,
/// template/updatetemplateeventjunc, and template/disconnecttemplateevent endpoints.
/// </summary>
public class TemplateEventJunctionCloudSyncService :
    BaseStandardJunctionCloudSyncService<TemplateEventJunctionLocalEntity, TemplateEventJunctionDto>
{
    private readonly TemplateService _templateService;
    private readonly EventManagementService _eventManagementService;

    /// <summary>
    /// Same repository object as JunctionRepository, but typed so the handlers can look links up by
    /// template or event local id.
    /// </summary>
    private TemplateEventJunctionRepository ConcreteJunctionRepository =>
        _templateService.TemplateEventJunctionRepository;

    protected override CloudSyncableRepository<TemplateEventJunctionLocalEntity> JunctionRepository => ConcreteJunctionRepository;

    public TemplateEventJunctionCloudSyncService(
        TemplateService templateService,
        EventManagementService eventManagementService,
        IApiClientService apiClientService,
        IAuthReadOnly auth,
        ILogger<TemplateEventJunctionCloudSyncService> logger)
        : base(logger, apiClientService, auth)
    {
        _templateService = templateService;
        _eventManagementService = eventManagementService;

        // Subscribe to both entity repos so the junction queue is kept in sync with updates and deletions.
        _templateService.TemplateRepository.EntityUpdated              += OnTemplateUpdated;
        _templateService.TemplateRepository.EntityLocalIdPermanantlyDeleted += OnTemplatePermanentlyDeleted;
        _eventManagementService.Repository.EntityUpdated               += OnEventUpdated;
        _eventManagementService.Repository.EntityLocalIdPermanantlyDeleted  += OnEventPermanentlyDeleted;

        // Runs only after both services are assigned and all four handlers are attached, since the
        // overrides it may reach read _templateService and _eventManagementService.
        InitializeJunctionSync();
    }

    /// <summary>
    /// A link can be sent only when both sides carry a cloud id; the template side is tried first,
    /// and if it is not Resolved the event side is never looked at and false is returned.
    /// </summary>
    protected override bool ResolveCloudIds(TemplateEventJunctionLocalEntity junction)
    {
        if (ResolveSide(junction,
                junction.IsTemplateCloudIdExist,
                () => _templateService.TemplateRepository.GetById(junction.TemplateLocalId),
                (j, cloudId) => j.TemplateCloudId = cloudId) != JunctionSideResult.Resolved)
            return false;

        if (ResolveSide(junction,
                junction.IsEventCloudIdExist,
                () => _eventManagementService.GetById(junction.EventLocalId),
                (j, cloudId) => j.EventCloudId = cloudId) != JunctionSideResult.Resolved)
            return false;

        return true;
    }

    protected override Task OnRelatedEntityMissingAsync(TemplateEventJunctionLocalEntity junction)
    {
        // If the event is gone locally, the link is queued for deletion before the template is
        // checked. If the template still exists locally, the server no longer knows it, so it is
        // recreated. If it is gone locally, the link is queued for deletion instead.
        var eventAndTemplateExist = _eventManagementService.GetById(junction.EventLocalId) != null
            && _templateService.TemplateRepository.GetById(junction.TemplateLocalId) != null;

        // Both the event and the template must still exist locally for the link to be kept; if
        // either lookup returns null the link is queued for deletion.
        if (eventAndTemplateExist)
        {
            // The template's local id is passed on before the link forgets the template cloud id,
            // so the template can be sent to the server again.
            _templateService.InvalidatePhantomCloudIdForRecreate(junction.TemplateLocalId);

            // Clearing the template cloud id and setting LocalOnly means ResolveCloudIds must fill
            // it in again before the link is resent; this update passes skipChangeTracking false,
            // unlike the handlers below.
            junction.TemplateCloudId = null;
            junction.CurrentSyncStatus = SyncStatus.LocalOnly;
            JunctionRepository.Update(junction, skipChangeTracking: false);
        }
        else
        {
            JunctionRepository.DeleteRequest(junction);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Create, update and delete share one request and response type and differ only in the
    /// endpoint; each sends the whole link as its DTO.
    /// </summary>
    protected override async Task<JunctionCrudResult<TemplateEventJunctionDto>> SendCreateRequestAsync(
        TemplateEventJunctionLocalEntity junction)
    {
        var request = new TemplateConnectEventRequest { Junc = junction.GetDtoModel() };
        var response = await ApiClientService.SendPostRequest<TemplateConnectEventRequest, TemplateConnectEventResponse>(
            "template/connecttemplateevent", request);
        // RelatedEntityMissing is true only for the UnknownRelatedEntityPassed result code, which
        // separates a missing template or event from other failures.
        return new JunctionCrudResult<TemplateEventJunctionDto>
        {
            Success = response.Success,
            Dto = response.Junc,
            StatusCode = response.StatusCode,
            RelatedEntityMissing = response.ResultCode == TemplateResultCode.UnknownRelatedEntityPassed
        };
    }

    protected override async Task<JunctionCrudResult<TemplateEventJunctionDto>> SendUpdateRequestAsync(
        TemplateEventJunctionLocalEntity junction)
    {
        var request = new TemplateConnectEventRequest { Junc = junction.GetDtoModel() };
        var response = await ApiClientService.SendPostRequest<TemplateConnectEventRequest, TemplateConnectEventResponse>(
            "template/updatetemplateeventjunc", request);
        return new JunctionCrudResult<TemplateEventJunctionDto>
        {
            Success = response.Success,
            Dto = response.Junc,
            StatusCode = response.StatusCode,
            RelatedEntityMissing = response.ResultCode == TemplateResultCode.UnknownRelatedEntityPassed
        };
    }

    protected override async Task<JunctionCrudResult<TemplateEventJunctionDto>> SendDeleteRequestAsync(
        TemplateEventJunctionLocalEntity junction)
    {
        var request = new TemplateConnectEventRequest { Junc = junction.GetDtoModel() };
        var response = await ApiClientService.SendPostRequest<TemplateConnectEventRequest, TemplateConnectEventResponse>(
            "template/disconnecttemplateevent", request);
        return new JunctionCrudResult<TemplateEventJunctionDto>
        {
            Success = response.Success,
            Dto = response.Junc,
            StatusCode = response.StatusCode,
            RelatedEntityMissing = response.ResultCode == TemplateResultCode.UnknownRelatedEntityPassed
        };
    }

    /// <summary>
    /// Every listed field, including SortOrder, is overwritten with the server's values, so the
    /// server's answer wins over local values.
    /// </summary>
    protected override void ApplyResponseToJunction(
        TemplateEventJunctionLocalEntity junction, TemplateEventJunctionDto dto)
    {
        junction.CloudId          = dto.CloudId;
        junction.EventCloudId     = dto.EventCloudId;
        junction.TemplateCloudId  = dto.TemplateCloudId;
        junction.SortOrder        = dto.SortOrder;
    }

    // ── Event subscription handlers ───────────────────────────────────────────

    private void OnTemplatePermanentlyDeleted(object? sender, TemplateLocalEntity e)
    {
        // Every link naming the removed template's local id is queued for deletion; with no such
        // links nothing happens.
        var junctions = ConcreteJunctionRepository.GetListByTemplateLocalId(e.LocalId);
        foreach (var junction in junctions)
            JunctionRepository.DeleteRequest(junction);
    }

    /// <summary>
    /// A template marked Deleted queues its links for deletion. Otherwise, once the template holds
    /// a cloud id, it is copied only into links still missing one, and links that already have a
    /// template cloud id are left alone.
    /// </summary>
    private void OnTemplateUpdated(object? sender, TemplateLocalEntity e)
    {
        foreach (var junction in ConcreteJunctionRepository.GetListByTemplateLocalId(e.LocalId))
        {
            if (e.Deleted)
                JunctionRepository.DeleteRequest(junction);
            else if (e.IsCloudObjectExist && !junction.IsTemplateCloudIdExist)
            {
                // For example, a template just given cloud id 42 fills in a link whose
                // TemplateCloudId was null, so ResolveCloudIds can then succeed for it.
                junction.TemplateCloudId = e.CloudId;
                JunctionRepository.Update(junction, skipChangeTracking: true);
            }
        }
    }

    private void OnEventPermanentlyDeleted(object? sender, EventLocalEntity e)
    {
        // Mirrors the template case, keyed on the event's local id instead.
        var junctions = ConcreteJunctionRepository.GetListByEventLocalId(e.LocalId);
        foreach (var junction in junctions)
            JunctionRepository.DeleteRequest(junction);
    }

    private void OnEventUpdated(object? sender, EventLocalEntity e)
    {
        foreach (var junction in ConcreteJunctionRepository.GetListByEventLocalId(e.LocalId))
        {
            // A soft-deleted event takes its links with it in the same way a deleted template
            // does.
            if (e.Deleted)
                JunctionRepository.DeleteRequest(junction);
            // If the event just received a CloudId, propagate it into the junction.
            else if (e.IsCloudObjectExist && !junction.IsEventCloudIdExist)
            {
                junction.EventCloudId = e.CloudId;
                // Only the cloud id is copied here, and skipChangeTracking is true, matching the
                // template handler.
                JunctionRepository.Update(junction, skipChangeTracking: true);
            }
        }
    }
}
