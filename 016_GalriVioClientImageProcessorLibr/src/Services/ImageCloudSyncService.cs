/*
 * Moves images between the local store and the cloud in both directions: it uploads local images,
 * sends metadata updates, and downloads images that exist only remotely. Work items are local ids
 * held in three queues: a guest-waiting queue, a main queue for high-priority items and a second
 * queue for everything else. JobAsync drains these queues in that priority order. Each id goes to
 * ProcessImage, which picks upload, update or pull from the record's sync status. The concurrent
 * dictionaries hold in-memory state: duplicate-queue guards, retry counters and timestamps. They
 * are shared by the worker loop, repository events and the timer tasks started by
 * SchedulePullRetry. Every network step records the tenant epoch before its await and checks it
 * afterwards, so a result is dropped if the tenant changed while the call was running.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using GalriVio.BaseClassLibrary.Core.Responses;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.ApiClientLibrary.Models;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.Helpers;
using GalriVio.Client.ImageProcessorLibrary.Models;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Repositories;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Services;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Api.File;
using GalriVio.UserDataLibrary.Core.Models.Api.Image;
using GalriVio.UserDataLibrary.Core.Models.Api.Media;
using GalriVio.UserDataLibrary.Core.Models.Api.Upload;
using Microsoft.Extensions.Logging;

namespace GalriVio.Client.ImageProcessorLibrary.Services;

public partial class ImageCloudSyncService : CloudSyncServiceBase
{
    // Pull backoff: geçici hatalarda yeniden kuyrukla; süreler tükenince SyncFailed'a yaz.
    private static readonly TimeSpan[] PullRetryDelays =
    {
        TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(30),
        TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(2), TimeSpan.FromMinutes(5)
    };

    /// <summary>
    /// Holds the image records; its insert and update events feed the queues, and every status
    /// change is written back through it.
    /// </summary>
    private readonly ImageFileRepository _imageRepository;
    private readonly ImageProcessorLocalService _imageProcessorLocalService;
    private readonly IHttpClientFactory _httpClientFactory;
    /// <summary>
    /// Stopwatch timestamp of when an id without a CloudId first entered the guest queue.
    /// UploadImage uses it to report queue_ms for high-priority uploads.
    /// </summary>
    private readonly ConcurrentDictionary<int, long> _firstQueuedTicks = new();
    /// <summary>
    /// Number of failed upload attempts per local id. ReportUploadFailure reads it to throttle
    /// reports, and it is removed after a success or a permanent failure.
    /// </summary>
    private readonly ConcurrentDictionary<int, int> _failedUploads = new();
    /// <summary>
    /// Guard set against queueing the same id twice in the main or second queue; ProcessImage
    /// removes the id first, so an item can re-enqueue itself while it is being processed.
    /// </summary>
    private readonly ConcurrentDictionary<int, byte> _queuedIds = new();
    /// <summary>
    /// Separate guard for the guest queue, so an id already waiting in the main or second queue can
    /// still be promoted to the guest queue.
    /// </summary>
    private readonly ConcurrentDictionary<int, byte> _guestWaitingIds = new();
    /// <summary>
    /// Pull failure count per id, used as the index into PullRetryDelays. Timeouts handled by
    /// RequeueAfterTimeout do not increase it.
    /// </summary>
    private readonly ConcurrentDictionary<int, int> _pullAttempts = new();
    /// <summary>
    /// Earliest UTC time a RemoteOnly id may be pulled again; ProcessImage skips the id until this
    /// time passes.
    /// </summary>
    private readonly ConcurrentDictionary<int, DateTime> _pullNotBefore = new();
    private static readonly TimeSpan QueuePulseInterval = TimeSpan.FromMinutes(5);
    private static readonly TimeSpan GuestStallThreshold = TimeSpan.FromSeconds(30);
    private static readonly TimeSpan GuestStallReportInterval = TimeSpan.FromMinutes(1);
    private static readonly TimeSpan GaveUpRetryInterval = TimeSpan.FromMinutes(30);
    private static readonly TimeSpan OfflineWarnInterval = TimeSpan.FromMinutes(1);
    /// <summary>
    /// Latest guest-queue entry timestamp per id, overwritten on each guest enqueue;
    /// ReportQueueTelemetry scans it for the oldest waiting guest item.
    /// </summary>
    private readonly ConcurrentDictionary<int, long> _guestEnqueuedTicks = new();
    /// <summary>
    /// Count of ProcessImage calls since the last queue pulse; it is changed only through
    /// Interlocked because timer tasks and the worker can run at the same time.
    /// </summary>
    private int _processedSincePulse;
    private DateTime _lastQueuePulseUtc = DateTime.UtcNow;
    private DateTime _lastGuestStallReportUtc = DateTime.MinValue;
    /// <summary>
    /// Starts at MinValue, so the first JobAsync run always performs the gave-up sweep unless a
    /// login sweep has already set it.
    /// </summary>
    private DateTime _lastGaveUpSweepUtc = DateTime.MinValue;
    private const string PullGaveUpErrorPrefix = "Download failed:";
    /// <summary>
    /// Offline pull failures counted since the last warning; ReportOfflinePull resets it each time
    /// it logs.
    /// </summary>
    private int _offlinePullFailures = 0;
    private DateTime _lastOfflineWarnUtc = DateTime.MinValue;
    private DateTime _chunkedUnavailableUntilUtc = DateTime.MinValue;
    private static readonly TimeSpan ChunkedRecheckInterval = TimeSpan.FromMinutes(5);

    /// <summary>
    /// Wires repository events and then seeds the queues from every record that is not yet synced,
    /// so pending work survives a restart without waiting for the first JobAsync fill.
    /// </summary>
    public ImageCloudSyncService(ILogger<ImageCloudSyncService> logger, IApiClientService apiClientService,
        ImageFileRepository imageRepository,
        ImageProcessorLocalService imageProcessorLocalService,
        IAuthReadOnly authService,
        IHttpClientFactory httpClientFactory) : base(logger, apiClientService, authService)
    {
        _imageRepository = imageRepository;
        _imageProcessorLocalService = imageProcessorLocalService;
        _httpClientFactory = httpClientFactory;

        _imageRepository.NewEntityInserted += _imageRepository_NewEntityInserted;
        // Updates use the same handler as inserts, so any record change re-enqueues the record and
        // wakes the worker.
        _imageRepository.EntityUpdated += _imageRepository_NewEntityInserted;

        foreach (var e in _imageRepository.GetNotSyncedEntities())
        {
            Enqueue(e);
        }
    }

    /// <summary>
    /// Runs two recovery sweeps after login and returns at once; both sweeps are synchronous.
    /// </summary>
    protected override Task OnLoginInitAsync()
    {
        RecoverStuckPullSyncing();
        RecoverGaveUpPulls("login");
        return Task.CompletedTask;
    }

    /// <summary>
    /// Records left in PullSyncing with no local file were interrupted mid-download; they are reset
    /// to RemoteOnly so the pull starts again.
    /// </summary>
    private void RecoverStuckPullSyncing()
    {
        try
        {
            var stuck = _imageRepository.GetNotSyncedEntities()
                .Where(x => x != null && !x.Deleted
                    && x.CurrentSyncStatus == SyncStatus.PullSyncing
                    && string.IsNullOrEmpty(x.LocalPath))
                .ToList();
            if (stuck.Count == 0) return;
            foreach (var e in stuck)
            {
                e.CurrentSyncStatus = SyncStatus.RemoteOnly;
                _imageRepository.Update(e, true);
                // Pushed directly into SecondQueue without going through Enqueue, so _queuedIds is
                // not updated for these ids.
                SecondQueue.Enqueue(e.LocalId);
            }
            ForceSyncNow();
        }
        catch { }
    }

    /// <summary>
    /// Revives pulls that SchedulePullRetry abandoned. They are recognised by SyncFailed status, a
    /// CloudId, no local file, and an Error starting with PullGaveUpErrorPrefix. That prefix must
    /// keep matching the "Download failed: " text written by SchedulePullRetry.
    /// </summary>
    private void RecoverGaveUpPulls(string trigger)
    {
        // Set before the query so that a failing sweep still waits GaveUpRetryInterval before the
        // next periodic attempt.
        _lastGaveUpSweepUtc = DateTime.UtcNow;
        try
        {
            var gaveUp = _imageRepository.GetNotSyncedEntities()
                .Where(x => x != null && !x.Deleted
                    && x.CurrentSyncStatus == SyncStatus.SyncFailed
                    && !string.IsNullOrEmpty(x.CloudId)
                    && string.IsNullOrEmpty(x.LocalPath)
                    && (x.Error?.StartsWith(PullGaveUpErrorPrefix, StringComparison.Ordinal) ?? false))
                .ToList();
            if (gaveUp.Count == 0) return;
            foreach (var e in gaveUp)
            {
                // Clears the attempt counter and backoff time, so a revived pull gets the full
                // PullRetryDelays sequence again.
                ForgetPullTracking(e.LocalId);
                e.CurrentSyncStatus = SyncStatus.RemoteOnly;
                e.Error = null;
                _imageRepository.Update(e, true);
                Enqueue(e);
            }

            Trace.WriteLine($"[IMGPULL] vazgecilen {gaveUp.Count} indirme yeniden kuyrukta ({trigger}): localIds=[{string.Join(",", gaveUp.Select(x => x.LocalId))}]");

            ForceSyncNow();
        }
        catch { }
    }

    private static int PullTimeoutSeconds(long bytes) =>
        DownloadTimeouts.ForBytes(bytes, 600);

    /// <summary>
    /// Sends a timed-out pull to the back of the queue. It clears only the not-before time and
    /// leaves _pullAttempts as it is, so a timeout does not use up a backoff step.
    /// </summary>
    private void RequeueAfterTimeout(ImageLocalEntity e, string detail)
    {
        _pullNotBefore.TryRemove(e.LocalId, out _);
        e.CurrentSyncStatus = SyncStatus.RemoteOnly;
        _imageRepository.Update(e, true);
        Enqueue(e);
        System.Diagnostics.Trace.WriteLine($"[IMGPULL] timeout -> siranin sonuna: localId={e.LocalId} cloudId={e.CloudId ?? "<null>"} {detail}");
    }

    private void _imageRepository_NewEntityInserted(object? sender, ImageLocalEntity e)
    {
        Enqueue(e);
        ForceSyncNow();
    }

    /// <summary>
    /// Base state is cleared first, then the local guard sets and upload counters. Pull attempt and
    /// not-before maps are not touched here.
    /// </summary>
    protected override void ClearSyncState()
    {
        base.ClearSyncState();
        _queuedIds.Clear();
        _guestWaitingIds.Clear();
        _guestEnqueuedTicks.Clear();
        _firstQueuedTicks.Clear();
        _failedUploads.Clear();
    }

    /// <summary>
    /// Routing rules: a guest-waiting record that is not Synced, or a high-priority record with no
    /// CloudId, goes to the guest queue. Any other high-priority record goes to the main queue, and
    /// the rest go to the second queue. Example: HighPriority with CloudId "x" and not
    /// guest-waiting → MainQueue; the same record with an empty CloudId → guest queue.
    /// </summary>
    private void Enqueue(ImageLocalEntity e)
    {
        /* Misafir upload'ı bekleyen iş (Synced değilse) ve henüz yüklenmemiş yüksek öncelikli
           iş misafire özel kuyruğa; diğerleri önceliğe göre main/second kuyruğa. */
        if ((e.GuestWaiting && e.CurrentSyncStatus != SyncStatus.Synced)
            || (e.HighPriority && string.IsNullOrEmpty(e.CloudId)))
        {
            // Only the first guest enqueue of an id records ticks and queues it; later calls
            // return without changes until ProcessImage removes the id.
            if (_guestWaitingIds.TryAdd(e.LocalId, 0))
            {
                _queuedIds.TryAdd(e.LocalId, 0);
                if (string.IsNullOrEmpty(e.CloudId))
                {
                    // TryAdd keeps the earliest timestamp across repeated failures and retries, so
                    // queue_ms measures the total wait since first entry.
                    _firstQueuedTicks.TryAdd(e.LocalId, Stopwatch.GetTimestamp());
                }
                _guestEnqueuedTicks[e.LocalId] = Stopwatch.GetTimestamp();
                EnqueueGuestWaiting(e.LocalId);
            }
            return;
        }

        // Duplicate guard for the main and second queues; an id already present is ignored, even
        // if its priority changed.
        if (!_queuedIds.TryAdd(e.LocalId, 0))
        {
            return;
        }

        if (e.HighPriority)
        {
            MainQueue.Enqueue(e.LocalId);
            return;
        }

        SecondQueue.Enqueue(e.LocalId);
    }

    private void ForgetUploadTracking(int localId)
    {
        _firstQueuedTicks.TryRemove(localId, out _);
        _failedUploads.TryRemove(localId, out _);
    }

    /// <summary>
    /// Runs the periodic gave-up sweep at most once per GaveUpRetryInterval, refills the second
    /// queue when it is empty, and then loops. Each pass drains guest work, processes as many main
    /// items as were queued at the start of the pass, and then takes one second-queue item. The
    /// loop ends when the second queue is empty or cancellation is requested.
    /// </summary>
    protected override async Task JobAsync(CancellationToken stoppingToken)
    {
        if (DateTime.UtcNow - _lastGaveUpSweepUtc >= GaveUpRetryInterval)
        {
            RecoverGaveUpPulls("periodic");
        }

        if (SecondQueue.Count == 0)
        {
            // Refilling only when empty prevents the same ids being added over and over on every
            // run.
            FillLowPriorityQueue();
        }

        /* Alt kuyruk boşalana kadar tur; her adımdan önce misafir işleri boşaltılır. */
        do
        {
        ReportQueueTelemetry();
        await DrainGuestWaitingAsync(ProcessImage, stoppingToken);

        // The main queue count is taken before the loop, so items added during this pass wait for
        // the next pass; guest work is still drained before each main item.
        int mainCount = MainQueue.Count;
        if (mainCount > 0)
        {
            for (int i = 0; i < mainCount; i++)
            {
                ReportQueueTelemetry();
                await DrainGuestWaitingAsync(ProcessImage, stoppingToken);
                await YieldToGuestWorkAsync(stoppingToken);
                // TryDequeue can find the queue empty if the count dropped after it was read; in
                // that case the step does nothing.
                if (MainQueue.TryDequeue(out var nextMainId))
                {
                    await ProcessImage(nextMainId, stoppingToken);
                }
            }
        }

        await DrainGuestWaitingAsync(ProcessImage, stoppingToken);
        await YieldToGuestWorkAsync(stoppingToken);
        if (SecondQueue.TryDequeue(out var nextSecondId))
        {
            await ProcessImage(nextSecondId, stoppingToken);
        }
        } while (SecondQueue.Count > 0 && !stoppingToken.IsCancellationRequested);
    }

    /// <summary>
    /// Sends two rate-limited reports. A stall event is sent when the oldest guest item has waited
    /// at least 30 s, at most once a minute. A queue pulse is sent every 5 minutes. All exceptions
    /// are swallowed so that telemetry cannot stop the worker.
    /// </summary>
    private void ReportQueueTelemetry()
    {
        try
        {
            var now = DateTime.UtcNow;
            int guestCount = GuestWaitingQueue.Count;
            int mainCount = MainQueue.Count;
            int secondCount = SecondQueue.Count;

            /* En eski bekleyen misafir: OS'un monotonik tik sayacı, beklemede saat değişimi olmaz. */
            long nowTick = Stopwatch.GetTimestamp();
            long maxWaitMs = 0;
            foreach (var kv in _guestEnqueuedTicks)
            {
                // Converts the tick difference to milliseconds. Example: with Frequency
                // 10,000,000, a difference of 350,000,000 ticks gives 35,000 ms, which is over the
                // 30,000 ms stall threshold.
                long ms = (nowTick - kv.Value) * 1000 / Stopwatch.Frequency;
                if (ms > maxWaitMs) maxWaitMs = ms;
            }

            if (maxWaitMs >= (long)GuestStallThreshold.TotalMilliseconds
                && now - _lastGuestStallReportUtc >= GuestStallReportInterval)
            {
                _lastGuestStallReportUtc = now;
                Trace.WriteLine($"[IMGQUEUE] misafir isi BEKLIYOR en_eski={maxWaitMs} ms guest={guestCount} main={mainCount} second={secondCount}");
                ImageSyncTelemetry.Event("image_sync_guest_stalled",
                    ("oldest_wait_ms", ImageSyncTelemetry.ClampInt(maxWaitMs)),
                    ("guest_queue", guestCount),
                    ("main_queue", mainCount),
                    ("second_queue", secondCount));
            }

            if (now - _lastQueuePulseUtc < QueuePulseInterval)
            {
                return;
            }

            _lastQueuePulseUtc = now;
            // Exchange reads the processed count and resets it in one step, so increments made by
            // other threads are neither lost nor counted twice.
            int processed = Interlocked.Exchange(ref _processedSincePulse, 0);
            /* Hepsi sıfırsa boş arka plan servislerinin günlüğü dolmasın. */
            if (guestCount + mainCount + secondCount == 0 && processed == 0)
            {
                return;
            }

            Trace.WriteLine($"[IMGQUEUE] nabiz guest={guestCount} main={mainCount} second={secondCount} islenen={processed} en_eski_misafir={maxWaitMs} ms");
            ImageSyncTelemetry.Event("image_sync_queue",
                ("guest_queue", guestCount),
                ("main_queue", mainCount),
                ("second_queue", secondCount),
                ("processed", processed),
                ("oldest_guest_wait_ms", ImageSyncTelemetry.ClampInt(maxWaitMs)),
                ("interval_s", (int)QueuePulseInterval.TotalSeconds));
        }
        catch { }
    }

    /// <summary>
    /// Called when the base watchdog restarts the worker; it records how long the worker was silent
    /// and the current queue sizes.
    /// </summary>
    protected override void OnWatchdogRestarting(TimeSpan silentFor)
    {
        Trace.WriteLine($"[IMGQUEUE] bekci yeniden baslatiyor: {silentFor.TotalSeconds:0} sn nabiz yok guest={GuestWaitingQueue.Count} main={MainQueue.Count} second={SecondQueue.Count}");
        ImageSyncTelemetry.Event("sync_watchdog_restart",
            ("service", "ImageCloudSyncService"),
            ("silent_s", ImageSyncTelemetry.ClampInt(silentFor.TotalSeconds)),
            ("guest_queue", GuestWaitingQueue.Count),
            ("main_queue", MainQueue.Count),
            ("second_queue", SecondQueue.Count));
    }

    /// <summary>
    /// The id is removed from all guard sets before the record is loaded, so any Enqueue during
    /// processing is accepted again. The incoming id is counted as processed even if the record no
    /// longer exists.
    /// </summary>
    private async Task ProcessImage(int id, CancellationToken stoppingToken)
    {
        _queuedIds.TryRemove(id, out _);
        _guestWaitingIds.TryRemove(id, out _);
        _guestEnqueuedTicks.TryRemove(id, out _);
        Interlocked.Increment(ref _processedSincePulse);

        var currentImageEntity = _imageRepository.GetById(id);
        if (currentImageEntity == null)
        {
            return;
        }

        switch (currentImageEntity.CurrentSyncStatus)
        {
            // A local-only record first has its hash and size checked. It is then looked up on the
            // server by hash and size, and uploaded only when no match exists.
            case SyncStatus.LocalOnly:
                /* Boş hash/boyut: fiziksel dosya duruyorsa hash yeniden hesaplanır, kayda
                   yazılır, senkron devam eder; dosya yoksa yükleme atlanır. */
                if (string.IsNullOrEmpty(currentImageEntity.LocalSha256Hash) || currentImageEntity.LocalOriginalFileSizeBytes <= 0)
                {
                    if (!string.IsNullOrEmpty(currentImageEntity.LocalPath)
                        && FileHelper.Exists(currentImageEntity.LocalPath))
                    {
                        // Recomputes both values from the file and saves them, because the remote
                        // existence check sends exactly these two fields.
                        var (reHash, reSize) = FileHelper.GetSHA256HashFromFile(currentImageEntity.LocalPath);
                        currentImageEntity.LocalSha256Hash = reHash;
                        currentImageEntity.LocalOriginalFileSizeBytes = reSize;
                        _imageRepository.Update(currentImageEntity, true);
                        Trace.WriteLine($"[IMGHASH] image={id} bos hash/boyut dosyadan yeniden hesaplandi (size={reSize}) -> senkron devam");
                    }
                    else
                    {
                        Trace.WriteLine($"[IMGHASH] image={id} bos hash/boyut ve dosya yok -> senkron atlandi (yeniden ice alma gerekir)");
                        return;
                    }
                }

                currentImageEntity.CurrentSyncStatus = SyncStatus.Syncing;
                /* Tenant değişimi guard'ı: check/upload sonucu eski tenant'a ait olabilir. */
                var imgTenantEpoch = CurrentTenantEpoch;
                var remoteImageExistCheckResult = await CheckRemoteImageExist(currentImageEntity);
                if (TenantChangedSince(imgTenantEpoch, "check-image", id))
                {
                    break;
                }
                /* DB'den tazele: kayıt await sırasında silinmiş olabilir. */
                currentImageEntity = _imageRepository.GetById(id);
                if (currentImageEntity == null)
                {
                    break;
                }

                if (remoteImageExistCheckResult.Success)
                {
                    if (remoteImageExistCheckResult.IsExist)
                    {
                        // A server copy with the same hash and size is adopted by storing its
                        // CloudId, and no upload takes place.
                        _imageRepository.MarkAsSynced(currentImageEntity.LocalId, remoteImageExistCheckResult.Image.CloudId);
                        return;
                    }
                }
                else if (remoteImageExistCheckResult.StatusCode == HttpStatusCode.PaymentRequired)
                {
                    _logger.LogWarning("Remote image check: Payment Required — credits/subscription exhausted; 5s backoff.");
                    // Waits 5 seconds before re-enqueuing, so repeated payment-required answers do
                    // not keep the worker spinning.
                    await Task.Delay(TimeSpan.FromSeconds(5), stoppingToken);
                    currentImageEntity.CurrentSyncStatus = SyncStatus.LocalOnly;
                    ReportGuestFailure(currentImageEntity.LocalId);
                    Enqueue(currentImageEntity);
                    return;
                }
                else
                {
                    _logger.LogWarning("Error checking remote image; will retry: {Message}", remoteImageExistCheckResult.Message);
                    currentImageEntity.CurrentSyncStatus = SyncStatus.LocalOnly;
                    ReportGuestFailure(currentImageEntity.LocalId);
                    Enqueue(currentImageEntity);
                    return;
                }

                // Reached only when the check succeeded and reported that no remote copy exists.
                await UploadImage(currentImageEntity, imgTenantEpoch);
                break;

            case SyncStatus.RemoteOnly:
                // While the backoff time has not passed, the record is skipped and its status is
                // left unchanged. The SchedulePullRetry timer task enqueues it again later.
                if (_pullNotBefore.TryGetValue(id, out var pullNotBefore) && DateTime.UtcNow < pullNotBefore)
                {
                    /* Backoff dolmadı: durumu değiştirmeden atla. */
                    break;
                }
                _pullNotBefore.TryRemove(id, out _);
                currentImageEntity.CurrentSyncStatus = SyncStatus.PullSyncing;
                // The PullSyncing status is set on the in-memory object only; PullImage saves it
                // after the metadata call succeeds.
                await PullImage(currentImageEntity, CurrentTenantEpoch);
                break;

            case SyncStatus.LocalChanged:
                currentImageEntity.CurrentSyncStatus = SyncStatus.Syncing;
                await UpdateImage(currentImageEntity, CurrentTenantEpoch);
                break;

            case SyncStatus.Syncing:
                break;

            case SyncStatus.Synced:
                break;

            case SyncStatus.LocalDeleted:
                break;

            case SyncStatus.CloudChanged:
                break;

            case SyncStatus.PullSyncing:
                break;

            case SyncStatus.SyncFailed:
                break;

            case SyncStatus.ConflictDetected:
                break;
        }
    }

    /// <summary>
    /// Sends the record's DTO to the update endpoint, and does nothing if the record has no cloud
    /// object.
    /// </summary>
    private async Task UpdateImage(ImageLocalEntity currentImageEntity, long epoch)
    {
        if (!currentImageEntity.IsCloudObjectExist)
        {
            return;
        }

        SyncImageRequest serverRequest = new SyncImageRequest { ImageData = currentImageEntity.GetDtoModel() };

        try
        {
            var serverResponse = await ApiClientService.SendPostRequest<SyncImageRequest, SyncImageResponse>("/userdata/updateimage", serverRequest);
            if (TenantChangedSince(epoch, "update-image", currentImageEntity.LocalId))
            {
                return;
            }
            if (!serverResponse.Success)
            {
                /* Kalıcı 4xx (409 conflict, 400 validation) → SyncFailed, retry yok;
                   diğer hatalar UpdateSyncRequired ile yeniden kuyruklanır. */
                if ((int)serverResponse.StatusCode >= 400 && (int)serverResponse.StatusCode < 500
                    && serverResponse.StatusCode != HttpStatusCode.TooManyRequests
                    && serverResponse.StatusCode != HttpStatusCode.RequestTimeout
                    && serverResponse.StatusCode != HttpStatusCode.PaymentRequired)
                {
                    _logger.LogWarning(
                        "[IMGGUARD] updateimage permanent {Status} → SyncFailed (retry yok): localId={LocalId} msg={Msg}",
                        (int)serverResponse.StatusCode, currentImageEntity.LocalId, serverResponse.Message);
                    currentImageEntity.SetErrorCloudSyncStatus(
                        $"{(int)serverResponse.StatusCode} {serverResponse.Message}");
                    _imageRepository.Update(currentImageEntity, true);
                    return;
                }

                currentImageEntity.CurrentSyncStatus = SyncStatus.LocalChanged;
                ReportGuestFailure(currentImageEntity.LocalId);
                Enqueue(currentImageEntity);
                return;
            }

            _imageRepository.MarkAsSynced(currentImageEntity.LocalId, serverResponse.Image.CloudId);
        }
        catch
        {
            // An exception means the outcome is unknown; the record is put back to LocalChanged
            // and re-enqueued unless the tenant changed meanwhile.
            if (TenantChangedSince(epoch, "update-image", currentImageEntity.LocalId))
            {
                return;
            }
            currentImageEntity.CurrentSyncStatus = SyncStatus.LocalChanged;
            ReportGuestFailure(currentImageEntity.LocalId);
            Enqueue(currentImageEntity);
        }
    }

    /// <summary>
    /// With two Conditional attributes, calls are compiled in when either DEBUG or DEVICELOG is
    /// defined and removed otherwise.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG")]
    [System.Diagnostics.Conditional("DEVICELOG")]
    private static void MediaDiag(string message)
    {
        Trace.WriteLine("[MEDIADIAG][IMGSYNC] " + message);
    }

    /// <summary>
    /// Recognises the client's offline reply by status 503 together with an exact ordinal match on
    /// the message text.
    /// </summary>
    private static bool IsOfflineResponse(PullImageResponse response)
    {
        return response.StatusCode == HttpStatusCode.ServiceUnavailable
            && string.Equals(response.Message, "No internet connection", StringComparison.Ordinal);
    }

    private void ReportOfflinePull()
    {
        // The count is read before the rate check, so the logged number includes every failure
        // since the last warning. Example: seven silent failures, then one more after a minute →
        // the warning reports 8 and the counter resets to 0.
        var attempts = Interlocked.Increment(ref _offlinePullFailures);
        var now = DateTime.UtcNow;
        if (now - _lastOfflineWarnUtc < OfflineWarnInterval)
        {
            return;
        }

        _lastOfflineWarnUtc = now;
        Interlocked.Exchange(ref _offlinePullFailures, 0);
        _logger.LogWarning(
            "Image pull paused: no internet connection ({Count} image pull(s) waiting since last notice); will retry when online.",
            attempts);
    }

    /// <summary>
    /// Pulls one remote image. The metadata call comes first, then the original bytes, then the
    /// server variants; if the variants cannot be used, the image is imported again from the
    /// original bytes. Missing remote data deletes the local record, timeouts go to the back of the
    /// queue without counting an attempt, and other failures go through SchedulePullRetry. The
    /// tenant is checked after every await.
    /// </summary>
    private async Task PullImage(ImageLocalEntity currentImageEntity, long epoch)
    {
        Stopwatch pullTotalSw = Stopwatch.StartNew();
        ApiCallOutcome<PullImageResponse> pullOutcome = await ApiClientService.SendPostRequestWithOutcomeAsync<PullMediaRequest, PullImageResponse>(
            "/userdata/pullimage",
            new PullMediaRequest { CloudId = currentImageEntity.CloudId },
            60);
        var serverResponse = pullOutcome.Response;
        if (TenantChangedSince(epoch, "pull-image", currentImageEntity.LocalId))
        {
            return;
        }
        if (!serverResponse.Success)
        {
            if (serverResponse.ResultCode == UserDataResultCode.ImageNotFound)
            {
                // The CloudId is copied before Delete so that the remote-deleted notice can still
                // name it afterwards.
                var cloudIdToPropagate = currentImageEntity.CloudId;
                _imageRepository.Delete(currentImageEntity);
                if (!string.IsNullOrEmpty(cloudIdToPropagate))
                {
                    _logger.LogInformation("[OrphanCleanup] ImageNotFound → cascade cleanup for CloudId={CloudId}", cloudIdToPropagate);
                    _imageProcessorLocalService.RaiseImageRemoteDeleted(cloudIdToPropagate);
                }
                return;
            }

            var pullKind = pullOutcome.FailureKind;
            // An offline response or a Transport failure is counted and reported by the
            // rate-limited offline warning instead of being logged for each image.
            if (IsOfflineResponse(serverResponse) || pullKind == FailureKind.Transport)
            {
                ReportOfflinePull();
            }
            else if (pullKind is FailureKind.Timeout or FailureKind.NoNetwork or FailureKind.Transport)
            {
                /* Taşıma arızaları beklenen durum; uyarı olarak loglanır. */
                _logger.LogWarning(
                    "Failed to pull image (transport {Kind}). CloudId: {CloudId}, Error: {Error}",
                    pullKind, currentImageEntity.CloudId, serverResponse.Message);
            }
            else
            {
                _logger.LogError(
                    "Failed to pull image. CloudId: {CloudId}, Error: {Error}",
                    currentImageEntity.CloudId, serverResponse.Message);
            }
            SchedulePullRetry(
                currentImageEntity,
                $"api:{(int)serverResponse.StatusCode}:{serverResponse.ResultCode}");
            return;
        }

        if (serverResponse.Image == null)
        {
            _imageRepository.Delete(currentImageEntity);
            return;
        }

        long pullMetaMs = pullTotalSw.ElapsedMilliseconds;
        // Metadata from the server is applied and saved before the download; it supplies the URLs
        // and sizes used below.
        currentImageEntity.UpdateParameters(serverResponse.Image);
        currentImageEntity.CurrentSyncStatus = SyncStatus.PullSyncing;
        _imageRepository.Update(currentImageEntity, true);

        long pullBytes = 0;
        int pullTimeout = 0;
        Stopwatch pullSw = Stopwatch.StartNew();
        try
        {
            // The larger of the two stored sizes sets the timeout, so a missing value on one side
            // does not shorten it.
            pullBytes = Math.Max(currentImageEntity.FileBytesSize, currentImageEntity.LocalOriginalFileSizeBytes);
            pullTimeout = PullTimeoutSeconds(pullBytes);
            DownloadOutcome pullDownload = await ApiClientService.DownloadBytesAsync(
                currentImageEntity.RemoteUrl,
                timeoutSeconds: pullTimeout,
                cancellationToken: TransferCancellationToken);
            if (TenantChangedSince(epoch, "pull-image", currentImageEntity.LocalId))
            {
                return;
            }
            if (!pullDownload.Success)
            {
                if (pullDownload.FailureKind == FailureKind.Timeout)
                {
                    RequeueAfterTimeout(currentImageEntity, $"size={pullBytes}B timeout={pullTimeout}s elapsedMs={pullSw.ElapsedMilliseconds}");
                    return;
                }

                // The retry reason shows whether the CDN answered. Example: a 404 from the CDN →
                // "cdn:404", and no HTTP status → "cdn:"; when the server was not reached →
                // "http:<FailureKind>".
                string cdnReason = pullDownload.ReachedServer
                    ? $"cdn:{(pullDownload.StatusCode == null ? null : (int?)pullDownload.StatusCode)}"
                    : $"http:{pullDownload.FailureKind}";
                SchedulePullRetry(currentImageEntity,
                    $"{cdnReason} size={pullBytes}B timeout={pullTimeout}s elapsedMs={pullSw.ElapsedMilliseconds}");
                return;
            }

            byte[] imageBytes = pullDownload.Data ?? Array.Empty<byte>();
            Trace.WriteLine($"[AITIME] {DateTime.UtcNow:yyyy-MM-ddTHH:mm:ss.fffZ} image pull-downloaded cloudId={currentImageEntity.CloudId} bytes={imageBytes.Length} metaMs={pullMetaMs} downloadMs={pullSw.ElapsedMilliseconds}");

            // An empty download is treated as missing content, and the local record is deleted
            // instead of retried.
            if (imageBytes.Length == 0)
            {
                _imageRepository.Delete(currentImageEntity);
                return;
            }

            /* Sunucu varyantları CDN'den indirilir; eksik/başarısız varyantta yeniden encode yoluna düşülür. */
            var pulledVariants = await DownloadServerVariantsAsync(currentImageEntity);
            if (TenantChangedSince(epoch, "pull-image", currentImageEntity.LocalId))
            {
                return;
            }

            // When every variant downloaded and the files were written, the pull is complete
            // without re-encoding.
            if (pulledVariants != null && _imageProcessorLocalService.WritePulledFiles(currentImageEntity, imageBytes, pulledVariants))
            {
                ForgetPullTracking(currentImageEntity.LocalId);
                _imageRepository.MarkAsPulled(currentImageEntity);
                return;
            }

            if (TenantChangedSince(epoch, "pull-image", currentImageEntity.LocalId))
            {
                return;
            }

            // Fallback path: the original bytes are imported again so that variants are produced
            // locally; if the import fails, the record is deleted.
            var pullProcessResult = await _imageProcessorLocalService.ImportFromByteArrayAsync(imageBytes, null, null, true);
            if (TenantChangedSince(epoch, "pull-image", currentImageEntity.LocalId))
            {
                return;
            }

            if (!pullProcessResult.Success)
            {
                _imageRepository.Delete(currentImageEntity);
                return;
            }

            currentImageEntity.UpdateParameters(pullProcessResult.Image);
            ForgetPullTracking(currentImageEntity.LocalId);
            _imageRepository.MarkAsPulled(currentImageEntity);
        }
        catch (HttpRequestException httpEx)
        {
            if (TenantChangedSince(epoch, "pull-image", currentImageEntity.LocalId))
            {
                return;
            }
            /* DB'den tazele: kayıt await sırasında silinmiş olabilir. */
            currentImageEntity = _imageRepository.GetById(currentImageEntity.LocalId);
            if (currentImageEntity == null)
            {
                return;
            }
            SchedulePullRetry(currentImageEntity, $"http:{httpEx.GetType().Name} size={pullBytes}B timeout={pullTimeout}s elapsedMs={pullSw.ElapsedMilliseconds}");
        }
        catch (TaskCanceledException)
        {
            if (TenantChangedSince(epoch, "pull-image", currentImageEntity.LocalId))
            {
                return;
            }
            /* DB'den tazele: kayıt await sırasında silinmiş olabilir. */
            currentImageEntity = _imageRepository.GetById(currentImageEntity.LocalId);
            if (currentImageEntity == null)
            {
                return;
            }
            RequeueAfterTimeout(currentImageEntity, $"size={pullBytes}B timeout={pullTimeout}s elapsedMs={pullSw.ElapsedMilliseconds}");
        }
        catch (Exception ex)
        {
            if (TenantChangedSince(epoch, "pull-image", currentImageEntity.LocalId))
            {
                return;
            }
            /* DB'den tazele: kayıt await sırasında silinmiş olabilir. */
            currentImageEntity = _imageRepository.GetById(currentImageEntity.LocalId);
            if (currentImageEntity == null)
            {
                return;
            }
            SchedulePullRetry(currentImageEntity, $"exception:{ex.GetType().Name} size={pullBytes}B timeout={pullTimeout}s elapsedMs={pullSw.ElapsedMilliseconds}");
        }
    }

    /// <summary>
    /// Counts pull failures per id. Attempts 1–5 wait 10 s, 30 s, 1 min, 2 min and 5 min; attempt 6
    /// is over the array length, so the pull is given up and marked SyncFailed with the "Download
    /// failed:" prefix that RecoverGaveUpPulls looks for.
    /// </summary>
    private void SchedulePullRetry(ImageLocalEntity e, string reason)
    {
        int attempt = _pullAttempts.AddOrUpdate(e.LocalId, 1, (_, n) => n + 1);
        bool gaveUp = attempt > PullRetryDelays.Length;
        ImageSyncTelemetry.Event("image_pull_failed",
            ("image_id", e.LocalId),
            ("attempt", attempt),
            ("reason", reason),
            ("high_priority", e.HighPriority ? "true" : "false"),
            ("gave_up", gaveUp ? "true" : "false"));
        if (gaveUp)
        {
            ForgetPullTracking(e.LocalId);
            e.SetErrorCloudSyncStatus("Download failed: " + reason);
            _imageRepository.Update(e, true);
            return;
        }

        var delay = PullRetryDelays[attempt - 1];
        // The not-before time is stored so that the id is skipped if another path enqueues it
        // before the delay ends.
        _pullNotBefore[e.LocalId] = DateTime.UtcNow + delay;
        e.CurrentSyncStatus = SyncStatus.RemoteOnly;
        _imageRepository.Update(e, true);
        var localId = e.LocalId;
        // A fire-and-forget task re-enqueues the record after the delay, but only if it still
        // exists and is still RemoteOnly; a success, deletion or reset during the wait cancels the
        // retry.
        _ = Task.Run(async () =>
        {
            try
            {
                await Task.Delay(delay);
                var re = _imageRepository.GetById(localId);
                if (re == null || re.CurrentSyncStatus != SyncStatus.RemoteOnly)
                {
                    return;
                }
                Enqueue(re);
                ForceSyncNow();
            }
            catch { }
        });
    }

    private void ForgetPullTracking(int localId)
    {
        _pullAttempts.TryRemove(localId, out _);
        _pullNotBefore.TryRemove(localId, out _);
    }

    /// <summary>
    /// Checks that the local original is a usable image, then uploads it through
    /// UploadChunkedAsync. A null response ends the method without marking the record here. On
    /// success the record is marked synced and, for high-priority items, upload telemetry is sent.
    /// </summary>
    private async Task UploadImage(ImageLocalEntity currentImageEntity, long epoch)
    {
        /* Yerel orijinal geçerli bir görsel değilse cloud'a gönderme ve retry kuyruğuna alma. */
        if (!_imageProcessorLocalService.IsLocalImageUploadable(currentImageEntity.LocalPath, out var invalidReason))
        {
            _logger.LogWarning(
                "[IMGGUARD] Upload SKIP — geçersiz görsel, drop (retry yok): localId={LocalId} reason={Reason}",
                currentImageEntity.LocalId, invalidReason);
            // An invalid image becomes SyncFailed and is not re-enqueued; its upload counters are
            // removed so they do not linger.
            currentImageEntity.SetErrorCloudSyncStatus("Invalid image: " + invalidReason);
            _imageRepository.Update(currentImageEntity, true);
            ForgetUploadTracking(currentImageEntity.LocalId);
            return;
        }

        try
        {
            Trace.WriteLine($"[AITIME] {DateTime.UtcNow:yyyy-MM-ddTHH:mm:ss.fffZ} image upload-start localId={currentImageEntity.LocalId} bytes={currentImageEntity.FileBytesSize}");
            long uploadStartTicks = Stopwatch.GetTimestamp();
            Stopwatch uploadSw = Stopwatch.StartNew();
            var syncImageResponse = await UploadChunkedAsync(currentImageEntity, epoch);
            uploadSw.Stop();
            if (syncImageResponse == null)
            {
                return;
            }

            _imageRepository.MarkAsSynced(currentImageEntity.LocalId, syncImageResponse.Image.CloudId);
            Trace.WriteLine($"[AITIME] {DateTime.UtcNow:yyyy-MM-ddTHH:mm:ss.fffZ} image upload-ok localId={currentImageEntity.LocalId} cloudId={syncImageResponse.Image.CloudId} ms={uploadSw.ElapsedMilliseconds}");

            /* İlk kuyruğa girişten yükleme başlangıcına kadar bekleme; bilinmiyorsa -1. */
            bool firstQueuedKnown = _firstQueuedTicks.TryRemove(currentImageEntity.LocalId, out var firstQueuedTick);
            _failedUploads.TryRemove(currentImageEntity.LocalId, out var failures);
            if (currentImageEntity.HighPriority)
            {
                double queueWaitMs = firstQueuedKnown
                    ? Stopwatch.GetElapsedTime(firstQueuedTick, uploadStartTicks).TotalMilliseconds
                    : -1;
                int queueMs = queueWaitMs >= 0 ? ImageSyncTelemetry.ClampInt(queueWaitMs) : -1;
                ImageSyncTelemetry.Event("image_upload_finished",
                    ("image_id", currentImageEntity.LocalId),
                    ("bytes", ImageSyncTelemetry.ClampInt(currentImageEntity.FileBytesSize)),
                    ("variant_bytes", ImageSyncTelemetry.ClampInt(currentImageEntity.Variants?.Sum(v => v.FileSizeBytes) ?? 0)),
                    ("upload_ms", ImageSyncTelemetry.ClampInt(uploadSw.Elapsed.TotalMilliseconds)),
                    ("queue_ms", queueMs),
                    ("failed_attempts", failures),
                    ("main_queue", MainQueue.Count),
                    ("second_queue", SecondQueue.Count));
            }
        }
        catch (OperationCanceledException)
        {
            // Cancellation only resets the in-memory status; nothing is saved or re-enqueued here.
            currentImageEntity.CurrentSyncStatus = SyncStatus.LocalOnly;
        }
        catch (Exception ex)
        {
            if (TenantChangedSince(epoch, "upload-image", currentImageEntity.LocalId))
            {
                return;
            }
            // Upload time is passed as -1 because the exception path does not measure it.
            RetryUploadLater(currentImageEntity, ex.GetType().Name, -1);
        }
    }

    private static bool Unreachable(FailureKind kind) => kind switch
    {
        FailureKind.NoNetwork or FailureKind.Transport or FailureKind.Timeout
            or FailureKind.Transport or FailureKind.Transport => true,
        _ => false,
    };

    /// <summary>
    /// Counts the failure, reports it with throttling, informs the guest-wait tracking and puts the
    /// record back in the queue as LocalOnly.
    /// </summary>
    private void RetryUploadLater(ImageLocalEntity e, string reason, long uploadMs)
    {
        e.CurrentSyncStatus = SyncStatus.LocalOnly;
        int attempts = _failedUploads.AddOrUpdate(e.LocalId, 1, (_, n) => n + 1);
        ReportUploadFailure(e, attempts, reason, uploadMs);
        ReportGuestFailure(e.LocalId);
        Enqueue(e);
    }

    /// <summary>
    /// Marks the record SyncFailed with the given error and removes its upload counters, so it is
    /// not retried.
    /// </summary>
    private void FailUploadPermanently(ImageLocalEntity e, string error)
    {
        _logger.LogWarning(
            "[IMGGUARD] imageupload permanent → SyncFailed (retry yok): localId={LocalId} error={Error}",
            e.LocalId, error);
        e.SetErrorCloudSyncStatus(error);
        _imageRepository.Update(e, true);
        ForgetUploadTracking(e.LocalId);
    }

    private void ReportUploadFailure(ImageLocalEntity entity, int attempts, string reason, long uploadMs)
    {
        // Reports only the 1st failure and every 10th after it. Example: attempts 1, 10 and 20 are
        // reported, while 2–9 and 11–19 are silent.
        if (attempts != 1 && attempts % 10 != 0)
        {
            return;
        }
        Trace.WriteLine($"[ImgSync] image_upload_failed image_id={entity.LocalId} reason={reason} failed_attempts={attempts} upload_ms={uploadMs} main_queue={MainQueue.Count}");
        // The trace line is written for every record, but the telemetry event only for
        // high-priority records.
        if (!entity.HighPriority)
        {
            return;
        }
        ImageSyncTelemetry.Event("image_upload_failed",
            ("image_id", entity.LocalId),
            ("reason", reason),
            ("failed_attempts", attempts),
            ("upload_ms", ImageSyncTelemetry.ClampInt(uploadMs)),
            ("main_queue", MainQueue.Count),
            ("second_queue", SecondQueue.Count));
    }

    /// <summary>
    /// Asks the server for an existing image with the same size and SHA-256. An exception becomes a
    /// response with Success false, which ProcessImage handles as a retryable error.
    /// </summary>
    private async Task<CheckImageResponse> CheckRemoteImageExist(ImageLocalEntity currentImageEntity)
    {
        CheckFileRequest request = new CheckFileRequest()
        {
            LocalFileSizeBytes = currentImageEntity.LocalOriginalFileSizeBytes,
            LocalSha256Hash = currentImageEntity.LocalSha256Hash,
        };

        try
        {
            return await ApiClientService.SendPostRequest<CheckFileRequest, CheckImageResponse>("/userdata/checkimage", request);
        }
        catch (Exception ex)
        {
            var errorResult = new CheckImageResponse(UserDataResultCode.None, false);
            errorResult.Message = "Error checking remote video: " + ex.Message;
            return errorResult;
        }
    }

    /// <summary>Sunucu varyantlarını paralel CDN GET'leriyle indirir; herhangi biri eksik/başarısızsa
    /// null döner (çağıran ImportFromByteArrayAsync yoluna düşer).</summary>
    private async Task<List<(ImageLocalVariant variant, byte[] bytes)>?> DownloadServerVariantsAsync(ImageLocalEntity entity)
    {
        // Only variants that have a RemoteUrl are downloaded; when there are none, the method
        // returns null and the caller falls back to re-encoding.
        var remote = entity.Variants?.Where(v => !string.IsNullOrEmpty(v.RemoteUrl)).ToList();
        if (remote == null || remote.Count == 0)
        {
            return null;
        }

        // All downloads run in parallel, each with a timeout based on its own size; a failure, an
        // empty body or an exception makes that entry null.
        var results = await Task.WhenAll(remote.Select(async variant =>
        {
            try
            {
                DownloadOutcome variantDownload = await ApiClientService.DownloadBytesAsync(
                    variant.RemoteUrl,
                    timeoutSeconds: PullTimeoutSeconds(variant.FileSizeBytes),
                    cancellationToken: TransferCancellationToken);
                if (!variantDownload.Success)
                {
                    return ((ImageLocalVariant, byte[])?)null;
                }
                byte[] bytes = variantDownload.Data ?? Array.Empty<byte>();
                return bytes.Length == 0 ? ((ImageLocalVariant, byte[])?)null : (variant, bytes);
            }
            catch (Exception)
            {
                return null;
            }
        }));

        // All or nothing: one missing variant discards the whole set, so a partial variant set is
        // never written.
        return Array.Exists(results, r => r == null) ? null : results.Select(r => r!.Value).ToList();
    }

    /// <summary>
    /// Adds every record that is not yet synced straight to SecondQueue, without the _queuedIds
    /// guard.
    /// </summary>
    private void FillLowPriorityQueue()
    {
        var notSyncedEntities = _imageProcessorLocalService.Repository.GetNotSyncedEntities();
        foreach (var imageLocalEntity in notSyncedEntities)
        {
            // The first record found in Syncing without a cloud object is reset to LocalOnly,
            // saved, queued and synced at once. The method then returns, so the records after it
            // are not queued in this call.
            if (imageLocalEntity.CurrentSyncStatus == SyncStatus.Syncing && !imageLocalEntity.IsCloudObjectExist)
            {
                imageLocalEntity.CurrentSyncStatus = SyncStatus.LocalOnly;
                _imageProcessorLocalService.Repository.Update(imageLocalEntity, true);
                SecondQueue.Enqueue(imageLocalEntity.LocalId);
                ForceSyncNow();
                return;
            }

            SecondQueue.Enqueue(imageLocalEntity.LocalId);
        }
    }
}
