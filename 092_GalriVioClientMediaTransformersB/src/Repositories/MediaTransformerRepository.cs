/*
 * Adds lookups for default and favorite media transformer records, skipping deleted rows, on top
 * of the cloud-syncable version-control repository. Each lookup runs inside WithConnectionLock,
 * reads the in-memory Cache first, then queries the collection. Rows fetched from the database are
 * added to the cache so later calls can be served from memory. EnsureIndexes keeps the base
 * indexes and adds indexes on IsDefault and Favorite.
 */
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.Entities;
using GalriVio.Client.UserDataLibrary.Repositories;

namespace GalriVio.Client.MediaTransformersBaseLibrary.Repositories;

/// <summary>
/// Medya dönüştürücüleri için özel repository.
/// Favorileri ve varsayılan şablonları (IsDefault) sorgulamak için özel metodlar içerir.
/// </summary>
public class MediaTransformerRepository<Entity, DtoModel> : CloudSyncableVersionControlRepository<Entity, DtoModel>
    where Entity : MediaTransformerEntityBase<DtoModel>, new()
{
    public MediaTransformerRepository(string collectionName, IAuthReadOnly auth) : base(collectionName, auth)
    {
    }

    protected override void EnsureIndexes()
    {
        base.EnsureIndexes();

        // Hızlı sorgulama için IsDefault ve Favorite üzerine index ekliyoruz
        _collection.EnsureIndex(x => x.IsDefault);
        _collection.EnsureIndex(x => x.Favorite);
    }

    /// <summary>
    /// Sistemdeki ana (default) şablonu getirir.
    /// </summary>
    public Entity GetDefault()
    {
        return WithConnectionLock(() =>
        {
            // A cached non-deleted default is returned without touching the collection, so the
            // database is queried only on a cache miss.
            var cached = Cache.Find(x => x.IsDefault && !x.Deleted);
            if (cached != null) return cached;

            var result = _collection.Find(x => x.IsDefault && x.Deleted == false).FirstOrDefault();
            if (result != null) CacheEntity(result);
            return result;
        });
    }

    /// <summary>
    /// Kaydedilmiş tüm default şablonları, en son güncellenen önce olacak şekilde listeler.
    /// </summary>
    public List<Entity> GetDefaultList()
    {
        return WithConnectionLock(() =>
        {
            var result = Cache.Where(x => x.IsDefault && !x.Deleted).OrderByDescending(x => x.UpdatedTime).ToList();

            var dbResult = _collection.Find(x => x.IsDefault && x.Deleted == false).OrderByDescending(x => x.UpdatedTime)
                .ToList();
            // Cache and database rows are merged by LocalId. Example: cache holds 1 and 3,
            // database returns 1, 2, 3; only 2 is appended after the cached items, and the cached
            // copies of 1 and 3 are kept.
            var cachedIds = result.Select(x => x.LocalId).ToList();
            var missing = dbResult.Where(x => !cachedIds.Contains(x.LocalId)).OrderByDescending(x => x.UpdatedTime).ToList();
            result.AddRange(missing);
            CacheEntities(missing);

            return result;
        });
    }

    /// <summary>
    /// Kullanıcının favorilere eklediği (Favorite = true) tüm kayıtları getirir.
    /// </summary>
    public List<Entity> GetFavorites()
    {
        return WithConnectionLock(() =>
        {
            var result = Cache.Where(x => x.Favorite && !x.Deleted).OrderByDescending(x => x.UpdatedTime)
                .ToList();

            var dbResult = _collection.Find(x => x.Favorite && x.Deleted == false)
                .OrderByDescending(x => x.UpdatedTime).ToList();
            // Same LocalId merge as in GetDefaultList: cached favorites come first, then
            // database-only favorites.
            var cachedIds = result.Select(x => x.LocalId).ToList();
            var missing = dbResult.Where(x => !cachedIds.Contains(x.LocalId)).OrderByDescending(x => x.UpdatedTime)
                .ToList();
            result.AddRange(missing);
            // Caching the appended rows lets the next call return them from the cache step.
            CacheEntities(missing);

            return result;
        });
    }
}
