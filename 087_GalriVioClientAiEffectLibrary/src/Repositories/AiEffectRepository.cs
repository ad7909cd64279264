/*
 * Stores AI effect entities in the "AiEffects" collection through the shared media transformer
 * repository, and adds one index and two lookups by image reference. Both lookups run under the
 * connection lock and skip entities marked deleted.
 */
using GalriVio.AiEffectLibrary.Core.Models.Dto;
using GalriVio.Client.AiEffectLibrary.Models.Entities;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.MediaTransformersBaseLibrary.Repositories;
using System.Linq.Expressions;

namespace GalriVio.Client.AiEffectLibrary.Repositories;

public class AiEffectRepository : MediaTransformerRepository<AiEffectLocalEntity, AiEffectDtoModel>
{
    private const string CollectionName = "AiEffects";

    public AiEffectRepository(IAuthReadOnly auth) : base(CollectionName, auth)
    {

    }

    /// <summary>
    /// The extra CoverImageLocalId index backs the database query in GetByImageLocalId.
    /// </summary>
    protected override void EnsureIndexes()
    {
        base.EnsureIndexes();

        _collection.EnsureIndex(x => x.CoverImageLocalId);
    }

    /// <summary>
    /// Checks the in-memory cache first, then the collection, and caches any database hit so the
    /// next call is served from memory; returns null when neither has a match.
    /// </summary>
    internal AiEffectLocalEntity GetByImageLocalId(int imageLocalId)
    {
        return WithConnectionLock(() =>
        {
            var entity = Cache.Find(x => x.CoverImageLocalId == imageLocalId && !x.Deleted);
            if (entity is not null)
                return entity;

            entity = _collection.Find(x => x.CoverImageLocalId == imageLocalId && !x.Deleted).FirstOrDefault();
            if (entity is not null)
                CacheEntity(entity);

            return entity;
        });
    }

    /// <summary>
    /// Matches effects that use the cloud id as custom background, cover, last test input or last
    /// test result. A null or empty id returns an empty list without touching the database.
    /// </summary>
    public List<AiEffectLocalEntity> GetByAnyImageCloudIdRef(string imageCloudId)
    {
        if (string.IsNullOrEmpty(imageCloudId))
            return new List<AiEffectLocalEntity>();

        return WithConnectionLock(() =>
            _collection.Find(x =>
                (x.CustomBackgroundImageCloudId == imageCloudId ||
                 x.CoverImageCloudId == imageCloudId ||
                 x.LastTestInputImageCloudId == imageCloudId ||
                 x.LastTestResultImageCloudId == imageCloudId)
                && !x.Deleted).ToList());
    }
}
