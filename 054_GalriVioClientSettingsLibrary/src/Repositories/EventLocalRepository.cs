/*
 * Builds a local event entity from an EventInfo, stores it in the "Events" collection through the
 * inherited Insert, and wraps the outcome in a RepositoryResponse. The response carries the new
 * entity whether or not the insert succeeded.
 */
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.Models.Entities;
using GalriVio.Client.UserDataLibrary.Repositories;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using System;

namespace GalriVio.Client.SettingsLibrary.Repositories;

public class EventLocalRepository : CloudSyncableVersionControlRepository<EventLocalEntity, EventDtoModel>
{
    private const string CollectionName = "Events";
    public EventLocalRepository(IAuthReadOnly auth)
        : base(CollectionName, auth)
    {
    }

    public RepositoryResponse<EventLocalEntity> Insert(EventInfo newEvent, string licenceId)
    {
        // Only name and motto are copied from the input, and both timestamps get the same UTC
        // moment, read twice in a row.
        var newLocalEvent = new EventLocalEntity()
        {
            EventMotto = newEvent.EventMotto,
            EventName = newEvent.EventName,
            GeneratedTime = DateTime.UtcNow,
            UpdatedTime = DateTime.UtcNow
        };

        // This resolves to the inherited entity overload, because this class declares only the
        // EventInfo one.
        var result = Insert(newLocalEvent);
        if (result.Success)
            return new RepositoryResponse<EventLocalEntity>(true) { ResponseObject = newLocalEvent };

        // A failed insert still returns the unsaved entity, so callers must check Success before
        // using it.
        return new RepositoryResponse<EventLocalEntity>(false) { ResponseObject = newLocalEvent };
    }
}
