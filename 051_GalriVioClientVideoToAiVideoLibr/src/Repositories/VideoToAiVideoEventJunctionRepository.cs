/*
 * Stores and looks up the junction records that link a video-to-AI-video entry to an event, using
 * either side's local id or cloud id. Every lookup runs inside WithConnectionLock, skips records
 * whose Deleted flag is set, and hands each record it returns to CacheEntity. The four indexes
 * added in EnsureIndexes match the four id fields these queries filter on.
 */
using Microsoft.Extensions.Logging;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.VideoToAiVideoLibrary.Core.Models.Dto;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.LocalDatabaseLibrary.Repositories;
using GalriVio.Client.UserDataLibrary.Repositories;
using GalriVio.Client.VideoToAiVideoLibrary.Models.Entities;

namespace GalriVio.Client.VideoToAiVideoLibrary.Repositories;

public class VideoToAiVideoEventJunctionRepository : CloudSyncableVersionControlRepository<VideoToAiVideoEventJunctionLocalEntity, VideoToAiVideoEventJunctionDto>
{
    private const string CollectionName = "VideoToAiVideoEventJunctions";
    private readonly ILogger<VideoToAiVideoEventJunctionRepository> _logger;

    public VideoToAiVideoEventJunctionRepository(
        ILogger<VideoToAiVideoEventJunctionRepository> logger,
        IAuthReadOnly auth)
        : base(CollectionName, auth)
    {
        _logger = logger;
    }

    /// <summary>
    /// Base indexes are created first; the four added here cover each id field that the lookups
    /// below filter on.
    /// </summary>
    protected override void EnsureIndexes()
    {
        base.EnsureIndexes();
        _collection.EnsureIndex(x => x.VideoToAiVideoLocalId);
        _collection.EnsureIndex(x => x.EventLocalId);
        _collection.EnsureIndex(x => x.VideoToAiVideoCloudId);
        _collection.EnsureIndex(x => x.EventCloudId);
    }

    /// <summary>
    /// Returns every non-deleted junction for one video-to-AI-video entry, or an empty list when
    /// there are none; the parameter name effectLocalId holds that entry's local id.
    /// </summary>
    internal List<VideoToAiVideoEventJunctionLocalEntity> GetListByVideoToAiVideoLocalId(int effectLocalId)
    {
        return WithConnectionLock(() =>
        {
            var results = _collection.Find(x => x.VideoToAiVideoLocalId == effectLocalId && !x.Deleted).ToList();
            foreach (var result in results)
            {
                CacheEntity(result);
            }
            return results;
        });
    }

    /// <summary>
    /// Returns only the first non-deleted match, or null when no live junction joins the pair; a
    /// found record is cached before it is returned.
    /// </summary>
    internal VideoToAiVideoEventJunctionLocalEntity? GetByVideoToAiVideoAndEventLocalId(int effectLocalId, int eventLocalId)
    {
        return WithConnectionLock(() =>
        {
            var result = _collection.Find(x => x.VideoToAiVideoLocalId == effectLocalId && x.EventLocalId == eventLocalId && !x.Deleted).FirstOrDefault();
            if (result == null) return null;
            CacheEntity(result);
            return result;
        });
    }

    /// <summary>
    /// Unlike the local-id lookup, a miss here is reported as a RepositoryResponse built with false
    /// and no ResponseObject, and a hit carries the cached record in ResponseObject.
    /// </summary>
    internal RepositoryResponse<VideoToAiVideoEventJunctionLocalEntity> GetByVideoToAiVideoAndEventCloudId(string videoCloudId, string eventCloudId)
    {
        return WithConnectionLock(() =>
        {
            var result = _collection.Find(x => x.VideoToAiVideoCloudId == videoCloudId && x.EventCloudId == eventCloudId && !x.Deleted).FirstOrDefault();
            if (result == null) return new RepositoryResponse<VideoToAiVideoEventJunctionLocalEntity>(false);
            CacheEntity(result);
            return new RepositoryResponse<VideoToAiVideoEventJunctionLocalEntity>(true) { ResponseObject = result };
        });
    }

    /// <summary>
    /// Returns every non-deleted junction that points at the given event, whatever
    /// video-to-AI-video entry it belongs to.
    /// </summary>
    internal List<VideoToAiVideoEventJunctionLocalEntity> GetListByEventLocalId(int eventLocalId)
    {
        return WithConnectionLock(() =>
        {
            var results = _collection.Find(x => x.EventLocalId == eventLocalId && !x.Deleted).ToList();
            foreach (var result in results)
            {
                CacheEntity(result);
            }
            return results;
        });
    }

    /// <summary>
    /// Returns every non-deleted junction whose event differs from the one given; for example, with
    /// eventLocalId 5, junctions for events 3 and 7 are returned and those for event 5 are not.
    /// </summary>
    internal List<VideoToAiVideoEventJunctionLocalEntity> GetListExceptEventLocalId(int eventLocalId)
    {
        return WithConnectionLock(() =>
        {
            var results = _collection.Find(x => x.EventLocalId != eventLocalId && !x.Deleted).ToList();
            foreach (var result in results)
            {
                CacheEntity(result);
            }
            return results;
        });
    }
}
