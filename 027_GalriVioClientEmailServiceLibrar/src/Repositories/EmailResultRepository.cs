/*
 * SQLite repository for email results, kept in the "EmailResults" collection. It blocks writes
 * when the sync write context is stale and indexes EventLocalId and Status for its per-event and
 * pending queries. Every query runs under the connection lock and adds what it reads to the cache.
 */
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.EmailServiceLibrary.Models.Entities;
using GalriVio.Client.LocalDatabaseLibrary.Repositories;
using GalriVio.Client.UserDataLibrary.Services;
using System.Diagnostics;

namespace GalriVio.Client.EmailServiceLibrary.Repositories
{
    public class EmailResultRepository(IAuthReadOnly auth) : BaseRepositorySQLite<EmailResultLocalEntity>(CollectionName, auth, false)
    {
        private const string CollectionName = "EmailResults";

        /// <summary>
        /// Rejects the write while SyncWriteContext reports a stale context, logging the local id;
        /// otherwise the base rule decides.
        /// </summary>
        protected override bool IsWriteAllowed(EmailResultLocalEntity item)
        {
            if (SyncWriteContext.IsStale)
            {
                Trace.WriteLine($"[SYNCWRITE] REJECT<{typeof(EmailResultLocalEntity).Name}> localId={item.LocalId}: " +
                               $"senkron isi surerken kullanici degisti");
                return false;
            }
            return base.IsWriteAllowed(item);
        }

        protected override void EnsureIndexes()
        {
            base.EnsureIndexes();
            // These indexes serve the EventLocalId and Status filters used in the queries below.
            _collection.EnsureIndex(x => x.EventLocalId);
            _collection.EnsureIndex(x => x.Status);
        }

        /// <summary>
        /// Merges pending entries from the cache and the collection, and the cached copy wins
        /// whenever both hold the same LocalId.
        /// </summary>
        internal List<EmailResultLocalEntity> GetNotCompletedEntities()
        {
            return WithConnectionLock(() =>
            {
                var unidentifiedResults = Cache.Where(x => x.Status != EmailResultLocalStatus.Completed && !x.Deleted).OrderByDescending(x => x.UpdatedTime).ToList();

                var results = _collection.Find(x => x.Status != EmailResultLocalStatus.Completed && !x.Deleted).OrderByDescending(x => x.UpdatedTime).ToList();

                var cachedIds = unidentifiedResults.Select(x => x.LocalId).ToList();

                var uncachedItems = results.Where(x => !cachedIds.Contains(x.LocalId)).OrderByDescending(x => x.UpdatedTime).ToList();

                // Uncached items are appended after the cached ones, so the list is not sorted as
                // a whole: a cached item updated at 10 comes before an uncached one updated at 20.
                unidentifiedResults.AddRange(uncachedItems);

                // Caches the rows read from the database so the next call finds them in the cache.
                CacheEntities(uncachedItems);
                return unidentifiedResults;
            });
        }

        internal EmailResultLocalEntity SetAsCompleted(EmailResultLocalEntity entity)
        {
            // The completion event fires before Upsert persists the entity, so handlers run before
            // it is saved.
            entity.SetAsCompleted();
            return Upsert(entity).ResponseObject;
        }

        public List<EmailResultLocalEntity> GetEmailsByEventLocalId(int eventLocalId)
        {
            return WithConnectionLock(() =>
            {
                // Reads from the collection instead of the cache, then refreshes the cache with
                // each row it finds.
                var results = _collection.Find(x => x.EventLocalId == eventLocalId && !x.Deleted).ToList();

                foreach (var item in results)
                {
                    CacheEntity(item);
                }

                return results;
            });
        }

        public long CountByEventId(int eventLocalId, bool includeFailedResults = false)
        {
            return WithConnectionLock(() =>
            {
                // When true, counts every non-deleted result for the event, whatever its status;
                // the default counts only Completed ones.
                if (includeFailedResults)
                {
                    return _collection.LongCount(x => x.EventLocalId == eventLocalId && !x.Deleted);
                }
                else
                {
                    return _collection.LongCount(x => x.EventLocalId == eventLocalId && x.Status == EmailResultLocalStatus.Completed && !x.Deleted);
                }
            });
        }

        public List<EmailResultLocalEntity> GetListByEventLocalId(int eventLocalId)
        {
            return WithConnectionLock(() =>
            {
                // Queries the collection directly and caches each non-deleted match for the event.
                var results = _collection.Find(x => x.EventLocalId == eventLocalId && !x.Deleted).ToList();

                foreach (var item in results)
                {
                    CacheEntity(item);
                }

                return results;
            });
        }
    }
}
