/*
 * Uploads a local audio file to the server in three steps (start, chunks, complete) and turns each
 * step's outcome into a cloud audio answer, a deferred retry or a permanent failure. A NotFound
 * from start that reached the server sets the shared _chunkedUnavailableUntilUtc, so later calls
 * defer their entries until that time passes. The upload id from start ties the chunk and complete
 * calls together, and start also supplies the chunk size and count. Cancellation during the chunks
 * is rethrown instead of being recorded on the entry.
 */
using GalriVio.Client.ApiClientLibrary.Models;
using GalriVio.Client.AudioProcessorLibrary.Models.Entities;
using GalriVio.Client.FileManagementLibrary.Helpers;
using GalriVio.UserDataLibrary.Core;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Api.Audio;
using GalriVio.UserDataLibrary.Core.Models.Api.Upload;
using System.Net;

namespace GalriVio.Client.AudioProcessorLibrary.Services;

public partial class AudioCloudSyncService
{
    /// <summary>
    /// Uploads the audio file through the chunked-upload endpoints: start, the chunks, then
    /// complete. When the server already holds a file with the same hash, start answers without
    /// an upload id and the chunks are skipped. Returns the server's answer with the cloud audio;
    /// null when the entry was put back for a later try or failed for good.
    /// </summary>
    private async Task<SyncAudioResponse?> UploadChunkedAsync(AudioLocalEntity currentAudioEntity)
    {
        // After the server answered that it has no chunked endpoints, uploads wait out the
        // recheck interval.
        if (DateTime.UtcNow < _chunkedUnavailableUntilUtc)
        {
            AudioRetryLater(currentAudioEntity, $"chunked upload unavailable until {_chunkedUnavailableUntilUtc:O}");
            return null;
        }

        // A missing local file cannot be fixed by retrying, so the entry fails for good before any
        // request is sent.
        if (!FileHelper.Exists(currentAudioEntity.LocalPath))
        {
            AudioFailPermanently(currentAudioEntity, "Local audio file not found: " + currentAudioEntity.LocalPath);
            return null;
        }

        var cancellationToken = TransferCancellationToken;

        var start = await ApiClientService.SendPostRequestWithOutcomeAsync<AudioUploadStartRequest, AudioUploadStartResponse>(
            UserDataEndpoints.AudioUploadStart,
            new AudioUploadStartRequest { AudioData = currentAudioEntity.GetDtoModel() },
            60,
            null,
            cancellationToken);

        var startResponse = start.Response;
        if (!startResponse.Success)
        {
            // Only a NotFound that actually reached the server counts as missing endpoints. Any
            // other NotFound goes through the reachability check below.
            if (startResponse.StatusCode == HttpStatusCode.NotFound && start.ReachedServer)
            {
                // For example, with a thirty-minute interval, a NotFound at 10:00 defers every
                // chunked upload until 10:30.
                _chunkedUnavailableUntilUtc = DateTime.UtcNow + ChunkedRecheckInterval;
                AudioRetryLater(currentAudioEntity, "start: chunked endpoint not found");
                return null;
            }

            if (Unreachable(start.FailureKind))
            {
                AudioRetryLater(currentAudioEntity, $"start {start.FailureKind} {startResponse.Message}");
                return null;
            }

            // A failure that is neither a missing endpoint nor unreachable is final for this
            // entry.
            AudioFailPermanently(currentAudioEntity, $"start {(int)startResponse.StatusCode} {startResponse.ResultCode}: {startResponse.Message}");
            return null;
        }

        // No upload id: the server already had this file and answers with its audio at once.
        if (string.IsNullOrEmpty(startResponse.UploadId))
        {
            // A successful start with neither an upload id nor audio gives nothing to return, so
            // the entry is deferred.
            if (startResponse.Audio is null)
            {
                AudioRetryLater(currentAudioEntity, "start: no upload id and no audio");
                return null;
            }

            AudioDiag($"dedup localId={currentAudioEntity.LocalId} cloudId={startResponse.Audio.CloudId}");
            return new SyncAudioResponse(startResponse.ResultCode, true) { Audio = startResponse.Audio };
        }

        var uploadId = startResponse.UploadId;
        AudioDiag($"start localId={currentAudioEntity.LocalId} uploadId={uploadId} chunks={startResponse.ChunkCount}x{startResponse.ChunkSizeBytes}B");

        // The chunk size and count come from the start answer. For example, 3 chunks of 1,048,576
        // bytes cover a file of up to 3 MiB. Each request carries the same uploadId and its own
        // chunk index.
        var chunks = await ApiClientService.SendChunksAsync<UploadChunkResponse>(
            UserDataEndpoints.UploadChunk,
            () => FileHelper.OpenRead(currentAudioEntity.LocalPath!),
            startResponse.ChunkSizeBytes,
            startResponse.ChunkCount,
            (index, bytes) => new UploadChunkRequest { UploadId = uploadId, ChunkIndex = index, Data = bytes },
            null,
            GenerateProgress(currentAudioEntity),
            120,
            cancellationToken);

        if (!chunks.Completed)
        {
            // A cancelled transfer is thrown, so the entry is neither deferred nor failed here.
            if (chunks.FailureKind == FailureKind.Cancelled)
                throw new OperationCanceledException(cancellationToken);

            if (Unreachable(chunks.FailureKind))
            {
                AudioRetryLater(currentAudioEntity, $"chunk {chunks.FailedChunkIndex} {chunks.FailureKind}");
                return null;
            }

            // The failed chunk index and the last server message are kept in the failure reason.
            AudioFailPermanently(currentAudioEntity, $"chunk {chunks.FailedChunkIndex} {chunks.FailureKind}: {chunks.LastResponse?.Message}");
            return null;
        }

        var complete = await ApiClientService.SendPostRequestWithOutcomeAsync<UploadIdRequest, SyncAudioResponse>(
            UserDataEndpoints.AudioUploadComplete,
            new UploadIdRequest { UploadId = uploadId },
            120,
            null,
            cancellationToken);

        var completeResponse = complete.Response;
        // A complete call that reports success but carries no audio is handled as a failure.
        if (!completeResponse.Success || completeResponse.Audio is null)
        {
            // An expired or incomplete upload starts over on the next try.
            if (Unreachable(complete.FailureKind)
                || completeResponse.ResultCode is UserDataResultCode.UploadNotFound or UserDataResultCode.UploadIncomplete)
            {
                AudioRetryLater(currentAudioEntity, $"complete {complete.FailureKind} {completeResponse.ResultCode} {completeResponse.Message}");
                return null;
            }

            AudioFailPermanently(currentAudioEntity, $"complete {(int)completeResponse.StatusCode} {completeResponse.ResultCode}: {completeResponse.Message}");
            return null;
        }

        // Only this path returns the complete response, and its Audio is known to be non-null
        // here.
        return completeResponse;
    }
}
