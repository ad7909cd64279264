/*
 * Stores media transformer result entities in a SQLite-backed repository with an in-memory cache.
 * It adds lookups by cloud id and by incomplete processing status. Reads check the cache before
 * the database and cache whatever they load. Public operations run inside WithConnectionLock, and
 * writes are refused while the sync write context is stale.
 */
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.LocalDatabaseLibrary.Repositories;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.Entities;
using GalriVio.MediaTransformersBaseLibrary.Core.Models;
using GalriVio.Client.UserDataLibrary.Services;
using GalriVio.Client.SettingsLibrary.Enums;
using System.Diagnostics;
using System.Linq.Expressions;

namespace GalriVio.Client.MediaTransformersBaseLibrary.Repositories
{
    public class MediaTransformerResultRepository<TEntity, TResultDtoModel, TGenerateRunRequest, TProcessResultCode, TInput, TDataDtoModel> : BaseRepositorySQLite<TEntity>
        where TEntity : MediaTransformerResultEntityBase<TResultDtoModel, TGenerateRunRequest, TProcessResultCode, TInput, TDataDtoModel>, new()
        where TGenerateRunRequest : MediaTransformerGenerateRunRequestBase<TInput, TDataDtoModel>, new()
    {
        /// <summary>
        /// When SyncWriteContext reports stale, this rejects the write and logs a trace line with
        /// the entity's local id. Otherwise it defers to the base rule.
        /// </summary>
        protected override bool IsWriteAllowed(TEntity item)
        {
            if (SyncWriteContext.IsStale)
            {
                Trace.WriteLine($"[SYNCWRITE] REJECT<{typeof(TEntity).Name}> localId={item.LocalId}: senkron isi surerken kullanici degisti");
                return false;
            }
            return base.IsWriteAllowed(item);
        }
        #region Events


        /// <summary>
        /// Raised by MarkAsCompleted, passing the completed entity.
        /// </summary>
        public event EventHandler<TEntity>? ResultCompleted;


        #endregion
        public MediaTransformerResultRepository(string collectionName, IAuthReadOnly auth) : base(collectionName, auth, false)
        {

        }

        /// <summary>
        /// Adds a ProcessStatus index on top of the base indexes; the not-completed query filters
        /// on that field.
        /// </summary>
        protected override void EnsureIndexes()
        {
            base.EnsureIndexes();
            _collection.EnsureIndex(x => x.ProcessStatus);
        }
        /// <summary>
        /// Returns a cached match first. Otherwise it loads the first database row with that cloud
        /// id. It returns null when no row exists or the row is marked deleted, and caches only a
        /// returned row.
        /// </summary>
        public TEntity? GetByResultCloudId(string cloudId)
        {
            return WithConnectionLock(() =>
            {
                var cached = Cache.Find(x => x.CloudId == cloudId);
                if (cached != null)
                {
                    return cached;
                }
                var fromDb = _collection.Find(x => (x.CloudId == cloudId)).FirstOrDefault();
                if (fromDb == null) return null;
                if (fromDb.Deleted) return null;
                CacheEntity(fromDb);
                return fromDb;
            });
        }


        /// <summary>
        /// Gets entities with ProcessStatus not Completed, ordered by UpdatedTime descending.
        /// Includes in-memory cached entities (RAM-first strategy).
        /// </summary>
        public List<TEntity> GetNotCompletedEntities()
        {
            return WithConnectionLock(GetNotCompletedEntitiesInner);
        }

        /// <summary>
        /// Marks and updates the entity inside the lock, then raises ResultCompleted after the lock
        /// is released, so handlers never run while the lock is held. The response always reports
        /// success and carries the entity.
        /// </summary>
        public RepositoryResponse<TEntity> MarkAsCompleted(TEntity entity)
        {
            WithConnectionLock(() =>
            {
                entity.MarkAsCompleted();
                Update(entity);
            });
            ResultCompleted?.Invoke(this, entity);
            return new RepositoryResponse<TEntity>(true) { ResponseObject = entity };
        }

        /// <summary>
        /// Does nothing when the id is unknown or the entity has no Request. Any exception from the
        /// load or the update is swallowed.
        /// </summary>
        public void UpdateInteractivePromptParameters(int localId, InteractivePromptParameters interactivePromptParameters)
        {
            WithConnectionLock(() =>
            {
                try
                {
                    var result = GetById(localId);
                    if (result?.Request == null) return;
                    result.Request.InteractivePromptParameters = interactivePromptParameters;
                    Update(result);
                }
                catch { }
            });
        }

        /// <summary>
        /// Combines cache and database. For ids present in both, the cached entry wins, and entries
        /// found only in the database are appended and cached. The result is two runs, each sorted
        /// by UpdatedTime descending, not one merged order. For example, if the cache holds ids 1
        /// and 2 and the database returns 1, 2 and 3, the list is cached 1 and 2 followed by 3,
        /// which is then cached.
        /// </summary>
        private List<TEntity> GetNotCompletedEntitiesInner()
        {
            // First, get entities from cache that match criteria
            var cachedEntities = Cache
                .Where(x => x.ProcessStatus != ProcessLocalResultStatus.Completed && !x.Deleted)
                .OrderByDescending(x => x.UpdatedTime)
                .ToList();

            // Then check database for additional entities (in case cache is incomplete)
            var dbEntities = _collection.Find(x => x.ProcessStatus != ProcessLocalResultStatus.Completed && !x.Deleted)
                .OrderByDescending(x => x.UpdatedTime)
                .ToList();

            // Merge: add DB entities that are not in cache
            var cachedIds = cachedEntities.Select(x => x.LocalId).ToList();
            var newEntities = dbEntities.Where(x => !cachedIds.Contains(x.LocalId)).OrderByDescending(x => x.UpdatedTime).ToList();

            cachedEntities.AddRange(newEntities);
            CacheEntities(newEntities);

            return cachedEntities;
        }
    }
}
