using GalriVio.Client.CaptureLibrary.Models.Entities;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.LocalDatabaseLibrary.Repositories;

namespace GalriVio.Client.CaptureLibrary.Repositories;

public class GoProDeviceRepository(IAuthReadOnly auth) : BaseRepositorySQLite<GoProDeviceModel>(CollectionName, auth, false)
{
    private const string CollectionName = "GoProDevices";

    /// <summary>
    ///     Make sure to extend this in Subclass to create indexes
    /// </summary>
    protected override void EnsureIndexes()
    {
        base.EnsureIndexes();
        _collection.EnsureIndex(x => x.DeviceId);
    }

    /// <summary>
    ///     Get an Camera Device instance from given ID
    /// </summary>
    /// <param name="uniqueId"></param>
    /// <returns></returns>
    public GoProDeviceModel GetByUniqueId(string uniqueId)
    {
        return WithConnectionLock(() =>
        {
            // The cache is searched by DeviceId. A hit is returned without the Deleted check
            // applied below.
            var cache = Cache.Find(x => x.DeviceId == uniqueId);
            if (cache != null)
            {
                return cache;
            }

            var result = _collection.Find(x => x.DeviceId == uniqueId).FirstOrDefault();
            if (result == null)
            {
                return null;
            }

            // Deleted rows count as not found and are not cached.
            if (result.Deleted)
            {
                return null;
            }

            CacheEntity(result);
            return result;
        });
    }

    /// <summary>
    ///     Inserts a new model, only if Device ID is unique/not duplicatd
    /// </summary>
    /// <param name="newModel"></param>
    public void InsertNotDuplicate(GoProDeviceModel newModel)
    {
        // If the DeviceId already exists, the call does nothing and gives the caller no signal.
        var exist = GetAll().Exists(x => x.DeviceId == newModel.DeviceId);
        if (!exist)
        {
            Insert(newModel);
        }
    }
}
