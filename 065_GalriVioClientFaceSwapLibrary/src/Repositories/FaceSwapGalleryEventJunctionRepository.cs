/*
 * Keeps the links between galleries and events in a local collection and finds them by the local
 * or cloud ids of either side, leaving out records flagged Deleted. Every lookup runs inside
 * WithConnectionLock. Each record a lookup returns is first passed to CacheEntity, so the base
 * repository's cache holds what was just read. Indexes on the four id fields are added on top of
 * the base indexes.
 */
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.FaceSwapLibrary.Models.Entities;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.UserDataLibrary.Repositories;
using GalriVio.FaceSwapLibrary.Core.Models.Dto;
using Microsoft.Extensions.Logging;

namespace GalriVio.Client.FaceSwapLibrary.Repositories
{
    public class FaceSwapGalleryEventJunctionRepository : CloudSyncableVersionControlRepository<FaceSwapGalleryEventJunctionLocalEntity, FaceSwapGalleryEventJunctionDto>
    {
        private const string CollectionName = "FaceSwapGalleryEventJunctions";
        private readonly ILogger<FaceSwapGalleryEventJunctionRepository> _logger;
        public FaceSwapGalleryEventJunctionRepository(ILogger<FaceSwapGalleryEventJunctionRepository> logger, IAuthReadOnly auth) : base(CollectionName, auth)
        {
            _logger = logger;
        }

        /// <summary>
        /// The base indexes are kept by calling the base method first, then each id field that the
        /// lookups below filter on gets its own index.
        /// </summary>
        protected override void EnsureIndexes()
        {
            base.EnsureIndexes();
            _collection.EnsureIndex(x => x.GalleryLocalId);
            _collection.EnsureIndex(x => x.EventLocalId);
            _collection.EnsureIndex(x => x.GalleryCloudId);
            _collection.EnsureIndex(x => x.EventCloudId);
        }

        /// <summary>
        /// Returns every non-deleted link for one gallery, or an empty list when it has none,
        /// caching each record before returning the list.
        /// </summary>
        internal List<Models.Entities.FaceSwapGalleryEventJunctionLocalEntity> GetListByGalleryLocalId(int galleryLocalId)
        {
            return WithConnectionLock(() =>
            {
                // Records flagged Deleted stay in the collection, so each query here must exclude
                // them itself.
                var results = _collection.Find(x => x.GalleryLocalId == galleryLocalId && !x.Deleted).ToList();

                foreach (var item in results)
                {
                    CacheEntity(item);
                }

                return results;
            });
        }

        /// <summary>
        /// Finds the junction between a gallery and a specific event.
        /// </summary>
        internal Models.Entities.FaceSwapGalleryEventJunctionLocalEntity? GetByGalleryAndEventLocalId(int galleryLocalId, int eventLocalId)
        {
            // Finds the first non-deleted record matching both ids; if several match, only the
            // first one the query yields is returned, and null means no live link exists.
            return WithConnectionLock(() =>
            {
                var cacheResults = Cache.Find(x => x.GalleryLocalId == galleryLocalId && x.EventLocalId == eventLocalId && !x.Deleted);

                var results = _collection.Find(x => x.GalleryLocalId == galleryLocalId && x.EventLocalId == eventLocalId && !x.Deleted).FirstOrDefault();

                if (results == null)
                {
                    var check = _collection.Find(x => x.GalleryLocalId == galleryLocalId && x.EventLocalId == eventLocalId).FirstOrDefault();

                    return null;
                }
                else
                {
                    // Only a found record is cached; a miss leaves the cache untouched.
                    CacheEntity(results);

                    return results;
                }
            });
        }

        /// <summary>
        /// Gets all junctions for a specific event.
        /// </summary>
        internal List<Models.Entities.FaceSwapGalleryEventJunctionLocalEntity> GetListByEventLocalId(int eventLocalId)
        {
            return WithConnectionLock(() =>
            {
                // The filter is on the event id alone, so the result spans every gallery linked to
                // that event.
                var results = _collection.Find(x => x.EventLocalId == eventLocalId && !x.Deleted).ToList();

                foreach (var item in results)
                {
                    CacheEntity(item);
                }

                return results;
            });
        }

        /// <summary>
        /// Gets all junctions except for a specific event.
        /// </summary>
        internal List<Models.Entities.FaceSwapGalleryEventJunctionLocalEntity> GetListExceptEventLocalId(int eventLocalId)
        {
            return WithConnectionLock(() =>
            {
                // The result holds links for every other event across all galleries, e.g.
                // eventLocalId 5 returns live links for events 3 and 7 of any gallery.
                var results = _collection.Find(x => x.EventLocalId != eventLocalId && !x.Deleted).ToList();

                foreach (var item in results)
                {
                    CacheEntity(item);
                }

                return results;
            });
        }

        /// <summary>
        /// This is the cloud-id counterpart of GetByGalleryAndEventLocalId, but it reports a miss
        /// as a response built with false and no ResponseObject instead of null.
        /// </summary>
        internal RepositoryResponse<Models.Entities.FaceSwapGalleryEventJunctionLocalEntity> GetByGalleryAndEventCloudId(string galleryCloudId, string eventCloudId)
        {
            return WithConnectionLock(() =>
            {
                var cacheResults = Cache.Find(x => x.GalleryCloudId == galleryCloudId && x.EventCloudId == eventCloudId && !x.Deleted);

                var results = _collection.Find(x => x.GalleryCloudId == galleryCloudId && x.EventCloudId == eventCloudId && !x.Deleted).FirstOrDefault();

                if (results == null)
                {
                    var check = _collection.Find(x => x.GalleryCloudId == galleryCloudId && x.EventCloudId == eventCloudId).FirstOrDefault();

                    return new RepositoryResponse<Models.Entities.FaceSwapGalleryEventJunctionLocalEntity>(false);
                }
                else
                {
                    CacheEntity(results);

                    // On a hit, the response is built with true and carries the cached record in
                    // ResponseObject.
                    return new RepositoryResponse<Models.Entities.FaceSwapGalleryEventJunctionLocalEntity>(true) { ResponseObject = results };
                }
            });
        }
    }
}
