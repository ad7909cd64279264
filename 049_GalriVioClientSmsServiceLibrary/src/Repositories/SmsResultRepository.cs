/*
 * Stores SmsResultLocalEntity records in the "SmsResults" collection through BaseRepositorySQLite.
 * It adds indexes on EventLocalId and Status, which the per-event queries and the not-completed
 * scan filter on. Every query runs inside WithConnectionLock, and the rows it loads are pushed
 * into the base class's cache. Writes are refused while SyncWriteContext reports a stale context.
 * SetAsCompleted changes the entity in memory and fires its event before it upserts it.
 */
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.LocalDatabaseLibrary.Repositories;
using GalriVio.Client.SmsServiceLibrary.Models.Entities;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace GalriVio.Client.SmsServiceLibrary.Repositories
{
    public class SmsResultRepository : BaseRepositorySQLite<SmsResultLocalEntity>
    {
        private const string CollectionName = "SmsResults";

        protected override bool IsWriteAllowed(SmsResultLocalEntity item)
        {
            // This check runs before the base rule, so a stale sync context blocks the write even
            // when the base would allow it. The rejection is only traced, never thrown.
            if (GalriVio.Client.UserDataLibrary.Services.SyncWriteContext.IsStale)
            {
                Trace.WriteLine($"[SYNCWRITE] REJECT<{typeof(SmsResultLocalEntity).Name}> localId={item.LocalId}: senkron isi surerken kullanici degisti");
                return false;
            }
            return base.IsWriteAllowed(item);
        }

        public SmsResultRepository(IAuthReadOnly auth)
            : base(CollectionName, auth, false)
        {
        }

        protected override void EnsureIndexes()
        {
            base.EnsureIndexes();

            _collection.EnsureIndex(x => x.EventLocalId);
            _collection.EnsureIndex(x => x.Status);
        }

        internal List<SmsResultLocalEntity> GetNotCompletedEntities()
        {
            return WithConnectionLock(() =>
            {
                // Önce memory cache'deki kayıtları çek
                List<SmsResultLocalEntity> cachedEntities = Cache
                    .Where(x => x.Status != SmsResultLocalStatus.Completed && !x.Deleted)
                    .OrderByDescending(x => x.UpdatedTime)
                    .ToList();

                // Sonra veritabanından kalanları al
                List<SmsResultLocalEntity> dbEntities = _collection
                    .Find(x => x.Status != SmsResultLocalStatus.Completed && !x.Deleted)
                    .OrderByDescending(x => x.UpdatedTime)
                    .ToList();

                // Cached instances win over their database copies: a database row is added only if
                // its LocalId is not in the cached list. For example, if the cache holds ids 3 and
                // 5 and the database returns 3, 5 and 8, only 8 is appended and cached. The result
                // is two runs, each sorted by UpdatedTime descending, with the cached run first,
                // not one fully ordered list.
                List<int> cachedIds = cachedEntities.Select(x => x.LocalId).ToList();
                List<SmsResultLocalEntity> newEntities = dbEntities
                    .Where(x => !cachedIds.Contains(x.LocalId))
                    .OrderByDescending(x => x.UpdatedTime)
                    .ToList();

                cachedEntities.AddRange(newEntities);
                CacheEntities(newEntities); // Yeni olanları cache'e ekle

                return cachedEntities;
            });
        }

        internal SmsResultLocalEntity SetAsCompleted(SmsResultLocalEntity entity)
        {
            // The status change and the SmsCompleted handlers happen before Upsert, so the
            // handlers run even if IsWriteAllowed then rejects the write. The caller gets whatever
            // object Upsert reports.
            entity.SetAsCompleted();
            return Upsert(entity).ResponseObject;
        }

        public List<SmsResultLocalEntity> GetSmsByEventLocalId(int eventLocalId)
        {
            return WithConnectionLock(() =>
            {
                List<SmsResultLocalEntity> results = _collection
                    .Find(x => x.EventLocalId == eventLocalId && !x.Deleted)
                    .ToList();

                // Unlike GetNotCompletedEntities, this query reads straight from the database
                // without consulting the cache first, and then caches each row.
                foreach (SmsResultLocalEntity result in results)
                {
                    CacheEntity(result);
                }

                return results;
            });
        }

        public long CountByEventId(int eventLocalId, bool includeFailedResults = false)
        {
            return WithConnectionLock(() =>
            {
                // With includeFailedResults, every non-deleted row of the event counts, whatever
                // its status. Otherwise only Completed rows count.
                if (includeFailedResults)
                {
                    return _collection
                        .LongCount(x => x.EventLocalId == eventLocalId && !x.Deleted);
                }

                return _collection
                    .LongCount(x => x.EventLocalId == eventLocalId && x.Status == SmsResultLocalStatus.Completed && !x.Deleted);
            });
        }

        public List<SmsResultLocalEntity> GetListByEventLocalId(int eventLocalId)
        {
            return WithConnectionLock(() =>
            {
                List<SmsResultLocalEntity> results = _collection
                    .Find(x => x.EventLocalId == eventLocalId && !x.Deleted)
                    .ToList();

                foreach (SmsResultLocalEntity result in results)
                {
                    CacheEntity(result);
                }

                return results;
            });
        }
    }
}
