using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Repositories;
using Microsoft.Extensions.Logging;

namespace GalriVio.Client.UserDataLibrary.Services;

/// <summary>
/// Cloud sync for a junction that links two cloud entities, where the derived service makes the
/// create, update and delete calls itself. ResolveCloudIds fills both side cloud ids before a send;
/// a junction the user removed (LocalDeleted) goes to DeleteCloudAsync.
/// </summary>
public abstract class BaseJunctionCloudSyncService<TJunction> : BaseEntityCloudSyncService<TJunction>
    where TJunction : CloudSyncableObject, new()
{
    protected abstract CloudSyncableRepository<TJunction> JunctionRepository { get; }

    protected override CloudSyncableRepository<TJunction> EntityRepository => JunctionRepository;

    protected BaseJunctionCloudSyncService(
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

    protected abstract Task DeleteCloudAsync(TJunction junction);

    /// <summary>Delete of a junction the user removed (status LocalDeleted).</summary>
    protected override Task DeleteLocalAsync(TJunction junction) => DeleteCloudAsync(junction);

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
}
