/*
 * Stores capture results in the "CaptureResults" cloud-syncable collection and provides queries
 * for succeeded results and methods that move a result to a later status. Every public method runs
 * inside WithConnectionLock, so reads and status changes are serialized with other work that takes
 * the same lock. The Mark methods change the passed entity in memory first, then persist it with
 * Update(entity, false), and return that same instance in a successful response.
 */
using GalriVio.CaptureLibrary.Core.Models.Dto;
using GalriVio.Client.CaptureLibrary.Models.Entities;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.UserDataLibrary.Repositories;

namespace GalriVio.Client.CaptureLibrary.Repositories;

public class CaptureResultRepository(IAuthReadOnly auth) : CloudSyncableRepository<CaptureResultEntity>(CollectionName, auth)
{
    private const string CollectionName = "CaptureResults";

    /// <summary>
    ///     Make sure to extend this in Subclass to create indexes
    /// </summary>
    protected override void EnsureIndexes()
    {
        base.EnsureIndexes();
        // These two fields are the ones the queries below filter on.
        _collection.EnsureIndex(x => x.ProcessStatus);
        _collection.EnsureIndex(x => x.ResultCode);
    }

    /// <summary>
    ///     Gets all Successful Captured Results
    /// </summary>
    /// <returns></returns>
    public List<CaptureResultEntity> GetAllSucceeded()
    {
        return WithConnectionLock(() =>
        {
            // The status is compared as an int, so any status whose numeric value is at or above
            // LocalCaptureCompleted qualifies; the results are sorted newest first and are not
            // cached.
            return _collection.Find(x =>
                    (int)x.ProcessStatus >= (int)CaptureResultStatus.LocalCaptureCompleted
                    && x.ResultCode == CaptureResultCode.Success)
                .OrderByDescending(x => x.GeneratedTime)
                .ToList();
        });
    }

    /// <summary>
    ///     Get newest Succeed Captured Image that are synced
    /// </summary>
    /// <returns></returns>
    public CaptureResultEntity GetNewestImageSynced()
    {
        return WithConnectionLock(() =>
        {
            // Uses the higher ImageSyncCompleted threshold and returns null when no succeeded
            // result has reached it.
            var result = _collection.Find(x =>
                    (int)x.ProcessStatus >= (int)CaptureResultStatus.ImageSyncCompleted
                    && x.ResultCode == CaptureResultCode.Success)
                .OrderByDescending(x => x.GeneratedTime)
                .FirstOrDefault();

            if (result is not null)
            {
                // Only the single entity found is added to the cache.
                CacheEntity(result);
            }

            return result;
        });
    }

    /// <summary>
    ///     Marks the Entity as Completed using the given enum
    /// </summary>
    public RepositoryResponse<CaptureResultEntity> MarkAsCompleted(CaptureResultEntity entity,
        CaptureResultCode resultCode)
    {
        return WithConnectionLock(() =>
        {
            // The entity is changed before Update runs; the response reports success whenever
            // Update returns.
            entity.MarkAsCompleted(resultCode);
            Update(entity, false);

            return new RepositoryResponse<CaptureResultEntity>(true)
            {
                ResponseObject = entity
            };
        });
    }

    /// <summary>
    ///     Marks the Entity as Image Sync Completed to Cloud
    /// </summary>
    /// <returns></returns>
    public RepositoryResponse<CaptureResultEntity> MarkAsImageSyncCompleted(CaptureResultEntity entity,
        string mediaCloudId)
    {
        return WithConnectionLock(() =>
        {
            // Records the cloud media id on the entity before it is saved.
            entity.MarkAsImageSyncCompleted(mediaCloudId);
            Update(entity, false);

            return new RepositoryResponse<CaptureResultEntity>(true)
            {
                ResponseObject = entity
            };
        });
    }

    /// <summary>
    ///     Marks the Entity as Local Capture Completed
    /// </summary>
    /// <returns></returns>
    public RepositoryResponse<CaptureResultEntity> MarkAsLocalCaptureCompleted(CaptureResultEntity entity,
        int mediaLocalId)
    {
        return WithConnectionLock(() =>
        {
            // The result code is always Success here; any other code has to be set through
            // MarkAsCompleted.
            entity.MarkAsLocalCaptureCompleted(mediaLocalId, CaptureResultCode.Success);
            Update(entity, false);

            return new RepositoryResponse<CaptureResultEntity>(true)
            {
                ResponseObject = entity
            };
        });
    }
}
