/*
 * Stores session result entities in a LiteDB collection named "Sessions" on top of a
 * cloud-syncable version-control base repository, adding indexes and queries scoped to an event.
 * Most public reads run inside WithConnectionLock, filter out Deleted records, then pass results
 * through KeepLiveInstance or KeepLiveInstances. Those helpers return an entity already held in
 * the inherited Cache in place of the copy just read from the database, and add uncached entities
 * to the Cache. NotReadyToUse divides sessions still pending import from usable ones. A static
 * gallery filter can be applied to any sequence of sessions.
 */
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.SessionManagementLibrary.Data.Models.Entities;
using GalriVio.Client.UserDataLibrary.Repositories;
using GalriVio.SessionManagementLibrary.Core.Models.Dto;
using LiteDB;

namespace GalriVio.Client.SessionManagementLibrary.Data.Repositories;

public class SessionRepository : CloudSyncableVersionControlRepository<SessionResultEntity, SessionResultDtoModel>
{
    /// <summary>
    /// Passed to the base constructor as the collection name.
    /// </summary>
    private const string CollectionName = "Sessions";

    public SessionRepository(IAuthReadOnly auth) : base(CollectionName, auth)
    {
    }

    protected override void EnsureIndexes()
    {
        // Calling the base first keeps its indexes; the ones below cover fields used in the Find
        // filters of this class.
        base.EnsureIndexes();

        _collection.EnsureIndex(x => x.EventLocalId);
        _collection.EnsureIndex(x => x.ProcessStatus);
        _collection.EnsureIndex(x => x.ResultCode);
        _collection.EnsureIndex(x => x.CaptureResultLocalIds);
        _collection.EnsureIndex(x => x.NotReadyToUse);
        _collection.EnsureIndex(x => x.SourceKey);
    }

    /// <summary>
    /// Replaces every freshly queried entity that is already in the cache with the cached instance,
    /// so callers keep working with the single live instance.
    /// Entities missing from the cache are added to it when <paramref name="cacheMissing"/> is set.
    /// </summary>
    private List<SessionResultEntity> KeepLiveInstances(List<SessionResultEntity> fresh, bool cacheMissing = true)
    {
        // A null input yields a new empty list, while an empty input is returned as is.
        if (fresh == null || fresh.Count == 0) return fresh ?? new List<SessionResultEntity>();
        // Building a dictionary keyed by LocalId gives each fresh item one lookup instead of a
        // scan of the Cache; if the Cache held two entries with one LocalId, the later one wins.
        var cacheByLocalId = new Dictionary<int, SessionResultEntity>(Cache.Count);
        foreach (var c in Cache)
        {
            if (c != null) cacheByLocalId[c.LocalId] = c;
        }
        // Example: the Cache holds LocalId 5 and fresh is [5, 7]; slot 0 becomes the cached
        // instance, and 7 is cached when cacheMissing is true.
        for (var i = 0; i < fresh.Count; i++)
        {
            var x = fresh[i];
            if (x == null) continue;
            if (cacheByLocalId.TryGetValue(x.LocalId, out var live))
            {
                // The input list is changed in place and returned, so the caller's list and the
                // result are the same object.
                fresh[i] = live;
            }
            else if (cacheMissing)
            {
                CacheEntity(x);
            }
        }
        return fresh;
    }

    private SessionResultEntity KeepLiveInstance(SessionResultEntity fresh)
    {
        if (fresh == null) return null;
        // Linear scan of the Cache; the first entry with a matching LocalId is returned instead of
        // the database copy.
        var live = Cache.FirstOrDefault(x => x != null && x.LocalId == fresh.LocalId);
        if (live != null) return live;
        CacheEntity(fresh);
        return fresh;
    }

    public SessionResultEntity GetBySourceKey(int eventLocalId, string sourceKey)
    {
        // A null or empty key returns null without touching the collection.
        if (string.IsNullOrEmpty(sourceKey)) return null;

        return WithConnectionLock(() =>
        {
            // If several sessions share the key in the event, the newest UpdatedTime wins, and
            // ties go to the highest LocalId.
            var session = _collection.Find(x => x.SourceKey == sourceKey && x.EventLocalId == eventLocalId && !x.Deleted)
                .OrderByDescending(x => x.UpdatedTime)
                .ThenByDescending(x => x.LocalId)
                .FirstOrDefault();

            return KeepLiveInstance(session);
        });
    }


    public List<SessionResultEntity> GetListByEventLocalId(int eventLocalId)
    {
        return WithConnectionLock(() => {
            var sessions = _collection
                .Find(x => x.NotReadyToUse != true && x.EventLocalId == eventLocalId && !x.Deleted)
                .ToList();
            return KeepLiveInstances(sessions);
        });
    }

    public List<SessionResultEntity> GetListWithMissingEventCloudId()
    {
        return WithConnectionLock(() => {
            var sessions = _collection
                .Find(x => !x.Deleted && (x.EventCloudId == null || x.EventCloudId == ""))
                .ToList();
            return KeepLiveInstances(sessions);
        });
    }

    public int GetPendingImportingCountByEventLocalId(int eventLocalId)
    {
        // The count comes from building the full pending list under the lock.
        return GetPendingImportingListByEventLocalId(eventLocalId).Count;
    }

    public List<SessionResultEntity> GetPendingImportingListByEventLocalId(int eventLocalId)
    {
        return WithConnectionLock(() => {
            var sessions = _collection
                .Find(x => x.NotReadyToUse == true && x.EventLocalId == eventLocalId && !x.Deleted)
                .Where(x => !x.HiddenOnDevice)
                .ToList();
            // With cacheMissing false, sessions that are already cached are still swapped for
            // their live instances, but pending ones are never added to the Cache.
            return KeepLiveInstances(sessions, false);
        });
    }

    public List<SessionResultEntity> GetEventGallery(int eventLocalId)
    {
        // The input comes from GetListByEventLocalId, so NotReadyToUse sessions are already gone
        // and the instances are live ones.
        return ApplyGalleryRule(GetListByEventLocalId(eventLocalId));
    }

    /// <summary>
    /// Gallery rule: visible on device, ready to use, at least PreviewReady, with a successful or no recorded (None) result code,
    /// and either a produced result with a last result media or a preview image.
    /// Ordered by UpdatedTime, newest first, then by LocalId.
    /// </summary>
    public static List<SessionResultEntity> ApplyGalleryRule(IEnumerable<SessionResultEntity> sessions)
    {
        return sessions
            .Where(x =>
            {
                if (x.HiddenOnDevice) return false;
                if (x.NotReadyToUse) return false;

                // This compares enum values, so every status declared at or after PreviewReady passes.
                if (x.ProcessStatus < SessionProcessStatus.PreviewReady) return false;

                // None is accepted as well as Success.
                if (x.ResultCode is not (SessionResultCode.Success or SessionResultCode.None)) return false;

                // Example: a Completed session whose last media has LocalId 12 passes; a
                // PreviewReady session with LoadingPreviewImageLocalId 0 fails; null ResultMedias
                // makes the first test false.
                return (x.ProcessStatus == SessionProcessStatus.Completed && x.ResultMedias?.LastOrDefault()?.LocalId > 0)
                    || x.LoadingPreviewImageLocalId > 0;
            })
            .OrderByDescending(x => x.UpdatedTime)
            .ThenByDescending(x => x.LocalId)
            .ToList();
    }

    public List<SessionResultEntity> GetSuccessfullListByEventLocalId(int eventLocalId)
    {
        return WithConnectionLock(() => {
            // Only Completed sessions with a Success code, newest GeneratedTime first.
            var sessions = _collection.Find(x =>
                    x.NotReadyToUse != true &&
                    x.ProcessStatus == SessionProcessStatus.Completed &&
                    x.ResultCode == SessionResultCode.Success &&
                    x.EventLocalId == eventLocalId &&
                    !x.Deleted)
                .OrderByDescending(x => x.GeneratedTime)
                .ToList();
            return KeepLiveInstances(sessions);
        });
    }

    internal RepositoryResponse<SessionResultEntity> GetByCaptureLocalId(int localId)
    {
        return WithConnectionLock(() =>
        {
            // The Cache is searched first, so a hit returns without querying the collection.
            var result = Cache.FirstOrDefault(x => x.CaptureResultLocalIds != null && x.CaptureResultLocalIds.Contains(localId) && !x.Deleted);
            if (result != null) return new RepositoryResponse<SessionResultEntity>(true) { ResponseObject = result };
            // On a Cache miss the database is queried, and the found entity is cached through
            // KeepLiveInstance.
            result = _collection.FindOne(x => x.CaptureResultLocalIds != null && x.CaptureResultLocalIds.Contains(localId) && x.Deleted != true);
            if (result == null)
            {
                // A failed response carries no entity.
                return new RepositoryResponse<SessionResultEntity>(false);
            }
            result = KeepLiveInstance(result);
            return new RepositoryResponse<SessionResultEntity>(true) { ResponseObject = result };
        });
    }

    internal SessionResultEntity GetNewestSuccessfullResult()
    {
        return WithConnectionLock(() =>
        {
            var sessions = _collection.Find(x => x.NotReadyToUse != true && x.ProcessStatus == SessionProcessStatus.Completed && x.ResultCode == SessionResultCode.Success && !x.Deleted)
                .OrderByDescending(x => x.GeneratedTime)
                .ToList();

            // this returns the object in cache if not expired, if not sets the single first item, no need for List response if already have the item
            var firstItem = sessions.FirstOrDefault();
            if (firstItem == null) return null;
            // A cached entry only replaces the database copy if it is also ready and not deleted;
            // otherwise the database copy is cached and returned.
            var cacheResult = Cache.Find(x => x.NotReadyToUse != true && x.LocalId == firstItem.LocalId && !x.Deleted);
            if (cacheResult != null) return cacheResult;
            CacheEntity(firstItem);
            return firstItem;

        });
    }
    private List<SessionResultEntity> GetList()
    {
        // Uses the same filter as GetListWithMissingEventCloudId, but without taking
        // WithConnectionLock itself.
        List<SessionResultEntity> response = _collection
            .Find(x => !x.Deleted && (x.EventCloudId == null || x.EventCloudId == ""))
            .ToList();

        return KeepLiveInstances(response);
    }

    private SessionResultEntity GetNewest()
    {
        // Unlike GetNewestSuccessfullResult, this does not check ResultCode, so any Completed,
        // ready session counts.
        SessionResultEntity result = _collection
            .Find(x => x.NotReadyToUse != true && x.ProcessStatus == SessionProcessStatus.Completed && !x.Deleted)
            .OrderByDescending(x => x.GeneratedTime)
            .FirstOrDefault();

        if (result == null) return null;
        SessionResultEntity cacheResult = Cache.Find(x => x.NotReadyToUse != true && x.LocalId == result.LocalId && !x.Deleted);
        if (cacheResult != null) return cacheResult;

        CacheEntity(result);
        return result;
    }
}
