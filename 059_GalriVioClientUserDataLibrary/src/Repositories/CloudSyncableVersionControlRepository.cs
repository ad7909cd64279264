/*
 * Stores version-controlled entities and hides those flagged NotReadyToUse from listing. It adds
 * an index on that flag to the base indexes.
 */
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.LocalDatabaseLibrary.Repositories;
using GalriVio.Client.UserDataLibrary.Models;

namespace GalriVio.Client.UserDataLibrary.Repositories;

public class CloudSyncableVersionControlRepository<Entity, DtoModel> : CloudSyncableRepository<Entity>
    where Entity : CloudSyncableVersionControlObject<DtoModel>, LocalDatabaseLibrary.Interfaces.IDbEntityObject, new()
{
    public CloudSyncableVersionControlRepository(string collectionName, IAuthReadOnly auth)
        : base(collectionName, auth)
    {
    }

    protected override void EnsureIndexes()
    {
        base.EnsureIndexes();
        _collection.EnsureIndex(x => x.NotReadyToUse);
    }

    /// <summary>
    /// With an id, that one LocalId is left out of the results. With null, every ready entity is
    /// returned. In both cases the list is ordered newest UpdatedTime first.
    /// </summary>
    public List<Entity> GetAllExceptBy(int? exceptId = null)
    {
        if (exceptId.HasValue)
            return _collection
                .Find(x => x.LocalId != exceptId && !x.NotReadyToUse)
                .OrderByDescending(x => x.UpdatedTime)
                .ToList();

        return _collection
            .Find(x => !x.NotReadyToUse)
            .OrderByDescending(x => x.UpdatedTime)
            .ToList();
    }
}
