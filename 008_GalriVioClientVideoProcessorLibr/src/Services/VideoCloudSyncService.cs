/*
 * Keeps local video records in step with the server by queuing their local ids and acting on each
 * record's sync status. Repository insert and update events and login changes feed three queues:
 * main, low-priority (SecondQueue) and guest-waiting. JobAsync drains them and hands each id to
 * ProcessVideo. ProcessVideo checks whether the file is already in the cloud and otherwise uploads
 * it, sends local edits, or downloads records that exist only remotely. Each network step captures
 * the tenant epoch before awaiting and drops the answer if the tenant changed meanwhile. Failures
 * either requeue the record or mark it permanently failed, and rejected media is reported through
 * events.
 */
using GalriVio.BaseClassLibrary.Core.Responses;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.ApiClientLibrary.Models;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.Helpers;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.LocalDatabaseLibrary.Interfaces;
using GalriVio.Client.UserDataLibrary.Services;
using GalriVio.Client.VideoProcessorLibrary.Helpers;
using GalriVio.Client.VideoProcessorLibrary.Interfaces;
using GalriVio.Client.VideoProcessorLibrary.Models;
using GalriVio.Client.VideoProcessorLibrary.Models.Entities;
using GalriVio.Client.VideoProcessorLibrary.Repositories;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Api.File;
using GalriVio.UserDataLibrary.Core.Models.Api.Media;
using GalriVio.UserDataLibrary.Core.Models.Api.Upload;
using GalriVio.UserDataLibrary.Core.Models.Api.Video;
using Microsoft.Extensions.Logging;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace GalriVio.Client.VideoProcessorLibrary.Services
{
    public partial class VideoCloudSyncService : CloudSyncServiceBase
    {
        private readonly VideoFileRepository _videoRepository;
        private readonly IVideoProcessorService _videoProcessorLocalService;
        private readonly IHttpClientFactory _httpClientFactory;

        /// <summary>
        /// Stored errors for invalid media take the form "InvalidMediaFormat: &lt;message&gt;".
        /// RejectionMessageOf, IsRejectedAsInvalidMedia and IsPermanentlyRejected all match on this
        /// prefix, so changing it changes how already-saved records are classified.
        /// </summary>
        public const string InvalidMediaFormatError = "InvalidMediaFormat";

        /// <summary>
        /// Local id of the upload in progress, if any. The insert handler reads it to decide
        /// whether a new high-priority video should cancel the running upload.
        /// </summary>
        private int? _currentlyUploadingEntityLocalId;

        /// <summary>
        /// Static, so the value is shared by every instance of this service rather than kept per
        /// instance.
        /// </summary>
        private static DateTime _chunkedUnavailableUntilUtc = DateTime.MinValue;
        private static readonly TimeSpan ChunkedRecheckInterval = TimeSpan.FromMinutes(30);

        /// <summary>Server deleted this video; the owner detaches UI references.</summary>
        public event Action<string>? VideoRemoteDeleted;

        /// <summary>The file was rejected as not a valid video; the owner clears media references and shows the message.</summary>
        public event Action<VideoLocalEntity, string>? VideoRejectedAsInvalidMedia;

        /// <summary>
        /// Cancelled by the insert handler to stop a running low-priority upload when a new
        /// high-priority video arrives that is not yet in the cloud.
        /// </summary>
        private CancellationTokenSource ctsUpload = new CancellationTokenSource();

        public VideoCloudSyncService(
            ILogger<VideoCloudSyncService> logger,
            IApiClientService apiClientService,
            VideoFileRepository videoRepository,
            IVideoProcessorService videoProcessorLocalService,
            IHttpClientFactory httpClientFactory,
            IAuthReadOnly authService) : base(logger, apiClientService, authService)
        {
            // The base constructor has already run with the logger, API client and auth service
            // before these fields are assigned.
            _httpClientFactory = httpClientFactory;
            _videoRepository = videoRepository;
            _videoProcessorLocalService = videoProcessorLocalService;

            // Inserts and updates go through the same handler, so any saved change to a record
            // queues it again according to its priority.
            _videoRepository.NewEntityInserted += _videoRepository_NewEntityInserted; ;
            _videoRepository.EntityUpdated += _videoRepository_NewEntityInserted; ;

            // A rejected video was brought back into the app: the owner is told
            // again with the saved rejection message.
            _videoRepository.RejectedVideoReimported += (entity) =>
            {
                VideoRejectedAsInvalidMedia?.Invoke(entity, RejectionMessageOf(entity));
            };

            // The queues are rebuilt whenever the login state flips.
            authService.LoginStatusChanged += AuthService_LoginStatusChanged;
        }

        private void AuthService_LoginStatusChanged(object sender, bool e)
        {
            // Both queues are emptied on login and on logout, so ids queued under the previous
            // session are never processed.
            MainQueue.Clear();
            SecondQueue.Clear();

            // Only on login is work queued again; on logout the queues stay empty. A null result
            // from the repository becomes an empty list.
            if (e)
            {
                // Everything not synced yet is queued again; permanently rejected
                // files are skipped, those left in error are retried.
                var pendingEntities = _videoRepository.GetNotSyncedEntities()?.Where(x => !IsPermanentlyRejected(x.ProcessingError)).ToList() ?? new();
                foreach (var entity in pendingEntities)
                {
                    // Failed records are reset to LocalOnly and saved before queuing. ProcessVideo
                    // does nothing with SyncFailed, so without this reset they would sit in the
                    // queue unprocessed.
                    if (entity.CurrentSyncStatus == SyncStatus.SyncFailed)
                    {
                        entity.CurrentSyncStatus = SyncStatus.LocalOnly;
                        _videoRepository.Update(entity);
                    }

                    Enqueue(entity);
                }
            }
        }

        /// <summary>InvalidMediaFormat message saved with the rejection, without the tag; empty when it is not this rejection.</summary>
        public static string RejectionMessageOf(VideoLocalEntity entity)
        {
            // Example: a stored error of "InvalidMediaFormat: bad file" returns "bad file". A null
            // error or any other text returns an empty string. The comparison is ordinal and
            // case-sensitive.
            string error = entity.ProcessingError ?? string.Empty;
            string prefix = InvalidMediaFormatError + ": ";
            return error.StartsWith(prefix, StringComparison.Ordinal)
                ? error.Substring(prefix.Length)
                : string.Empty;
        }

        /// <summary>The file was found not to be a valid video (corrupt, image vb.).</summary>
        public static bool IsRejectedAsInvalidMedia(VideoLocalEntity entity)
            => entity.ProcessingError?.StartsWith(InvalidMediaFormatError, StringComparison.Ordinal) == true;

        /// <summary>
        /// Errors the server would always repeat for the same file: the file is
        /// too large (<c>RequestEntityTooLarge</c>) or not a valid video
        /// (<c>InvalidMediaFormat</c>).
        /// </summary>
        private static bool IsPermanentlyRejected(string? processingError)
            => processingError?.Contains("RequestEntityTooLarge", StringComparison.OrdinalIgnoreCase) == true
               || processingError?.StartsWith(InvalidMediaFormatError, StringComparison.Ordinal) == true;

        private void _videoRepository_NewEntityInserted(object sender, VideoLocalEntity e)
        {
            // High-priority records get routed and trigger an immediate sync. Everything else goes
            // straight to the low-priority queue, which also triggers a sync.
            if (e.HighPriority)
            {
                EnqueueHighPriority(e);
                ForceSyncNow();

                // A new upload cancels a running low-priority upload.
                if (!e.IsCloudObjectExist && _currentlyUploadingEntityLocalId != null)
                {
                    // The running upload's record is loaded again by id. If it was deleted in the
                    // meantime, nothing is cancelled.
                    var currentlyUploadingEntity = _videoRepository.GetById(_currentlyUploadingEntityLocalId.Value);

                    if (currentlyUploadingEntity != null && !currentlyUploadingEntity.HighPriority)
                    {
                        // Only a low-priority upload is interrupted; a running high-priority
                        // upload is left to finish.
                        ctsUpload?.Cancel();
                    }
                }
            }
            else
            {
                // The low-priority path skips the routing in EnqueueHighPriority, even for records
                // that are not yet in the cloud.
                SecondQueue.Enqueue(e.LocalId);
                ForceSyncNow();
            }
        }

        /// <summary>
        /// Example: a record with IsCloudObjectExist false goes to the guest queue whatever its
        /// GuestWaiting flag. A record that is in the cloud goes there only if GuestWaiting is set
        /// and it is not Synced.
        /// </summary>
        private void EnqueueHighPriority(VideoLocalEntity e)
        {
            // Guest-waiting entities and those not yet in the cloud go to the
            // guest-work queue; the rest to the main queue.
            if ((e.GuestWaiting && e.CurrentSyncStatus != SyncStatus.Synced)
                || !e.IsCloudObjectExist)
            {
                EnqueueGuestWaiting(e.LocalId);
            }
            else
            {
                MainQueue.Enqueue(e.LocalId);
            }
        }

        /// <summary>
        /// Single routing point used by retries, login requeue and the low-priority fill, so a
        /// record keeps its priority every time it is requeued.
        /// </summary>
        private void Enqueue(VideoLocalEntity e)
        {
            if (e.HighPriority)
            {
                EnqueueHighPriority(e);
            }
            else
            {
                SecondQueue.Enqueue(e.LocalId);
            }
        }

        /// <summary>
        /// Guest work is drained first. With an empty main queue one item of the
        /// low-priority queue is processed; otherwise the main-queue items present
        /// at the start are processed, draining guest work before each one.
        /// </summary>
        protected override async Task JobAsync(CancellationToken stoppingToken)
        {
            // The low-priority queue is refilled from the repository only once it has run dry, so
            // each pass does not queue the same records again.
            if (SecondQueue.Count == 0)
            {
                FillLowPriorityQueue();
            }

            // Guest work always runs before any main or low-priority item in this pass.
            await DrainGuestWaitingAsync(ProcessVideo, stoppingToken);

            // The count is taken once. Items added to the main queue during the loop wait for the
            // next pass; with three items at the start, exactly three are attempted.
            var mainCount = MainQueue.Count;

            if (mainCount == 0)
            {
                if (SecondQueue.Count > 0)
                {
                    // A low-priority item runs only when the main queue was empty at the start,
                    // and at most one runs per pass.
                    await YieldToGuestWorkAsync(stoppingToken);
                    if (SecondQueue.TryDequeue(out int guestSecondGraceId))
                        await ProcessVideo(guestSecondGraceId, stoppingToken);
                }
            }
            else
            {
                // Each main item is preceded by another guest drain and yield, so guest work that
                // arrives during a long main queue is not held back until the end.
                for (int i = 0; i < mainCount; i++)
                {
                    await DrainGuestWaitingAsync(ProcessVideo, stoppingToken);
                    await YieldToGuestWorkAsync(stoppingToken);

                    // TryDequeue can fail if the queue was cleared meanwhile, for example by a
                    // login change; that slot of the loop is then skipped.
                    if (MainQueue.TryDequeue(out int id))
                        await ProcessVideo(id, stoppingToken);
                }
            }
        }

        private void FillLowPriorityQueue()
        {
            // SyncFailed records and those rejected as too large are left out. Entities are read
            // through the processor service's repository, not the injected one.
            var source = _videoProcessorLocalService.Repository.GetNotSyncedEntities()?.Where(x => x.CurrentSyncStatus != SyncStatus.SyncFailed && x.ProcessingError?.Contains("RequestEntityTooLarge", StringComparison.OrdinalIgnoreCase) != true).ToList();
            foreach (var entity in source)
            {
                // A record stuck in Syncing that never reached the cloud is treated as an
                // interrupted upload: it is reset to LocalOnly and saved.
                if (entity.CurrentSyncStatus == SyncStatus.Syncing && !entity.IsCloudObjectExist)
                {
                    entity.CurrentSyncStatus = SyncStatus.LocalOnly;
                    _videoProcessorLocalService.Repository.Update(entity);

                    Enqueue(entity);
                    ForceSyncNow();
                    // After the first interrupted upload is found, the loop stops, so the records
                    // after it are not queued in this fill.
                    return;
                }
                else
                {
                    Enqueue(entity);
                }
            }
        }

        private async Task ProcessVideo(int id, CancellationToken stoppingToken)
        {
            // The id may belong to a record deleted since it was queued; such ids are dropped
            // without requeuing.
            var currentVideoEntity = _videoRepository.GetById(id);

            if (currentVideoEntity == null)
            {
                return;
            }

            switch (currentVideoEntity.CurrentSyncStatus)
            {
                case SyncStatus.LocalOnly:
                    // The status is set on the in-memory entity only; the repository calls in the
                    // later steps decide what gets saved.
                    currentVideoEntity.CurrentSyncStatus = SyncStatus.Syncing;
                    // The epoch is captured before the first await and passed on to UploadVideo,
                    // so both the check and the upload are judged against the same tenant.
                    long epoch0 = CurrentTenantEpoch;

                    var uploadAfterCheckResponse = await CheckRemoteVideoExist(currentVideoEntity);
                    if (TenantChangedSince(epoch0, "check-video", id))
                        return; // tenant changed: the old answer is not applied
                    // A successful check that found nothing falls through to UploadVideo. One that
                    // found a match maps the record to the existing cloud id, so no bytes are
                    // sent.
                    if (uploadAfterCheckResponse.Success)
                    {
                        if (uploadAfterCheckResponse.IsExist)
                        {
                            // Video is already in the cloud; map it and mark as synced.
                            _videoRepository.MarkAsSynced(id, uploadAfterCheckResponse.Video!.CloudId);
                            break;
                        }
                    }
                    else
                    {
                        // HTTP 402 waits five seconds before requeuing. The delay observes
                        // stoppingToken, so a shutdown ends the wait with a cancellation
                        // exception.
                        if (uploadAfterCheckResponse.StatusCode == HttpStatusCode.PaymentRequired)
                        {
                            // Credits/subscription exhausted: wait 5s, re-queue.
                            _logger.LogWarning("Remote video check: Payment Required — credits/subscription exhausted; 5s backoff.");
                            await Task.Delay(TimeSpan.FromSeconds(5), stoppingToken);
                            currentVideoEntity.CurrentSyncStatus = SyncStatus.LocalOnly;
                            Enqueue(currentVideoEntity);
                            break;
                        }

                        _logger.LogWarning("Error checking remote video; will retry: {Message}", uploadAfterCheckResponse.Message);
                        // Any other failed check, including a file that could not be read for
                        // hashing, resets the record to LocalOnly and queues it again.
                        currentVideoEntity.CurrentSyncStatus = SyncStatus.LocalOnly;
                        Enqueue(currentVideoEntity);
                        break;
                    }

                    await UploadVideo(currentVideoEntity, epoch0);
                    break;

                case SyncStatus.LocalChanged:
                    // A local edit with no cloud id cannot be sent as an update. The record is put
                    // back to LocalOnly and RequestUpdateFunc is invoked; it is not queued here.
                    if (string.IsNullOrEmpty(currentVideoEntity.CloudId))
                    {
                        currentVideoEntity.CurrentSyncStatus = SyncStatus.LocalOnly;
                        currentVideoEntity.RequestUpdateFunc?.Invoke();

                        break;
                    }

                    // The epoch is read just before the call, so UpdateVideo discards the answer
                    // if the tenant changes while the request is in flight.
                    currentVideoEntity.CurrentSyncStatus = SyncStatus.Syncing;
                    await UpdateVideo(currentVideoEntity, CurrentTenantEpoch);
                    break;

                case SyncStatus.Syncing:
                    // A record already in the cloud stays in Syncing when requeued, so the next
                    // visit lands in this branch again.
                    if (!currentVideoEntity.IsCloudObjectExist)
                    {
                        currentVideoEntity.CurrentSyncStatus = SyncStatus.LocalOnly;
                    }

                    // Interrupted: requeue, uploading again if not yet in the cloud.
                    Enqueue(currentVideoEntity);
                    return;

                case SyncStatus.RemoteOnly:

                    // Shown as Pulling while the download runs.
                    currentVideoEntity.CurrentSyncStatus = SyncStatus.PullSyncing;
                    // PullVideo saves or deletes the record itself, or resets it to RemoteOnly on
                    // failure.
                    await PullVideo(currentVideoEntity, CurrentTenantEpoch);

                    break;

                case SyncStatus.PullSyncing:
                    // Interrupted mid-pull (shutdown): back to NotPulled so it
                    // is pulled again from the start (partial parts are per-run
                    // temp files, so nothing was left in the library).
                    currentVideoEntity.CurrentSyncStatus = SyncStatus.RemoteOnly;
                    Enqueue(currentVideoEntity);
                    break;

                // Terminal states: nothing is done, and the id leaves the queue without being
                // requeued.
                case SyncStatus.SyncFailed:
                case SyncStatus.Synced:
                    break;
            }


        }

        /// <summary>
        /// Media diagnostics, written only in DEBUG and DEVICELOG builds.
        /// </summary>
        [Conditional("DEBUG")]
        [Conditional("DEVICELOG")]
        private static void MediaDiag(string message)
        {
            // With the Conditional attributes, calls to this method are removed in other builds,
            // including the evaluation of their interpolated message arguments.
            Trace.WriteLine($"[MEDIADIAG][VIDSYNC] {message}");
        }

        private async Task PullVideo(VideoLocalEntity currentVideoEntity, long epoch)
        {
            // The metadata request uses a 60-second timeout; the file bytes are fetched separately
            // below.
            var response = await ApiClientService.SendPostRequest<PullMediaRequest, PullVideoResponse>("/userdata/pullvideo", new PullMediaRequest()
            {
                CloudId = currentVideoEntity.CloudId
            }, 60);

            // On a tenant change the record is left in PullSyncing and not requeued.
            if (TenantChangedSince(epoch, "pull-video", currentVideoEntity.LocalId))
                return; // tenant changed: the download is not applied

            if (!response.Success)
            {
                // VideoNotFound is the only failure that deletes the record. Every other failure
                // keeps it and queues it again.
                if (response.ResultCode == UserDataResultCode.VideoNotFound)
                {
                    // Server deleted it: detach references (owner handler) and remove the local copy.
                    var deletedCloudId = currentVideoEntity.CloudId;
                    // The cloud id is copied before the delete so subscribers can still be told
                    // which video vanished.
                    _videoRepository.Delete(currentVideoEntity);

                    if (!string.IsNullOrEmpty(deletedCloudId))
                    {
                        _logger.LogInformation("[OrphanCleanup] VideoNotFound → cascade cleanup for CloudId={CloudId}", deletedCloudId);
                        // A throwing subscriber is only logged, so the pull ends normally.
                        try
                        {
                            VideoRemoteDeleted?.Invoke(deletedCloudId);
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError(ex, "[OrphanCleanup] VideoRemoteDeleted handler hata, CloudId={CloudId}", deletedCloudId);
                        }
                    }

                    return;
                }

                Enqueue(currentVideoEntity);

                // Unreachable-server failures are logged as warnings and other failures as errors;
                // both are requeued the same way.
                if (NetworkFailure.IsUnreachable(response.StatusCode, response.Message))
                {
                    _logger.LogWarning("Failed to pull video (unreachable). CloudId: {CloudId}, Error: {Error}", currentVideoEntity.CloudId, response.Message);
                }
                else
                {
                    _logger.LogError("Failed to pull video. CloudId: {CloudId}, Error: {Error}", currentVideoEntity.CloudId, response.Message);
                }

                currentVideoEntity.CurrentSyncStatus = SyncStatus.RemoteOnly;

                return;
            }

            // No payload on success: the video is gone.
            if (response.Video == null)
            {
                _videoRepository.Delete(currentVideoEntity);
                return;
            }

            // Server metadata is saved with status PullSyncing before the download, so an
            // interruption is seen as a mid-pull record on the next visit.
            currentVideoEntity.UpdateParameters(response.Video);
            currentVideoEntity.CurrentSyncStatus = SyncStatus.PullSyncing;
            _videoRepository.Update(currentVideoEntity);

            // The download goes to a per-run temp part file first.
            string partPath = Path.Combine(Path.GetTempPath(), "GalriVio", "pull",
                Guid.NewGuid().ToString("N") + ".part");
            try
            {
                // Creates the temp pull folder if it is absent; doing so when it already exists
                // does no harm.
                Directory.CreateDirectory(Path.GetDirectoryName(partPath)!);

                // The timeout is derived from the larger of the two recorded sizes, with 1800
                // passed as the second argument.
                int timeoutSeconds = DownloadTimeouts.ForBytes(Math.Max(currentVideoEntity.FileBytesSize, currentVideoEntity.LocalOriginalFileSizeBytes), 1800);
                var pullWatch = System.Diagnostics.Stopwatch.StartNew();
                MediaDiag(
                    $"pull start id={currentVideoEntity.LocalId} file={currentVideoEntity.FileName} bytes={currentVideoEntity.FileBytesSize} " +
                    $"timeout={timeoutSeconds}s url={currentVideoEntity.RemoteUrl}");

                // The stream factory opens the part file only when the download asks for it.
                // Cancellation uses the transfer token, not the job's stoppingToken.
                var downloaded = await ApiClientService.DownloadToStreamAsync(
                    currentVideoEntity.RemoteUrl,
                    () => FileHelper.Create(partPath),
                    timeoutSeconds: timeoutSeconds,
                    cancellationToken: TransferCancellationToken);

                // A tenant change after the download discards the bytes; the finally block still
                // removes the part file.
                if (TenantChangedSince(epoch, "pull-video", currentVideoEntity.LocalId))
                    return;

                if (!downloaded.Success)
                {
                    MediaDiag(
                        $"pull FAIL id={currentVideoEntity.LocalId} elapsed={pullWatch.ElapsedMilliseconds}ms outcome={downloaded.FailureKind} " +
                        $"status={downloaded.StatusCode} written={downloaded.BytesWritten} msg={downloaded.Message}");

                    // A failed download keeps the record and tries again later from RemoteOnly.
                    Enqueue(currentVideoEntity);

                    currentVideoEntity.CurrentSyncStatus = SyncStatus.RemoteOnly;
                    return;
                }

                // A successful response with zero bytes written is treated like a missing video,
                // and the record is deleted.
                if (downloaded.BytesWritten == 0)
                {
                    MediaDiag($"pull EMPTY id={currentVideoEntity.LocalId} elapsed={pullWatch.ElapsedMilliseconds}ms status={downloaded.StatusCode} — deleting local record");
                    _videoRepository.Delete(currentVideoEntity);
                    return;
                }

                MediaDiag($"pull ok id={currentVideoEntity.LocalId} elapsed={pullWatch.ElapsedMilliseconds}ms status={downloaded.StatusCode} written={downloaded.BytesWritten} bytes");

                // The downloaded part file is probed for video details; a file that cannot be
                // probed deletes the record instead of retrying.
                var fileInfoResult = _videoProcessorLocalService.GenerateVideoInformationFromFile(partPath, currentVideoEntity);

                if (!fileInfoResult.Success)
                {
                    MediaDiag($"pull probe-FAIL id={currentVideoEntity.LocalId} written={downloaded.BytesWritten} reason={fileInfoResult.Message} — deleting local record");
                    _videoRepository.Delete(currentVideoEntity);
                    return;
                }

                // Details read from the file replace the server metadata applied earlier, before
                // the record is marked as pulled.
                currentVideoEntity.UpdateParameters(fileInfoResult.Video!.GetDtoModel());

                _videoRepository.MarkAsPulled(currentVideoEntity);
            }
            catch (HttpRequestException)
            {
                // HTTP errors, cancellations and any other exception all get the same handling:
                // skip on a tenant change, otherwise requeue as RemoteOnly.
                if (TenantChangedSince(epoch, "pull-video", currentVideoEntity.LocalId))
                    return;

                Enqueue(currentVideoEntity);

                currentVideoEntity.CurrentSyncStatus = SyncStatus.RemoteOnly;
            }
            catch (TaskCanceledException)
            {
                if (TenantChangedSince(epoch, "pull-video", currentVideoEntity.LocalId))
                    return;

                Enqueue(currentVideoEntity);

                currentVideoEntity.CurrentSyncStatus = SyncStatus.RemoteOnly;
            }
            catch (Exception)
            {
                if (TenantChangedSince(epoch, "pull-video", currentVideoEntity.LocalId))
                    return;

                Enqueue(currentVideoEntity);

                currentVideoEntity.CurrentSyncStatus = SyncStatus.RemoteOnly;
            }
            finally
            {
                // Remove the temporary part file.
                try
                {
                    // This runs on success too, so anything that needs the downloaded bytes must
                    // use them before this method returns.
                    if (FileHelper.Exists(partPath))
                        FileHelper.Delete(partPath);
                }
                catch
                {
                    // Geçici dosya temizliği sessiz geçilir.
                }
            }
        }

        private async Task UpdateVideo(VideoLocalEntity currentVideoEntity, long epoch)
        {
            // The whole local entity is sent as a DTO, not just the fields that changed.
            var request = new SyncVideoRequest()
            {
                VideoData = currentVideoEntity.GetDtoModel()
            };

            try
            {
                // The update request uses a 60-second timeout.
                var response = await ApiClientService.SendPostRequest<SyncVideoRequest, SyncVideoResponse>("/userdata/updatevideo", request, 60);

                if (TenantChangedSince(epoch, "update-video", currentVideoEntity.LocalId))
                    return; // tenant changed: the answer is not applied

                if (!response.Success)
                {
                    // 4xx (other than 402, 408 and 429) = permanent error: retrying the same file
                    // gives the same error, so the entity is set to SyncError instead.
                    if ((int)response.StatusCode >= 400 && (int)response.StatusCode < 500
                        && response.StatusCode != HttpStatusCode.TooManyRequests
                        && response.StatusCode != HttpStatusCode.RequestTimeout
                        && response.StatusCode != HttpStatusCode.PaymentRequired)
                    {
                        // Example: 404 marks the record failed for good. A 429, 408, 402 or any
                        // 5xx keeps it LocalChanged and queues it again.
                        _logger.LogWarning("[VIDGUARD] updatevideo permanent {Status} → SyncFailed (retry yok): localId={LocalId} msg={Msg}", (int)response.StatusCode, currentVideoEntity.LocalId, response.Message);
                        _videoRepository.SetErrorCloudSyncStatus(currentVideoEntity, response.StatusCode.ToString());
                        return;
                    }

                    currentVideoEntity.CurrentSyncStatus = SyncStatus.LocalChanged;
                    Enqueue(currentVideoEntity);
                    return;
                }

                // A successful update saves the record with the cloud id from the response.
                _videoRepository.MarkAsSynced(currentVideoEntity, response.Video!.CloudId);
            }
            catch
            {
                // Any exception from the request counts as temporary, so the edit is requeued
                // unless the tenant changed.
                if (TenantChangedSince(epoch, "update-video", currentVideoEntity.LocalId))
                    return;

                currentVideoEntity.CurrentSyncStatus = SyncStatus.LocalChanged;
                Enqueue(currentVideoEntity);
            }
        }

        private async Task UploadVideo(VideoLocalEntity currentVideoEntity, long epoch)
        {
            // The limit is 500 × 1024 × 1024 = 524,288,000 bytes, checked against FileBytesSize
            // before the content is inspected.
            if (currentVideoEntity.FileBytesSize > 500 * 1024 * 1024)
            {
                // File larger than 500 MB is considered too large for Upload
                currentVideoEntity.CurrentSyncStatus = SyncStatus.SyncFailed;
                // The ProcessingError name "RequestEntityTooLarge" is what IsPermanentlyRejected
                // and FillLowPriorityQueue match on, so the file is not queued again later.
                currentVideoEntity.ProcessingError = HttpStatusCode.RequestEntityTooLarge.ToString();
                _videoRepository.SetErrorCloudSyncStatus(currentVideoEntity, HttpStatusCode.RequestEntityTooLarge.ToString());
                return;
            }

            // Local content check before any upload: the file's real bytes decide.
            // Rejected → InvalidMediaFormat, only the message tells the reason.
            var localContent = VideoContentValidator.Check(currentVideoEntity.LocalPath);
            // The file is judged by its own bytes before any network upload; a rejected file never
            // reaches the server.
            if (localContent.IsRejected)
            {
                // An image verdict names the detected image detail. Any other rejected verdict
                // gets the incomplete-recording message.
                string rescueMessage = localContent.Verdict == VideoContentValidator.Verdict.Image
                    ? $"The file is a {localContent.Detail} image, not a video; it cannot be stored as a video."
                    : "The video file is incomplete: the recording was never finalized (no 'moov' box), so it cannot be played.";

                Trace.WriteLine($"[VIDREJECT] YEREL kontrol reddetti (sunucuya gitmedi) verdict={localContent.Verdict} detail={localContent.Detail}: localId={currentVideoEntity.LocalId} file={currentVideoEntity.FileName}");
                // Saves the tagged error as the processing error and the plain message separately,
                // in the same format RejectInvalidMedia uses.
                _videoRepository.SetErrorCloudSyncStatus(currentVideoEntity, InvalidMediaFormatError + ": " + rescueMessage, rescueMessage);

                // A throwing subscriber is only traced, so the rejection is still final and the
                // method ends normally.
                try
                {
                    VideoRejectedAsInvalidMedia?.Invoke(currentVideoEntity, rescueMessage);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"[VIDREJECT] handler hata: {ex.GetType().Name} {ex.Message}");
                }
                return;
            }

            // Every video goes through the chunked upload.
            await UploadChunkedAsync(currentVideoEntity, epoch);
        }

        /// <summary>
        /// Chunked upload diagnostics.
        /// </summary>
        private static void ChunkDiag(string message)
        {
            // Unlike MediaDiag, this method has no Conditional attribute, so these lines are
            // written in every build.
            Trace.WriteLine($"[VIDCHUNK] {message}");
        }

        /// <summary>Transport-level outcomes: server may simply be unavailable.</summary>
        private static bool Unreachable(FailureKind kind) => kind is
            FailureKind.NoNetwork or
            FailureKind.Timeout or FailureKind.Transport or
            FailureKind.RateLimited or FailureKind.ServerError;

        /// <summary>
        /// Forgets the stored upload id and its expiry.
        /// </summary>
        private void ClearUpload(VideoLocalEntity e)
        {
            // Nothing to forget: returning here skips a repository write.
            if (e.UploadId == null && e.UploadExpiresAtUtc == null)
                return;

            // Both fields are cleared together and saved in a single update.
            e.UploadId = null;
            e.UploadExpiresAtUtc = null;
            _videoRepository.Update(e);
        }

        /// <summary>Temporary network/server error: the status is reset and the entity retried.</summary>
        private void RetryLater(VideoLocalEntity e, string reason)
        {
            // Reset to LocalOnly, the record goes through the existence check again before the
            // next upload attempt.
            ChunkDiag($"retry localId={e.LocalId}: {reason}");
            e.CurrentSyncStatus = SyncStatus.LocalOnly;
            Enqueue(e);
        }

        /// <summary>
        /// Permanent error: SyncError with the HTTP code (or result code) as
        /// processing error.
        /// </summary>
        private void FailPermanently(VideoLocalEntity e, HttpStatusCode? code, UserDataResultCode resultCode, string message)
        {
            // The status code and result code may be null or default; both go into the trace and
            // the log.
            ChunkDiag($"FAILED localId={e.LocalId} {(int?)code} {resultCode} msg={message}");
            _logger.LogWarning("[VIDCHUNK] permanent {Status} → SyncFailed: localId={LocalId} msg={Msg}", (int?)code, e.LocalId, message);
            e.CurrentSyncStatus = SyncStatus.SyncFailed;
            // Example: code 413 gives ProcessingError "RequestEntityTooLarge", which the login
            // requeue then skips. With no code, the result code name is stored instead.
            e.ProcessingError = code?.ToString() ?? resultCode.ToString();
            // The saved error message combines the numeric code, the result code and the server
            // message, as in "413 <resultCode>: <message>".
            _videoRepository.SetErrorCloudSyncStatus(e, $"{(int?)code} {resultCode}: {message}");
        }

        /// <summary>
        /// The server rejected the content (<see cref="UserDataResultCode.InvalidMediaFormat"/>):
        /// permanent rejection — SyncError with ProcessingError=InvalidMediaFormat;
        /// the owner is told through VideoRejectedAsInvalidMedia.
        /// </summary>
        private void RejectInvalidMedia(VideoLocalEntity e, string serverMessage)
        {
            // Example: server message "bad file" stores "InvalidMediaFormat: bad file", which
            // RejectionMessageOf turns back into "bad file". A null message leaves just the
            // prefix.
            string error = InvalidMediaFormatError + ": " + serverMessage;
            Trace.WriteLine($"[VIDREJECT] chunked InvalidMediaFormat → SyncFailed, login retry yok: localId={e.LocalId} file={e.FileName} size={e.FileBytesSize}B msg={serverMessage}");

            e.CurrentSyncStatus = SyncStatus.SyncFailed;
            // The plain message falls back to the full tagged error when the server sent none.
            _videoRepository.SetErrorCloudSyncStatus(e, error, serverMessage ?? error);

            // Subscriber errors are traced and swallowed, so the rejection has already been saved
            // whatever a handler does.
            try
            {
                VideoRejectedAsInvalidMedia?.Invoke(e, serverMessage ?? string.Empty);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"[VIDREJECT] handler hata: {ex.GetType().Name} {ex.Message}");
            }
        }

/// <summary>
/// Asks the server whether the video already exists, by SHA-256 hash and length.
/// </summary>
private async Task<CheckVideoResponse> CheckRemoteVideoExist(VideoLocalEntity currentVideoEntity)
        {
            // The hash is computed once and kept on the entity. The file is streamed to compute it,
            // so a file of any size can be hashed.
            if (string.IsNullOrEmpty(currentVideoEntity.LocalSha256Hash))
            {
                // SHA256 hash is not calculated yet, calculate it now
                try
                {
                    // The size comes from the same open handle, so it always matches the hash.
                    (currentVideoEntity.LocalSha256Hash, currentVideoEntity.LocalOriginalFileSizeBytes) = FileHelper.GetSHA256HashFromFile(currentVideoEntity.LocalPath);
                }
                catch
                {
                    // A read failure comes back as an unsuccessful check, which ProcessVideo
                    // retries. A missing file comes back as a check that found nothing, so the
                    // upload step fails it for good.
                    return new CheckVideoResponse(!FileHelper.Exists(currentVideoEntity.LocalPath));
                }
            }

            // Hash and size are saved on the in-memory entity only at this point; the request is
            // built from those values.
            var request = new CheckFileRequest()
            {
                LocalFileSizeBytes = currentVideoEntity.LocalOriginalFileSizeBytes,
                LocalSha256Hash = currentVideoEntity.LocalSha256Hash
            };

            // Exceptions from the request become a failed response with a message, which
            // ProcessVideo treats as a temporary error and retries.
            try
            {
                return await ApiClientService.SendPostRequest<CheckFileRequest, CheckVideoResponse>("/userdata/checkvideo", request, 60);
            }
            catch (Exception ex)
            {
                return new CheckVideoResponse(false)
                {
                    Message = $"Error checking remote video: {ex.Message}"
                };
            }
        }

    }
}
