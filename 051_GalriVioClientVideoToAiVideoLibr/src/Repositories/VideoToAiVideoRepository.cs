/*
 * Stores video-to-AI-video entries on top of the shared media transformer repository and adds
 * lookups by cover media. The local-id lookup reads the cache before the collection, while the
 * cloud-id lookup always queries the collection and caches nothing.
 */
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.VideoToAiVideoLibrary.Core.Models.Dto;
using GalriVio.Client.MediaTransformersBaseLibrary.Repositories;
using GalriVio.Client.VideoToAiVideoLibrary.Models.Entities;

namespace GalriVio.Client.VideoToAiVideoLibrary.Repositories;

public class VideoToAiVideoRepository : MediaTransformerRepository<VideoToAiVideoLocalEntity, VideoToAiVideoDtoModel>
{
    private const string CollectionName = "VideoToAiVideos";

    public VideoToAiVideoRepository(IAuthReadOnly auth)
        : base(CollectionName, auth)
    {
    }

    protected override void EnsureIndexes()
    {
        base.EnsureIndexes();
        _collection.EnsureIndex(x => x.CoverMediaLocalId);
    }

    /// <summary>
    /// Returns one non-deleted entry whose cover media has this local id, or null when there is
    /// none.
    /// </summary>
    internal VideoToAiVideoLocalEntity? GetByCoverMediaLocalId(int mediaLocalId)
    {
        return WithConnectionLock(() =>
        {
            // A cache hit is returned as it is, with no database read; only a miss falls through
            // to the collection, and a found record is then cached.
            var cached = Cache.Find(x => x.CoverMediaLocalId == mediaLocalId && !x.Deleted);
            if (cached != null) return cached;
            var result = _collection.Find(x => x.CoverMediaLocalId == mediaLocalId && !x.Deleted).FirstOrDefault();
            if (result != null) CacheEntity(result);
            return result;
        });
    }

    public List<VideoToAiVideoLocalEntity> GetByCoverMediaCloudId(string mediaCloudId)
    {
        // A null or empty cloud id returns an empty list at once, without taking the connection
        // lock.
        if (string.IsNullOrEmpty(mediaCloudId)) return [];
        return WithConnectionLock(() =>
        {
            var results = _collection.Find(x => x.CoverMediaCloudId == mediaCloudId && !x.Deleted).ToList();
            return results;
        });
    }
}
