/*
 * Sends one local video to the server in chunks and then marks it synced. If the chunked endpoints
 * were recently reported missing, or the local file is gone, it stops at once. Otherwise it either
 * resumes a stored upload through the status call, or opens a new one through the start call;
 * start may also report that the server already has the file. After that come the chunk transfer
 * and the complete call. The upload id and its expiry are kept on the entity and saved through the
 * repository, so an interrupted run can resume on a later pass. After every awaited server call
 * the tenant epoch is checked first. Every path ends in RetryLater, FailPermanently,
 * RejectInvalidMedia or MarkAsSynced; nothing is thrown to the caller.
 */
using GalriVio.Client.ApiClientLibrary.Models;
using GalriVio.Client.FileManagementLibrary.Helpers;
using GalriVio.Client.VideoProcessorLibrary.Models.Entities;
using GalriVio.UserDataLibrary.Core;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Api.Upload;
using System.Net;

namespace GalriVio.Client.VideoProcessorLibrary.Services
{
    public partial class VideoCloudSyncService
    {
        /// <summary>
        /// Uploads the video through the chunked-upload endpoints and marks it synced: start (or,
        /// for a stored upload id that has not expired, the status of that upload, so only the
        /// missing chunks are sent again), the chunks, then complete. When the server already
        /// holds a file with the same hash, start answers without an upload id and the chunks are
        /// skipped. Failures leave the entity for a later try or fail it for good; nothing is
        /// thrown.
        /// </summary>
        private async Task UploadChunkedAsync(VideoLocalEntity currentVideoEntity, long epoch)
        {
            // After the server answered that it has no chunked endpoints, uploads wait out the
            // recheck interval.
            if (DateTime.UtcNow < _chunkedUnavailableUntilUtc)
            {
                // No server call is made in this window; the entity is only handed back for a
                // later pass, with the deadline in the reason text.
                RetryLater(currentVideoEntity, $"chunked upload unavailable until {_chunkedUnavailableUntilUtc:O}");
                return;
            }

            // Retrying cannot bring back a missing source file, so this fails for good with no
            // status code and ResultCode None.
            if (!FileHelper.Exists(currentVideoEntity.LocalPath))
            {
                FailPermanently(currentVideoEntity, null, UserDataResultCode.None, "Local video file not found: " + currentVideoEntity.LocalPath);
                return;
            }

            // A new source per upload, so a cancel aimed at an earlier upload does not stop this one.
            ctsUpload = new CancellationTokenSource();
            // The linked token fires when either this upload's own source or the shared transfer
            // token is cancelled; the using disposes the linked source when the method exits.
            using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(ctsUpload.Token, TransferCancellationToken);
            var cancellationToken = linkedCts.Token;
            // Marks which entity is in flight; the finally block resets it to null on every exit,
            // early returns included.
            _currentlyUploadingEntityLocalId = currentVideoEntity.LocalId;

            try
            {
                // Either the resume branch or the start branch fills these; pendingChunks stays
                // null for a fresh upload, which the chunk step reads as send every chunk.
                string? uploadId = null;
                int chunkSizeBytes = 0;
                int chunkCount = 0;
                IReadOnlyCollection<int>? pendingChunks = null;

                // Resume: the server lists the chunks it still lacks for a stored, unexpired upload.
                if (!string.IsNullOrEmpty(currentVideoEntity.UploadId)
                    && (currentVideoEntity.UploadExpiresAtUtc == null || currentVideoEntity.UploadExpiresAtUtc > DateTime.UtcNow))
                {
                    var status = await ApiClientService.SendPostRequestWithOutcomeAsync<UploadIdRequest, UploadStatusResponse>(
                        UserDataEndpoints.UploadStatus,
                        new UploadIdRequest { UploadId = currentVideoEntity.UploadId },
                        60,
                        null,
                        cancellationToken);

                    // Checked right after the await: if the tenant changed while the call was in
                    // flight, the method returns without touching the entity, so the answer is
                    // never applied to the wrong tenant.
                    if (TenantChangedSince(epoch, "upload-status-video", currentVideoEntity.LocalId))
                        return;

                    if (status.Response.Success)
                    {
                        uploadId = currentVideoEntity.UploadId;
                        chunkSizeBytes = status.Response.ChunkSizeBytes;
                        chunkCount = status.Response.ChunkCount;
                        // MissingChunks holds the indices the server still lacks. For example,
                        // with chunkCount 10 and missing {3, 7}, only those two chunks are sent;
                        // an empty list skips the chunk step and goes straight to complete.
                        pendingChunks = status.Response.MissingChunks;
                        ChunkDiag($"resume localId={currentVideoEntity.LocalId} uploadId={uploadId} missing={pendingChunks.Count}/{chunkCount}");
                    }
                    else if (Unreachable(status.FailureKind))
                    {
                        // A network-level failure keeps the stored upload id, so the next pass
                        // asks for the status again instead of starting over.
                        RetryLater(currentVideoEntity, $"status {status.FailureKind} {status.Response.Message}");
                        return;
                    }
                    else
                    {
                        // The stored upload is gone or unusable: start a new one.
                        ChunkDiag($"stored upload dropped localId={currentVideoEntity.LocalId} {status.Response.ResultCode}");
                        // uploadId is still null here, so the start branch below opens a new
                        // upload in this same pass.
                        ClearUpload(currentVideoEntity);
                    }
                }
                else
                {
                    // The entity has no stored id, or the id has expired (a null expiry counts as
                    // not expired), so any stale upload data is cleared before a fresh start.
                    ClearUpload(currentVideoEntity);
                }

                if (uploadId == null)
                {
                    // The SHA-256 hash and file size sent with the metadata are what let the
                    // server match a file it already holds.
                    var start = await ApiClientService.SendPostRequestWithOutcomeAsync<VideoUploadStartRequest, VideoUploadStartResponse>(
                        UserDataEndpoints.VideoUploadStart,
                        new VideoUploadStartRequest
                        {
                            VideoData = currentVideoEntity.GetDtoModel(),
                            UploadSha256Hash = currentVideoEntity.LocalSha256Hash,
                            UploadFileSizeBytes = currentVideoEntity.LocalOriginalFileSizeBytes,
                        },
                        60,
                        null,
                        cancellationToken);

                    if (TenantChangedSince(epoch, "upload-start-video", currentVideoEntity.LocalId))
                        return;

                    var startResponse = start.Response;
                    if (!startResponse.Success)
                    {
                        // A media-format rejection is handled by RejectInvalidMedia rather than by
                        // the generic failure path.
                        if (startResponse.ResultCode == UserDataResultCode.InvalidMediaFormat)
                        {
                            RejectInvalidMedia(currentVideoEntity, startResponse.Message);
                            return;
                        }

                        // A 404 that really came from the server means the endpoint is missing,
                        // not that the network failed. The whole chunked path is then paused until
                        // now plus ChunkedRecheckInterval, and that deadline is checked at the top
                        // of this method.
                        if (startResponse.StatusCode == HttpStatusCode.NotFound && start.ReachedServer)
                        {
                            _chunkedUnavailableUntilUtc = DateTime.UtcNow + ChunkedRecheckInterval;
                            RetryLater(currentVideoEntity, "start: chunked endpoint not found");
                            return;
                        }

                        if (Unreachable(start.FailureKind))
                        {
                            RetryLater(currentVideoEntity, $"start {start.FailureKind} {startResponse.Message}");
                            return;
                        }

                        // Any other failed answer that was not judged unreachable is treated as
                        // final.
                        FailPermanently(currentVideoEntity, startResponse.StatusCode, startResponse.ResultCode, startResponse.Message);
                        return;
                    }

                    // No upload id: the server already had this file and answers with its video at once.
                    if (string.IsNullOrEmpty(startResponse.UploadId))
                    {
                        // A success with neither an upload id nor a video is not taken as a dedup
                        // result and is retried.
                        if (startResponse.Video == null)
                        {
                            RetryLater(currentVideoEntity, "start: no upload id and no video");
                            return;
                        }

                        ChunkDiag($"dedup localId={currentVideoEntity.LocalId} cloudId={startResponse.Video.CloudId}");
                        // The existing cloud id is used as is; no bytes are sent.
                        _videoRepository.MarkAsSynced(currentVideoEntity, startResponse.Video.CloudId);
                        return;
                    }

                    uploadId = startResponse.UploadId;
                    chunkSizeBytes = startResponse.ChunkSizeBytes;
                    chunkCount = startResponse.ChunkCount;

                    // Kept on the entity so an interrupted upload resumes instead of starting over.
                    currentVideoEntity.UploadId = uploadId;
                    currentVideoEntity.UploadExpiresAtUtc = startResponse.ExpiresAtUtc;
                    // Saved before any chunk is sent, so a crash in the middle of the transfer
                    // still leaves the id for the resume path.
                    _videoRepository.Update(currentVideoEntity);
                    ChunkDiag($"start localId={currentVideoEntity.LocalId} uploadId={uploadId} chunks={chunkCount}x{chunkSizeBytes}B");
                }

                // null means a fresh upload, so all chunkCount chunks are sent; an empty resume
                // list means the server already has every chunk.
                if (pendingChunks == null || pendingChunks.Count > 0)
                {
                    // The file is passed as a factory that opens it for reading. The builder
                    // lambda stamps each chunk's bytes with the upload id and its index.
                    // pendingChunks, when not null, names the indices to send.
                    var chunks = await ApiClientService.SendChunksAsync<UploadChunkResponse>(
                        UserDataEndpoints.UploadChunk,
                        () => FileHelper.OpenRead(currentVideoEntity.LocalPath!),
                        chunkSizeBytes,
                        chunkCount,
                        (index, bytes) => new UploadChunkRequest { UploadId = uploadId, ChunkIndex = index, Data = bytes },
                        pendingChunks,
                        GenerateProgress(currentVideoEntity),
                        120,
                        cancellationToken);

                    if (TenantChangedSince(epoch, "upload-chunk-video", currentVideoEntity.LocalId))
                        return;

                    if (!chunks.Completed)
                    {
                        // Cancellation or a network failure keeps the upload id, so the next try
                        // resumes with the missing chunks.
                        if (chunks.FailureKind == FailureKind.Cancelled || Unreachable(chunks.FailureKind))
                        {
                            RetryLater(currentVideoEntity, $"chunk {chunks.FailedChunkIndex} {chunks.FailureKind}");
                            return;
                        }

                        // Any other chunk failure is final; the status code comes from the last
                        // chunk response, and is null if there was none.
                        FailPermanently(currentVideoEntity, chunks.LastResponse?.StatusCode, UserDataResultCode.None,
                            $"chunk {chunks.FailedChunkIndex} {chunks.FailureKind}: {chunks.LastResponse?.Message}");
                        return;
                    }
                }

                // Asks the server to assemble the upload; a success also has to carry the
                // resulting video, or it is handled as a failure below.
                var complete = await ApiClientService.SendPostRequestWithOutcomeAsync<UploadIdRequest, GalriVio.UserDataLibrary.Core.Models.Api.Video.SyncVideoResponse>(
                    UserDataEndpoints.VideoUploadComplete,
                    new UploadIdRequest { UploadId = uploadId },
                    300,
                    null,
                    cancellationToken);

                if (TenantChangedSince(epoch, "upload-complete-video", currentVideoEntity.LocalId))
                    return;

                var completeResponse = complete.Response;
                if (!completeResponse.Success || completeResponse.Video == null)
                {
                    if (completeResponse.ResultCode == UserDataResultCode.InvalidMediaFormat)
                    {
                        // The upload is cleared first, so a rejected file is not left with an id
                        // that points at it.
                        ClearUpload(currentVideoEntity);
                        RejectInvalidMedia(currentVideoEntity, completeResponse.Message);
                        return;
                    }

                    // An expired upload starts over; one that lacks chunks resumes on the next try.
                    if (completeResponse.ResultCode == UserDataResultCode.UploadNotFound)
                    {
                        ClearUpload(currentVideoEntity);
                        RetryLater(currentVideoEntity, "complete: upload not found");
                        return;
                    }

                    if (completeResponse.ResultCode == UserDataResultCode.UploadIncomplete || Unreachable(complete.FailureKind))
                    {
                        RetryLater(currentVideoEntity, $"complete {complete.FailureKind} {completeResponse.ResultCode} {completeResponse.Message}");
                        return;
                    }

                    // Any other failure of the complete call drops the upload and fails the entity
                    // for good.
                    ClearUpload(currentVideoEntity);
                    FailPermanently(currentVideoEntity, completeResponse.StatusCode, completeResponse.ResultCode, completeResponse.Message);
                    return;
                }

                // Cleared before MarkAsSynced so that the resume check at the top, which keys on
                // UploadId, never picks up a finished upload.
                currentVideoEntity.UploadId = null;
                currentVideoEntity.UploadExpiresAtUtc = null;
                _videoRepository.MarkAsSynced(currentVideoEntity, completeResponse.Video.CloudId);
                ChunkDiag($"uploaded localId={currentVideoEntity.LocalId} cloudId={completeResponse.Video.CloudId}");
            }
            catch (OperationCanceledException)
            {
                // Cancelled for a high-priority upload or on shutdown: the stored upload id lets
                // the next try resume.
                if (TenantChangedSince(epoch, "upload-video", currentVideoEntity.LocalId))
                    return;
                RetryLater(currentVideoEntity, "cancelled");
            }
            catch (Exception ex)
            {
                if (TenantChangedSince(epoch, "upload-video", currentVideoEntity.LocalId))
                    return;
                // Any other exception is treated as passing: the entity is retried later, with the
                // exception type and message as the reason.
                RetryLater(currentVideoEntity, ex.GetType().Name + " " + ex.Message);
            }
            finally
            {
                _currentlyUploadingEntityLocalId = null;
            }
        }
    }
}
