/*
 * Keeps local capture device records in step with the cloud inventory. Local creates and updates
 * both go through one upsert POST. On success the repository stores the returned cloud id and
 * marks the entity synced; otherwise a failure context goes to the base class's OnSyncFailure. At
 * login the full device list is fetched and merged by unique id. Unknown devices are inserted as
 * synced. Known devices are overwritten only when the server timestamp is not older, and
 * conflicted rows and newer unsent local edits are left alone.
 */
using GalriVio.CaptureLibrary.Core.Models.Api;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.Models.Entities;
using GalriVio.Client.CaptureLibrary.Repositories;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Repositories;
using GalriVio.Client.UserDataLibrary.Services;
using Microsoft.Extensions.Logging;
using System.Diagnostics;

namespace GalriVio.Client.CaptureLibrary.Services;

public class CaptureDeviceCloudSyncService : BaseEntityCloudSyncService<CaptureDeviceEntity>
{
    private readonly CaptureDeviceRepository _repository;

    /// <summary>
    /// Hands the base class the typed repository through its generic CloudSyncableRepository type;
    /// it returns the _repository field.
    /// </summary>
    protected override CloudSyncableRepository<CaptureDeviceEntity> EntityRepository => _repository;

    public CaptureDeviceCloudSyncService(
        CaptureDeviceRepository repository,
        ILogger<CaptureDeviceCloudSyncService> logger,
        IApiClientService apiClientService,
        GalriVio.Client.CommonLibrary.Interfaces.IAuthReadOnly authService) : base(logger, apiClientService, authService)
    {
        _repository = repository;
        // _repository is assigned first, so EntityRepository already returns a non-null repository
        // for anything InitializeEntitySync reads.
        InitializeEntitySync();
    }

    /// <summary>
    /// Create and update share one upsert endpoint, so the server decides whether the device is
    /// new.
    /// </summary>
    protected override Task CreateCloudAsync(CaptureDeviceEntity entity)
    {
        return UpsertAsync(entity);
    }

    protected override Task UpdateCloudAsync(CaptureDeviceEntity entity)
    {
        return UpsertAsync(entity);
    }

    private async Task UpsertAsync(CaptureDeviceEntity entity)
    {
        try
        {
            // The request carries the entity's DTO from GetDtoModel, and the response is expected
            // to echo the device with its cloud id.
            var result = await ApiClientService.SendPostRequest<CaptureDeviceSyncRequest, CaptureDeviceSyncResponse>(
                "/capture/device/upsert",
                new CaptureDeviceSyncRequest() { Device = entity.GetDtoModel() });

            // Success needs all three checks to pass: the Success flag, a device and a non-empty
            // CloudId. A successful reply with no cloud id is therefore reported as a failure.
            if (result.Success && result.Device != null && !string.IsNullOrEmpty(result.Device.CloudId))
            {
                // Cihaz CloudId'sini localde güncelle ve senkronize edildi olarak işaretle.
                EntityRepository.MarkAsSynced(entity, result.Device.CloudId);
            }
            else
            {
                // A status code of 0 is passed as null, so no HTTP status is reported in that
                // case. The result code and server message are included.
                OnSyncFailure(BuildSyncErrorContext(entity, "Upsert", result.StatusCode != 0 ? result.StatusCode : null, result.ResultCode.ToString(), result.Message));
            }
        }
        catch (Exception ex)
        {
            // Exceptions are reported with only their message; no status or result code is
            // available.
            OnSyncFailure(BuildSyncErrorContext(entity, "Upsert", null, null, null, ex.Message));
        }
    }

    /// <summary>
    /// Runs at login and pulls every cloud device. The outer catch makes any request or repository
    /// error end the merge silently, and records handled before the error stay applied.
    /// </summary>
    protected override async Task OnLoginInitAsync()
    {
        // Giriş anında bulut envanteri senkronize edilir.
        try
        {
            var response = await ApiClientService.SendPostRequest<CaptureDeviceListResponse>("/capture/device/getall");
            // A failed or empty response leaves all local records untouched.
            if(!response.Success || response.Devices == null)
            {
                // getall isteği başarısız, senkronize edilecek bir şey yok.
                return;
            }
            foreach (var item in response.Devices)
            {
                // Null items or items without a unique id are skipped, because the unique id is
                // the lookup key for local matching.
                if(item == null || string.IsNullOrEmpty(item.UniqueId))
                {
                    continue;
                }
                var existingDevice = _repository.GetByUniqueId(item.UniqueId);
                if (existingDevice == null)
                {
                    // Yeni cihaz kaydı.
                    var newDevice = new CaptureDeviceEntity();
                    // Server parameters are copied first. CloudId and status are then set by hand,
                    // because UpdateParameters is not relied on for them.
                    newDevice.UpdateParameters(item);
                    Trace.WriteLine($"[CAMDEFAULT] {DateTime.UtcNow:HH:mm:ss.fff} SUNUCUDAN kamera kaydi geldi: uid='{item.UniqueId}' rot={newDevice.Rotation} mirror={newDevice.PreviewMirror} cloudId={item.CloudId}");
                    newDevice.CloudId = item.CloudId;
                    newDevice.CurrentSyncStatus = SyncStatus.Synced;
                    var insertedEntry = _repository.Insert(newDevice);
                    // If Insert returns no entry or no response object, the in-memory entity is
                    // used instead for the follow-up update.
                    var insertedDevice = insertedEntry?.ResponseObject ?? newDevice;
                    // The server's timestamp replaces the local one after insert, so later merges
                    // compare like with like.
                    insertedDevice.UpdatedTime = item.ServerUpdatedAtUtc;
                    insertedDevice.CurrentSyncStatus = SyncStatus.Synced;
                    _repository.Update(insertedDevice, true);
                }
                else if (existingDevice.CurrentSyncStatus != SyncStatus.ConflictDetected)
                {
                    // Var olan cihaz. Gönderilmemiş yerel değişiklik daha yeniyse üzerine yazılmaz.
                    if (existingDevice.CurrentSyncStatus == SyncStatus.LocalOnly ||
                        existingDevice.CurrentSyncStatus == SyncStatus.LocalChanged)
                    {
                        // Unsent local edits win only when strictly newer. For example, local
                        // UpdatedTime 10:05 and server 10:00 skips the item, so the edit stays
                        // queued for upload. With equal times the server copy is applied.
                        if (existingDevice.UpdatedTime > item.ServerUpdatedAtUtc)
                        {
                            continue;
                        }
                    }
                    // Reached by Synced rows too. For example, Synced local 10:05 and server 10:00
                    // leaves the row unchanged. Rows in ConflictDetected never reach this point.
                    if (item.ServerUpdatedAtUtc >= existingDevice.UpdatedTime)
                    {
                        // Bulut kaydı daha yeni; yerel kayıt güncellenir ve Synced olarak işaretlenir.
                        existingDevice.UpdateParameters(item);
                        existingDevice.CloudId = item.CloudId;
                        existingDevice.UpdatedTime = item.ServerUpdatedAtUtc;
                        existingDevice.CurrentSyncStatus = SyncStatus.Synced;
                        _repository.Update(existingDevice, true);
                    }
                }

            }
        }
        catch
        {
            // İstek başarısız; senkronize edilecek bir şey yok.
        }
    }
}
