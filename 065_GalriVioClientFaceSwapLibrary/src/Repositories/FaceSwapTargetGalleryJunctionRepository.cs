/*
 * Keeps the links between face-swap targets and galleries, keyed by their local ids, and answers
 * lookups by target, by gallery, by both, or over all links. Each query runs inside
 * WithConnectionLock. It searches the in-memory Cache first, then the stored collection. Stored
 * rows whose LocalId is not yet cached are added to the cache and appended to the result, and rows
 * flagged Deleted are skipped in both sources. If the stored read throws, the error is logged and
 * only the cached matches are returned, so callers get a possibly partial list rather than an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.FaceSwapLibrary.Models.Entities;
using GalriVio.Client.UserDataLibrary.Repositories;
using GalriVio.FaceSwapLibrary.Core.Models.Dto;
using Microsoft.Extensions.Logging;

namespace GalriVio.Client.FaceSwapLibrary.Repositories;

public class FaceSwapTargetGalleryJunctionRepository : CloudSyncableVersionControlRepository<FaceSwapTargetGalleryJunctionLocalEntity, FaceSwapTargetGalleryJunctionDto>
{
    const string CollectionName = "FaceSwapGalleryTargetJunctions";
    
    /// <summary>
    /// Used only in the catch blocks, always through ?., so a null logger just means failures go
    /// unlogged.
    /// </summary>
    private readonly Microsoft.Extensions.Logging.ILogger<FaceSwapTargetGalleryJunctionRepository> _logger;
    
    public FaceSwapTargetGalleryJunctionRepository(Microsoft.Extensions.Logging.ILogger<FaceSwapTargetGalleryJunctionRepository> logger, IAuthReadOnly auth) : base(CollectionName, auth)
    {
        _logger = logger;
    }
    
    /// <summary>
    /// Calls the base first so its indexes remain, then indexes the two id columns that every
    /// lookup below filters on.
    /// </summary>
    protected override void EnsureIndexes()
    {
        base.EnsureIndexes();
        _collection.EnsureIndex(x => x.GalleryLocalId);
        _collection.EnsureIndex(x => x.TargetLocalId);
    }
    
    /// <summary>
    /// Returns the cached match without touching the store. On a miss it takes the first stored
    /// match and caches it. It returns null when neither source has a non-deleted link for the
    /// pair.
    /// </summary>
    internal FaceSwapTargetGalleryJunctionLocalEntity? GetByTargetGalleryLocalId(int targetLocalId, int galleryLocalId) => WithConnectionLock(
        () =>
        {
            try
            {
                var candidate = Cache.Find(x => x.TargetLocalId == targetLocalId && x.GalleryLocalId == galleryLocalId && !x.Deleted);
                if (candidate != null)
                    return candidate;
                // If several stored rows share the pair, FirstOrDefault keeps whichever the store
                // yields first; GetListByTargetGalleryLocalId returns all of them.
                var entity = _collection.Find(x => x.TargetLocalId == targetLocalId && x.GalleryLocalId == galleryLocalId && !x.Deleted).FirstOrDefault();
                if (entity != null)
                    CacheEntity(entity);
                return entity;
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "GetByTargetGalleryLocalId failed for targetLocalId: {TargetLocalId}, galleryLocalId: {GalleryLocalId}", targetLocalId, galleryLocalId);
                // The fallback repeats the cache search, so it can still return null.
                return Cache.Find(x => x.TargetLocalId == targetLocalId && x.GalleryLocalId == galleryLocalId && !x.Deleted);
            }
        }
    );

    internal List<FaceSwapTargetGalleryJunctionLocalEntity> GetListByGalleryLocalId(int galleryLocalId) => WithConnectionLock(
        () =>
        {
            try
            {
                var cacheList = Cache.Where(x => x.GalleryLocalId == galleryLocalId && !x.Deleted).ToList();
                // The ids of cached rows let stored copies with the same LocalId be skipped, so
                // the cached instance is what callers receive. For example, with cached ids {1, 2}
                // and stored ids {2, 3}, the result is 1 and 2 from the cache followed by 3, which
                // is now also cached.
                var cacheIds = new HashSet<int>(cacheList.Select(x => x.LocalId));
                var dbList = _collection.Find(x => x.GalleryLocalId == galleryLocalId && !x.Deleted).ToList();
                var newFromDb = new List<FaceSwapTargetGalleryJunctionLocalEntity>();
                foreach (var entity in dbList)
                {
                    if (cacheIds.Contains(entity.LocalId))
                        continue;
                    newFromDb.Add(entity);
                    CacheEntity(entity);
                }
                if (newFromDb.Count > 0)
                    cacheList.AddRange(newFromDb);
                return cacheList;
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "GetListByGalleryLocalId failed for galleryLocalId: {GalleryLocalId}. Returning cached items only.", galleryLocalId);
                return Cache.Where(x => x.GalleryLocalId == galleryLocalId && !x.Deleted).ToList();
            }
        }
    );
    
    /// <summary>
    /// Applies the same cache-then-store merge over the whole collection. Cached rows come first in
    /// the result, then newly cached stored rows in store order.
    /// </summary>
    public List<FaceSwapTargetGalleryJunctionLocalEntity> GetAllNonDeleted() => WithConnectionLock(
        () =>
        {
            try
            {
                var cacheList = Cache.Where(x => !x.Deleted).ToList();
                var cacheIds = new HashSet<int>(cacheList.Select(x => x.LocalId));
                var dbList = _collection.Find(x => !x.Deleted).ToList();
                foreach (var item in dbList)
                {
                    if (cacheIds.Contains(item.LocalId))
                        continue;
                    CacheEntity(item);
                    cacheList.Add(item);
                }
                return cacheList;
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "GetAllNonDeleted failed. Returning cached items only.");
                return Cache.Where(x => !x.Deleted).ToList();
            }
        }
    );

    public List<FaceSwapTargetGalleryJunctionLocalEntity> GetListByTargetLocalId(int targetLocalId) => WithConnectionLock(
        () =>
        {
            try
            {
                var cacheList = Cache.Where(x => x.TargetLocalId == targetLocalId && !x.Deleted).ToList();
                var dbList = _collection.Find(x => x.TargetLocalId == targetLocalId && !x.Deleted).ToList();
                // Checks each stored row against the cached list with Exists instead of a HashSet.
                // The resulting rows and their order match the other merges.
                var newFromDb = dbList.Where(x => !cacheList.Exists(c => c.LocalId == x.LocalId)).ToList();
                foreach (var entity in newFromDb)
                    CacheEntity(entity);
                cacheList.AddRange(newFromDb);
                return cacheList;
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "GetListByTargetLocalId failed for targetLocalId: {TargetLocalId}. Returning cached items only.", targetLocalId);
                return Cache.Where(x => x.TargetLocalId == targetLocalId && !x.Deleted).ToList();
            }
        }
    );

    /// <summary>
    /// Unlike GetByTargetGalleryLocalId, this returns every non-deleted link for the pair, merged
    /// the same way. The result is an empty list when nothing matches.
    /// </summary>
    internal List<FaceSwapTargetGalleryJunctionLocalEntity> GetListByTargetGalleryLocalId(int targetLocalId, int galleryLocalId) => WithConnectionLock(
        () =>
        {
            try
            {
                var cacheList = Cache.Where(x => x.TargetLocalId == targetLocalId && x.GalleryLocalId == galleryLocalId && !x.Deleted).ToList();
                var dbList = _collection.Find(x => x.TargetLocalId == targetLocalId && x.GalleryLocalId == galleryLocalId && !x.Deleted).ToList();
                var newFromDb = dbList.Where(x => !cacheList.Exists(c => c.LocalId == x.LocalId)).ToList();
                foreach (var entity in newFromDb)
                    CacheEntity(entity);
                cacheList.AddRange(newFromDb);
                return cacheList;
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "GetListByTargetGalleryLocalId failed for targetLocalId: {TargetLocalId}, galleryLocalId: {GalleryLocalId}. Returning cached items only.", targetLocalId, galleryLocalId);
                return Cache.Where(x => x.TargetLocalId == targetLocalId && x.GalleryLocalId == galleryLocalId && !x.Deleted).ToList();
            }
        }
    );
}
