/*
 * Stores and looks up the junction records that link templates to events, in a local collection
 * named by a fixed string and handed to a cloud-syncable, version-controlled base repository. Each
 * lookup runs its query inside WithConnectionLock and passes every entity it returns to
 * CacheEntity before handing it back. The local-id lookups leave out records flagged Deleted.
 */
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.TemplateManagementLibrary.Models.Entities;
using GalriVio.Client.UserDataLibrary.Repositories;
using GalriVio.TemplateManagementLibrary.Core.Models.Dto;

namespace GalriVio.Client.TemplateManagementLibrary.Repositories
{
    public class TemplateEventJunctionRepository : CloudSyncableVersionControlRepository<TemplateEventJunctionLocalEntity, TemplateEventJunctionDto>
    {
        /// <summary>
        /// Static because the constructor initializer passes it to the base constructor, where
        /// instance members cannot be referenced.
        /// </summary>
        private static string CollectionName = "TemplateEventJunctionsV3";
        public TemplateEventJunctionRepository(IAuthReadOnly auth) : base(CollectionName, auth) { }

        /// <summary>
        /// Calls the base first so its indexes are kept, then indexes the four id fields that the
        /// lookups below filter on.
        /// </summary>
        protected override void EnsureIndexes()
        {
            base.EnsureIndexes();
            _collection.EnsureIndex(x => x.EventLocalId);
            _collection.EnsureIndex(x => x.TemplateLocalId);
            _collection.EnsureIndex(x => x.TemplateCloudId);
            _collection.EnsureIndex(x => x.EventCloudId);
        }

        // returns all junctions linked to the given event
        internal List<TemplateEventJunctionLocalEntity> GetListByEventLocalId(int eventLocalId) => WithConnectionLock(() =>
        {
            // ToList runs inside the locked lambda, so the query finishes before the lock is
            // released.
            var list = _collection.Find(x => x.EventLocalId == eventLocalId && !x.Deleted).ToList();

            foreach (var entity in list)
                CacheEntity(entity);
            return list;
        });

        /// <summary>
        /// Same as the event lookup, keyed by template instead.
        /// </summary>
        internal List<TemplateEventJunctionLocalEntity> GetListByTemplateLocalId(int templateLocalId) => WithConnectionLock(() =>
        {
            var list = _collection.Find(x => x.TemplateLocalId == templateLocalId && !x.Deleted).ToList();

            foreach (var entity in list)
                CacheEntity(entity);
            return list;
        });

        /// <summary>
        /// Returns the first non-deleted junction for the template and event pair, or null when
        /// there is none; a match is cached before it is returned.
        /// </summary>
        internal TemplateEventJunctionLocalEntity? GetByTemplateAndEventLocalId(int templateLocalId, int eventLocalId) => WithConnectionLock(() =>
        {
            var cached = Cache.Find(x => x.TemplateLocalId == templateLocalId && x.EventLocalId == eventLocalId && !x.Deleted);
            var entity = _collection.Find(x => x.TemplateLocalId == templateLocalId && x.EventLocalId == eventLocalId && !x.Deleted).FirstOrDefault();

            if (entity == null)
            {
                _collection.Find(x => x.TemplateLocalId == templateLocalId && x.EventLocalId == eventLocalId).FirstOrDefault();
                return null;
            }

            CacheEntity(entity);
            return entity;
        });

        /// <summary>
        /// The response flag is false with no object when nothing matches, and true with
        /// ResponseObject set to the cached entity otherwise.
        /// </summary>
        internal RepositoryResponse<TemplateEventJunctionLocalEntity> GetByTemplateAndEventCloudId(
            string templateCloudId,
            string eventCloudId) => WithConnectionLock(() =>
            {
                var cached = Cache.Find(x => x.TemplateCloudId == templateCloudId && x.EventCloudId == eventCloudId);
                var entity = _collection.Find(x => x.TemplateCloudId == templateCloudId && x.EventCloudId == eventCloudId).FirstOrDefault();

                if (entity == null)
                {
                    _collection.Find(x => x.TemplateCloudId == templateCloudId && x.EventCloudId == eventCloudId).FirstOrDefault();
                    return new RepositoryResponse<TemplateEventJunctionLocalEntity>(false);
                }

                CacheEntity(entity);
                return new RepositoryResponse<TemplateEventJunctionLocalEntity>(true) { ResponseObject = entity };
            });


    }
}
