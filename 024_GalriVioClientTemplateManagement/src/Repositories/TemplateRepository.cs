/*
 * Stores and queries template entities in one local collection, layered over an in-memory cache
 * supplied by the base repository. Every query runs inside WithConnectionLock and skips entities
 * marked Deleted. Some queries read only the collection, one reads only the cache, and the
 * cover-image and default-template lookups check the cache first and then cache what the
 * collection adds. The collection name and two extra indexes are set here, and the base class
 * receives them at construction.
 */
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.MediaTransformersBaseLibrary.Repositories;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.TemplateManagementLibrary.Models.Entities;
using GalriVio.TemplateManagementLibrary.Core.Enums;
using GalriVio.TemplateManagementLibrary.Core.Models.Dto;

namespace GalriVio.Client.TemplateManagementLibrary.Repositories;

public class TemplateRepository : MediaTransformerRepository<TemplateLocalEntity, TemplateDto>
{
    /// <summary>
    /// Handed to the base constructor as the collection to use; as a static field, it is shared by
    /// every instance.
    /// </summary>
    private static string CollectionName = "TemplatesV3";

    public TemplateRepository(IAuthReadOnly auth) : base(CollectionName, auth)
    {
        
    }

    protected override void EnsureIndexes()
    {
        // Keeps the base indexes, then adds the two fields this repository filters on by equality.
        base.EnsureIndexes();
        _collection.EnsureIndex(x => x.CoverImageLocalId);
        _collection.EnsureIndex(x => x.TemplateType);
    }
    
    
    internal TemplateLocalEntity? GetByImageLocalId(int imageLocalId)
    {
        return WithConnectionLock(() =>
        {
            // A cache hit returns without touching the collection; only a collection hit is added
            // to the cache.
            var cachedEntity = Cache.Find(x => x.CoverImageLocalId == imageLocalId && !x.Deleted);
            if (cachedEntity != null)
                return cachedEntity;

            var entity = _collection.Find(x => x.CoverImageLocalId == imageLocalId && !x.Deleted).FirstOrDefault();
            if (entity != null)
                CacheEntity(entity);
            return entity;
        });
    }

    internal List<TemplateLocalEntity> GetDefaultPhotoTemplates()
    {
        return WithConnectionLock(() =>
        {
            // Merges cache and collection by LocalId, with cached instances taking precedence. For
            // example, if the cache holds 1 and 2 and the collection returns 1, 2 and 3, the
            // result is the cached 1 and 2 plus the collection's 3, and only 3 is newly cached.
            var cachedEntities = Cache.Where(x => x.IsDefault && x.TemplateType == TemplateType.Photo && !x.Deleted).ToList();
            List<int> cachedIds = cachedEntities.Select(x => x.LocalId).ToList();

            var dbEntities = _collection.Find(x => 
                x.IsDefault && 
                x.TemplateType == TemplateType.Photo && 
                !x.Deleted).ToList();
            var newEntities = dbEntities.Where(x => !cachedIds.Contains(x.LocalId)).ToList();
            cachedEntities.AddRange(newEntities);

            CacheEntities(newEntities);

            return cachedEntities;
        });
    }

    internal List<TemplateLocalEntity> GetDefaultVideoTemplates()
    {
        return WithConnectionLock(() =>
        {
            // Same cache-then-collection merge as the photo variant, for GifVideo templates.
            var cachedEntities = Cache.Where(x => x.IsDefault && x.TemplateType == TemplateType.GifVideo && !x.Deleted).ToList();
            List<int> cachedIds = cachedEntities.Select(x => x.LocalId).ToList();

            var dbEntities = _collection.Find(x => 
                x.IsDefault && 
                x.TemplateType == TemplateType.GifVideo && 
                !x.Deleted).ToList();
            var newEntities = dbEntities.Where(x => !cachedIds.Contains(x.LocalId)).ToList();
            cachedEntities.AddRange(newEntities);

            CacheEntities(newEntities);

            return cachedEntities;
        });
    }
    
    public IEnumerable<TemplateLocalEntity> FindAll()
    {
        // Reads the collection directly and caches nothing.
        return WithConnectionLock(() => _collection.Find(x => 
            !x.Deleted).ToList());
    }

    public IEnumerable<TemplateLocalEntity> GetByTemplateType(TemplateType type)
    {
        return WithConnectionLock(() => _collection.Find(x => 
            x.TemplateType == type && 
            !x.Deleted).ToList());
    }

    public TemplateLocalEntity? GetLatestByUpdatedTime()
    {
        // Ordering happens after Find, with the newest UpdatedTime first; returns null when no
        // undeleted entity exists.
        return WithConnectionLock(() => _collection.Find(x => 
                !x.Deleted)
            .OrderByDescending(x => x.UpdatedTime)
            .FirstOrDefault());
    }
    
    public List<TemplateLocalEntity> GetByCoverImageCloudId(string imageCloudId)
    {
        // A null or empty id returns an empty list without taking the lock. Otherwise the id
        // matches either the current or the loaded cover image id.
        if (string.IsNullOrEmpty(imageCloudId)) return new List<TemplateLocalEntity>();
        return WithConnectionLock(() => _collection.Find(x =>
            (x.CoverImageCloudId == imageCloudId ||
             x.LoadedCoverImageCloudId == imageCloudId) &&
            !x.Deleted).ToList());
    }

    public List<TemplateLocalEntity> GetCachedByLayerImageCloudId(string imageCloudId)
    {
        if (string.IsNullOrEmpty(imageCloudId)) return new List<TemplateLocalEntity>();
        // Searches only the cache, so templates that are in the collection but not cached are not
        // found. Entities with null Layers are skipped.
        return WithConnectionLock(() => Cache.Where(x => !x.Deleted && x.Layers != null && x.Layers.Any(l => l.ImageCloudId == imageCloudId)).ToList());
    }

    public List<TemplateLocalEntity> GetPullingByStagingImageCloudId(string imageCloudId)
    {
        if (string.IsNullOrEmpty(imageCloudId)) return new List<TemplateLocalEntity>();
        // The collection query narrows to PullSyncing entities. The staging match on the cover,
        // the loaded cover or any staging layer is then checked on each result in memory.
        return WithConnectionLock(() => _collection.Find(x => x.CurrentSyncStatus == SyncStatus.PullSyncing && !x.Deleted)
            .Where(x => x.StagingSettings != null &&
                       (x.StagingSettings.CoverImageCloudId == imageCloudId ||
                        x.StagingSettings.LoadedCoverImageCloudId == imageCloudId ||
                        (x.StagingSettings.Layers != null && x.StagingSettings.Layers.Any(l => l.ImageCloudId == imageCloudId)))
            ).ToList());
    }
}
