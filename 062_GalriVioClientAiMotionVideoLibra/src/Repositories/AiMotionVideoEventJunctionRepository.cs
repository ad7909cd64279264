/*
 * Stores and looks up the link rows that tie AI motion videos to events, on top of a
 * cloud-syncable, version-controlled base repository. Lookups go by the local integer ids or the
 * cloud string ids of either side. Every query runs inside WithConnectionLock, leaves out rows
 * whose Deleted flag is set, and passes each row it returns to CacheEntity. EnsureIndexes adds an
 * index for each of the four id fields that these queries filter on.
 */
using GalriVio.AiMotionVideoLibrary.Core.Models.Dto;
using GalriVio.Client.AiMotionVideoLibrary.Models.Entities;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.UserDataLibrary.Repositories;
using Microsoft.Extensions.Logging;

namespace GalriVio.Client.AiMotionVideoLibrary.Repositories
{
    public class AiMotionVideoEventJunctionRepository : CloudSyncableVersionControlRepository<AiMotionVideoEventJunctionLocalEntity, AiMotionVideoEventJunctionDto>
    {
        /// <summary>
        /// The base constructor receives this name, so every query in this class reads and writes
        /// only that collection.
        /// </summary>
        private const string CollectionName = "AiMotionVideoEventJunctions";
        private readonly ILogger<AiMotionVideoEventJunctionRepository> _logger;

        public AiMotionVideoEventJunctionRepository(ILogger<AiMotionVideoEventJunctionRepository> logger, IAuthReadOnly auth
        ) : base(CollectionName, auth)
        {
            _logger = logger;
        }

        /// <summary>
        /// The base indexes are built first, and then one index is added for each id field that a
        /// lookup below filters on.
        /// </summary>
        protected override void EnsureIndexes()
        {
            base.EnsureIndexes();
            this._collection.EnsureIndex(x => x.AiMotionVideoLocalId);
            this._collection.EnsureIndex(x => x.EventLocalId);
            this._collection.EnsureIndex(x => x.AiMotionVideoCloudId);
            this._collection.EnsureIndex(x => x.EventCloudId);
        }

        /// <summary>
        /// The effectLocalId argument is matched against AiMotionVideoLocalId. An id with no live
        /// junctions gives an empty list, not null.
        /// </summary>
        internal List<AiMotionVideoEventJunctionLocalEntity> GetListByAiMotionVideoLocalId(int effectLocalId)
            => WithConnectionLock(() =>
            {
                var list = this._collection.Find(x => x.AiMotionVideoLocalId == effectLocalId && !x.Deleted).ToList();
                foreach (var item in list)
                    CacheEntity(item);
                return list;
            });

        /// <summary>
        /// Both ids must match the same row. The returned row comes from the collection query, and
        /// null means no live row links the pair.
        /// </summary>
        internal AiMotionVideoEventJunctionLocalEntity? GetByAiMotionVideoAndEventLocalId(int effectLocalId, int eventLocalId)
            => WithConnectionLock(() =>
            {
                var item = Cache.Find(x => x.AiMotionVideoLocalId == effectLocalId && x.EventLocalId == eventLocalId && !x.Deleted);
                item = _collection.Find(x => x.AiMotionVideoLocalId == effectLocalId && x.EventLocalId == eventLocalId && !x.Deleted).FirstOrDefault();
                if (item == null)
                {
                    _collection.Find(x => x.AiMotionVideoLocalId == effectLocalId && x.EventLocalId == eventLocalId).FirstOrDefault();
                    return null;
                }
                CacheEntity(item);
                return item;
            });

        /// <summary>
        /// No live row for the cloud-id pair gives success false with no ResponseObject. A match
        /// gives success true with the row set as ResponseObject.
        /// </summary>
        internal RepositoryResponse<AiMotionVideoEventJunctionLocalEntity?> GetByAiMotionVideoAndEventCloudId(string motionCloudId, string eventCloudId)
            => WithConnectionLock(() =>
            {
                var item = Cache.Find(x => x.AiMotionVideoCloudId == motionCloudId && x.EventCloudId == eventCloudId && !x.Deleted);
                item = _collection.Find(x => x.AiMotionVideoCloudId == motionCloudId && x.EventCloudId == eventCloudId && !x.Deleted).FirstOrDefault();
                if (item == null)
                {
                    var justIncase = _collection.Find(x => x.AiMotionVideoCloudId == motionCloudId && x.EventCloudId == eventCloudId).FirstOrDefault();
                    return new RepositoryResponse<AiMotionVideoEventJunctionLocalEntity?>(success: false);
                }
                CacheEntity(item);
                return new RepositoryResponse<AiMotionVideoEventJunctionLocalEntity?>(success: true) { ResponseObject = item };
            });

        internal List<AiMotionVideoEventJunctionLocalEntity> GetListByEventLocalId(int eventLocalId)
            => WithConnectionLock(() =>
            {
                var list = this._collection.Find(x => x.EventLocalId == eventLocalId && !x.Deleted).ToList();
                foreach (var item in list)
                    CacheEntity(item);
                return list;
            });

        /// <summary>
        /// Every live junction whose event differs is returned and cached. An eventLocalId that has
        /// no junctions yields all live rows.
        /// </summary>
        internal List<AiMotionVideoEventJunctionLocalEntity> GetListExceptEventLocalId(int eventLocalId)
            => WithConnectionLock(() =>
            {
                var list = this._collection.Find(x => x.EventLocalId != eventLocalId && !x.Deleted).ToList();
                foreach (var item in list)
                    CacheEntity(item);
                return list;
            });
    }
}
