using GalriVio.Client.CaptureLibrary.Models.Entities;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.UserDataLibrary.Repositories;

namespace GalriVio.Client.CaptureLibrary.Repositories;

/// <summary>
///     Manage Cloud Sync Capture Device
/// </summary>
/// <param name="auth"></param>
public class CaptureDeviceRepository(IAuthReadOnly auth) : CloudSyncableRepository<CaptureDeviceEntity>(CollectionName, auth)
{
    private const string CollectionName = "CaptureDevices";

    /// <summary>
    ///     Make sure to extend this in Subclass to create indexes
    /// </summary>
    protected override void EnsureIndexes()
    {
        base.EnsureIndexes();
        // Backs the UniqueId lookup in GetByUniqueId.
        _collection.EnsureIndex(x => x.UniqueId);
    }

    /// <summary>
    ///     Get an Camera Device instance from given ID
    /// </summary>
    /// <param name="uniqueId"></param>
    /// <returns></returns>
    public CaptureDeviceEntity GetByUniqueId(string uniqueId)
    {
        return WithConnectionLock(() =>
        {
            // A cache hit is returned as it stands, without the Deleted check that applies to rows
            // read from the collection.
            var cache = Cache.Find(x => x.UniqueId == uniqueId);
            if (cache is not null)
            {
                return cache;
            }

            var result = _collection.Find(x => x.UniqueId == uniqueId).FirstOrDefault();
            if (result is null)
            {
                return null;
            }

            // Soft-deleted rows count as not found and are never put in the cache.
            if (result.Deleted)
            {
                return null;
            }

            CacheEntity(result);
            return result;
        });
    }
}
