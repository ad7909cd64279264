/*
 * Stores FaceSwap targets in the FaceSwapTargets collection and adds lookups by the target's image
 * local id or image cloud id. The single-item lookups check the cache first, then query the
 * collection and cache what they find, all inside WithConnectionLock. The list lookup reads the
 * collection directly. Deleted rows are excluded from every lookup.
 */
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.FaceSwapLibrary.Models.Entities;
using GalriVio.Client.MediaTransformersBaseLibrary.Repositories;
using GalriVio.FaceSwapLibrary.Core.Models.Dto;

namespace GalriVio.Client.FaceSwapLibrary.Repositories
{
    public class FaceSwapTargetRepository : MediaTransformerRepository<FaceSwapTargetLocalEntity, FaceSwapTargetDtoModel>
    {
        private const string CollectionName = "FaceSwapTargets";

        public FaceSwapTargetRepository(IAuthReadOnly auth)
            : base(CollectionName, auth)
        {
        }

        /// <summary>
        /// After the base indexes, adds indexes on both image id fields that the lookups below
        /// filter on.
        /// </summary>
        protected override void EnsureIndexes()
        {
            base.EnsureIndexes();
            _collection.EnsureIndex(x => x.ImageLocalId);
            _collection.EnsureIndex(x => x.ImageCloudId);
        }

        internal FaceSwapTargetLocalEntity? GetByImageCloudId(string imageCloudId)
        {
            // Blank ids return null before the lock is taken or the cache is touched.
            if (string.IsNullOrWhiteSpace(imageCloudId))
                return null;

            return WithConnectionLock(() =>
            {
                var cached = Cache.Find(x => x.ImageCloudId == imageCloudId && !x.Deleted);

                if (cached is not null)
                    return cached;

                // Only the first non-deleted match is returned and cached; any further rows for
                // the same image are not returned.
                var entity = _collection.Find(x => x.ImageCloudId == imageCloudId && !x.Deleted).FirstOrDefault();
                if (entity is not null)
                    CacheEntity(entity);

                return entity;
            });
        }

        /// <summary>
        /// Uses the same cache-then-collection order as the cloud id lookup, but the id value is
        /// not checked first.
        /// </summary>
        internal FaceSwapTargetLocalEntity? GetByImageLocalId(int imageLocalId)
        {
            return WithConnectionLock(() =>
            {
                var cached = Cache.Find(x => x.ImageLocalId == imageLocalId && !x.Deleted);

                if (cached is not null)
                    return cached;

                var entity = _collection.Find(x => x.ImageLocalId == imageLocalId && !x.Deleted).FirstOrDefault();
                if (entity is not null)
                    CacheEntity(entity);

                return entity;
            });
        }

        /// <summary>
        /// Bypasses the cache and caches nothing, returning every non-deleted match; a blank id
        /// gives an empty list.
        /// </summary>
        public List<FaceSwapTargetLocalEntity> GetAllByImageCloudId(string imageCloudId)
        {
            if (string.IsNullOrWhiteSpace(imageCloudId))
                return [];

            return WithConnectionLock(() =>
            {
                return _collection.Find(x => x.ImageCloudId == imageCloudId && !x.Deleted).ToList();
            });
        }
    }

}
