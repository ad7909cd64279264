/*
 * Uploads capture results from the capture service's repository to the cloud, passing 500 ms to
 * the base class. Repository insert and update events push the local id onto the main queue and
 * force a run. A run refills the low-priority queue with all not-synced entities when that queue
 * is empty. It then drains the main-queue items present at that moment and takes one low-priority
 * item, repeating while low-priority items remain. Each entity is dispatched by sync status:
 * LocalOnly creates, LocalChanged updates, and Syncing rows older than a minute are reset.
 * Failures put the id back on the main queue.
 */
using GalriVio.CaptureLibrary.Core.Models.Api;
using GalriVio.CaptureLibrary.Core.Models.Dto;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.Models.Entities;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Services;
using Microsoft.Extensions.Logging;

namespace GalriVio.Client.CaptureLibrary.Services;

/// <summary>
/// Çekim sonuçlarını buluta senkronize eder. Değişen kayıtlar ana kuyruğa,
/// senkronize edilmemiş kayıtlar düşük öncelikli kuyruğa alınır.
/// </summary>
public class CaptureResultCloudSyncService : CloudSyncServiceBase
{
    private readonly ICaptureService _captureService;

    //-Constructor-//
    public CaptureResultCloudSyncService(
        ICaptureService captureService,
        ILogger<CaptureResultCloudSyncService> logger,
        IApiClientService apiClientService,
        IAuthReadOnly authService) : base(logger, apiClientService, authService, TimeSpan.FromMilliseconds(500))
    {
        _captureService = captureService;

        // Inserts and updates share one handler. Either way the id is queued and a sync is forced.
        _captureService.CaptureResultRepository.EntityUpdated += CaptureResultRepository_EntityUpdated;
        _captureService.CaptureResultRepository.NewEntityInserted += CaptureResultRepository_EntityUpdated;
    }

    private void CaptureResultRepository_EntityUpdated(object? sender, CaptureResultEntity e)
    {
        // Queues only the id. ProcessEntity re-reads the row, so the latest stored state is what
        // gets sent.
        MainQueue.Enqueue(e.LocalId);
        ForceSyncNow();
    }

    protected override async Task JobAsync(CancellationToken stoppingToken)
    {
        if (SecondQueue.Count == 0)
        {
            // The refill happens only when the queue is empty, so ids are not queued twice by
            // repeated runs.
            FillLowPriorityQueue();
        }

        do
        {
            // The count is taken once, so ids re-enqueued by failures during this pass wait for
            // the next loop iteration rather than extending the for loop.
            int mainQueueCount = MainQueue.Count;
            if (mainQueueCount > 0)
            {
                for (int i = 0; i < mainQueueCount; i++)
                {
                    if (MainQueue.TryDequeue(out int entityId))
                    {
                        await ProcessEntity(entityId);
                    }
                }
            }

            // One low-priority item per iteration keeps fresh changes ahead of the backlog. If the
            // queue is empty the body still runs once.
            if (SecondQueue.TryDequeue(out int secondLocalId))
            {
                await ProcessEntity(secondLocalId);
            }
        }
        while (SecondQueue.Count > 0);
    }

    private async Task ProcessEntity(int id)
    {
        // Missing or soft-deleted rows are dropped without any server call.
        var entity = _captureService.CaptureResultRepository.GetById(id);
        if (entity == null || entity.Deleted)
        {
            return;
        }
        switch (entity.CurrentSyncStatus)
        {
            case SyncStatus.LocalOnly:
                // Status is set to Syncing on the entity object before the call.
                entity.CurrentSyncStatus = SyncStatus.Syncing;
                await CreateAsync(entity);
                break;
            case SyncStatus.LocalChanged:
                entity.CurrentSyncStatus = SyncStatus.Syncing;
                await UpdateAsync(entity);
                break;
            // A row left in Syncing is treated as stalled once its UpdatedTime is more than a
            // minute old. For example, updated at 10:00 UTC and checked at 10:01:30, it is reset.
            case SyncStatus.Syncing:
                //işlem tamamlanmamış, her 1 dakikada bir state'i not synced'e çek
                var cacheDbTime = entity.UpdatedTime;
                // ToUniversalTime leaves a Utc kind unchanged and treats Unspecified as local
                // time.
                cacheDbTime = cacheDbTime.ToUniversalTime();
                if (cacheDbTime.AddMinutes(1) < DateTime.UtcNow)
                {
                    // Rows that already have a cloud object go back to LocalChanged for an update;
                    // the others go back to LocalOnly for a create.
                    if (entity.IsCloudObjectExist)
                    {
                        _captureService.CaptureResultRepository.UpdateSyncStatus(entity.LocalId, SyncStatus.LocalChanged);
                    }
                    else
                    {
                        _captureService.CaptureResultRepository.UpdateSyncStatus(entity.LocalId, SyncStatus.LocalOnly);
                    }
                    // Forces another run so the reset row is picked up without waiting.
                    ForceSyncNow();
                }
                break;
            // These states need no upload and are left as they are.
            case SyncStatus.Synced:
            case SyncStatus.CloudDeleted:
            case SyncStatus.ConflictDetected:
            case SyncStatus.ServerVarianceApplied:
            case SyncStatus.ServerRejectedField:
            case SyncStatus.InvalidSyncRow:
                break;
        }
    }

    private async Task UpdateAsync(CaptureResultEntity entity)
    {
        try
        {
            var request = new CaptureResultSyncRequest()
            {
                Capture = entity.GetDtoModel()
            };

            //Send data to server
            CaptureResultSyncResponse? response = await ApiClientService.SendPostRequest<CaptureResultSyncRequest, CaptureResultSyncResponse>("/capture/update", request, 25);

            if (response.Success == false)
            {
                // When the server no longer has the capture, the cloud id is cleared and the row
                // is saved as LocalOnly. It is then requeued, so the next pass runs a create.
                if (response.ResultCode == CaptureResultCode.CaptureNotFound)
                {
                    //bulutta kayıt bulunamadı; cloud kimliği atılıp yeniden oluşturma akışına verilir.
                    entity.CloudId = null;
                    entity.CurrentSyncStatus = SyncStatus.LocalOnly;
                    MainQueue.Enqueue(entity.LocalId);
                    _captureService.CaptureResultRepository.Update(entity, true);
                    return;
                }
                // Other failures set LocalChanged both in memory and in the repository, and
                // requeue the id so the update is retried.
                entity.CurrentSyncStatus = SyncStatus.LocalChanged;
                _captureService.CaptureResultRepository.UpdateSyncStatus(entity.LocalId, SyncStatus.LocalChanged);
                MainQueue.Enqueue(entity.LocalId);
                return;
            }
            // A successful response is expected to carry the capture; the null-forgiving operator
            // assumes it.
            _captureService.CaptureResultRepository.MarkAsSynced(entity.LocalId, response.Capture!.CloudId);
        }
        catch (Exception ex)
        {
            // Exceptions are handled like a server failure: LocalChanged is set and the id is
            // requeued.
            entity.CurrentSyncStatus = SyncStatus.LocalChanged;
            MainQueue.Enqueue(entity.LocalId);
            _captureService.CaptureResultRepository.UpdateSyncStatus(entity.LocalId, SyncStatus.LocalChanged);
        }
    }

    private async Task CreateAsync(CaptureResultEntity entity)
    {
        try
        {
            var request = new CaptureResultSyncRequest()
            {
                Capture = entity.GetDtoModel(),
            };

            //Send data to server; yanıtta cloudId doner
            CaptureResultSyncResponse? response = await ApiClientService.SendPostRequest<CaptureResultSyncRequest, CaptureResultSyncResponse>("/capture/create", request);

            if (response.Success == false)
            {
                // A failed create resets the in-memory status to LocalOnly and requeues the id; no
                // repository write happens here.
                entity.CurrentSyncStatus = SyncStatus.LocalOnly;
                MainQueue.Enqueue(entity.LocalId);
                return;
            }
            // On success the capture service records the returned cloud id, unlike updates, which
            // call the repository directly.
            _captureService.MarkAsSynced(entity.LocalId, response.Capture!.CloudId);
        }
        catch (Exception ex)
        {
            entity.CurrentSyncStatus = SyncStatus.LocalOnly;
            MainQueue.Enqueue(entity.LocalId);
        }
    }

    private void FillLowPriorityQueue()
    {
        // Every not-synced row is queued as low-priority work for this and following passes.
        List<CaptureResultEntity> unsyncedEntities = _captureService.CaptureResultRepository.GetNotSyncedEntities();
        foreach (CaptureResultEntity entity in unsyncedEntities)
        {
            SecondQueue.Enqueue(entity.LocalId);
        }
    }
}
