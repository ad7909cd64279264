/*
 * Keeps local audio records in step with the cloud service by working through two queues of local
 * IDs from CloudSyncServiceBase: MainQueue holds high-priority and retry work, and SecondQueue
 * holds the background backlog. The constructor seeds MainQueue with every not-synced record, and
 * repository insert and update events add more IDs. Each JobAsync pass loads each record and
 * branches on its sync status. Local-only records are matched by hash and size and uploaded if
 * absent, cloud-only records are pulled and downloaded, and locally changed records are posted as
 * updates. Most failed steps reset the status and push the ID back onto MainQueue.
 */
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.ApiClientLibrary.Models;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.AudioProcessorLibrary.Models.Entities;
using GalriVio.Client.AudioProcessorLibrary.Repositories;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Services;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Api.Audio;
using GalriVio.UserDataLibrary.Core.Models.Api.File;
using GalriVio.UserDataLibrary.Core.Models.Api.Media;
using GalriVio.Client.FileManagementLibrary.Helpers;
using Microsoft.Extensions.Logging;
using System.Diagnostics;

namespace GalriVio.Client.AudioProcessorLibrary.Services;

public partial class AudioCloudSyncService : CloudSyncServiceBase
{
    private readonly AudioFileRepository _audioRepository;
    private readonly AudioProcessorLocalService _audioProcessorLocalService;
    private readonly IHttpClientFactory _httpClientFactory;
    /// <summary>
    /// Holds the record ProcessAudio last loaded; the helper methods take a parameter with the same
    /// name, which hides this field inside them.
    /// </summary>
    private AudioLocalEntity currentAudioEntity;
    private DateTime _chunkedUnavailableUntilUtc = DateTime.MinValue;
    private static readonly TimeSpan ChunkedRecheckInterval = TimeSpan.FromMinutes(5);


    /// <summary>
    /// Raised with the cloud ID after PullAudio deletes a local record because the server answered
    /// AudioNotFound, so subscribers can clean up anything tied to that cloud object.
    /// </summary>
    public event Action<string>? AudioRemoteDeleted;

    public AudioCloudSyncService(ILogger<AudioCloudSyncService> logger, IApiClientService apiClientService, AudioFileRepository audioRepository, AudioProcessorLocalService audioProcessorLocalService, IAuthReadOnly authService, IHttpClientFactory httpClientFactory) : base(logger, apiClientService, authService)
    {
        _audioRepository = audioRepository;
        _audioProcessorLocalService = audioProcessorLocalService;
        _httpClientFactory = httpClientFactory;

        // Insert and update both route to the same handler, so any change to a record queues its
        // ID again and triggers an immediate sync.
        _audioRepository.NewEntityInserted += _audioRepository_NewEntityInserted;
        _audioRepository.EntityUpdated += _audioRepository_NewEntityInserted;

        // The startup backlog goes to MainQueue whatever its HighPriority flag, so it runs before
        // low-priority work.
        foreach (var audio in _audioRepository.GetNotSyncedEntities())
        {
            MainQueue.Enqueue(audio.LocalId);
        }
    }

    protected override async Task JobAsync(CancellationToken stoppingToken)
    {
        // The backlog is refilled from the repository only once SecondQueue has fully drained.
        if (SecondQueue.Count == 0)
        {
            FillLowPriorityQueue();
        }

        do
        {
            // The count is read once so that IDs re-enqueued during processing wait for the next
            // pass instead of being retried within this one. For example, with 3 IDs queued and
            // one failing, all 3 are processed, and the failed one runs on the next iteration
            // after one SecondQueue item.
            var mainQueueSize = MainQueue.Count;
            if (mainQueueSize > 0)
            {
                for (int i = 0; i < mainQueueSize; i++)
                {
                    if (MainQueue.TryDequeue(out int id))
                    {
                        await ProcessAudio(id, stoppingToken);
                    }
                }
            }


            // Only one low-priority item is taken per pass, so MainQueue is serviced between
            // backlog items. The loop ends when SecondQueue is empty, even if MainQueue still
            // holds re-queued IDs.
            if (SecondQueue.TryDequeue(out int id2))
            {
                await ProcessAudio(id2, stoppingToken);

            }

        } while (SecondQueue.Count > 0);
    }

    private async Task ProcessAudio(int id, CancellationToken stoppingToken)
    {
        currentAudioEntity = _audioRepository.GetById(id);
        // The ID may point to a record deleted after it was queued; such an ID is dropped.
        if (currentAudioEntity is null)
        {
            return;
        }

        switch (currentAudioEntity.CurrentSyncStatus)
        {
            case SyncStatus.LocalOnly:
                // Empty-content guard: entries with an empty hash or zero size
                // are skipped and kept retryable.
                if (string.IsNullOrEmpty(currentAudioEntity.LocalSha256Hash) || currentAudioEntity.LocalOriginalFileSizeBytes <= 0)
                {
                    _logger.LogWarning(
                        "Audio {Id} has empty hash or zero size — skipping sync (Hash='{Hash}', Size={Size}). Re-import required.",
                        id,
                        currentAudioEntity.LocalSha256Hash ?? "<null>",
                        currentAudioEntity.LocalOriginalFileSizeBytes);
                    currentAudioEntity.CurrentSyncStatus = SyncStatus.LocalOnly;
                    break;
                }

                currentAudioEntity.CurrentSyncStatus = SyncStatus.Syncing;
                // Before uploading, the server is asked whether content with the same hash and
                // size already exists; if it does, the record is linked to that cloud ID without
                // transferring the file.
                var checkAudio = await CheckRemoteAudioExist(currentAudioEntity);
                if (checkAudio.Success)
                {
                    if (checkAudio.IsExist)
                    {
                        _audioRepository.MarkAsSynced(id, checkAudio.Audio.CloudId);
                        break;
                    }
                }
                else
                {
                    // Payment Required waits 5 seconds before re-queuing, which slows repeated
                    // attempts while the account cannot upload.
                    if (checkAudio.StatusCode == System.Net.HttpStatusCode.PaymentRequired)
                    {
                        _logger.LogWarning("Remote audio check: Payment Required — credits/subscription exhausted; 5s backoff.");
                        await Task.Delay(TimeSpan.FromSeconds(5), stoppingToken);
                        currentAudioEntity.CurrentSyncStatus = SyncStatus.LocalOnly;
                        MainQueue.Enqueue(id);
                        break;
                    }
                    _logger.LogWarning("Error checking remote audio; will retry: {Message}", checkAudio.Message);
                    currentAudioEntity.CurrentSyncStatus = SyncStatus.LocalOnly;
                    // Only failures with ResultCode None are re-queued, and CheckRemoteAudioExist
                    // returns None when its request throws; failures carrying a server result code
                    // stay LocalOnly without being queued again.
                    if (checkAudio.ResultCode == UserDataResultCode.None)
                    {
                        MainQueue.Enqueue(id);
                    }
                    break;
                }

                // Reached only when the check succeeded and no matching remote audio exists.
                await UploadAudio(currentAudioEntity);
                break;
            case SyncStatus.RemoteOnly:
                currentAudioEntity.CurrentSyncStatus = SyncStatus.PullSyncing;
                await PullAudio(currentAudioEntity);

                break;
            case SyncStatus.LocalChanged:
                currentAudioEntity.CurrentSyncStatus = SyncStatus.Syncing;
                await UpdateAudio(currentAudioEntity);

                break;
            // The remaining statuses do no work here, and the ID simply leaves the queue.
            case SyncStatus.Syncing:
                break;
            case SyncStatus.PullSyncing:
                break;
            case SyncStatus.CloudChanged:
                break;
            case SyncStatus.ConflictDetected:
                break;
            case SyncStatus.CloudDeleted:
                break;
            case SyncStatus.Synced:
                break;
            case SyncStatus.SyncFailed:
                break;
        }
    }

    private async Task UpdateAudio(AudioLocalEntity currentAudioEntity)
    {
        // An update needs an existing cloud object; without one the method returns and leaves the
        // status as the caller set it.
        if (!currentAudioEntity.IsCloudObjectExist)
        {
            return;
        }

        var request = new SyncAudioRequest()
        {
            AudioData = currentAudioEntity.GetDtoModel()
        };

        try
        {
            var response = await ApiClientService.SendPostRequest<SyncAudioRequest, SyncAudioResponse>("/userdata/updateaudio", request);
            // A failed response and an exception both restore LocalChanged and re-queue the ID, so
            // the update is tried again on a later pass.
            if (!response.Success)
            {
                currentAudioEntity.CurrentSyncStatus = SyncStatus.LocalChanged;
                MainQueue.Enqueue(currentAudioEntity.LocalId);
                return;
            }

            _audioRepository.MarkAsSynced(currentAudioEntity.LocalId, response.Audio.CloudId);
        }
        catch
        {
            currentAudioEntity.CurrentSyncStatus = SyncStatus.LocalChanged;
            MainQueue.Enqueue(currentAudioEntity.LocalId);
        }
    }

    private async Task PullAudio(AudioLocalEntity currentAudioEntity)
    {
        PullAudioResponse response;
        try
        {
            response = await ApiClientService.SendPostRequest<PullMediaRequest, PullAudioResponse>("/userdata/pullaudio", new PullMediaRequest()
            {
                CloudId = currentAudioEntity.CloudId
            });
        }
        catch
        {
            MainQueue.Enqueue(currentAudioEntity.LocalId);
            currentAudioEntity.CurrentSyncStatus = SyncStatus.RemoteOnly;
            return;
        }

        if (!response.Success)
        {
            if (response.ResultCode == UserDataResultCode.AudioNotFound)
            {
                // The cloud ID is read before Delete so it can still be passed to
                // AudioRemoteDeleted.
                var cascadeCloudId = currentAudioEntity.CloudId;
                _audioRepository.Delete(currentAudioEntity);

                if (!string.IsNullOrEmpty(cascadeCloudId))
                {
                    _logger.LogInformation("[OrphanCleanup] AudioNotFound → cascade cleanup for CloudId={CloudId}", cascadeCloudId);
                    // Handler exceptions are logged and swallowed, so a subscriber cannot abort
                    // the sync loop.
                    try { AudioRemoteDeleted?.Invoke(cascadeCloudId); }
                    catch (Exception ex) { _logger.LogError(ex, "[OrphanCleanup] AudioRemoteDeleted handler hata, CloudId={CloudId}", cascadeCloudId); }
                }
                return;
            }

            MainQueue.Enqueue(currentAudioEntity.LocalId);
            _logger.LogError("Failed to pull audio. CloudId: {CloudId}, Error: {Error}", currentAudioEntity.CloudId, response.Message);
            currentAudioEntity.CurrentSyncStatus = SyncStatus.RemoteOnly;
            return;
        }

        // A successful response with no audio also removes the local record, but without raising
        // AudioRemoteDeleted.
        if (response.Audio == null)
        {
            _audioRepository.Delete(currentAudioEntity);
            return;
        }

        // Remote metadata is saved with status PullSyncing before the download, so the download
        // below works from the metadata just received.
        currentAudioEntity.UpdateParameters(response.Audio);
        currentAudioEntity.CurrentSyncStatus = SyncStatus.PullSyncing;
        _audioRepository.Update(currentAudioEntity, skipChangeTracking: true);

        try
        {
            // The larger of the two size fields sets the timeout, so a record with one size at
            // zero still gets a timeout scaled to the other; sizes 0 and 5000000 give pullBytes
            // 5000000.
            var pullBytes = Math.Max(currentAudioEntity.FileBytesSize, currentAudioEntity.LocalOriginalFileSizeBytes);
            var pullTimeout = DownloadTimeouts.ForBytes(pullBytes, DownloadTimeouts.LargeMediaMaxSeconds);
            var outcome = await ApiClientService.DownloadBytesAsync(currentAudioEntity.RemoteUrl, timeoutSeconds: pullTimeout);
            if (!outcome.Success)
            {
                AudioDiag($"pull FAILED kind={outcome.FailureKind} size={pullBytes}B timeout={pullTimeout}s localId={currentAudioEntity.LocalId} -> siranin sonuna");
                MainQueue.Enqueue(currentAudioEntity.LocalId);
                currentAudioEntity.CurrentSyncStatus = SyncStatus.RemoteOnly;
                return;
            }
            // Null data counts as empty, and an empty or unprocessable download deletes the local
            // record instead of retrying.
            var downloadedAudio = outcome.Data ?? [];
            if (downloadedAudio.Length == 0)
            {
                _audioRepository.Delete(currentAudioEntity);
                return;
            }

            var localAudioEntityResponse = _audioProcessorLocalService.GenerateAudioFromData(downloadedAudio);
            if (!localAudioEntityResponse.Success)
            {
                _audioRepository.Delete(currentAudioEntity);
                return;
            }

            currentAudioEntity.UpdateParameters(localAudioEntityResponse.Audio);
            currentAudioEntity.LocalPath = localAudioEntityResponse.Audio.LocalPath;
            // An empty generated name keeps the file name received from the server.
            if (!string.IsNullOrEmpty(localAudioEntityResponse.Audio.FileName))
            {
                currentAudioEntity.FileName = localAudioEntityResponse.Audio.FileName;
            }

            _audioRepository.Update(currentAudioEntity, skipChangeTracking: true);
            _audioRepository.MarkAsSynced(currentAudioEntity, currentAudioEntity.CloudId);
        }
        catch (HttpRequestException)
        {
            // Network errors, timeouts and any other exception all restore RemoteOnly and re-queue
            // the ID for another pull.
            MainQueue.Enqueue(currentAudioEntity.LocalId);
            currentAudioEntity.CurrentSyncStatus = SyncStatus.RemoteOnly;
        }
        catch (TaskCanceledException)
        {
            MainQueue.Enqueue(currentAudioEntity.LocalId);
            currentAudioEntity.CurrentSyncStatus = SyncStatus.RemoteOnly;
        }
        catch
        {
            MainQueue.Enqueue(currentAudioEntity.LocalId);
            currentAudioEntity.CurrentSyncStatus = SyncStatus.RemoteOnly;
        }
    }

    /// <summary>
    /// Writes sync diagnostics to System.Diagnostics.Trace with a fixed prefix, apart from the
    /// injected logger.
    /// </summary>
    private static void AudioDiag(string message)
    {
        System.Diagnostics.Trace.WriteLine("[AUDCHUNK] " + message);
    }

    // Transient failures: keep the entry and retry later.
    private static bool Unreachable(FailureKind kind) => kind is FailureKind.Timeout or FailureKind.ServerRejected or FailureKind.NoNetwork or FailureKind.Cancelled or FailureKind.NotAuthenticated;

    /// <summary>
    /// Resets the record to LocalOnly and puts it back on MainQueue; unlike AudioFailPermanently,
    /// it does not persist the change through the repository.
    /// </summary>
    private void AudioRetryLater(AudioLocalEntity e, string reason)
    {
        AudioDiag($"retry localId={e.LocalId}: {reason}");
        e.CurrentSyncStatus = SyncStatus.LocalOnly;
        MainQueue.Enqueue(e.LocalId);
    }

    /// <summary>
    /// Stores the error on the record and persists it through the repository, but does not re-queue
    /// it.
    /// </summary>
    private void AudioFailPermanently(AudioLocalEntity e, string error)
    {
        AudioDiag($"FAILED localId={e.LocalId} {error}");
        e.SetErrorCloudSyncStatus(error);
        _audioRepository.Update(e, true);
    }

    private async Task UploadAudio(AudioLocalEntity currentAudioEntity)
    {
        try
        {
            var response = await UploadChunkedAsync(currentAudioEntity);
            // A null result returns without marking the record synced or changing its status here.
            if (response is null)
            {
                return;
            }
            _audioRepository.MarkAsSynced(currentAudioEntity.LocalId, response.Audio.CloudId);
            AudioDiag($"uploaded localId={currentAudioEntity.LocalId} cloudId={response.Audio.CloudId}");
        }
        catch (OperationCanceledException)
        {
            // Cancellation (e.g. on shutdown) is not an error; leave the entry for a later sync.
            currentAudioEntity.CurrentSyncStatus = SyncStatus.LocalOnly;
        }
        catch (Exception ex)
        {
            // Any other exception re-queues the record as LocalOnly through AudioRetryLater.
            // TaskCanceledException derives from OperationCanceledException, so it is caught by
            // the branch above and is not re-queued.
            AudioRetryLater(currentAudioEntity, ex.GetType().Name + " " + ex.Message);
        }
    }

    private async Task<CheckAudioResponse> CheckRemoteAudioExist(AudioLocalEntity currentAudioEntity)
    {
        // Existence is matched by original size and SHA-256 hash, not by file name.
        var request = new CheckFileRequest()
        {
            LocalFileSizeBytes = currentAudioEntity.LocalOriginalFileSizeBytes,
            LocalSha256Hash = currentAudioEntity.LocalSha256Hash,
        };
        try
        {
            var response = await ApiClientService.SendPostRequest<CheckFileRequest, CheckAudioResponse>("/userdata/checkaudio", request);
            return response;
        }
        catch (Exception ex)
        {
            // A thrown exception becomes a failed response with ResultCode None, which
            // ProcessAudio treats as retryable.
            return new CheckAudioResponse(UserDataResultCode.None, false)
            {
                Message = "Error checking remote video: " + ex.Message
            };
        }
    }

    private void FillLowPriorityQueue()
    {
        var list = _audioProcessorLocalService.Repository.GetNotSyncedEntities();
        foreach (var audio in list)
        {
            // A record stuck in Syncing without a cloud object is reset to LocalOnly, persisted
            // and moved to MainQueue with an immediate sync. The loop then stops, so later records
            // are not queued until the next refill, and at most one such record is recovered per
            // refill.
            if (audio.CurrentSyncStatus == SyncStatus.Syncing && !audio.IsCloudObjectExist)
            {
                audio.CurrentSyncStatus = SyncStatus.LocalOnly;
                _audioProcessorLocalService.Repository.Update(audio, true);
                MainQueue.Enqueue(audio.LocalId);
                ForceSyncNow();
                break;
            }

            SecondQueue.Enqueue(audio.LocalId);
        }
    }

    private void _audioRepository_NewEntityInserted(object? sender, AudioLocalEntity e)
    {
        // HighPriority records go to MainQueue and all others join the backlog; ForceSyncNow runs
        // in both cases.
        if (e.HighPriority)
            MainQueue.Enqueue(e.LocalId);
        else
            SecondQueue.Enqueue(e.LocalId);
        ForceSyncNow();
    }
}
