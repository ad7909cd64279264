/*
 * Keeps print results in the LiteDB collection "PrintResults" through a cloud-syncable base
 * repository, adding lookups and counts by session, event and job status. Each list query runs its
 * read inside WithConnectionLock and passes every returned entity to CacheEntity before returning
 * the list. Successful inserts and job-status updates raise PrintsMutated; the image-info update
 * does not. GetJobsToPrint selects queued, undeleted jobs aimed at one device whose sync status is
 * Synced or LocalOnly.
 */
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.PrintLibrary.Models.Entities;
using GalriVio.Client.UserDataLibrary.Repositories;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.CommonLibrary.Interfaces;
using LiteDB;
using System;
using System.Collections.Generic;
using System.Linq;
using GalriVio.PrintLibrary.Core.Models.Dto;

namespace GalriVio.Client.PrintLibrary.Repositories
{
    public class PrintResultRepository(IAuthReadOnly auth) : CloudSyncableRepository<PrintResultLocalEntity>(CollectionName, auth)
    {
        private const string CollectionName = "PrintResults";

        /// <summary>
        /// Raised with no arguments after a successful insert or job-status update, so listeners
        /// must re-query to learn what changed.
        /// </summary>
        public event Action? PrintsMutated;

        /// <summary>
        /// Adds indexes on the three fields the queries below filter by, after whatever indexes the
        /// base class creates.
        /// </summary>
        protected override void EnsureIndexes()
        {
            base.EnsureIndexes();
            _collection.EnsureIndex(x => x.SessionLocalId);
            _collection.EnsureIndex(x => x.EventLocalId);
            _collection.EnsureIndex(x => x.JobStatus);
        }

        public override RepositoryResponse<PrintResultLocalEntity> Insert(PrintResultLocalEntity item)
        {
            var result = base.Insert(item);
            // The event fires only when the base insert reports success, so a failed write sends
            // no notification.
            if (result.Success) PrintsMutated?.Invoke();
            return result;
        }

        public List<PrintResultLocalEntity> GetPrintsBySessionLocalId(int sessionLocalId)
        {
            return WithConnectionLock(() =>
            {
                // Soft-deleted records (Deleted set) are left out of the result.
                var results = _collection.Find(x => x.SessionLocalId == sessionLocalId && !x.Deleted).ToList();
                foreach (PrintResultLocalEntity entity in results)
                {
                    CacheEntity(entity);
                }

                return results;
            });
        }

        public List<PrintResultLocalEntity> GetPrintsByEventLocalId(int eventLocalId)
        {
            return WithConnectionLock(() =>
            {
                List<PrintResultLocalEntity> results = _collection.Find(x => x.EventLocalId == eventLocalId && !x.Deleted)
                    .ToList();
                foreach (PrintResultLocalEntity entity in results)
                {
                    CacheEntity(entity);
                }

                return results;
            });
        }

        public RepositoryResponse<PrintResultLocalEntity> UpdatePrintJobStatus(int entityLocalId,
            PrintJobStatus newStatus, string? deviceUniqueIdentifier = null, string? printerName = null)
        {
            // Passes a null errorMessage, so this overload leaves any stored ErrorMessage as it
            // was.
            return UpdatePrintJobStatus(entityLocalId, newStatus, deviceUniqueIdentifier, printerName, null);
        }

        public RepositoryResponse<PrintResultLocalEntity> UpdatePrintJobStatus(int entityLocalId,
            PrintJobStatus newStatus, string? deviceUniqueIdentifier, string? printerName, string? errorMessage)
        {
            PrintResultLocalEntity? entity = GetById(entityLocalId);
            if (entity == null)
            {
                return new RepositoryResponse<PrintResultLocalEntity>(false);
            }

            // Job status, device id, printer name and PrintTime are all overwritten on every call;
            // passing null for the device id or printer name clears a previously stored value.
            entity.JobStatus = newStatus;
            entity.ExecutedDeviceUniqueIdentifier = deviceUniqueIdentifier;
            entity.ExecutedPrinterName = printerName;
            entity.PrintTime = DateTime.UtcNow;
            if (errorMessage != null)
            {
                // Keeps at most 500 characters: a 620-character message is stored as its first
                // 500.
                entity.ErrorMessage = errorMessage.Length > 500 ? errorMessage.Substring(0, 500) : errorMessage;
            }

            RepositoryResponse<PrintResultLocalEntity> result = Update(entity);
            // As with Insert, listeners are notified only after the update succeeds.
            if (result.Success) PrintsMutated?.Invoke();
            return result;
        }

        public List<PrintResultLocalEntity> GetJobsToPrint(string? myDeviceId)
        {
            return WithConnectionLock(() =>
            {
                // Only jobs whose target identifier equals myDeviceId match, and records in any
                // sync status other than Synced or LocalOnly are skipped until their status
                // changes.
                var results = _collection.Find(x =>
                        x.JobStatus == PrintJobStatus.Queued && x.Request.TargetDeviceUniqueIdentifier == myDeviceId &&
                        (x.CurrentSyncStatus == SyncStatus.Synced || x.CurrentSyncStatus == SyncStatus.LocalOnly) &&
                        !x.Deleted)
                    .ToList();
                foreach (PrintResultLocalEntity entity in results)
                {
                    CacheEntity(entity);
                }

                return results;
            });
        }

        /// <summary>
        /// Updates only the image-related database information for a PrintResultLocalEntity.
        /// </summary>
        /// <remarks>Use this method to update just the image reference properties of an existing result. Other properties of the PrintResultLocalEntity are not persisted by this operation.</remarks>
        /// <param name="entityRef">The PrintResultLocalEntity containing the updated image information. This entity must have a valid LocalId corresponding to an existing record.</param>
        /// <returns>A RepositoryResponse containing the updated PrintResultLocalEntity if the update succeeds; otherwise, a response indicating failure.</returns>
        public RepositoryResponse<PrintResultLocalEntity> UpdateImageDbInfo(PrintResultLocalEntity entityRef)
        {
            PrintResultLocalEntity? entity = GetById(entityRef.LocalId);
            if (entity == null)
            {
                return new RepositoryResponse<PrintResultLocalEntity>(false);
            }

            // Only some information in database may have changed
            entity.RelatedImageLocalId = entityRef.RelatedImageLocalId;
            // Only these two fields are copied from entityRef; any other changes on it are not
            // saved, and PrintsMutated is not raised.
            entity.Request.ImageCloudId = entityRef.Request.ImageCloudId;

            return Update(entity);
        }

        internal long CountBySessionId(int sessionLocalId, bool includeFailedResults = false)
        {
            // Failed jobs are excluded unless includeFailedResults is true.
            return WithConnectionLock(() =>
                _collection.LongCount(p =>
                    p.SessionLocalId == sessionLocalId && (includeFailedResults || p.JobStatus != PrintJobStatus.Failed)));
        }

        internal long CountByEventId(int eventLocalId, bool includeTestPrints = false, bool includeFailedResults = false)
        {
            // Results with SessionLocalId of zero or less count only when includeTestPrints is
            // set. Example: three successful session prints, one with SessionLocalId 0, and one
            // failed session print give 3 by default, 4 with includeTestPrints, and 5 with both
            // flags.
            return WithConnectionLock(() =>
                _collection.LongCount(p => p.EventLocalId == eventLocalId && (p.SessionLocalId > 0 || includeTestPrints) &&
                    (includeFailedResults || p.JobStatus != PrintJobStatus.Failed)));
        }
    }
}
