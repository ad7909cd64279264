/*
 * Keeps local print-result records in step with the cloud print API. Repository insert and update
 * events push the entity id onto MainQueue and force a sync, while FillLowPriorityQueue loads
 * every not-synced entity into SecondQueue as a background backlog. Each JobAsync pass drains
 * MainQueue, then takes one backlog id, and repeats until SecondQueue is empty. ProcessPrintJob
 * dispatches on CurrentSyncStatus to create, update, pull or status-fetch calls. Most failures
 * restore the previous status and re-enqueue the id on MainQueue for a later retry.
 */
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.LocalDatabaseLibrary.Repositories;
using GalriVio.Client.PrintLibrary.Models.Entities;
using GalriVio.Client.PrintLibrary.Services;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Services;
using GalriVio.PrintLibrary.Core.Models.Api;
using GalriVio.PrintLibrary.Core.Models.Dto;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace GalriVio.Client.PrintLibrary.Services
{
    public class PrintCloudSyncService : CloudSyncServiceBase
    {
        /// <summary>
        /// Print service whose Repository, DeviceIdentity, RunPullImageAsync and
        /// OnlineStationPrintEnded are the only local collaborators used here.
        /// </summary>
        private readonly PrinterServiceBase _printService;

        public PrintCloudSyncService(PrinterServiceBase printService, ILogger<PrintCloudSyncService> logger, IApiClientService apiClientService, IAuthReadOnly authService, TimeSpan? cpuSleepTime = null)
            : base(logger, apiClientService, authService, cpuSleepTime)
        {
            _printService = printService;
            // Inserts and updates share one handler, so a new record and an edited one are both
            // queued the same way.
            _printService.Repository.EntityUpdated += Repository_EntityUpdated;
            _printService.Repository.NewEntityInserted += Repository_EntityUpdated;
            // Seeds the backlog at construction so records left unsynced earlier are picked up by
            // the first pass.
            FillLowPriorityQueue();
        }

        private void Repository_EntityUpdated(object? sender, PrintResultLocalEntity e)
        {
            MainQueue.Enqueue(e.LocalId);
            // The id is enqueued before ForceSyncNow, so a pass triggered by that call can already
            // find it in MainQueue.
            ForceSyncNow();
        }

        protected override async Task JobAsync(CancellationToken stoppingToken)
        {
            // The backlog is refilled only once it has been fully consumed.
            if (SecondQueue.Count == 0)
                FillLowPriorityQueue();

            do
            {
                // The count is read once, so ids re-enqueued by failed calls during this inner
                // loop wait for the next outer iteration. For example, with 3 ids where one fails,
                // exactly 3 dequeues happen and the retried id is left for the next round.
                var count = MainQueue.Count;
                if (count > 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        if (MainQueue.TryDequeue(out int id))
                            await ProcessPrintJob(id);
                    }
                }

                // One backlog id is handled per iteration, so new MainQueue entries get served
                // between slow items. The loop ends when SecondQueue is empty, and anything left
                // in MainQueue waits for the next JobAsync.
                if (SecondQueue.TryDequeue(out int slowId))
                    await ProcessPrintJob(slowId);
            } while (SecondQueue.Count > 0);
        }

        private async Task ProcessPrintJob(int id)
        {
            var entity = _printService.Repository.GetById(id);
            // A record deleted since it was queued is dropped silently.
            if (entity is null)
                return;

            switch (entity.CurrentSyncStatus)
            {
                case SyncStatus.LocalOnly:
                    // A LocalOnly record that already has a cloud object is switched to
                    // LocalChanged and requeued, so it is sent as an update rather than created a
                    // second time.
                    if (entity.IsCloudObjectExist)
                    {
                        entity.CurrentSyncStatus = SyncStatus.LocalChanged;
                        MainQueue.Enqueue(entity.LocalId);
                        return;
                    }
                    // Syncing marks an in-flight create. If the record is still seen as Syncing
                    // later, the timeout case below recovers it.
                    entity.CurrentSyncStatus = SyncStatus.Syncing;
                    await CreateAsync(entity);
                    break;
                case SyncStatus.LocalChanged:
                    entity.CurrentSyncStatus = SyncStatus.Syncing;
                    await UpdateAsync(entity);
                    break;
                case SyncStatus.RemoteOnly:
                    entity.CurrentSyncStatus = SyncStatus.PullSyncing;
                    await PullImageAsync(entity);
                    break;
                case SyncStatus.CloudChanged:
                    await GetResultAsync(entity);
                    break;
                case SyncStatus.Syncing:
                    var t1 = entity.UpdatedTime;
                    t1 = t1.ToUniversalTime();
                    // Syncing older than one minute is treated as stuck. If UpdatedTime is 10:00
                    // UTC, nothing happens at 10:00:59, but at 10:01:01 the status is reset and
                    // the id requeued.
                    if (t1.AddMinutes(1) < DateTime.UtcNow)
                    {
                        if (entity.IsCloudObjectExist)
                            entity.CurrentSyncStatus = SyncStatus.LocalChanged;
                        else
                            entity.CurrentSyncStatus = SyncStatus.LocalOnly;
                        MainQueue.Enqueue(entity.LocalId);
                        return;
                    }
                    // A Syncing record younger than a minute is left as is and not re-enqueued
                    // here.
                    break;
                case SyncStatus.PullSyncing:
                    var t2 = entity.UpdatedTime;
                    t2 = t2.ToUniversalTime();
                    if (t2.AddMinutes(1) < DateTime.UtcNow)
                    {
                        // A stale pull is reset to RemoteOnly but is not requeued by this branch.
                        entity.CurrentSyncStatus = SyncStatus.RemoteOnly;
                    }
                    break;
            }
        }

        private async Task CreateAsync(PrintResultLocalEntity entity)
        {
            var dtoData = entity.GetDtoModel();

            // Feeding means this device sends the job to a different printer. With source A,
            // target B and this device A, the value is true. With target A, it is false.
            bool isFeeding = entity.Request is not null && entity.Request.TargetDeviceUniqueIdentifier != entity.Request.SourceDeviceUniqueIdentifier
                    && entity.Request.TargetDeviceUniqueIdentifier != _printService.DeviceIdentity.DeviceUniqueIdentifier;

            // A create needs a request and an uploaded image id, plus a printer name when feeding.
            // Otherwise the record reverts to LocalOnly and is retried on later passes.
            if (dtoData?.Request is null ||
                string.IsNullOrEmpty(dtoData.Request.ImageCloudId) ||
                (isFeeding && string.IsNullOrEmpty(dtoData.Request.PrinterName)))
            {
                entity.CurrentSyncStatus = SyncStatus.LocalOnly;
                MainQueue.Enqueue(entity.LocalId);
                return;
            }

            // A feeding job is never created remotely as Canceled. It is sent as Queued.
            if (isFeeding && dtoData is not null && dtoData.JobStatus == PrintJobStatus.Canceled)
                dtoData.JobStatus = PrintJobStatus.Queued;

            PrintResultGenerateApiRequest request = new() { PrintResultData = dtoData };
            var response = await ApiClientService.SendPostRequest<PrintResultGenerateApiRequest, PrintResultGenerateApiResponse>("print/generateresult", request);

            if (!response.Success)
            {
                entity.CurrentSyncStatus = SyncStatus.LocalOnly;
                MainQueue.Enqueue(entity.LocalId);
                return;
            }

            // Server-assigned values are applied and saved with skipChangeTracking set, then the
            // record is marked synced with the returned CloudId.
            entity.SetParameters(response.Result);
            _printService.Repository.Update(entity, skipChangeTracking: true);

            _printService.Repository.MarkAsSynced(entity.LocalId, response.Result.CloudId);

            // A feeding job is then set to CloudChanged, so when it is processed again
            // GetResultAsync follows the target device's progress.
            if (isFeeding)
            {
                entity.CurrentSyncStatus = SyncStatus.CloudChanged;
                _printService.Repository.Update(entity, skipChangeTracking: true);
            }
        }

        private async Task UpdateAsync(PrintResultLocalEntity entity)
        {
            PrintResultGenerateApiRequest request = new() { PrintResultData = entity.GetDtoModel() };
            var response = await ApiClientService.SendPostRequest<PrintResultGenerateApiRequest, PrintResultGenerateApiResponse>("print/updateresult", request);

            if (!response.Success)
            {
                entity.CurrentSyncStatus = SyncStatus.LocalChanged;
                MainQueue.Enqueue(entity.LocalId);
                return;
            }

            entity.SetParameters(response.Result);
            _printService.Repository.Update(entity, skipChangeTracking: true);

            _printService.Repository.MarkAsSynced(entity.LocalId, response.Result.CloudId);

            // This is the same feeding test as in CreateAsync, evaluated after a successful
            // update.
            if (entity.Request.TargetDeviceUniqueIdentifier != entity.Request.SourceDeviceUniqueIdentifier
                && entity.Request.TargetDeviceUniqueIdentifier != _printService.DeviceIdentity.DeviceUniqueIdentifier)
            {
                // Only a Queued result switches to CloudChanged for polling. Other statuses keep
                // whatever CurrentSyncStatus the record has after MarkAsSynced.
                if (response.Result.JobStatus == PrintJobStatus.Queued)
                {
                    entity.CurrentSyncStatus = SyncStatus.CloudChanged;
                }
                _printService.Repository.Update(entity, skipChangeTracking: true);
            }
        }

        private async Task GetResultAsync(PrintResultLocalEntity entity)
        {
            PrintResultGetApiRequest request = new() { PrintResultCloudId = entity.CloudId };
            // Fetches the current cloud state by CloudId. On failure the record stays CloudChanged
            // and is requeued.
            var response = await ApiClientService.SendPostRequest<PrintResultGetApiRequest, PrintResultGenerateApiResponse>("print/getresult", request);

            if (!response.Success)
            {
                entity.CurrentSyncStatus = SyncStatus.CloudChanged;
                MainQueue.Enqueue(entity.LocalId);
                return;
            }

            var oldJobStatus = entity.JobStatus;
            var oldExecutedUniqueId = entity.ExecutedDeviceUniqueIdentifier;

            var newJobStatus = response.Result.JobStatus;
            var newExecutedUniqueId = response.Result.ExecutedDevice?.DeviceUniqueIdentifier;

            // Printing and Failed are terminal for polling. The status, executing device and any
            // failure message are stored, and the record is marked synced. OnlineStationPrintEnded
            // is called only on failure.
            if (newJobStatus == PrintJobStatus.Printing || newJobStatus == PrintJobStatus.Failed)
            {
                entity.JobStatus = newJobStatus;
                entity.ExecutedDeviceUniqueIdentifier = newExecutedUniqueId;

                bool hasFailed = newJobStatus == PrintJobStatus.Failed;

                if (newJobStatus == PrintJobStatus.Failed)
                    entity.ErrorMessage = response.Result.Message;

                _printService.Repository.MarkAsSynced(entity, response.Result.CloudId);

                if (hasFailed)
                    _printService.OnlineStationPrintEnded(entity);
                return;
            }

            // If neither status nor executing device changed, nothing is written and the record
            // stays CloudChanged for the next poll.
            if (oldJobStatus == newJobStatus && oldExecutedUniqueId == newExecutedUniqueId)
                return;

            entity.JobStatus = newJobStatus;
            entity.ExecutedDeviceUniqueIdentifier = newExecutedUniqueId;
            // Other changes take all returned parameters and are saved without marking synced, so
            // polling continues.
            entity.SetParameters(response.Result);

            _printService.Repository.Update(entity, skipChangeTracking: true);
        }

        private async Task PullImageAsync(PrintResultLocalEntity entity)
        {
            // With no image cloud id, the record stays PullSyncing and is requeued. The
            // PullSyncing case then waits out its one-minute timeout before resetting it to
            // RemoteOnly.
            if (string.IsNullOrEmpty(entity?.Request?.ImageCloudId))
            {
                MainQueue.Enqueue(entity.LocalId);
                return;
            }

            await _printService.RunPullImageAsync(entity);
        }

        private void FillLowPriorityQueue()
        {
            // Every entity the repository reports as not synced is added by local id, whatever its
            // current status.
            foreach (var entity in _printService.Repository.GetNotSyncedEntities())
                SecondQueue.Enqueue(entity.LocalId);
        }
    }
}
