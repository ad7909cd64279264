/*
 * Keeps the current event in step with the cloud by filling in the hooks of a generic
 * version-controlled sync base class. Create and update both build the event DTO from the local
 * entity through the event service and post it to the same save endpoint with the version the
 * entity last saw. Get fetches the event by its cloud id. Each response is mapped into the base
 * class's result types. A throttled update check compares the server's version of the current
 * event with the local one, then either queues the local copy for upload or stages the server copy
 * as a conflict, and forces a sync.
 */
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models.Entities;
using GalriVio.Client.UserDataLibrary.Helpers;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Repositories;
using GalriVio.Client.UserDataLibrary.Services;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using GalriVio.UserDataLibrary.Core.Models.Event;
using Microsoft.Extensions.Logging;

namespace GalriVio.Client.SettingsLibrary.Services;

public class EventCloudSyncService : BaseVersionControlCloudSyncService<EventLocalEntity, EventDtoModel, UserDataResultCode>
{
    /// <summary>
    /// Supplies the repository and the current event, and the update check reads CurrentEvent from
    /// it.
    /// </summary>
    private readonly EventManagementService _eventService;
    private readonly ISettingsService _settingsService;
    /// <summary>
    /// Decides whether the update check may contact the server now; it is asked under the name
    /// "Event".
    /// </summary>
    private readonly EventSyncPolicy _syncPolicy;

    public EventCloudSyncService(
        EventSyncPolicy syncPolicy,
        EventManagementService eventService,
        ISettingsService settingsService,
        ILogger<EventCloudSyncService> logger,
        IApiClientService apiClientService,
        IAuthReadOnly authService)
        : base(logger, apiClientService, authService)
    {
        _settingsService = settingsService;
        _syncPolicy = syncPolicy;
        _eventService = eventService;
        // This runs only after the fields are assigned, because overridden members such as
        // EntityRepository read them.
        InitializeEntitySync();
    }

    /// <summary>
    /// The repository is the event service's own, so updates made here land in the store that
    /// service works with.
    /// </summary>
    protected override CloudSyncableRepository<EventLocalEntity> EntityRepository => _eventService.Repository;

    /// <summary>
    /// These map the base class's generic outcomes to this library's result codes, and a non-null
    /// DeletedResultCode gives deleted events their own code.
    /// </summary>
    protected override UserDataResultCode ConflictResultCode => UserDataResultCode.Conflict;
    protected override UserDataResultCode NotFoundResultCode => UserDataResultCode.EventNotFound;
    protected override UserDataResultCode? DeletedResultCode => UserDataResultCode.Deleted;
    protected override UserDataResultCode UnauthorizedResultCode => UserDataResultCode.Unauthorized;

    /// <summary>
    /// Time of the last update check, kept in UTC. Starting at MinValue lets the first check pass
    /// the throttle.
    /// </summary>
    private DateTime _lastUpdateCheck = DateTime.MinValue;

    protected override async Task<CloudCreateResult<EventDtoModel>> SendCreateRequestAsync(EventLocalEntity entity)
    {
        // The payload is built inside WithCurrentEventSettings, with the user's private keys
        // passed to GetDtoModel.
        var dto = _eventService.WithCurrentEventSettings(() => entity.GetDtoModel(_settingsService.GetUserPrivateKeys()));

        var request = new SaveEventRequest
        {
            Event = dto,
            ExpectedServerVersion = entity.ActiveServerVersion,
        };

        var response = await ApiClientService.SendPostRequest<SaveEventRequest, SaveEventResponse>(
            "/userdata/saveevent", request);

        // On failure no DTO is returned, only the status, the result code name and the message.
        if (!response.Success)
        {
            return new CloudCreateResult<EventDtoModel>
            {
                Success = false,
                StatusCode = response.StatusCode,
                ResultCodeName = response.ResultCode.ToString(),
                Message = response.Message
            };
        }

        var dtoModel = response.Event;
        if (dtoModel != null)
        {
            // The returned DTO is stamped with the response's server version and update time, so
            // it carries the saved state.
            dtoModel.VersionNumber = response.ServerVersion;
            dtoModel.UpdatedAtUtc = response.ServerUpdatedAtUtc;
        }

        return new CloudCreateResult<EventDtoModel>
        {
            Success = true,
            StatusCode = response.StatusCode,
            ResultCodeName = response.ResultCode.ToString(),
            Message = response.Message,
            DtoModel = dtoModel
        };
    }

    protected override async Task<CloudUpdateResult<EventDtoModel, UserDataResultCode>> SendUpdateRequestAsync(EventLocalEntity entity)
    {
        var dto = _eventService.WithCurrentEventSettings(() => entity.GetDtoModel(_settingsService.GetUserPrivateKeys()));
        // The change set lists every known field against the active server version except
        // Settings, which is then added as one upsert per setting keyed by Key. For example,
        // settings keyed A and B produce upserts for A and B.
        var request = new SaveEventRequest
        {
            Event = dto,
            ExpectedServerVersion = entity.ActiveServerVersion,
            Changes = SyncChangeSetBuilder.WithUpsertAll(
                    SyncChangeSetBuilder.AllKnownFields(dto, entity.ActiveServerVersion, nameof(EventDtoModel.Settings)),
                    nameof(EventDtoModel.Settings),
                    dto.Settings,
                    s => s.Key)
        };

        // Captured before the request so that a different CloudId assigned by the server can be
        // detected afterwards.
        var sentCloudId = entity.CloudId;

        var response = await ApiClientService.SendPostRequest<SaveEventRequest, SaveEventResponse>(
            "/userdata/saveevent", request);

        if (response.Success)
        {
            var serverCloudId = response.Event?.CloudId;

            // An entity not yet in the cloud takes the server's CloudId as returned and is marked
            // synced.
            if (!entity.IsCloudObjectExist)
            {
                // first create — server is authoritative for the canonical CloudId
                entity.CloudId = serverCloudId;
                EntityRepository.MarkAsSynced(entity, serverCloudId);
            }
            else if (!string.IsNullOrEmpty(serverCloudId) && serverCloudId != sentCloudId)
            {
                // An existing object whose CloudId came back non-empty and different is re-pointed
                // to the server's id. A matching or empty id leaves the entity untouched here.
                entity.CloudId = serverCloudId;
                EntityRepository.MarkAsSynced(entity, serverCloudId);
            }
        }

        // Success and failure map straight into the result, and ConflictCount is 0 when the
        // response lists no conflicts.
        return new CloudUpdateResult<EventDtoModel, UserDataResultCode>
        {
            Success = response.Success,
            StatusCode = response.StatusCode,
            ResultCode = response.ResultCode,
            Message = response.Message,
            ServerVersion = response.ServerVersion,
            ServerUpdatedAtUtc = response.ServerUpdatedAtUtc,
            DtoModel = response.Event,
            ConflictCount = response.Conflicts?.Count ?? 0
        };
    }

    protected override async Task<CloudGetResult<EventDtoModel, UserDataResultCode>> SendGetRequestAsync(EventLocalEntity entity)
    {
        var request = new GetEventRequest
        {
            CloudId = entity.CloudId,
            ExpectedServerVersion = entity.ActiveServerVersion
        };

        var response = await ApiClientService.SendPostRequest<GetEventRequest, SaveEventResponse>(
            "/userdata/getevent", request);

        // Stamped like the create result, whether or not the request succeeded.
        var dtoModel = response.Event;
        if (dtoModel != null)
        {
            dtoModel.VersionNumber = response.ServerVersion;
            dtoModel.UpdatedAtUtc = response.ServerUpdatedAtUtc;
        }

        return new CloudGetResult<EventDtoModel, UserDataResultCode>
        {
            Success = response.Success,
            StatusCode = response.StatusCode,
            ResultCode = response.ResultCode,
            Message = response.Message,
            DtoModel = dtoModel
        };
    }

    protected override Task DeleteEntityAsync(EventLocalEntity entity)
    {
        // Deletion only records a delete request in the repository and sends nothing to the server
        // here.
        EntityRepository.DeleteRequest(entity);
        return Task.CompletedTask;
    }

    protected override Task PullEntityMediaAsync(EventLocalEntity entity)
    {
        return _eventService.RunPullMediasAsync(entity);
    }

    protected override async Task CheckForEventUpdatesAsync()
    {
        // Throttle: a check at time t makes every call before t plus 15 seconds return at once.
        if (_lastUpdateCheck > DateTime.UtcNow.AddSeconds(-15))
        {
            return;
        }
        // The timestamp is set before the other guards, so a call that returns early below still
        // uses up the 15-second window.
        _lastUpdateCheck = DateTime.UtcNow;

        if (_eventService?.CurrentEvent == null)
        {
            return;
        }
        
        // Only an event that already exists in the cloud has a server version to compare.
        if (!_eventService.CurrentEvent.IsCloudObjectExist)
        {
            return;
        }
        
        // File-settings sync checks run on every unthrottled call, even when the policy below
        // blocks reconciliation.
        _eventService.CheckEventFileSettingsSyncs(_eventService.CurrentEvent);

        if (!_syncPolicy.ShouldReconcileNow("Event"))
        {
            return;
        }
        
        var request = new GetEventRequest
        {
            CloudId = _eventService.CurrentEvent.CloudId,
            ExpectedServerVersion = _eventService.CurrentEvent.ActiveServerVersion,
            ForceSendSettings = false
        };

        var response = await ApiClientService.SendPostRequest<GetEventRequest, SaveEventResponse>("/userdata/getevent", request);

        // CurrentEvent is read again after the await because it may have changed or been cleared
        // while the request was in flight.
        var eventCurrent = _eventService?.CurrentEvent;
        if (eventCurrent == null)
        {
            return;
        }

        // The repository copy, found by LocalId, is the one modified below.
        var localEntity = EntityRepository.GetById(eventCurrent.LocalId);
        if (localEntity == null)
        {
            return;
        }

        if (!response.Success)
        {
            return;
        }

        // Proceeds when the versions differ or either one is 0. Server 7 against local 7 does
        // nothing, while server 8 against local 7, or any local 0, goes on.
        if (response.ServerVersion != localEntity.ActiveServerVersion
            || response.ServerVersion == 0
            || localEntity.ActiveServerVersion == 0)
        {
            // Entities already in conflict or not ready to use are left alone, so an earlier
            // staged copy is kept.
            if (localEntity.CurrentSyncStatus == SyncStatus.ConflictDetected || localEntity.NotReadyToUse)
            {
                return;
            }

            var localUpdateTime = localEntity.UpdatedTime.ToUniversalTime();
            var serverUpdateTime = response.ServerUpdatedAtUtc.ToUniversalTime();

            // A newer local edit, for example local 10:05 against server 10:00, adopts the server
            // version as its base, is marked LocalChanged and queued, and a sync is forced to
            // upload it.
            if (localUpdateTime > serverUpdateTime)
            {
                localEntity.ActiveServerVersion = response.ServerVersion;
                localEntity.CurrentSyncStatus = SyncStatus.LocalChanged;
                EntityRepository.Update(localEntity, true);

                MainQueue.Enqueue(localEntity.LocalId);
                ForceSyncNow();
                return;
            }

            // Server copy newer or equal: without an event body there is nothing to stage.
            if (response.Event == null)
            {
                return;
            }

            // The server copy is staged on the entity and it is marked ConflictDetected, and the
            // forced sync then handles it.
            localEntity.UpdateStagingParameters(response.Event, response.ServerVersion, response.ServerUpdatedAtUtc.ToUniversalTime());

            localEntity.CurrentSyncStatus = SyncStatus.ConflictDetected;
            EntityRepository.Update(localEntity, true);
            ForceSyncNow();
        }
    }
}
