/*
 * Stores AI motion video entities locally in the "AiMotionVideos" collection and adds an index on
 * the cover media local id. Both lookups run under the base connection lock and skip deleted
 * entities. The local-id lookup tries the cache before the collection and caches a hit, while the
 * cloud-id lookup always reads the collection.
 */
using GalriVio.AiMotionVideoLibrary.Core.Models.Dto;
using GalriVio.Client.AiMotionVideoLibrary.Models.Entities;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.MediaTransformersBaseLibrary.Repositories;

namespace GalriVio.Client.AiMotionVideoLibrary.Repositories;

public class AiMotionVideoRepository : MediaTransformerRepository<AiMotionVideoLocalEntity, AiMotionVideoDtoModel>
{
    private const string CollectionName = "AiMotionVideos";

    public AiMotionVideoRepository(IAuthReadOnly auth)
        : base(CollectionName, auth)
    {
    }

    protected override void EnsureIndexes()
    {
        base.EnsureIndexes();
        _collection.EnsureIndex(x => x.CoverMediaLocalId);
    }

    internal AiMotionVideoLocalEntity? GetByImageLocalId(int imageLocalId)
    {
        return WithConnectionLock(() =>
        {
            // The cache is checked first. Only on a miss does the indexed collection query run,
            // and any entity it finds is then cached for later calls.
            var cached = Cache.Find(x => x.CoverMediaLocalId == imageLocalId && !x.Deleted);

            if (cached != null)
            {
                return cached;
            }

            var entity = _collection
                .Find(x => x.CoverMediaLocalId == imageLocalId && !x.Deleted)
                .FirstOrDefault();

            if (entity != null)
            {
                CacheEntity(entity);
            }

            return entity;
        });
    }

    /// <summary>Gets AI motion videos that reference a specific cover media cloud ID.</summary>
    public List<AiMotionVideoLocalEntity> GetByCoverMediaCloudId(string mediaCloudId)
    {
        // A null or empty id returns an empty list without taking the lock.
        if (string.IsNullOrEmpty(mediaCloudId)) return [];
        return WithConnectionLock(() =>
            _collection.Find(x => x.CoverMediaCloudId == mediaCloudId && !x.Deleted).ToList());
    }
}
