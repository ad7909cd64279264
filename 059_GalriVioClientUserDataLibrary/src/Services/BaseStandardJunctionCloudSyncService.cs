using System.Net;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Repositories;
using Microsoft.Extensions.Logging;

namespace GalriVio.Client.UserDataLibrary.Services;

/// <summary>
/// Cloud sync for a junction that links two cloud entities. A junction is sent only once both
/// sides carry a cloud id (ResolveCloudIds); the derived service supplies the create, update and
/// delete calls and copies the server's answer back into the junction.
/// </summary>
public abstract class BaseStandardJunctionCloudSyncService<TJunction, TDto> : BaseEntityCloudSyncService<TJunction>
    where TJunction : CloudSyncableObject, new()
{
    protected abstract CloudSyncableRepository<TJunction> JunctionRepository { get; }

    protected override CloudSyncableRepository<TJunction> EntityRepository => JunctionRepository;

    protected BaseStandardJunctionCloudSyncService(
        ILogger<CloudSyncServiceBase> logger,
        IApiClientService apiClientService,
        IAuthReadOnly auth)
        : base(logger, apiClientService, auth)
    {
    }

    /// <summary>
    /// Subscribes to the junction repository and queues the junctions not yet synced. Call it
    /// once the fields that JunctionRepository reads are set.
    /// </summary>
    protected void InitializeJunctionSync() => InitializeEntitySync();

    /// <summary>Fills both side cloud ids; false while either side cannot be resolved yet.</summary>
    protected abstract bool ResolveCloudIds(TJunction junction);

    /// <summary>The server reported that one of the linked entities does not exist there.</summary>
    protected abstract Task OnRelatedEntityMissingAsync(TJunction junction);

    protected abstract Task<JunctionCrudResult<TDto>> SendCreateRequestAsync(TJunction junction);

    protected abstract Task<JunctionCrudResult<TDto>> SendUpdateRequestAsync(TJunction junction);

    protected abstract Task<JunctionCrudResult<TDto>> SendDeleteRequestAsync(TJunction junction);

    /// <summary>Copies the server's values (cloud id included) into the local junction.</summary>
    protected abstract void ApplyResponseToJunction(TJunction junction, TDto dto);

    /// <summary>
    /// Resolves one side of the junction: an id already present is Resolved; otherwise the
    /// related entity's cloud id is copied in and stored (a local fill-in, not a change to push).
    /// </summary>
    protected JunctionSideResult ResolveSide<TRelated>(
        TJunction junction,
        bool sideCloudIdExists,
        Func<TRelated?> getRelated,
        Action<TJunction, string> setCloudId)
        where TRelated : CloudSyncableObject
    {
        if (sideCloudIdExists)
            return JunctionSideResult.Resolved;

        var related = getRelated();
        if (related == null)
            return JunctionSideResult.RelatedEntityMissing;
        if (!related.IsCloudObjectExist)
            return JunctionSideResult.NotYetAvailable;

        setCloudId(junction, related.CloudId!);
        JunctionRepository.Update(junction, skipChangeTracking: true);
        return JunctionSideResult.Resolved;
    }

    protected override async Task CreateCloudAsync(TJunction junction)
    {
        if (!ResolveCloudIds(junction))
        {
            // Not sendable yet: back to LocalOnly so a later pass tries again.
            JunctionRepository.UpdateSyncStatus(junction.LocalId, SyncStatus.LocalOnly);
            return;
        }

        var result = await SendCreateRequestAsync(junction);
        await HandleWriteResultAsync(junction, result, "create", SyncStatus.LocalOnly);
    }

    protected override async Task UpdateCloudAsync(TJunction junction)
    {
        if (!ResolveCloudIds(junction))
        {
            JunctionRepository.UpdateSyncStatus(junction.LocalId, SyncStatus.LocalChanged);
            return;
        }

        var result = await SendUpdateRequestAsync(junction);
        await HandleWriteResultAsync(junction, result, "update", SyncStatus.LocalChanged);
    }

    private async Task HandleWriteResultAsync(TJunction junction, JunctionCrudResult<TDto> result, string operation, SyncStatus retryStatus)
    {
        if (result.RelatedEntityMissing)
        {
            await OnRelatedEntityMissingAsync(junction);
            return;
        }

        if (!result.Success || result.Dto == null)
        {
            OnSyncFailure(BuildSyncErrorContext(junction, operation, result.StatusCode));
            // A request that never reached the server is retried; a rejection is parked as failed.
            JunctionRepository.UpdateSyncStatus(junction.LocalId,
                IsTransient(result.StatusCode) ? retryStatus : SyncStatus.SyncFailed);
            return;
        }

        var stored = JunctionRepository.GetById(junction.LocalId);
        if (stored == null) return;
        ApplyResponseToJunction(stored, result.Dto);
        JunctionRepository.MarkAsSynced(stored, stored.CloudId!);
    }

    /// <summary>Delete of a junction the user removed (status LocalDeleted).</summary>
    protected override Task DeleteLocalAsync(TJunction junction) => DeleteCloudAsync(junction);

    protected virtual async Task DeleteCloudAsync(TJunction junction)
    {
        // Never sent to the server: only the local row goes.
        if (!junction.IsCloudObjectExist)
        {
            JunctionRepository.Delete(junction);
            return;
        }

        var result = await SendDeleteRequestAsync(junction);
        // The server no longer holding one side means the link is gone there as well.
        if (result.Success || result.RelatedEntityMissing || result.StatusCode == HttpStatusCode.NotFound)
        {
            JunctionRepository.Delete(junction);
            return;
        }

        OnSyncFailure(BuildSyncErrorContext(junction, "delete", result.StatusCode));
        // Stays LocalDeleted, so the next pass that sees it sends the delete again.
    }

    private static bool IsTransient(HttpStatusCode statusCode) =>
        statusCode == 0
        || statusCode == HttpStatusCode.RequestTimeout
        || statusCode == HttpStatusCode.ServiceUnavailable
        || statusCode == HttpStatusCode.GatewayTimeout
        || statusCode == HttpStatusCode.BadGateway
        || statusCode == HttpStatusCode.TooManyRequests
        || (int)statusCode >= 500;
}
